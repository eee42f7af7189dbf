// Stand-in for Android.Util (Mono.Android): Log writes logcat-style lines to the console's error
// stream (stdout is left to the launcher's screen); DisplayMetrics describes the screen.
using System;

namespace Android.Util
{
    public static class Log
    {
        private static readonly object s_lock = new object();

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        private static int Write(char priority, string tag, string msg)
        {
            var line = $"{priority}/{tag}: {msg}";
            lock (s_lock)
                Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
    }
}
