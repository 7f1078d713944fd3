/*
 * String helpers that turn text into a readable stream and test whether text parses as XML.
 */
using System.IO;
using System.Xml;

namespace Sefaz.Extensions
{
    public static class StringExtension
    {
        public static Stream ToStream(this string s)
        {
            MemoryStream stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would close the stream.
            // The text is encoded as UTF-8 without a byte-order mark.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so readers start at the first byte instead of the end left by writing.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// True when the text loads as an XML document; null or empty text is not XML.
        /// </summary>
        public static bool IsXml(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            try
            {
                XmlDocument document = new XmlDocument();
                // External DTDs and entities are not fetched during the test. Only XmlException
                // maps to false; other exceptions propagate.
                document.XmlResolver = null;
                document.LoadXml(s);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
