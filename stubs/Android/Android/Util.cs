// Stand-in for Android.Util (Mono.Android): Log writes logcat-style lines to the console's error
// stream (stdout is left to the launcher's screen) and keeps them, as logcat's buffer does, for
// "logcat -d" (Java.Lang.Runtime.Exec); DisplayMetrics describes the screen.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public static class Log
    {
        private static readonly object s_lock = new object();
        private static readonly List<string> s_buffer = new List<string>();

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        private static int Write(char priority, string tag, string msg)
        {
            var line = $"{priority}/{tag}: {msg}";
            lock (s_lock)
            {
                Console.Error.WriteLine(line);
                s_buffer.Add($"{DateTime.Now:MM-dd HH:mm:ss.fff} {line}");
            }
            return line.Length;
        }

        /// <summary>The buffer's lines so far, as "logcat -d" prints them.</summary>
        internal static string Dump()
        {
            lock (s_lock)
                return string.Join("\n", s_buffer) + "\n";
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
