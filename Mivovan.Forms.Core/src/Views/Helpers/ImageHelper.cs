/*
 * Builds the application path of a page image under a folder chosen per platform.
 */
using Mivovan.Core.Services.Helper;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Helpers
{
    public static class ImageHelper
    {
        public static string GetImageSource(string source)
        {
            // The arguments go iOS, Android, Windows: "a.png" becomes "PageImages/a.png" on iOS
            // and stays bare on Android, and WPF and GTK then get the Assets prefix.
            var fullSourceName = Device.OnPlatform("PageImages/" + source, source, "Assets/PageImages/" + source);
            if (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK")
            {
                fullSourceName = "Assets/PageImages/" + source;
            }

            return PathHelper.GetApplicationPath(fullSourceName);
        }
    }
}
