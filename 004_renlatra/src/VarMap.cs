/*
 * A single process-wide map from string names to string values, created on first access to
 * Instance, with a Parsing flag alongside it.
 */
using System.Collections.Generic;

namespace renlatra
{
    internal class VarMap
    {
        private static VarMap _Instance;
        public Dictionary<string, string> Values { get; private set; }
        public bool Parsing { get; set; }

        private VarMap()
        {
            Values = new Dictionary<string, string>();
        }

        public string this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException; the setter adds the key or overwrites
                // its value.
                return Values[key];
            }

            set
            {
                Values[key] = value;
            }
        }

        public static VarMap Instance
        {
            get
            {
                return _Instance ?? (_Instance = new VarMap());
            }
        }
    }
}
