/*
 * Capitalizes only the first character of a string; null or empty input comes back unchanged.
 */
using System;
using System.Linq;

namespace Quadatix.SharedComponents.Utils
{
    public static class StringUtils
    {
        public static string MakeFirstLetterUpperCase(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            var firstLetter = str.First();
            // The parameterless ToUpper follows the current culture.
            return $"{firstLetter.ToString().ToUpper()}{str.Substring(1)}";
        }
    }
}
