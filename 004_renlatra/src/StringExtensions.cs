/*
 * String helpers for in-memory streams, end and start substrings, accent removal and digit checks.
 */
using System;
using System.IO;

namespace renlatra
{
    internal static class StringExtensions
    {
        public static Stream ToStream(this string s)
        {
            MemoryStream stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would close the
            // returned stream. Position is reset so readers start at the first byte.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static string Subright(this string s, int length)
        {
            // Shorter strings come back whole: "12345".Subright(3) gives "345", and
            // "ab".Subright(3) gives "ab".
            if (s.Length < length)
            {
                return s;
            }
            return s.Substring(s.Length - length);
        }

        public static string Subleft(this string s, int length)
        {
            // No length check is made; a length above s.Length throws ArgumentOutOfRangeException.
            return s.Substring(0, length);
        }

        public static string RemoveAccents(this string s)
        {
            //Grupo de caracteres a SEREM substituidos
            string comacento = "áàãâäéèêëíìîïóòõôöúùûüçÁÀÃÂÄÉÈÊËÍÌÎÏÓÒÕÔÖÚÙÛÜÇº°ª&¹²³~^´`¨";
            //Grupo de caracteres NOVOS
            string semacento = "aaaaaeeeeiiiiooooouuuucAAAAAEEEEIIIIOOOOOUUUUC...E123     ";

            char[] tiraacento = s.ToCharArray();

            for (int i = 0; i < s.Length; i++)
            {
                // The two strings are paired by position, so each listed character is replaced by
                // the one at the same index in semacento. For example, 'ç' becomes 'c' and '&'
                // becomes 'E'. The length of s never changes.
                for (int a = 0; a < comacento.Length; a++)
                {
                    if (s[i] == comacento[a])
                    {
                        tiraacento[i] = semacento[a];
                    }
                }
            }

            return new String(tiraacento);
        }

        public static bool IsDigits(this string s)
        {
            // Only ASCII '0' to '9' count as digits, and an empty string returns true.
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
    }
}
