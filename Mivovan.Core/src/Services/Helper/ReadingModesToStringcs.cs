/*
 * Maps the strings "local", "web" and "epubdisk" to ReadingMode values. The static constructor
 * fills the dictionary once, and lookups are case-sensitive.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services.Helper
{
    public static class ReadingModesToStringcs
    {
        public static Dictionary<string, ReadingMode> ReadingModesDictionary;
        static ReadingModesToStringcs()
        {
            ReadingModesDictionary = new Dictionary<string, ReadingMode>();
            ReadingModesDictionary.Add("local", ReadingMode.Local);
            ReadingModesDictionary.Add("web", ReadingMode.Web);
            ReadingModesDictionary.Add("epubdisk", ReadingMode.EpubFromDisk);
        }
    }
}
