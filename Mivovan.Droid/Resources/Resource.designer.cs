// Generated from Resources/ and AndroidManifest.xml: the R class that Debian's aapt writes
//   aapt package -f -m -J <dir> -M AndroidManifest.xml -S Resources -I /usr/share/android-framework-res/framework-res.apk
// (packages aapt, android-framework-res), in Xamarin.Android's form. Regenerate it when Resources/ change.
namespace Mivovan.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int book_loading = 2130837504;
            public const int cell_background = 2130837505;
            public const int ic_launcher = 2130837506;
            public const int record_download = 2130837507;
            public const int record_downloading = 2130837508;
            public const int record_favorite = 2130837509;
            public const int record_play = 2130837510;
        }

        public partial class Id
        {
            public const int page__reader__context_menu_item_copy = 2131034112;
        }

        public partial class Menu
        {
            public const int page__reader__context_menu = 2130968576;
        }

        public partial class Style
        {
            public const int ActivityTheme = 2130903040;
        }
    }
}
