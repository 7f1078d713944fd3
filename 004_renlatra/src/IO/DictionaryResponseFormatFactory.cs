/*
 * Registers the aligned key/value format under the map, dictionary, value and values keys,
 * creating a new formatter for each lookup.
 */
namespace renlatra.IO
{
    class DictionaryResponseFormatFactory : ResponseFormatFactory
    {
        public override ResponseFormat Create()
        {
            return new DictionaryResponseFormat();
        }
        
        
        public override string[] GetResponseOutputKeys()
        {
            return new string[] { "map", "dictionary", "value", "values" };
        }
    }
}
