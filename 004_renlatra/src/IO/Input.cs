using System.Collections.Generic;
using System.Text;

namespace renlatra.IO
{
    /// <summary>
    /// Splits a command line into the arguments of its first command.
    /// </summary>
    static class Input
    {
        /// <summary>
        /// Takes the first command off the front of line, with the blanks after it, and returns its
        /// arguments. Arguments are separated by blanks and commands by ';'. Double quotes keep a
        /// value whole, blanks and ';' included, and \" inside them is a quote. Empty arguments are
        /// never returned.
        /// </summary>
        public static string[] ReadCommandLineArgs(ref string line)
        {
            List<string> args = new List<string>();
            StringBuilder arg = new StringBuilder();
            bool quoted = false;
            int i = 0;
            string text = line ?? string.Empty;

            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '\\' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        arg.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        arg.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ';')
                    break;
                else if (char.IsWhiteSpace(c))
                    AddArg(args, arg);
                else
                    arg.Append(c);
            }
            AddArg(args, arg);

            // The separator and the blanks that follow belong to this command.
            if (i < text.Length)
                i++;
            while (i < text.Length && char.IsWhiteSpace(text[i]))
                i++;
            line = text.Substring(i);

            return args.ToArray();
        }

        private static void AddArg(List<string> args, StringBuilder arg)
        {
            if (arg.Length > 0)
                args.Add(arg.ToString());
            arg.Clear();
        }
    }
}
