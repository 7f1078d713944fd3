/*
 * Number parsing that never throws: each method returns the caller's default for text it cannot
 * parse.
 */
namespace GalveTix.General
{
    public static class ParseHelper
    {
        /// <summary>
        /// Empty or non-numeric text gives the default.
        /// </summary>
        public static long ParseLong(string value, long defaultValue)
        {
            long result;
            return long.TryParse(value, out result) ? result : defaultValue;
        }

        public static int ParseInt(string value, int defaultValue)
        {
            int result;
            // Text outside the int range, such as "3000000000", also gives the default.
            return int.TryParse(value, out result) ? result : defaultValue;
        }
    }
}
