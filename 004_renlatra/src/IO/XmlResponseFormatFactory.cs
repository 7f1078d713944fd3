/*
 * Registers the XML format under 'xml', which BaseCommand also uses as its default and as the save
 * format that raw-xml can replace.
 */
namespace renlatra.IO
{
    class XmlResponseFormatFactory : ResponseFormatFactory
    {
        public override ResponseFormat Create()
        {
            return new XmlResponseFormat();
        }
        public override string[] GetResponseOutputKeys()
        {
            return new string[] { "xml" };
        }
    }
}
