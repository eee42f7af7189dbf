/*
 * Cuts a given number of characters off the end of a string.
 */
namespace Mivovan.Core.Models.Extensions
{
    public static class StringExtensions
    {
        public static string TrimEnd(this string text, int count)
        {
            var length = text.Length - count;
            // Any count that leaves fewer than one character gives an empty string. For example,
            // "abc" with 3 gives "", while "abcde" with 2 gives "abc".
            if (length < 1)
                return string.Empty;
            return text.Substring(0, length);
        }
    }
}
