// Stands in for the Access (Jet) SQL dialect that the OLE DB provider accepted: rewrites what
// 001_BrateNia, 002_GalveTix and 004_renlatra emit (TOP n, #MM/dd/yyyy[ HH:mm:ss]# dates, Access
// column types, ALTER COLUMN, positional ?) into MariaDB SQL. Text inside '...' is never touched.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class AccessSql
    {
        private const RegexOptions I = RegexOptions.IgnoreCase;

        public static string Translate(string sql, int parameterCount)
        {
            var literals = new List<string>();
            string s = Regex.Replace(sql, "'(?:[^']|'')*'", m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });

            s = Regex.Replace(s, @"#(\d{1,2})[/.-](\d{1,2})[/.-](\d{4})(?:\s+(\d{1,2}):(\d{1,2})(?::(\d{1,2}))?)?#", m =>
                "'" + m.Groups[3].Value + "-" + m.Groups[1].Value.PadLeft(2, '0') + "-" + m.Groups[2].Value.PadLeft(2, '0')
                + (m.Groups[4].Success ? " " + m.Groups[4].Value.PadLeft(2, '0') + ":" + m.Groups[5].Value.PadLeft(2, '0') + ":"
                   + (m.Groups[6].Success ? m.Groups[6].Value.PadLeft(2, '0') : "00") : "") + "'");

            if (Regex.IsMatch(s, @"^\s*(CREATE|ALTER)\s+TABLE\b", I))
            {
                s = Regex.Replace(s, @"\bALTER\s+COLUMN\b", "MODIFY COLUMN", I);
                s = Regex.Replace(s, @"\bTEXT\s*\(\s*(\d+)\s*\)", "VARCHAR($1)", I);
                s = Regex.Replace(s, @"\bMEMO\b", "LONGTEXT", I);
                s = Regex.Replace(s, @"\bLONG\b", "INT", I);
                s = Regex.Replace(s, @"\bAUTOINCREMENT\b", "INT AUTO_INCREMENT", I);
                s = Regex.Replace(s, @"\b(YESNO|BIT)\b", "BOOLEAN", I);
            }

            s = Top(s);

            if (parameterCount > 0)
            {
                int n = 0;
                s = Regex.Replace(s, @"\?", m => "@p" + n++);
            }
            return Regex.Replace(s, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n at the end of that SELECT: before the
        /// parenthesis closing its sub-query, or the end of the statement; a UNION's first branch is
        /// put in parentheses, since TOP binds to that branch only.</summary>
        private static string Top(string s)
        {
            MatchCollection matches = Regex.Matches(s, @"\bSELECT(\s+DISTINCT)?\s+TOP\s+(\d+)\s+", I);
            for (int k = matches.Count - 1; k >= 0; k--)
            {
                Match m = matches[k];
                string head = "SELECT" + m.Groups[1].Value + " ";
                s = s.Substring(0, m.Index) + head + s.Substring(m.Index + m.Length);

                bool union = false;
                int depth = 0, end = m.Index + head.Length;
                for (; end < s.Length; end++)
                {
                    if (s[end] == '(') depth++;
                    else if (s[end] == ')' && depth-- == 0) break;
                    else if (depth == 0 && IsWord(s, end, "UNION")) { union = true; break; }
                }
                while (end > m.Index && (char.IsWhiteSpace(s[end - 1]) || s[end - 1] == ';'))
                    end--;
                s = s.Substring(0, end) + " LIMIT " + m.Groups[2].Value + (union ? ")" : "") + s.Substring(end);
                if (union)
                    s = s.Substring(0, m.Index) + "(" + s.Substring(m.Index);
            }
            return s;
        }

        private static bool IsWord(string s, int at, string word)
        {
            return string.Compare(s, at, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (at == 0 || !char.IsLetterOrDigit(s[at - 1]) && s[at - 1] != '_')
                && (at + word.Length == s.Length || !char.IsLetterOrDigit(s[at + word.Length]) && s[at + word.Length] != '_');
        }
    }
}
