using System.Collections.Generic;
using System.IO;


namespace renlatra.IO
{
    /// <summary>
    /// Writes the command's own text message when it kept one, else only the values, one per line,
    /// without their keys.
    /// </summary>
    class TextResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
            // A command may keep a message of its own for this format in FormatValues["text"].
            if (response.FormatValues.ContainsKey("text"))
            {
                writer.Write(response.FormatValues["text"]);
                return;
            }

            // The line break goes between values, so no trailing newline is written.
            bool first = true;

            foreach( KeyValuePair<string,string> value in response.Values )
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    writer.WriteLine();
                }
                writer.Write(value.Value);
            }
        }

        public override bool Empty(CommandResponseOutput response)
        {
            return response.Values.Count == 0 && !response.FormatValues.ContainsKey("text");
        }
    }
}
