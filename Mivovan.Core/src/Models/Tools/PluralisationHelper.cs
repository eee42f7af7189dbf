/*
 * Picks the Russian word form that agrees with a number, using its last one and two digits. The
 * form is taken from a three-entry dictionary keyed by NumeralsDeclension. PluralisationWordsBase
 * supplies ready-made dictionaries for books, licences, matches, goods and search results. Both
 * helpers apply identical rules; one prefixes the number and the other does not.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Models.Tools
{
    public class PluralisationHelper
    {
        public static string GetPluralisationPhrase(int count, Dictionary<NumeralsDeclension, string> wordForms)
        {
            // Counts ending in 11–14 must use the plural form even though their last digit is 1–4,
            // so the last two digits are checked as well.
            var lastDigit = count % 10;
            var lastTwoDigits = count % 100;

            // This branch takes 1, 21 and 101 but not 11: 1 gives "1 учебник" and 21 gives "21
            // учебник".
            if (lastDigit == 1 && lastTwoDigits != 11)
            {
                return $"{count} {wordForms[NumeralsDeclension.Nominative]}";
            }

            // The range test excludes 12–14: 3 gives "3 учебника" and 22 gives "22 учебника",
            // while 13 falls through to "13 учебников".
            if (lastDigit >= 2 && lastDigit <= 4 && (lastTwoDigits < 10 || lastTwoDigits >= 20))
            {
                return $"{count} {wordForms[NumeralsDeclension.Genetive]}";
            }

            // Everything else lands here, including 0, 5–20 and negative counts, because C# %
            // keeps the sign: -1 % 10 is -1, so -1 gives "-1 учебников".
            return $"{count} {wordForms[NumeralsDeclension.Plural]}";
        }

        /// <summary>
        /// Same rules as GetPluralisationPhrase, returning only the word. For example, 21 with
        /// SchoolBagSearchFound gives "Найден". A dictionary missing any of the three keys throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetPluralisationPhraseWithoutCount(int count, Dictionary<NumeralsDeclension, string> wordForms)
        {
            var lastDigit = count % 10;
            var lastTwoDigits = count % 100;

            if (lastDigit == 1 && lastTwoDigits != 11)
            {
                return wordForms[NumeralsDeclension.Nominative];
            }

            if (lastDigit >= 2 && lastDigit <= 4 && (lastTwoDigits < 10 || lastTwoDigits >= 20))
            {
                return wordForms[NumeralsDeclension.Genetive];
            }

            return wordForms[NumeralsDeclension.Plural];
        }
    }

    public static class PluralisationWordsBase
    {
        /// <summary>
        /// Each call builds a new dictionary, so every public field below owns a separate instance.
        /// </summary>
        private static Dictionary<NumeralsDeclension, string> GetDict(string nominative, string genetive, string plural)
        {
            return new Dictionary<NumeralsDeclension, string>()
            {
                { NumeralsDeclension.Nominative, nominative },
                { NumeralsDeclension.Genetive, genetive },
                { NumeralsDeclension.Plural, plural }
            };
        }

        /// <summary>
        /// These are public static mutable fields, so changing an entry affects every later caller.
        /// </summary>
        public static Dictionary<NumeralsDeclension, string> BookCounts = GetDict("учебник", "учебника", "учебников");
        public static Dictionary<NumeralsDeclension, string> CertCounts = GetDict("лицензия", "лицензии", "лицензий");
        public static Dictionary<NumeralsDeclension, string> SearchMatches = GetDict("совпадение", "совпадения", "совпадений");
        public static Dictionary<NumeralsDeclension, string> OrderCounts = GetDict("товар", "товара", "товаров");
        /// <summary>
        /// These forms are meant to be paired with SchoolBagSearchCounts, giving "Найден 1
        /// результат" but "Найдено 3 результата" and "Найдено 5 результатов".
        /// </summary>
        public static Dictionary<NumeralsDeclension, string> SchoolBagSearchFound = GetDict("Найден", "Найдено", "Найдено");
        public static Dictionary<NumeralsDeclension, string> SchoolBagSearchCounts = GetDict("результат", "результата", "результатов");
    }

    /// <summary>
    /// Genetive is the form chosen after 2–4, and Plural is the one used after 0 and 5–20.
    /// </summary>
    public enum NumeralsDeclension
    {
        Nominative,
        Genetive,
        Plural
    }

    public enum ErrorPhrases
    {
        InternetConnectionError,
        TechnicalShopError,
        SearchAndfilterError,
        SearchError,
        SomeError
    }
}
