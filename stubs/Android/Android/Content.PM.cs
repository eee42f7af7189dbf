// Stand-in for Android.Content.PM (Mono.Android): the manifest enums an activity declares and the
// app's ApplicationInfo (a release build: no flags set).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    [Flags]
    public enum ApplicationInfoFlags
    {
        Debuggable = 0x2,
    }

    public class ApplicationInfo
    {
        public ApplicationInfoFlags Flags { get; set; }
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
    }
}
