/*
 * Creates a new JsonResponseFormat on each Create call and answers to the output key "json".
 */
namespace renlatra.IO
{
    class JsonResponseFormatFactory : ResponseFormatFactory
    {
        public override ResponseFormat Create()
        {
            return new JsonResponseFormat();
        }

        public override string[] GetResponseOutputKeys()
        {
            return new string[] { "json" };
        }
    }
}
