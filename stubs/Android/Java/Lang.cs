// Stand-in for the Java.Lang binding of Mono.Android (java.lang.Object, Class, String, Runnable,
// CharSequence, Runtime.Exec): plain managed objects, there is no Java VM here. The only program
// Runtime.Exec runs is "logcat -d", answered from Android.Util.Log's buffer.
using System;
using System.IO;
using System.Text;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence
    {
        string ToString();
    }

    public interface IRunnable
    {
        void Run();
    }

    /// <summary>Base of every bound Java type; Dispose only drops the (absent) Java peer.</summary>
    public class Object : IDisposable
    {
        // Set for objects made from a primitive (an Integer, e.g. a resource id).
        internal object Value { get; private set; }

        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        public Class Class => new Class(GetType());

        internal bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        public override string ToString() => Value?.ToString() ?? base.ToString();

        public static implicit operator Object(int value) => new Object { Value = value };
    }

    public sealed class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type) { _type = type; }

        public string Name => _type.FullName;
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) { _value = value ?? ""; }

        public bool IsEmpty => _value.Length == 0;

        public override string ToString() => _value;
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action action) { _action = action; }

        public virtual void Run() => _action?.Invoke();
    }

    public sealed class Runtime : Object
    {
        private static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime() => s_runtime;

        public Process Exec(string command)
        {
            if (command.Trim() != "logcat -d")
                throw new IOException("Cannot run program \"" + command + "\"");
            return new Process(Encoding.UTF8.GetBytes(Android.Util.Log.Dump()));
        }
    }

    public class Process : Object
    {
        internal Process(byte[] output) { InputStream = new MemoryStream(output, false); }

        /// <summary>The program's standard output.</summary>
        public Stream InputStream { get; }
    }
}
