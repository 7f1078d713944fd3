using System.IO;

namespace renlatra.IO
{
    /// <summary>
    /// Writes the XML document the command kept in FormatValues["raw-xml"], as it is.
    /// </summary>
    class RawXmlResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
            writer.Write(response.FormatValues["raw-xml"]);
        }

        public override bool Empty(CommandResponseOutput response)
        {
            return !response.FormatValues.ContainsKey("raw-xml");
        }
    }
}
