// Stand-ins for the Mono.Android types the app names without using their members:
// Android.Provider.MediaStore and Android.Icu.Util.LocaleData (imported with `using static`), and
// android.R's attribute ids (Android.Resource.Attribute).
namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object { }
}

namespace Android.Icu.Util
{
    public sealed class LocaleData : Java.Lang.Object { }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateFocused = 16842908;
        }
    }
}
