using System.Collections.Generic;
using System.IO;


namespace renlatra.IO
{
    /// <summary>
    /// Writes only the values, one per line, without their keys.
    /// </summary>
    class TextResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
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
            return response.Values.Count == 0;
        }
    }
}
