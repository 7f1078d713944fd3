/*
 * Registers the plain text format under the single key 'text', creating a new TextResponseFormat
 * for each lookup.
 */
namespace renlatra.IO
{
    class TextResponseFormatFactory : ResponseFormatFactory
    {
        public override ResponseFormat Create()
        {
            return new TextResponseFormat();
        }
        public override string[] GetResponseOutputKeys()
        {
            return new string[] { "text" };
        }
    }
}
