/*
 * A WebView for the reader that replaces the text-selection action mode callback with its own
 * wrapper, so a chosen menu item can add a note for the selected text through JavaScript. Each
 * StartActionMode override stores the incoming callback in _originalCallback and passes a wrapper
 * to the base class instead. The wrappers send the destroy event, and for WebViewCallback2 also
 * the content rect, back to that stored callback. On a click on the
 * page__reader__context_menu_item_copy item they build a readingSystem.addNotesWithComment call
 * from the CFI that CfiHelper gives for the current section path and the page's selection, then
 * finish the mode on the main looper.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Java.Interop;
using Mivovan.Droid.Extentions;
using Mivovan.Forms.Core.Resources;
using System;
using System.Linq;
using Math = Android.Graphics.Rect;
using Object = Java.Lang.Object;

namespace Mivovan.Droid.Controls
{
    public class ReaderWebView : WebView
    {
        /// <summary>
        /// Holds only the most recent callback; each new action mode overwrites it, so only that
        /// callback receives the forwarded destroy and content rect calls.
        /// </summary>
        protected Android.Views.ActionMode.ICallback _originalCallback;
       
        /// <summary>
        /// Set while a WebViewCallback2 action mode is active and cleared again when that mode is
        /// destroyed.
        /// </summary>
        public bool HighlightMode { get; set; }

        public ReaderWebView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }

        public ReaderWebView(Context p0) : base(p0)
        {
        }

        private Xamarin.Forms.Element _element;
        public ReaderWebView(Context p0, Xamarin.Forms.Element element) : base(p0)
        {
            _element = element;
        }

        public override ActionMode StartActionMode(
            ActionMode.ICallback callback, [GeneratedEnum] ActionModeType type)
        {
            var wrapper = new WebViewCallback(this);
            _originalCallback = callback;
            
            // The requested type is ignored, so a primary action mode is always started.
            return base.StartActionMode(wrapper, ActionModeType.Primary);
        }

        public override ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            var wrapper = new WebViewCallback(this);
            _originalCallback = callback;

            return base.StartActionMode(wrapper);
        }

        public override ActionMode StartActionModeForChild(
            View originalView, ActionMode.ICallback callback, ActionModeType type)
        {
            // Only this overload uses WebViewCallback2, which also forwards OnGetContentRect and
            // toggles HighlightMode.
            var wrapper = new WebViewCallback2(this);
            _originalCallback = callback;
            
            return base.StartActionModeForChild(
                originalView, wrapper, type);
        }

        public override ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback)
        {
            var wrapper = new WebViewCallback(this);
            _originalCallback = callback;

            return base.StartActionModeForChild(originalView, wrapper);
        }

        /// <summary>
        /// Clearing the element and callback references drops the links to managed objects before
        /// the native view is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _element = null;
            _originalCallback = null;
            
            base.Dispose(disposing);
        }

        private class WebViewCallback : Object, ActionMode.ICallback
        {
            private ReaderWebView _xWalkReaderView;

            public WebViewCallback(ReaderWebView xWalkReaderView)
            {
                _xWalkReaderView = xWalkReaderView;
            }

            protected override void Dispose(bool disposing)
            {
                _xWalkReaderView = null;
                
                base.Dispose(disposing);
            }

            private static string GetPathAndQuery(string addres)
            {
                var uri = new Uri(addres, UriKind.Absolute);
                var indexDir
                    = uri.Segments.Length > 1 && uri.Segments.First() == "/" ? uri.Segments[1] : string.Empty;
                var currDir = uri.AbsolutePath.TrimStart('/').Replace(indexDir, string.Empty);
                if (string.IsNullOrWhiteSpace(currDir)) { return string.Empty; }
                if (currDir.Last() != '/') { currDir += "/"; }

                return currDir;
            }

            public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
            {
                var id = item.ItemId;
                string addres = _xWalkReaderView.Url;

                // With no loaded URL there is no section to resolve, so the click is declined.
                if (string.IsNullOrWhiteSpace(addres)) { return false; }

                string currenSection = GetPathAndQuery(addres);

                if (id == Mivovan.Droid.Resource.Id.page__reader__context_menu_item_copy)
                {
                    // Semicolons are removed from the CFI before it is inserted as the first
                    // argument, and getSelection()+'' passes the selected text as a string.
                    string topic =
                        "readingSystem.addNotesWithComment(" +
                        CfiHelper.Instance.getSelectedTextCFI(currenSection, 1).Replace(";", "") +
                       ",getSelection()+'');";

                    _xWalkReaderView.SafeEvaluateJavascript(topic);
                }
                
                // Finishing is posted to the main looper, so the mode ends after this click
                // handler has returned.
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() => mode.Finish());
                }

                return false;
            }

            /// <summary>
            /// Returning true lets the action mode start; the original callback is not consulted at
            /// creation.
            /// </summary>
            public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
                // Forwards the end of the mode so the original callback sees it too.
                _xWalkReaderView._originalCallback.OnDestroyActionMode(mode);
            }

            public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                // False tells the framework the menu was not changed and need not be refreshed.
                return false; // Nothing changed.
            }
        }

        private class WebViewCallback2 : ActionMode.Callback2
        {
            private ReaderWebView _xWalkReaderView;
            public WebViewCallback2(ReaderWebView xWalkReaderView)
            {
                _xWalkReaderView = xWalkReaderView;
            }

            public override bool OnActionItemClicked(ActionMode mode, IMenuItem item)
            {
                int id = item.ItemId;
                string addres = _xWalkReaderView.Url;

                if (string.IsNullOrWhiteSpace(addres)) { return false; }

                string currenSection = GetPathAndQuery(addres);

                if (id == Mivovan.Droid.Resource.Id.page__reader__context_menu_item_copy)
                {

                    var topic =
                        "readingSystem.addNotesWithComment(" +
                        CfiHelper.Instance.getSelectedTextCFI(currenSection, 1).Replace(";", "") +
                        ",getSelection()+'');";

                    _xWalkReaderView.SafeEvaluateJavascript(topic);
                }
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() => mode.Finish());
                }

                return false;
            }

            public override bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                // HighlightMode stays true for as long as this mode lives and is reset in
                // OnDestroyActionMode.
                _xWalkReaderView.HighlightMode = true;
                return true;
            }

            public override void OnDestroyActionMode(ActionMode mode)
            {
                _xWalkReaderView.HighlightMode = false;
                _xWalkReaderView._originalCallback.OnDestroyActionMode(mode);
            }

            public override bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                return false; // Nothing changed.
            }

            /// <summary>
            /// Lets the original callback place the floating toolbar; if that callback is not a
            /// Callback2, outRect stays as the framework provided it.
            /// </summary>
            public override void OnGetContentRect(ActionMode mode, View view, Math outRect)
            {
                (_xWalkReaderView._originalCallback as ActionMode.Callback2)?.OnGetContentRect(mode, view, outRect);
            }
            
            protected override void Dispose(bool disposing)
            {
                _xWalkReaderView = null;
                base.Dispose(disposing);
            }            
            
            /// <summary>
            /// Same path logic as WebViewCallback.GetPathAndQuery, repeated because each nested
            /// class uses its own private copy.
            /// </summary>
            private static string GetPathAndQuery(string addres)
            {
                var uri = new Uri(addres, UriKind.Absolute);
                var indexDir
                    = uri.Segments.Length > 1 && uri.Segments.First() == "/" ? uri.Segments[1] : string.Empty;
                var currDir = uri.AbsolutePath.TrimStart('/').Replace(indexDir, string.Empty);
                if (string.IsNullOrWhiteSpace(currDir)) { return string.Empty; }
                if (currDir.Last() != '/') { currDir += "/"; }

                return currDir;
            }
        }
    }
}
