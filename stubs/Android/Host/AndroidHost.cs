// Stand-in for Android starting an app (the system's ActivityThread): it makes the main thread with
// its looper, creates the activity there and takes it through its life (OnCreate, OnStart, OnResume;
// OnPause, OnStop, OnDestroy when it finishes), and passes the user's input on: the back button, a
// finger on what the screen shows, the keyboard into a text field, a link or a script line inside a
// web page, the device turned. The looper runs until the activity has finished; an exception thrown
// on the main thread ends the app, as a crash would. Used by the launcher and by tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Util;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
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
            DeviceState.DeviceOrientation = global::Android.Content.Res.Orientation.Portrait;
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
        public void Back() => Post(() => Activity.OnBackPressed());

        /// <summary>
        /// Runs the user's input on the main thread and returns once it has run. An exception it
        /// causes crashes the app, as on a device.
        /// </summary>
        private void Post(Action input)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (IsFinished || !new Handler(_looper).Post(() =>
            {
                try { input(); }
                finally { done.TrySetResult(true); }
            }))
            {
                throw new InvalidOperationException("The app has ended.");
            }
            Task.WaitAny(done.Task, _ended.Task);
        }

        /// <summary>
        /// Waits until what the screen shows has settled: the same for two and a half seconds (a
        /// loading spinner keeps turning, so the app need not go idle; Mivovan.Droid's grid holds its cells
        /// back for two seconds after its layout changes), at most timeoutMs.
        /// </summary>
        public void Settle(int timeoutMs = 15000)
        {
            var deadline = System.Environment.TickCount64 + timeoutMs;
            string screen = null;
            var sameSince = System.Environment.TickCount64;
            while (!IsFinished && System.Environment.TickCount64 < deadline)
            {
                string now;
                try { now = Screen(); }
                catch (InvalidOperationException) { return; }
                if (now != screen)
                {
                    screen = now;
                    sameSince = System.Environment.TickCount64;
                }
                else if (System.Environment.TickCount64 - sameSince >= 2500)
                {
                    return;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A finger on the element that shows the text (an exact match first, else one that
        /// contains it; of several, the one on top, printed last; "N:TEXT" takes the Nth): it
        /// reaches the first that takes a tap, from that element up (in a grid, a sibling in the
        /// same cell lies beneath it): a button, a tap gesture, a switch, a check box or a touch
        /// effect. Returns false when nothing there takes it.
        /// </summary>
        public bool Tap(string text)
        {
            var tap = Invoke(() =>
            {
                for (var element = Shown(text, null); element != null; element = element.Parent)
                {
                    var action = TapAction(element);
                    // A sibling laid over this one in the same cell of a grid: the touch goes on to it.
                    if (action == null && element.Parent is Grid grid && element is View view)
                    {
                        action = grid.Children.Take(grid.Children.IndexOf(view)).Reverse()
                            .Where(c => c.IsVisible && Grid.GetRow(c) == Grid.GetRow(view) && Grid.GetColumn(c) == Grid.GetColumn(view))
                            .Select(TapAction).FirstOrDefault(a => a != null);
                    }
                    if (action != null)
                        return action;
                }
                return null;
            });
            if (tap != null)
                Post(tap);
            return tap != null;
        }

        /// <summary>What a tap on the element itself does, or null when it takes none.</summary>
        private static Action TapAction(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && v.InputTransparent)
                    return null;
            }
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == 1).ToList();
            var touch = ScreenPrinter.AttachedEffect(element);
            if (element is VisualElement visual && !visual.IsEnabled && (taps?.Count > 0 || touch != null || element is Button || element is Switch || element is CheckBox))
                return () => { };
            switch (element)
            {
                case Button button:
                    return () =>
                    {
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                    };
                case Switch toggle:
                    return () => toggle.IsToggled = !toggle.IsToggled;
                case CheckBox box:
                    return () => box.IsChecked = !box.IsChecked;
            }
            if (taps?.Count > 0)
                return () => taps.ForEach(t => t.SendTapped((View)element));
            if (touch != null)
            {
                // A finger down and up in the middle of the view the touch effect listens on.
                var view = touch.Control ?? touch.Container;
                return () =>
                {
                    view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, view.Width / 2f, view.Height / 2f));
                    view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, view.Width / 2f, view.Height / 2f));
                };
            }
            return null;
        }

        /// <summary>
        /// The keyboard: the text field whose placeholder or text is the label, or else the first
        /// that follows the line showing the label, gets the value, then the enter key.
        /// </summary>
        public void Type(string label, string value)
        {
            var field = Invoke(() =>
            {
                var lines = ScreenPrinter.Lines(CurrentPage);
                var fields = lines.Where(l => l.Element is InputView).ToList();
                var named = fields.FirstOrDefault(l => l.Texts.Contains(label));
                if (named != null)
                    return (InputView)named.Element;
                var line = lines.IndexOf(lines.Single(l => l.Element == Shown(label, lines)));
                return (InputView)(lines.Skip(line + 1).FirstOrDefault(l => l.Element is InputView)?.Element
                    ?? throw new ArgumentException("No text field follows \"" + label + "\"."));
            });
            Post(() =>
            {
                ((IElementController)field).SetValueFromRenderer(InputView.TextProperty, value);
                (field as Entry)?.SendCompleted();
                (field as Editor)?.SendCompleted();
            });
        }

        /// <summary>
        /// A link inside the page of the web view on screen: the native web view asks its client
        /// whether the app takes the link, else it loads the link in place.
        /// </summary>
        public void Open(string url)
        {
            var web = WebViewOnScreen();
            Post(() => web.FollowLink(url));
        }

        /// <summary>A script line of the page of the web view on screen.</summary>
        public void Script(string text)
        {
            var web = WebViewOnScreen();
            Post(() => web.EvaluateJavascript(text, null));
        }

        private global::Android.Webkit.WebView WebViewOnScreen() =>
            Invoke(() => ScreenPrinter.NativeWebView(ScreenPrinter.Lines(CurrentPage).LastOrDefault(l => l.Element is WebView)?.Element)
                ?? throw new ArgumentException("No web view on screen."));

        /// <summary>The device turned: the screen follows unless the app holds it in one orientation.</summary>
        public void Rotate(global::Android.Content.Res.Orientation orientation)
        {
            DeviceState.DeviceOrientation = orientation;
            Post(() => Activity.ApplyOrientation());
        }

        /// <summary>The element on screen that shows the text (see Tap).</summary>
        private Element Shown(string text, List<ScreenPrinter.Line> lines)
        {
            lines = lines ?? ScreenPrinter.Lines(CurrentPage);
            var colon = text.IndexOf(':');
            var nth = colon > 0 && int.TryParse(text.Substring(0, colon), out var n) && n > 0 ? n : 0;
            if (nth > 0)
                text = text.Substring(colon + 1);
            var shown = lines.Where(l => l.Texts.Contains(text)).ToList();
            if (shown.Count == 0)
                shown = lines.Where(l => l.Texts.Any(t => t.Contains(text))).ToList();
            if (shown.Count == 0 || nth > shown.Count)
                throw new ArgumentException("Nothing on screen shows \"" + text + "\"" + (nth > 0 ? " " + nth + " times." : "."));
            return shown[nth > 0 ? nth - 1 : shown.Count - 1].Element;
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
