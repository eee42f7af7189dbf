/*
 * Bridge object exposed to a WebView's JavaScript: each exported method receives a string from the
 * page and hands it to a replaceable callback field.
 */
using System;
using Android.Webkit;
using Java.Interop;
using Java.Lang;

namespace Mivovan.Droid.Services
{
    public class JsErrorHelper : Java.Lang.Object
    {
        /// <summary>
        /// Each callback defaults to a no-op lambda, so calls that arrive before a handler is
        /// assigned do nothing.
        /// </summary>
        public Action<string> Error = obj => { };
        [Export("error")]
        [JavascriptInterface]
        public void OnError(string payload)
        {
            Error?.Invoke(payload);
        }

        public Action<string> Bookmarks = obj => { };
        [Export("getBookmarks")]
        [JavascriptInterface]
        public void GetBookmarks(string bookmarks)
        {
            Bookmarks?.Invoke(bookmarks);
        }

        public Action<string> Notes = obj => { };
        [Export("getNotes")]
        [JavascriptInterface]
        public void GetNotes(string notes)
        {
            Notes?.Invoke(notes);
        }
    }
}
