/*
 * Keeps only digits, dots and commas from a string; null yields an empty string.
 */
using System.Linq;

namespace ZennoTec
{
    static class StringMisc
    {
        public static string RemoveNonNumericChars(string s)
        {
            return string.Concat(s?.Where(c => char.IsNumber(c) || c == '.' || c == ',') ?? "");
        }
    }
}
