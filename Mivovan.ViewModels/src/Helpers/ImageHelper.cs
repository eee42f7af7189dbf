/*
 * Prefixes an image file name per platform, in OnPlatform's iOS, Android, Windows order, then
 * resolves it through PathHelper.GetApplicationPath.
 */
using Mivovan.Core.Services.Helper;
using Xamarin.Forms;

namespace Mivovan.ViewModels.Helpers
{
    public static class ImageHelper
    {
        public static string GetImageSource(string source)
        {
            var path = Device.OnPlatform("PageImages/" + source, source, "Assets/PageImages/" + source);

            return PathHelper.GetApplicationPath(path);
        }
    }
}
