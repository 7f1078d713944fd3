/*
 * Holds command-line arguments as a mutable list. Entries beginning with '-' are parameters, and
 * the entries after one, up to the next parameter, are its values. PopArgs copies a parameter and
 * its values into a new CommandLineArgs and removes them from this one, so whatever remains
 * afterwards was not consumed. A parameter can carry an option after a colon, as in '-name:opt'.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace renlatra.Command
{
    class CommandLineArgs : IEnumerable<string>
    {
        public List<string> Values { get; private set; }

        public CommandLineArgs(string[] args, int offset = 0, int count = 0)
        {
            this.Values = new List<string>();

            // A count of 0 means no limit; otherwise at most count entries are copied from offset,
            // stopping at the end of the array.
            for( int i = offset; i < args.Length && ( (i-offset) < count || count == 0 ); i++ )
            {
                this.Values.Add(args[i]);
            }
        }

        public CommandLineArgs(CommandLineArgs args, int offset = 0, int count = 0)
        {
            this.Values = new List<string>();
            for (int i = offset; i < args.Length && ((i - offset) < count || count == 0); i++)
            {
                this.Values.Add(args[i]);
            }
        }

        /// <summary>
        /// Takes the first parameter with this name (case-insensitive) plus up to maxValues
        /// following values, or returns null when it is absent. E.g. [cmd, -pin, 1234, x] with
        /// maxValues 1 returns [-pin, 1234] and leaves [cmd, x].
        /// </summary>
        public CommandLineArgs PopArgs(string name, int maxValues = 0)
        {
            int offset = this.GetParamOffset(name);
            if ( offset >= 0)
            {
                string[] param_values = GetParamValues(offset, maxValues);
                CommandLineArgs returnCla = new CommandLineArgs(this, offset, param_values.Length + 1);
                this.Values.RemoveRange(offset, param_values.Length + 1);
                return returnCla;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The returned copy holds index 0 plus its values, but only the values are removed, so the
        /// first entry stays. Returns null when nothing follows index 0 or the next entry is a
        /// parameter.
        /// </summary>
        public CommandLineArgs PopArgs(int maxValues = 0)
        {
            string[] values = GetParamValues(0, maxValues);

            if (values.Length > 0)
            {
                CommandLineArgs cla = new CommandLineArgs(this, 0, values.Length + 1);
                this.Values.RemoveRange(1, values.Length);
                return cla;
            }
            else
            {
                return null;
            }
        }

        public int GetParamOffset(string paramName)
        {
            string param = paramName.ToLower();
            for( int i = 0; i < Values.Count; i++ )
            {
                if( IsParam(Values[i]) && GetParamName(Values[i]).ToLower() == param )
                {
                    return i;
                }
            }
            return -1;
        }

        public string[] GetParamValues(int offset, int max = 0)
        {
            int count = 0;
            // Counts consecutive non-parameter entries after offset, stopping at the end of the
            // list, at max (0 means unlimited) or at the next entry starting with '-'. E.g. [a, b,
            // c, -d] from offset 0 gives [b, c].
            for (; offset + count + 1 < Values.Count && ( count < max || max == 0); count++)
            {
                if (IsParam(Values[offset + count + 1]))
                {
                    break;
                }
            }

            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = Values[offset + i + 1];
            }

            return values;
        }

        /// <summary>
        /// Returns every entry starting with '-' in the whole list, in order, by counting them
        /// first and then filling an array of that size.
        /// </summary>
        public string[] GetAllParams(int offset)
        {
            int count = 0;
            for( int i = 0; i < Values.Count; i++ )
            {
                if( IsParam( Values[i] ) )
                {
                    count++;
                }
                
            }
            string[] values = new string[count];
            int j = 0;
            for( int i = 0; i < Values.Count; i++)
            {
                if( IsParam( Values[i] ))
                {
                    values[j] = Values[i];
                    j++;
                }

            }
            return values;
        }

        public static bool IsParam(string arg)
        {
            return arg[0] == '-';
        }

        /// <summary>
        /// Drops the first '-' and everything from the first ':' on, e.g. '-pin:abc' gives 'pin'.
        /// </summary>
        public static string GetParamName(string arg)
        {
            int separator = arg.IndexOf(':');
            int first = arg.IndexOf('-')+1;
            if( separator > 0 )
            {
                return arg.Substring(first, separator-1);
            }
            return arg.Substring(first);
        }
        /// <summary>
        /// Returns the text after the first ':', e.g. '-pin:abc' gives 'abc'. Without a colon, or
        /// with a colon at index 0, it returns an empty string.
        /// </summary>
        public static string GetParamOptionValue(string arg)
        {
            int separator = arg.IndexOf(':');
            if (separator > 0)
            {
                return arg.Substring(separator+1);
            }
            return string.Empty;
        }

        public int Length
        {
            get
            {
                return Values.Count;
            }
        }
        public string this[int index]
        {
            get
            {
                return Values[index];
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return Values.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
