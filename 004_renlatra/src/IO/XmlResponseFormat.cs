/*
 * Writes the response as one line of XML, with the command name as the root element and one child
 * element per value, e.g. <CEP><UF>x</UF></CEP>. Keys and values are written exactly as stored.
 */
using System.IO;

namespace renlatra.IO
{
    class XmlResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
            writer.Write("<");
            writer.Write(response.Command.CommandName);
            writer.Write(">");
            foreach ( var kp in response.Values )
            {
                writer.Write("<");
                writer.Write(kp.Key);
                writer.Write(">");
                writer.Write(kp.Value);
                writer.Write("</");
                writer.Write(kp.Key);
                writer.Write(">");
            }
            writer.Write("</");
            writer.Write(response.Command.CommandName);
            writer.Write(">");
        }

        /// <summary>
        /// FormatValues are ignored, so a response holding only format-specific text counts as
        /// empty here.
        /// </summary>
        public override bool Empty(CommandResponseOutput response)
        {
            return response.Values.Count == 0;
        }
    }
}
