// Stand-in for Android starting an app (the system's ActivityThread): it makes the main thread with
// its looper, creates the activity there and takes it through its life (OnCreate, OnStart, OnResume;
// OnPause, OnStop, OnDestroy when it finishes), and passes the back button on. The looper runs until
// the activity has finished; an exception thrown on the main thread ends the app, as a crash would.
// Used by the launcher and by tests.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Mivovan.Stubs.Android
{
    public sealed class AndroidHost : IDisposable
    {
        private readonly Func<Activity> _createActivity;
        private readonly Thread _mainThread;
        private readonly TaskCompletionSource<bool> _started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> _ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private Looper _looper;
        private bool _resumed;

        private AndroidHost(Func<Activity> createActivity)
        {
            _createActivity = createActivity;
            _mainThread = new Thread(Main) { Name = "main", IsBackground = true };
        }

        /// <summary>The app's activity.</summary>
        public Activity Activity { get; private set; }

        /// <summary>What ended the app, if it crashed.</summary>
        public Exception Crash { get; private set; }

        /// <summary>True once the activity has finished (or the app crashed) and the loop has ended.</summary>
        public bool IsFinished => _ended.Task.IsCompleted;

        /// <summary>
        /// Starts the app with TActivity as its first activity and returns once the activity is
        /// resumed (its first page is shown). dataFolder is the app's data folder (default:
        /// MIVOVAN_DATA_DIR, else ~/.mivovan-android). A crash during start is thrown here.
        /// </summary>
        public static AndroidHost Launch<TActivity>(string dataFolder = null, string packageName = null) where TActivity : Activity, new()
        {
            DeviceState.DataFolder = dataFolder ?? DeviceState.DefaultDataFolder();
            // A new start finds the device upright.
            if (DeviceState.Resources.Configuration.Orientation != global::Android.Content.Res.Orientation.Portrait)
                DeviceState.Rotate(global::Android.Content.Res.Orientation.Portrait);
            DeviceState.AppAssembly = typeof(TActivity).Assembly;
            DeviceState.PackageName = packageName ?? typeof(TActivity).Namespace?.ToLowerInvariant() ?? "app";
            var host = new AndroidHost(() => new TActivity());
            host._mainThread.Start();
            host._started.Task.GetAwaiter().GetResult();
            return host;
        }

        private void Main()
        {
            Looper.PrepareMainLooper();
            _looper = Looper.MyLooper();
            DeviceState.ActivityFinished = activity => new Handler(_looper).Post(() => End(activity));
            new Handler(_looper).Post(() =>
            {
                Activity = _createActivity();
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
                _resumed = true;
                _started.TrySetResult(true);
            });
            try
            {
                Looper.Loop();
            }
            catch (Exception ex)
            {
                Crash = ex;
                Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + ex);
                _started.TrySetException(ex);
            }
            finally
            {
                _started.TrySetResult(false);
                _ended.TrySetResult(true);
            }
        }

        /// <summary>The finished activity leaves: paused, stopped, destroyed; then the app has nothing left to run.</summary>
        private void End(Activity activity)
        {
            if (_resumed)
            {
                _resumed = false;
                activity.PerformPause();
            }
            activity.PerformStop();
            activity.PerformDestroy();
            _looper.Quit();
        }

        /// <summary>Runs the function on the main thread and gives its result (or throws its exception).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (Looper.MyLooper() == _looper)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (IsFinished || !new Handler(_looper).Post(() =>
            {
                try { done.TrySetResult(func()); }
                catch (Exception ex) { done.TrySetException(ex); }
            }))
            {
                throw new InvalidOperationException("The app has ended.");
            }
            Task.WaitAny(done.Task, _ended.Task);
            if (!done.Task.IsCompleted)
                throw new InvalidOperationException("The app ended before the call ran.", Crash);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until the main thread (its queue up to settleMs ahead, animations) and the thread
        /// pool have had nothing to do for settleMs (or the app ended, or timeoutMs passed).
        /// Returns false on timeout.
        /// </summary>
        public bool WaitForIdle(int settleMs = 300, int timeoutMs = 30000)
        {
            var deadline = System.Environment.TickCount64 + timeoutMs;
            var idleSince = System.Environment.TickCount64;
            while (!IsFinished)
            {
                var now = System.Environment.TickCount64;
                if (_looper.Queue.HasWorkWithin(settleMs) || AndroidTicker.IsRunning || ThreadPoolBusy())
                    idleSince = now;
                else if (now - idleSince >= settleMs)
                    return true;
                if (now > deadline)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        private static bool ThreadPoolBusy()
        {
            ThreadPool.GetAvailableThreads(out var available, out _);
            ThreadPool.GetMaxThreads(out var max, out _);
            var busy = max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
            return busy > 0 || ThreadPool.PendingWorkItemCount > 0;
        }

        /// <summary>The page on screen: the top modal page, else the shown main page.</summary>
        public Page CurrentPage => Invoke(() =>
        {
            var page = (Activity as FormsAppCompatActivity)?.ShownPage ?? Xamarin.Forms.Application.Current?.MainPage;
            var modals = page?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : page;
        });

        /// <summary>The screen as text: the page and the texts of its visible elements.</summary>
        public string Screen() => Invoke(() => ScreenPrinter.Print(CurrentPage));

        /// <summary>The back button. An exception it causes crashes the app, as on a device.</summary>
        public void Back()
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (IsFinished || !new Handler(_looper).Post(() =>
            {
                try { Activity.OnBackPressed(); }
                finally { done.TrySetResult(true); }
            }))
            {
                throw new InvalidOperationException("The app has ended.");
            }
            Task.WaitAny(done.Task, _ended.Task);
        }

        /// <summary>Closes the app (its activity finishes) and waits for the end.</summary>
        public void Quit()
        {
            if (!IsFinished)
            {
                try { Invoke(() => Activity.Finish()); }
                catch (InvalidOperationException) { }
            }
            _ended.Task.Wait(TimeSpan.FromSeconds(30));
        }

        public void Dispose() => Quit();
    }
}
