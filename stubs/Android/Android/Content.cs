// Stand-in for Android.Content (Mono.Android): Context and its wrapper, Intent, IntentFilter and
// BroadcastReceiver. System services, resources and folders come from the stand-in device state.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";

        public Context ApplicationContext => Application.Context;

        public AssetManager Assets => DeviceState.Assets;

        public Resources Resources => DeviceState.Resources;

        public string PackageName => DeviceState.PackageName;

        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();

        /// <summary>The app's private files folder.</summary>
        public Java.IO.File FilesDir => new Java.IO.File(DeviceState.FilesFolder);

        internal Java.IO.File CacheDir => new Java.IO.File(DeviceState.CacheFolder);

        /// <summary>The named system service, or null for a name the device doesn't offer.</summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name != null && DeviceState.SystemServices.TryGetValue(name, out var service) ? service : null;

        /// <summary>Starts the app service whose filter takes the intent; the app declares none, so nothing starts (null).</summary>
        public Java.Lang.Object StartService(Intent service) => null;

        /// <summary>Starts the activity the intent names; the system's own screens aren't modelled, so it is logged.</summary>
        public void StartActivity(Intent intent) => Android.Util.Log.Info("ActivityManager", "START " + intent.Action);

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (DeviceState.Receivers)
                DeviceState.Receivers.Add((receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (DeviceState.Receivers)
            {
                if (DeviceState.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
        public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";

        private readonly Dictionary<string, Android.OS.IParcelable> _extras = new Dictionary<string, Android.OS.IParcelable>();

        public Intent(string action) { Action = action; }

        public string Action { get; set; }

        public string Package { get; private set; }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Android.OS.IParcelable GetParcelableExtra(string name) =>
            _extras.TryGetValue(name, out var value) ? value : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }

        internal string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
    }
}
