// Stand-in for Android.OS (Mono.Android): the main thread's Looper and message queue, Handler,
// Message, Bundle, Build.VERSION, Environment and the binder/parcel marker interfaces. The queue is a
// real one: posted work runs in time order on the thread that loops it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Java.Lang;

namespace Android.OS
{
    public interface IBinder { }

    public interface IParcelable { }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        KitkatWatch = 20,
        Q = 29,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;
    }

    public static class Environment
    {
        /// <summary>The device's shared storage: a folder in the device's data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.App.DeviceState.ExternalStorageFolder);

        public static string ExternalStorageState => "mounted";
    }

    internal static class SystemClock
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static long UptimeMillis() => s_clock.ElapsedMilliseconds;
    }

    public sealed class Message : Java.Lang.Object
    {
        internal IRunnable Callback;
        internal Handler Target;
        internal long When;

        internal static Message Obtain(Handler target, IRunnable callback) => new Message { Target = target, Callback = callback };

        /// <summary>A copy of orig (its target and callback), not queued yet.</summary>
        public static Message Obtain(Message orig) => new Message { Target = orig.Target, Callback = orig.Callback };
    }

    /// <summary>Time-ordered queue of one Looper; equal times keep posting order.</summary>
    internal sealed class MessageQueue
    {
        private readonly LinkedList<Message> _messages = new LinkedList<Message>();
        private bool _quitting;

        public bool Enqueue(Message msg, long when)
        {
            lock (_messages)
            {
                if (_quitting)
                    return false;
                msg.When = when;
                var node = _messages.First;
                if (when == 0)
                {
                    // Front of queue: before everything else.
                    _messages.AddFirst(msg);
                }
                else
                {
                    while (node != null && node.Value.When <= when)
                        node = node.Next;
                    if (node == null) _messages.AddLast(msg); else _messages.AddBefore(node, msg);
                }
                Monitor.PulseAll(_messages);
                return true;
            }
        }

        public void Remove(Handler target, IRunnable callback)
        {
            lock (_messages)
            {
                var node = _messages.First;
                while (node != null)
                {
                    var next = node.Next;
                    if (node.Value.Target == target && node.Value.Callback == callback)
                        _messages.Remove(node);
                    node = next;
                }
            }
        }

        /// <summary>Blocks until a message is due; null once the queue quits.</summary>
        public Message Next()
        {
            lock (_messages)
            {
                while (true)
                {
                    if (_quitting)
                        return null;
                    var now = SystemClock.UptimeMillis();
                    var first = _messages.First;
                    if (first != null && first.Value.When <= now)
                    {
                        _messages.RemoveFirst();
                        return first.Value;
                    }
                    var wait = first == null ? Timeout.Infinite : (int)System.Math.Min(int.MaxValue, first.Value.When - now);
                    Monitor.Wait(_messages, wait);
                }
            }
        }

        public void Quit()
        {
            lock (_messages)
            {
                _quitting = true;
                _messages.Clear();
                Monitor.PulseAll(_messages);
            }
        }

        public void Reopen()
        {
            lock (_messages)
                _quitting = false;
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] private static Looper t_looper;
        private static Looper s_mainLooper;

        internal readonly MessageQueue Queue = new MessageQueue();

        private Looper() { }

        public static Looper MainLooper => s_mainLooper;

        public static Looper MyLooper() => t_looper;

        /// <summary>
        /// Makes this thread's looper the main one; awaits on it continue on it, as in Xamarin.Android.
        /// A process has one main looper: an app started again in the same process (as tests do)
        /// loops the same one, so handlers the app keeps in static fields still reach it.
        /// </summary>
        internal static void PrepareMainLooper()
        {
            if (t_looper != null)
                throw new InvalidOperationException("Only one Looper may be created per thread");
            s_mainLooper?.Queue.Reopen();
            t_looper = s_mainLooper = s_mainLooper ?? new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(t_looper));
        }

        /// <summary>Runs this thread's queue until Quit. An exception thrown by a message ends the loop (the app crashes).</summary>
        internal static void Loop()
        {
            var me = t_looper ?? throw new InvalidOperationException("No Looper; Looper.prepare() wasn't called on this thread.");
            while (true)
            {
                var msg = me.Queue.Next();
                if (msg == null)
                    return;
                msg.Target.DispatchMessage(msg);
            }
        }

        internal void Quit() => Queue.Quit();
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public bool Post(Action action) => SendMessageDelayed(Message.Obtain(this, new Runnable(action)), 0);

        public bool PostDelayed(IRunnable r, long delayMillis) => SendMessageDelayed(Message.Obtain(this, r), delayMillis);

        public void RemoveCallbacks(IRunnable r) => _looper.Queue.Remove(this, r);

        public bool SendMessageAtFrontOfQueue(Message msg)
        {
            msg.Target = this;
            return _looper.Queue.Enqueue(msg, 0);
        }

        public virtual bool SendMessageAtTime(Message msg, long uptimeMillis)
        {
            msg.Target = this;
            return _looper.Queue.Enqueue(msg, System.Math.Max(1, uptimeMillis));
        }

        private bool SendMessageDelayed(Message msg, long delayMillis) =>
            SendMessageAtTime(msg, SystemClock.UptimeMillis() + System.Math.Max(0, delayMillis));

        internal void DispatchMessage(Message msg) => msg.Callback?.Run();
    }

    /// <summary>Posts continuations to the main looper (Xamarin.Android installs one on the main thread).</summary>
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper) { _looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => new Handler(_looper).Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MyLooper() == _looper)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            System.Exception error = null;
            new Handler(_looper).Post(() =>
            {
                try { d(state); }
                catch (System.Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
