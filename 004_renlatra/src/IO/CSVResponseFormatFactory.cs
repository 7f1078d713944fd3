/*
 * Creates a new CSVResponseFormat on each Create call and answers to the output key "csv".
 */
namespace renlatra.IO
{
    class CSVResponseFormatFactory : ResponseFormatFactory
    {
        public override ResponseFormat Create()
        {
            return new CSVResponseFormat();
        }

        public override string[] GetResponseOutputKeys()
        {
            return new string[] { "csv" };
        }
    }
}
