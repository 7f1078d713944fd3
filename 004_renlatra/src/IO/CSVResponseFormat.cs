using System.IO;

namespace renlatra.IO
{
    /// <summary>
    /// Writes the values on one line joined by commas, unquoted and without their keys.
    /// </summary>
    class CSVResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
            writer.Write(string.Join(",", response.Values.Values));
        }

        public override bool Empty(CommandResponseOutput response)
        {
            return response.Values.Count == 0;
        }
    }
}
