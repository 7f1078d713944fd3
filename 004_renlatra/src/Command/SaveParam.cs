/*
 * Reads a "save" parameter holding a filename and an optional format. When only the filename is
 * given, the constructor fills in the format from the file extension, so Format can read
 * Values[1].
 */
using System;
using System.IO;

namespace renlatra.Command
{
    class SaveParam : CommandParam
    {
        public SaveParam(CommandLineArgs args): base(args, "save", 2)
        {
            if (Exists)
            {
                // The flag given without a filename is rejected at construction.
                if (Values.Length == 0)
                {
                    throw new ArgumentException("missing filename value from save param");
                }

                if (Values.Length == 1)
                {
                    var filename = Values[0];
                    String ext = Path.GetExtension(filename).ToLower();
                    String format = String.Empty;

                    if (ext == ".xml")
                    {
                        format = "xml";
                    }
                    else if (ext == ".txt")
                    {
                        format = "text";
                    }
                    else if (ext == ".json")
                    {
                        format = "json";
                    }
                    else if (ext == ".csv")
                    {
                        format = "csv";
                    }

                    // For example, "out.JSON" becomes ["out.JSON", "json"]. An unrecognized
                    // extension yields an empty format string.
                    Values = new string[] { filename, format };
                }
            }
        }

        /// <summary>
        /// Filename and Format read Values directly, so they are meant to be used only when Exists
        /// is true.
        /// </summary>
        public String Filename
        {
            get
            {
                return Values[0];
            }
        }

        public String Format
        {
            get
            {
                return Values[1];
            }
        }
    }
}
