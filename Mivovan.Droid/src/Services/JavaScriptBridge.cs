/*
 * Exposes methods that JavaScript in a WebView can call by their exported names. Some callbacks
 * forward messages onto the event bus, such as bookmarks, notes and window close. Others inject
 * scripts back into the same view through SafeEvaluateJavascript, which posts them to the main
 * thread. The constructor picks the view and resolves its services from the Autofac container, and
 * Dispose clears those references. Scripts queued in PostScripts and PaperPageScript run once,
 * when the page calls postScript, after which the control is told that navigation finished.
 */
using Android.Webkit;
using Java.Interop;
using Mivovan.Forms.Core.Resources;
using System.Runtime.CompilerServices;
using System.IO;
using Xamarin.Forms;
using Mivovan.Core.Services.Reader;
using Android.OS;
using Autofac;
using Mivovan.Core.Services;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.ViewModels.EventBus.Messages;
using static Mivovan.Core.Services.Reader.IReaderCore;
using Mivovan.ViewModels.EventBus;
using Java.Lang;
using System;
using Mivovan.Droid.Extentions;
using Mivovan.Droid.Controls;

namespace Mivovan.Droid.Services
{
    public partial class JavaScriptBridge : Java.Lang.Object
    {
        /// <summary>
        /// Turns asset script streams into injectable JavaScript. The constructor copies its
        /// IsjQuery value.
        /// </summary>
        public JsInjector _injector { get; set; } = new JsInjector();
        private Android.Webkit.WebView _xwalkView;
        private IEventBusManager _busManager;
        private IReaderCore _readerCore;
        private WebViewControl _element;
        private IThreadService _threadService;
        private ScreenMode _screenMode;
        /// <summary>
        /// Set by callers before a page loads. It runs and is cleared on the next postScript call.
        /// </summary>
        public string PostScripts { get; set; } = "";
        public string NotesPostScript { get; set; } = "";

        /// <summary>
        /// Constructor the Android runtime uses to wrap an existing Java peer. Only the field
        /// initializers run here, so the view and the services stay null.
        /// </summary>
        public JavaScriptBridge(IntPtr ptr, Android.Runtime.JniHandleOwnership handle) : base(ptr, handle)
        {

        }

        /// <summary>
        /// Binds a click on each span that has an id, so it calls onNoteClick with that id. The
        /// script relies on jQuery being present in the page.
        /// </summary>
        private string addClickForNotes = "$('span[id]').on('click', function() { readingSystem.onNoteClick( $(this).attr('id'));});";

        public JavaScriptBridge(WebViewControl element, Android.Webkit.WebView view)
        {
            _element = element;
            var v = view;
            // Readium and interactive controls must be hosted in a ReaderWebView. If any other
            // WebView is passed in, the cast throws InvalidCastException.
            if (_element.InjectReadium || _element.IsInteractive)
            {
                _xwalkView = (ReaderWebView)v;
            }else
            {
                _xwalkView = v;
            }
            // The DI container must already be built when the bridge is created, because Resolve
            // runs here.
            _busManager = Mivovan.Forms.Core.DIContainer.AppContainer.Container.Resolve<IEventBusManager>();
            _readerCore = Mivovan.Forms.Core.DIContainer.AppContainer.Container.Resolve<IReaderCore>();
            _threadService = Mivovan.Forms.Core.DIContainer.AppContainer.Container.Resolve<IThreadService>();
            IsjQuery = _injector.IsjQuery;
        }
        public string IsjQuery { get; set; }

        protected override void Dispose(bool disposing)
        {
            _injector = null;
            _xwalkView = null;
            _busManager = null;
            _readerCore = null;
            _threadService = null;
            _element = null;
            // Clearing the references first means later calls through the null-conditional view do
            // nothing.
            base.Dispose(disposing);
        }
        [JavascriptInterface]
        [Export("injectReadium")]
        public void InjectReadium()
        {
            // Opens readium.js from the APK assets on every call, then injects the injector's
            // wrapped result.
            EvaluateJavascriptOnMainThread(_injector.InjectReadium(ReadFileAsStream("readium.js")));
        }

