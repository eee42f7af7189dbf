using System.IO;
using Android.Webkit;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Helper;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The resets the settings dialog offers: each removes what the app keeps on the device for it.
    /// </summary>
    public class ResetService : IResetService
    {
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
        /// Logger writes to logcat only, which the system keeps; the app holds no log file to pack.
        /// </summary>
        public void MakeLogPackage()
        {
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
