/*
 * Inserts a space before each capital that starts a new word, so "ReaderErrorWindow" becomes
 * "Reader Error Window".
 */
using System.Text.RegularExpressions;

namespace ItemTest.source.other
{
    public static class StringExtensions
    {
        public static string AddSpaceBetweenCapitalLetters(this string str)
        {
            return Regex.Replace(str, @"\B((?<=[a-z])[A-Z]|[A-Z](?=[a-z]))", " $0");
        }
    }
}
