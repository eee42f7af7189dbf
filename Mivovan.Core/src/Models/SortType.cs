/*
 * Describes a sort choice and maps three Sort values to lowercase strings; the static constructor
 * fills SortDictionary once, before SortHelper is first used.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Models
{
    public class SortType
    {
        public Sort Sort { get; set; }
        public bool Ascending { get; set; }
        public bool FreeOnly { get; set; }
    }

    public static class SortHelper
    {
        public static Dictionary<Sort, string> SortDictionary;

        public static string GetSortStringFromEnum(Sort sort)
        {
            // Throws KeyNotFoundException for any Sort not among ABC, Price and Unit, or if the
            // public SortDictionary field was replaced by one lacking it.
            return SortDictionary[sort];
        }

        static SortHelper()
        {
            Dictionary<Sort, string> dict = new Dictionary<Sort, string>();
            dict.Add(Sort.ABC, "title");
            dict.Add(Sort.Price, "price");
            dict.Add(Sort.Unit, "unit");
            SortDictionary = dict;
        }
    }
}
