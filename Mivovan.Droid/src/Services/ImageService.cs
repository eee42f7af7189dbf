/*
 * Prefetches remote images into Glide's disk cache on a background thread and records each URL
 * whose download finished. IsCached answers true only for downloads that completed without an
 * exception.
 */
using System;
using System.Collections.Concurrent;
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
        /// The URLs whose download has finished into Glide's cache.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _cached = new ConcurrentDictionary<string, bool>();

        public void CacheImage(string url, int width, int height)
        {
            var context = Android.App.Application.Context;
            Task.Run(() =>
            {
                try
                {
                    // Sizes are converted from device-independent units to pixels, and Get()
                    // blocks the worker thread until the download ends.
                    Glide.With(context)
                        .Load(url)
                        .DownloadOnly((int)context.ToPixels(width), (int)context.ToPixels(height)).Get();
                    // Failed downloads are swallowed and never recorded, so IsCached stays false
                    // for them.
                    _cached[url] = true;
                }
                catch (Exception)
                {
                }
            });
        }

        public bool IsCached(string url) => url != null && _cached.ContainsKey(url);
    }
}
