using System;
using System.Text.RegularExpressions;

namespace FireFormInterfaces
{
    public static class InterfaceExtensions
    {
        /// <summary>Keeps at most the first <paramref name="length"/> characters.</summary>
        public static string Truncate(this string value, int length)
        {
            return value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>True for null, an empty string or white space only.</summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>A regular-expression match; null never matches.</summary>
        public static bool IsMatch(this string value, string pattern)
        {
            return value != null && Regex.IsMatch(value, pattern);
        }

        /// <summary>Ordinal equality; null never equals.</summary>
        public static bool IsEqual(this string value, string other)
        {
            return value != null && string.Equals(value, other, StringComparison.Ordinal);
        }
    }
}
