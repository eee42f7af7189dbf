// Stand-in for Android.App (Mono.Android): Activity with its lifecycle callbacks, the Application
// context, the manifest attributes, and the device state the system would hold (folders, services,
// resources, registered receivers). The lifecycle is driven by Mivovan.Stubs.Android.AndroidHost.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Application s_application;

        /// <summary>The process's application context.</summary>
        public static Context Context => s_application ??= new Application();
    }

    public class Activity : ContextWrapper
    {
        private ScreenOrientation _requestedOrientation = ScreenOrientation.Unspecified;

        public Activity()
        {
            Window = new Window(this);
        }

        public Application Application => (Application)Application.Context;

        public Window Window { get; }

        public View CurrentFocus => Window.CurrentFocus;

        public bool IsFinishing { get; private set; }

        /// <summary>Landscape or Portrait holds the screen so; otherwise it follows the device.</summary>
        public ScreenOrientation RequestedOrientation
        {
            get => _requestedOrientation;
            set
            {
                _requestedOrientation = value;
                ApplyOrientation();
            }
        }

        /// <summary>Turns the screen to the orientation the app asks for, else to the device's.</summary>
        internal void ApplyOrientation()
        {
            var wanted = _requestedOrientation == ScreenOrientation.Landscape ? Orientation.Landscape
                : _requestedOrientation == ScreenOrientation.Portrait ? Orientation.Portrait
                : DeviceState.DeviceOrientation;
            if (DeviceState.Resources.Configuration.Orientation == wanted)
                return;
            DeviceState.Rotate(wanted);
            // The window takes the turned screen.
            Window.DecorView.Layout(0, 0, DeviceState.Resources.DisplayMetrics.WidthPixels, DeviceState.Resources.DisplayMetrics.HeightPixels);
            // ConfigurationChanges on the activity says it handles rotation itself; its views hear of it too.
            RunOnUiThread(() =>
            {
                OnConfigurationChanged(DeviceState.Resources.Configuration);
                Window.DecorView.DispatchConfigurationChanged(DeviceState.Resources.Configuration);
            });
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            DeviceState.ActivityFinished?.Invoke(this);
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        /// <summary>Leaving the activity: it finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool Exported { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
    }

    /// <summary>What the system holds for the app: its folders, package, resources, services and receivers.</summary>
    internal static class DeviceState
    {
        /// <summary>MIVOVAN_DATA_DIR, else ~/.mivovan-android: like /data/data/&lt;package&gt; on a device.</summary>
        public static string DataFolder = DefaultDataFolder();

        public static string PackageName = "mivovan.droid";

        /// <summary>How the user holds the device.</summary>
        public static Orientation DeviceOrientation = Orientation.Portrait;

        /// <summary>Where Resources looks for the app's generated Resource class.</summary>
        public static System.Reflection.Assembly AppAssembly;

        /// <summary>Told when an activity finishes, so the host can end it.</summary>
        public static Action<Activity> ActivityFinished;

        public static readonly Resources Resources = new Resources();
        public static readonly AssetManager Assets = new AssetManager();
        public static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public static string FilesFolder => Folder("files");
        public static string CacheFolder => Folder("cache");
        public static string ExternalStorageFolder => Folder("sdcard");

        private static string Folder(string name)
        {
            var path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        internal static string DefaultDataFolder()
        {
            var dir = System.Environment.GetEnvironmentVariable("MIVOVAN_DATA_DIR");
            if (!string.IsNullOrEmpty(dir))
                return dir;
            var home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            return Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".mivovan-android");
        }

        /// <summary>Turns the screen: width and height swap.</summary>
        public static void Rotate(Orientation orientation)
        {
            var m = Resources.DisplayMetrics;
            (m.WidthPixels, m.HeightPixels) = (m.HeightPixels, m.WidthPixels);
            Resources.Configuration.Orientation = orientation;
        }

        public static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>
        {
            [Context.InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
            [Context.ConnectivityService] = new Android.Net.ConnectivityManager(),
            [Context.TelephonyService] = new Android.Telephony.TelephonyManager(),
            [Context.WifiService] = new Android.Net.Wifi.WifiManager(),
        };
    }
}
