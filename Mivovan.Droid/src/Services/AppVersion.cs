using System.Runtime.InteropServices;
using Android.OS;
using Mivovan.Core.Services.Settings;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// The app's version (the assembly's, the same as the manifest's versionName) and the device
    /// it runs on, for the User-Agent of outgoing requests and the settings page.
    /// </summary>
    public class AppVersion : IAppVersion
    {
        public string GetApplicationVersion() => GetApplicationVersionWithDot();

        public string GetApplicationVersionWithDot() => typeof(AppVersion).Assembly.GetName().Version.ToString(3);

        public string GetDeviceModel() => System.Environment.MachineName;

        public string GetArchitecture() => RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();

        public string GetOsVersion() => "Android API " + (int)Build.VERSION.SdkInt;

        public string GetUserAgentSubstring() => "MivovanApp/" + GetApplicationVersionWithDot();
    }
}
