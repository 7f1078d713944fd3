using System;
using System.Globalization;
using System.Text;

namespace GalveTix.General
{
    /// <summary>
    /// Mask formatting in the VB6 manner. A mask holding d, m, y, h or s is a date mask: "m" is the
    /// month unless it follows an hour token (then minutes) and "h" is the 24-hour clock, so
    /// "mm/dd/yyyy HH:mm:ss" and "dd/mm/yyyy hh:mm:ss" both read as written. Dates are read in the
    /// current culture (ISO text too; an offset is dropped, the clock time stays as written) and
    /// written with '/' and ':' as given. Any other mask is a .NET numeric mask ("000000000",
    /// "00\.000\.000\/0000\-00", "#,##0.00") written in the current culture. Empty text gives "";
    /// text that doesn't read as a date or number comes back unchanged.
    /// </summary>
    public static class Format
    {
        public static string value(long valor, string mascara)
        {
            return valor.ToString(mascara, CultureInfo.CurrentCulture);
        }

        public static string value(double valor, string mascara)
        {
            return valor.ToString(mascara, CultureInfo.CurrentCulture);
        }

        public static string value(string valor, string mascara)
        {
            if (string.IsNullOrEmpty(valor))
                return string.Empty;

            string mascaraData = DateMask(mascara);
            if (mascaraData != null)
            {
                DateTimeOffset data;
                if (!DateTimeOffset.TryParse(valor.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out data))
                    return valor;
                return data.DateTime.ToString(mascaraData, CultureInfo.InvariantCulture);
            }

            decimal numero;
            if (!decimal.TryParse(valor.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
                return valor;
            return numero.ToString(mascara, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The .NET form of a VB6 date mask, or null when the mask has no date token.
        /// </summary>
        private static string DateMask(string mascara)
        {
            StringBuilder result = new StringBuilder();
            bool isDate = false;
            char last = ' ';
            for (int i = 0; i < mascara.Length; i++)
            {
                char c = mascara[i];
                char token = char.ToLowerInvariant(c);
                if (c == '\\' && i + 1 < mascara.Length)
                {
                    result.Append(c).Append(mascara[++i]);
                    continue;
                }
                // A run of one letter ("mm", "yyyy") is one token.
                int run = 1;
                while (i + run < mascara.Length && char.ToLowerInvariant(mascara[i + run]) == token) run++;
                if (token == 'd' || token == 'y' || token == 's')
                {
                    result.Append(token, run);
                }
                else if (token == 'h')
                {
                    result.Append('H', run);
                }
                else if (token == 'm' || token == 'n')
                {
                    result.Append(token == 'n' || last == 'h' ? 'm' : 'M', run);
                }
                else
                {
                    if (c == '/' || c == ':')
                        result.Append('\\');
                    result.Append(c);
                    continue;
                }
                i += run - 1;
                isDate = true;
                last = token;
            }
            return isDate ? result.ToString() : null;
        }
    }
}
