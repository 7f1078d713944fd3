/*
 * Creates a new RawXmlResponseFormat on each Create call and answers to the output key "raw-xml".
 */
namespace renlatra.IO
{
    class RawXmlResponseFormatFactory : ResponseFormatFactory
    {
        public override ResponseFormat Create()
        {
            return new RawXmlResponseFormat();
        }

        public override string[] GetResponseOutputKeys()
        {
            return new string[] { "raw-xml" };
        }
    }
}
