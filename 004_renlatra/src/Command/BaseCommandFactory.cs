/*
 * Keeps a process-wide, case-insensitive registry from command keys to factories, so a command
 * name typed by the user becomes a BaseCommand. Each factory registers all its aliases at once,
 * and every lookup creates a fresh command instance.
 */
using System;
using System.Collections.Generic;

namespace renlatra.Command
{
    abstract class BaseCommandFactory
    {
        static Dictionary<string, BaseCommandFactory> sCommands = new Dictionary<string, BaseCommandFactory>();

        public static bool Register(BaseCommandFactory factory)
        {
            string key;
            string[] keys = factory.GetCommandKeys();
            bool ok = true;
            foreach( string k in keys )
            {
                key = k.ToLower();
                // A duplicate key still replaces the earlier factory; the false result only
                // reports that a clash happened.
                if ( sCommands.ContainsKey(key) )
                {
                    ok = false;
                }
                sCommands[key] = factory;
            }
            return ok;
        }

        public static BaseCommand GetCommand(string commandName)
        {
            string key = commandName.ToLower();
            if (sCommands.ContainsKey(key))
            {
                return sCommands[key].Create();
            }
            else
            {
                return null;
            }
        }

        public abstract BaseCommand Create();
        public abstract string[] GetCommandKeys();
    }

}
