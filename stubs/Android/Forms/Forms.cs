// Stand-in for the Xamarin.Forms Android platform's start-up (Xamarin.Forms.Platform.Android.dll:
// Forms.Init, ExportRendererAttribute and the platform services it installs). Forms.Init makes
// Xamarin.Forms run on the stand-in device: Android as the runtime platform, main-thread work and
// timers on the main looper, a ticker for animations, the phone idiom, the screen's metrics and the
// system styles. Nothing is rendered.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using ALooper = global::Android.OS.Looper;
using AHandler = global::Android.OS.Handler;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static bool s_renderersRegistered;

        public static bool IsInitialized { get; private set; }

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            // The idiom is always Phone here, while Android's Forms.Init picks Tablet when the
            // screen's smallest width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices(activity);
            // Animations tick on this start's main looper (a ticker left from an earlier start in the
            // process would wait on a looper that has quit).
            Ticker.SetDefault(null);
            Device.Info = new AndroidDeviceInfo(activity.Resources);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            if (!s_renderersRegistered)
            {
                // Picks up the app's [assembly: ExportRenderer] lines, as on Android, and its
                // [assembly: ExportEffect] lines under its ResolutionGroupName.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                s_renderersRegistered = true;
            }
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient s_http = new HttpClient();
        private readonly global::Android.Content.Context _context;

        public AndroidPlatformServices(global::Android.Content.Context context) { _context = context; }

        public string RuntimePlatform => Device.Android;

        public bool IsInvokeRequired => ALooper.MyLooper() != ALooper.MainLooper;

        /// <summary>
        /// Always Light in this stub, while Android reports the theme from the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            var main = ALooper.MainLooper;
            // With no main looper the action runs at once on the calling thread, which cannot
            // happen on a device, where the main looper always exists.
            if (main == null)
                action();
            else
                new AHandler(main).Post(action);
        }

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Text sizes in scaled pixels, the Android values.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>The device's named system colours aren't modelled: none is known.</summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppFilesStore(_context.FilesDir.AbsolutePath);

        /// <summary>Android would hand the URI to a browser; here it is logged.</summary>
        public void OpenUriAction(Uri uri) => global::Android.Util.Log.Info("OpenUri", uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new AHandler(ALooper.MainLooper);
            Java.Lang.Runnable tick = null;
            tick = new Java.Lang.Runnable(() =>
            {
                if (callback())
                    handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
            });
            handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => (_context as global::Android.App.Activity)?.Finish();

        /// <summary>Nothing is drawn: a text's size is estimated from its length and font size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view.GetType().GetProperty("Text")?.GetValue(view) as string;
            if (text == null)
                return new SizeRequest(new Size(40, 40));
            var fontSize = view is IFontElement font && font.FontSize > 0 ? font.FontSize : 14;
            var charWidth = fontSize * 0.55;
            var width = Math.Max(charWidth, text.Length * charWidth);
            var lines = 1;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = (int)Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            var padding = view is Label ? 0 : 24;
            return new SizeRequest(new Size(width + padding, lines * fontSize * 1.2 + padding));
        }
    }

    /// <summary>Signals animations from the main looper every 16 ms while enabled.</summary>
    internal sealed class AndroidTicker : Ticker
    {
        private Timer _timer;
        private int _pending;

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            // Ticks come from a thread-pool timer posted to the main looper, not from Android's
            // display frames; while one posted tick is still waiting, later ticks are dropped.
            _timer = new Timer(_ =>
            {
                var main = ALooper.MainLooper;
                if (main == null || Interlocked.Exchange(ref _pending, 1) == 1)
                    return;
                new AHandler(main).Post(() =>
                {
                    Interlocked.Exchange(ref _pending, 0);
                    SendSignals();
                });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly global::Android.Content.Res.Resources _resources;

        public AndroidDeviceInfo(global::Android.Content.Res.Resources resources)
        {
            _resources = resources;
            // Orientation stays Portrait in this stub, while Android follows the device's
            // configuration.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize =>
            new Size(_resources.DisplayMetrics.WidthPixels, _resources.DisplayMetrics.HeightPixels);

        public override Size ScaledScreenSize =>
            new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => _resources.DisplayMetrics.Density;
    }

    /// <summary>The system text styles (Device.Styles) in Android's sizes.</summary>
    internal sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(16),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }
    }

    /// <summary>Forms' isolated store (its image cache): a folder in the app's files folder.</summary>
    internal sealed class AppFilesStore : IIsolatedStorageFile
    {
        private readonly string _root;

        public AppFilesStore(string filesFolder) { _root = Path.Combine(filesFolder, ".forms"); }

        private string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
