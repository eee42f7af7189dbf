/*
 * Mediates between a web view and the rest of the app through ActionCommand properties and events.
 * The constructor builds each command and binds it to a handler. The loading commands update
 * IsContentLoading and IsContentLoaded, while SetUrl and the Source setter change the shown
 * address and raise NativeUrlChanged and SourceChanged. Close raises OnCloseEvent, and
 * TryNavigatingToUrl and SendAction pass a delegate through SendActionEvent so that a subscriber
 * can run it against its own IWebViewActions. The commands have public setters, so replacing one
 * swaps the handler that bound views invoke.
 */
using System;
using Mivovan.ViewModels.Helpers;
using Mivovan.Core.Services;

namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
    public class BaseWebViewModel : BaseViewModel
    {
        private bool _isContentLoading;
        /// <summary>
        /// IsContentLoaded and IsEnabled both start true, so a fresh model reports loaded content
        /// and an enabled view before any command runs.
        /// </summary>
        private bool _isContentLoaded = true;
        private string _url;
        /// <summary>
        /// __source backs the _source property, which in turn backs Source.
        /// </summary>
        private string __source;
        private bool _isEnabled = true;
        private int _paperPageNumber;
        private ActionCommand<string> _tryNavigatingToUrl;
        private ActionCommand<string> _nativeUrlChange;
        private ActionCommand<string> _setUrl;

        public event EventHandler OnCloseEvent;
        private ActionCommand _close;
        private ActionCommand<bool> _setContentLoading;
        private ActionCommand<bool> _setContentLoaded;

        /// <summary>
        /// Carries an action for the subscriber to apply to its IWebViewActions; this class never
        /// holds an IWebViewActions itself.
        /// </summary>
        public event EventHandler<Action<IWebViewActions>> SendActionEvent;
        private ActionCommand<Action<IWebViewActions>> _sendAction;

        public event EventHandler<string> NativeUrlChanged;
        public event EventHandler<string> SourceChanged;

        public BaseWebViewModel()
        {
            SetContentLoaded = new ActionCommand<bool>(OnContentLoadedHandler);
            SetContentLoading = new ActionCommand<bool>(OnContentLoadingHandler);
            TryNavigatingToUrl = new ActionCommand<string>(TryNavigateToUrlHandler);
            SetUrl = new ActionCommand<string>(SetUrlHandler);
            NativeUrlChange = new ActionCommand<string>(NativeUrlChangeHandler);
            SendAction = new ActionCommand<Action<IWebViewActions>>(SendActionHandler);

            Close = new ActionCommand(OnClose);
        }

        public bool IsContentLoading
        {
            get
            {
                return _isContentLoading;
            }
            set
            {
                if (_isContentLoading == value) return;
                _isContentLoading = value;
                OnPropertyChanged(nameof(IsContentLoading));
            }
        }

        public bool IsContentLoaded
        {
            get
            {
                return _isContentLoaded;
            }
            set
            {
                if (_isContentLoaded == value) return;
                _isContentLoaded = value;
                OnPropertyChanged(nameof(IsContentLoaded));
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                if (string.Equals(_url, value, StringComparison.OrdinalIgnoreCase)) return;
                _url = value;
                OnPropertyChanged(nameof(Url));
            }
        }
        /// <summary>
        /// _source stores the address and notifies for both Source and _source. Unlike Source, it
        /// raises neither NativeUrlChanged nor SourceChanged, and it ignores differences of letter
        /// case.
        /// </summary>
        public string _source
        {
            get
            {
                return __source;
            }
            set
            {
                if (string.Equals(__source, value, StringComparison.OrdinalIgnoreCase)) return;
                __source = value;
                OnPropertyChanged(nameof(Source));
                OnPropertyChanged(nameof(_source));
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            // A value equal to the current one ignoring case returns at once, so switching to
            // another letter case of the same address does nothing. A null value keeps the stored
            // address but still raises a Source notification. Any other value is stored, then
            // NativeUrlChanged and SourceChanged fire, both with a null sender, followed by
            // another Source notification.
            set
            {
                if (string.Equals(Source, value, StringComparison.OrdinalIgnoreCase)) return;
                if (value != null)
                {
                    if(_source != value)
                    {
                        _source = value;
                        NativeUrlChanged?.Invoke(null, value);
                        SourceChanged?.Invoke(null, value);
                    }
                }
                OnPropertyChanged(nameof(Source));
            }
        }

        public ActionCommand<string> TryNavigatingToUrl
        {
            get
            {
                return _tryNavigatingToUrl;
            }

            set
            {
                if (Equals(_tryNavigatingToUrl, value))
                {
                    return;
                }
                _tryNavigatingToUrl = value;
                OnPropertyChanged(nameof(TryNavigatingToUrl));
            }
        }
        /// <summary>
        /// Wraps the URL in a delegate that calls TryNavigateToUrl and sends it through
        /// SendActionEvent; with no subscriber nothing happens.
        /// </summary>
        private void TryNavigateToUrlHandler(string url)
        {
            SendActionHandler(obj => obj.TryNavigateToUrl(url));
        }

        public ActionCommand<string> NativeUrlChange
        {
            get
            {
                return _nativeUrlChange;
            }

            set
            {
                if (Equals(_nativeUrlChange, value))
                {
                    return;
                }
                _nativeUrlChange = value;
                OnPropertyChanged(nameof(NativeUrlChange));
            }
        }
        /// <summary>
        /// Raises NativeUrlChanged with a null sender without storing the URL in Source.
        /// </summary>
        private void NativeUrlChangeHandler(string url)
        {
            NativeUrlChanged?.Invoke(null, url);
        }

        public ActionCommand<string> SetUrl
        {
            get
            {
                return _setUrl;
            }

            set
            {
                if (Equals(_setUrl, value))
                {
                    return;
                }
                _setUrl = value;
                OnPropertyChanged(nameof(SetUrl));
            }
        }
        /// <summary>
        /// Null or empty strings are ignored, so SetUrl cannot clear the address. Any other value
        /// goes through the Source setter and its events.
        /// </summary>
        private void SetUrlHandler(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Source = url;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public int PaperPageNumber
        {
            get
            {
                return _paperPageNumber;
            }
            set
            {
                if (_paperPageNumber == value) return;
                _paperPageNumber = value;
                OnPropertyChanged(nameof(PaperPageNumber));
            }
        }

        public ActionCommand Close
        {
            get
            {
                return _close;
            }

            set
            {
                if (Equals(_close, value))
                {
                    return;
                }
                _close = value;
                OnPropertyChanged(nameof(Close));
            }
        }
        /// <summary>
        /// Raises OnCloseEvent with this instance as sender and null arguments.
        /// </summary>
        private void OnClose()
        {
            OnCloseEvent?.Invoke(this, null);
        }

        public ActionCommand<bool> SetContentLoading
        {
            get
            {
                return _setContentLoading;
            }

            set
            {
                if (Equals(_setContentLoading, value))
                {
                    return;
                }
                _setContentLoading = value;
                OnPropertyChanged(nameof(SetContentLoading));
            }
        }
        /// <summary>
        /// Sets IsContentLoading to the passed flag; the setter itself would also skip an equal
        /// value.
        /// </summary>
        public virtual void OnContentLoadingHandler(bool obj)
        {
            if (IsContentLoading != obj)
            {
                IsContentLoading = obj;
            }
        }

        public ActionCommand<bool> SetContentLoaded
        {
            get
            {
                return _setContentLoaded;
            }

            set
            {
                if (Equals(_setContentLoaded, value))
                {
                    return;
                }
                _setContentLoaded = value;
                OnPropertyChanged(nameof(SetContentLoaded));
            }
        }
        /// <summary>
        /// Sets the loaded flag and always ends loading, so even a call with false turns
        /// IsContentLoading off.
        /// </summary>
        public virtual void OnContentLoadedHandler(bool obj)
        {
            IsContentLoaded = obj;
            IsContentLoading = false;
        }

        public ActionCommand<Action<IWebViewActions>> SendAction
        {
            get
            {
                return _sendAction;
            }

            set
            {
                if (Equals(_sendAction, value))
                {
                    return;
                }
                _sendAction = value;
                OnPropertyChanged(nameof(SendAction));
            }
        }
        /// <summary>
        /// Target of both SendAction and TryNavigateToUrlHandler; the event's sender is this
        /// instance.
        /// </summary>
        private void SendActionHandler(Action<IWebViewActions> action)
        {
            SendActionEvent?.Invoke(this, action);
        }
    }
}
