/*
 * Renders response values as 'key : value' lines, one per entry, with keys padded to the longest
 * key and no trailing newline.
 */
using System.Collections.Generic;
using System.IO;

namespace renlatra.IO
{
    class DictionaryResponseFormat : ResponseFormat
    {
        public override void Write(TextWriter writer, CommandResponseOutput response)
        {
            // The first pass finds the widest key, e.g. keys 'UF' and 'Bairro' give a pad of 6, so
            // 'UF' is written as 'UF     : x'.
            int pad = 0;
            foreach( KeyValuePair<string,string> val in response.Values )
            {
                if( val.Key.Length > pad )
                {
                    pad = val.Key.Length;
                }
            }

            bool first = true;
            foreach (var val in response.Values)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    writer.WriteLine();
                }
                writer.Write(val.Key.PadRight(pad));
                writer.Write(" : ");
                writer.Write(val.Value);
            }
        }

        /// <summary>
        /// Only Values count here, since FormatValues are never printed by this format.
        /// </summary>
        public override bool Empty(CommandResponseOutput response)
        {
            return response.Values.Count == 0;
        }
    }
}
