/*
 * Builds JavaScript call strings for EPUB CFI work in a web view. A page name and number become a
 * CFI file prefix, which is then wrapped in a getSelectedTextCfi or getCurrentOffsetCfi call. The
 * highlight and scroll calls take a CFI that is already complete.
 */
namespace Mivovan.Forms.Core.Resources
{
    public class CfiHelper
    {
        /// <summary>
        /// This is the single shared instance, and the private constructor stops any other from
        /// being created.
        /// </summary>
        private static CfiHelper _helper = new CfiHelper();
        

        private static string CFITextRequestConstant = "getSelectedTextCfi('{0}');";
        private static string CFIOffsetRequestConstant = "getCurrentOffsetCfi('{0}');";

        private CfiHelper()
        {}

        public static CfiHelper Instance => _helper;

        public string getSelectedTextCFI(string pageName, int pageNumber)
        {
            return string.Format(CfiHelper.CFITextRequestConstant, getCFIFile(pageName, pageNumber));
        }

        public string getCurrentOffsetCFI(string pageName, int pageNumber)
        {
            return string.Format(CfiHelper.CFIOffsetRequestConstant, getCFIFile(pageName, pageNumber));
        }

        public string getCFIFile(string pageName, int pageNumber)
        {
            // Example: pageName "a/b.xhtml" with pageNumber 3 gives "/4/6[ab.xhtml]!", and a null
            // pageName gives "/4/6[]!".
            return string.Format("/4/{0}[{1}]!", pageNumber * 2, pageName?.Replace("/", ""));
        }

        public string HighlightCFI(string cfi)
        {
            return "highlightCfi('"+cfi+"');";
        }
        
       public string ScrollToCFI(string cfi)
        {
            return "scrollToCfi('"+cfi+"');";
        }

    }
}
