using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mivovan.Tests.Core
{
    /// <summary>
    /// Core reads Device.RuntimePlatform / Device.OS, which throw until a platform has set
    /// Device.PlatformServices; tests set a minimal Android one.
    /// </summary>
    public static class PlatformServices
    {
        private static readonly object _lock = new object();

        public static void EnsureAndroid()
        {
            lock (_lock)
            {
                try
                {
                    _ = Device.PlatformServices;
                }
                catch (System.InvalidOperationException)
                {
                    // Reading it before any platform set it throws; then this stand-in is set.
                    Device.PlatformServices = Fake<IPlatformServices>.Create(("get_RuntimePlatform", _ => Device.Android));
                }
            }
        }
    }
}
