using System.IO;
using System.Web;

namespace renlatra.IO
{
    /// <summary>
    /// Writes the values as one JSON object, the same keys and values the dictionary format prints,
    /// both as escaped JSON strings.
    /// </summary>
    class JsonResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
            writer.Write("{");
            bool first = true;
            foreach (var kp in response.Values)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    writer.Write(",");
                }
                writer.Write(HttpUtility.JavaScriptStringEncode(kp.Key, true));
                writer.Write(":");
                writer.Write(HttpUtility.JavaScriptStringEncode(kp.Value, true));
            }
            writer.Write("}");
        }

        public override bool Empty(CommandResponseOutput response)
        {
            return response.Values.Count == 0;
        }
    }
}