        [JavascriptInterface]
        [Export("injectReadiumResize")]
        public void InjectReadiumResize()
        {
            const int versionL = 21;
            // API level 21 is Android 5.0. Only older systems get the resize re-initialisation
            // script.
            if ((int)Build.VERSION.SdkInt < versionL)
            {
                EvaluateJavascriptOnMainThread(_injector.InjectJs(ReadFileAsStream("reInitReadiumResize.js")));                
            }
        }

        [JavascriptInterface]
        [Export("postScript")]
        public void PostScript()
        {            
            // Each queued script is cleared after posting, so a repeated postScript call does not
            // run it again.
            if (!string.IsNullOrEmpty(PostScripts))
            {
                EvaluateJavascriptOnMainThread(PostScripts);
                PostScripts = "";
            }

            if (!string.IsNullOrEmpty(PaperPageScript))
            {
                EvaluateJavascriptOnMainThread(PaperPageScript);
                PaperPageScript = "";
            }


            // The scripts are only posted at this point, so FinishNavigation may run before they
            // execute.
            _element.SendAction(obj => { obj.FinishNavigation(); });
        }



        public static Stream ReadFileAsStream(string assetpath)
        {
            // Assets.Open throws if the asset does not exist.
            return Xamarin.Forms.Forms.Context.Assets.Open(assetpath);
        }

        [JavascriptInterface]
        [Export("addBookmark")]
        public void AddBookmark(string cfi)
        {
            _busManager.Send(new CFICreatedMessage { CFI = cfi });
        }
        [JavascriptInterface]
        [Export("addNotes")]
        public void AddNotes(string cfi, string text)
        {
            _busManager.Send(new CreatedRangeCfiMessage { CFI = cfi, Text = text });
        }
        [JavascriptInterface]
        [Export("addNotesWithComment")]
        public void AddNotesWithComment(Java.Lang.String cfi, Java.Lang.String text)
        {
            // A note with an empty comment is dropped, and no message is sent.
            if (text.IsEmpty)
            {
                return;
            }
            _busManager.Send(new CreateNotesCfi { CFI = cfi?.ToString(), Text = text?.ToString() });


        }
        [JavascriptInterface]
        [Export("close")]
        public void Close()
        {
            _busManager.Send(new CloseModalWindowMessage { });
        }

        [JavascriptInterface]
        [Export("onNoteClick")]
        public void OnNoteClick(Java.Lang.String number)
        {
            // The id passed in is not used. The call sends the same close message as Close.
            _busManager.Send(new CloseModalWindowMessage { });
        }

        [JavascriptInterface]
        [Export("notesLoaded")]
        public void OnNotesLoaded()
        {
            EvaluateJavascriptOnMainThread(addClickForNotes);
        }

        private void EvaluateJavascriptOnMainThread(string obj)
        {
            // After Dispose the view is null, and the call does nothing.
            _xwalkView?.SafeEvaluateJavascript(obj);
        }

        [JavascriptInterface]
        [Export("pdfOpenedEvent")]
        public void pdfOpenedEvent()
        {
            // One second after injection, the script clicks the first element with class
            // PDFViewer__Expand.
            var script = @"setTimeout(() => { }, 2000);
                                        var pageContainerFlag = false;
                                        while (pageContainerFlag) {
                                        setTimeout(() => {
                                        var pdfFrame = document.getElementById('pdf_frame');
                                        var innerDoc = (pdfFrame.contentDocument) ? pdfFrame.contentDocument : pdfFrame.contentWindow.document;
                                        var pageContainer = innerDoc.getElementById('page-container');
                                        if (pageContainer != null) { pageContainerFlag = true; } }, 250);
                                        }
                                        setTimeout(() => { var expandButton = document.getElementsByClassName('PDFViewer__Expand')[0]; expandButton.click(); }, 1000);
                                        ";
            _xwalkView?.SafeEvaluateJavascript(script);

        }
    }
}
