/*
 * Keeps a process-wide, case-insensitive registry of response formats by key. Commands get a new
 * ResponseFormat instance from it by name, for the output-format option or the save format.
 */
using System;
using System.Collections.Generic;

namespace renlatra.IO
{
    abstract class ResponseFormatFactory
    {
        static Dictionary<string, ResponseFormatFactory> ResponseMap = new Dictionary<string, ResponseFormatFactory>();

        public abstract string[] GetResponseOutputKeys();
        public abstract ResponseFormat Create();

        public static void Register(ResponseFormatFactory factory)
        {
            string key;
            string[] keys = factory.GetResponseOutputKeys();
            foreach( string k in keys )
            {
                key = k.ToLower();

                // Unlike command registration, a duplicate key throws, and keys registered earlier
                // in the same call stay in place.
                if (ResponseMap.ContainsKey(key))
                {
                    throw new Exception("duplicated response output factory key \"" + key + "\"");
                }
                ResponseMap[key] = factory;
            }
        }

        public static ResponseFormat GetResponseOutput(string responseOutputName)
        {
            string key = responseOutputName.ToLower();
            // An unknown name throws instead of falling back to a default format.
            if( !ResponseMap.ContainsKey(key))
            {
                throw new Exception("Output format " + key + " does not exist.");
            }

            return ResponseMap[key].Create();
        }
    }
}
