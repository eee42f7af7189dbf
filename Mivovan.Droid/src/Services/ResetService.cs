using System;
using System.IO;
using Android.Webkit;
using ICSharpCode.SharpZipLib.Zip;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Helper;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The resets the settings dialog offers: each removes what the app keeps on the device for it.
    /// </summary>
    public class ResetService : IResetService
    {
        private readonly ILogger _logger;

        public ResetService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The school bag loads the covers again once they are gone.
        /// </summary>
        public void ResetBookCovers()
        {
            DeleteFolder(PathHelper.CoversStoragePath);
        }

        /// <summary>
        /// The web pages' cookies (the sign-in ones included).
        /// </summary>
        public void ResetWebCache()
        {
            CookieManager.Instance.RemoveAllCookie();
        }

        /// <summary>
        /// The downloaded books.
        /// </summary>
        public void ResetOfflineEfu()
        {
            DeleteFolder(PathHelper.BundlesStoragePath);
        }

        /// <summary>
        /// Logger writes to logcat, so the package is the app's logcat output, zipped in the
        /// external storage under the date and time it was made.
        /// </summary>
        public void MakeLogPackage()
        {
            var path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, $"logs_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip");
            var logcat = Java.Lang.Runtime.GetRuntime().Exec("logcat -d");
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                zip.PutNextEntry(new ZipEntry("logcat.txt"));
                logcat.InputStream.CopyTo(zip);
            }
            _logger.Info($"Архив с логами: {path}");
        }

        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
