// Stand-in for the Glide 3 image loader binding (Com.Bumptech.Glide): a request builder that
// downloads a URL into the app's cache folder (DownloadOnly(...).Get() blocks until it's there) and
// gives an ImageView its placeholder, then the loaded file or app resource. Nothing is decoded or drawn.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;

namespace Com.Bumptech.Glide
{
    public enum Priority
    {
        Immediate = 0,
        High = 1,
        Normal = 2,
        Low = 3,
    }

    public static class Glide
    {
        public static RequestManager With(Context context) => new RequestManager(context);
    }

    public class RequestManager : Java.Lang.Object
    {
        private readonly Context _context;

        internal RequestManager(Context context) { _context = context; }

        public DrawableTypeRequest Load(string url) => new DrawableTypeRequest(_context, url, 0);

        /// <summary>A resource id (an Integer) or anything else whose text is a URL.</summary>
        public DrawableTypeRequest Load(Java.Lang.Object model) =>
            model?.Value is int id ? new DrawableTypeRequest(_context, null, id) : new DrawableTypeRequest(_context, model?.ToString(), 0);
    }

    public interface IFutureTarget
    {
        Java.Lang.Object Get();
    }

    public class DrawableTypeRequest : Java.Lang.Object
    {
        private static readonly HttpClient s_http = new HttpClient();
        private readonly Context _context;
        private readonly string _url;
        private readonly int _resourceId;
        private Drawable _placeholder;

        internal DrawableTypeRequest(Context context, string url, int resourceId)
        {
            _context = context;
            _url = url;
            _resourceId = resourceId;
        }

        public DrawableTypeRequest Placeholder(Drawable drawable)
        {
            _placeholder = drawable;
            return this;
        }

        /// <summary>The target size in pixels; no image is scaled here.</summary>
        public DrawableTypeRequest Override(int width, int height) => this;

        public DrawableTypeRequest Priority(Com.Bumptech.Glide.Priority priority) => this;

        public DrawableTypeRequest DontAnimate() => this;

        /// <summary>Shows the placeholder, then the image once loaded (on the main looper).</summary>
        public void Into(ImageView view)
        {
            if (_resourceId != 0)
            {
                view.SetImageResource(_resourceId);
                return;
            }
            view.Drawable = _placeholder;
            if (string.IsNullOrEmpty(_url))
                return;
            var main = Looper.MainLooper;
            Task.Run(() =>
            {
                try
                {
                    var path = Download();
                    if (main != null)
                        new Handler(main).Post(() => view.Drawable = new FileDrawable(path));
                }
                catch (Exception)
                {
                    // A failed load leaves the placeholder, as Glide does.
                }
            });
        }

        public IFutureTarget DownloadOnly(int width, int height) => new FileTarget(this);

        /// <summary>The cached file of the URL, downloaded first if it isn't there yet.</summary>
        private string Download()
        {
            var folder = Path.Combine(_context.CacheDir.AbsolutePath, "glide");
            Directory.CreateDirectory(folder);
            using var sha = SHA256.Create();
            var path = Path.Combine(folder, Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(_url))));
            if (File.Exists(path))
                return path;
            var bytes = s_http.GetByteArrayAsync(_url).GetAwaiter().GetResult();
            File.WriteAllBytes(path + ".part", bytes);
            File.Move(path + ".part", path, true);
            return path;
        }

        private sealed class FileTarget : IFutureTarget
        {
            private readonly DrawableTypeRequest _request;

            public FileTarget(DrawableTypeRequest request) { _request = request; }

            /// <summary>Blocks until the file is downloaded; gives the cached file.</summary>
            public Java.Lang.Object Get() => new Java.IO.File(_request.Download());
        }
    }
}
