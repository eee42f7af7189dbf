using System;
using System.Threading.Tasks;
using Android.App;
using Com.Bumptech.Glide;
using Mivovan.Core.Services;
using Xamarin.Forms.Platform.Android;

namespace Mivovan.Droid.Services
{
    public class ImageService : IImageService
    {
        /// <summary>
        /// Width and height are in device-independent units and are converted to pixels. Failures
        /// are ignored.
        /// </summary>
        public void CacheImage(string url, int width, int height)
        {
            var context = Application.Context;
            Task.Run(() =>
            {
                try
                {
                    // Get() blocks until the download finishes, so it runs on a pool thread.
                    Glide.With(context)
                        .Load(url)
                        .DownloadOnly((int)context.ToPixels(width), (int)context.ToPixels(height)).Get();
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
