/*
 * Wraps one BookEntity as a bindable book item. UpdateBook copies the entity's fields into
 * change-notifying properties and derives the Update state, the loading flags, the size label and
 * the author text; Save copies the editable fields back and stores the entity through the
 * repository. Six commands built in the constructor route taps to the download service, the
 * schoolbag service, navigation and the event bus, choosing what to do by the current State and
 * Mode. The item also listens to the download service's BookChange event: when an event names this
 * item's Udid, the passed action edits the held entity and UpdateBook runs again. UpdateBook must
 * run before Save and before the actions that read the held entity.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// The properties mirror one BookEntity, plus values used only by the view, such as IsSelected,
    /// CounterText, the two opacities, the three loading flags and FormattedText; Save never writes
    /// these back.
    /// </summary>
    public class BookItemViewModel : BaseViewModel, IBookItem
    {
        private readonly ISchoolBagService _schoolbagService;
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Kept in a field so the finalizer removes the same delegate instance that the constructor
        /// added; a new lambda would not match it, and the subscription would stay.
        /// </summary>
        private readonly EventHandler<Action<BookEntity>> _bookChange;
        private readonly IRepository _repository;
        private readonly IEventBusManager _eventBusManager;
        private readonly INavigationService _navigationService;
        private readonly INetworkConnection _networkConnection;
        private readonly IAppSettings _appSettings;

        private ICommand _deleteBookCommand;
        private ICommand _openBookCommand;
        private ICommand _openBookInfoCommand;
        private ICommand _downloadBookCommand;
        private ICommand _bookClickCommand;
        private ICommand _bookSelectedCommand;
        /// <summary>
        /// The entity this item mirrors. It is null until the first UpdateBook. OpenBookAction,
        /// SetDownloadState in the Error state and Save read its members, and the other actions
        /// pass it on to services.
        /// </summary>
        private BookEntity _book;
        private string _downloadingUrl;
        private double _downloadingVersion;
        private string _title;
        private string _authors;
        private string _multilineAuthors;
        private string _iSBN;
        private string _bookToken;
        private string _onlineReadingUrl;
        private string _cover;
        private string _coverUrl;
        private string _thumb;
        private string _uri;
        private string _downloadUrl;
        private string _udid;
        private string _publisher;
        private string _contentType;
        private string _userId;
        private string _counterText;
        private BookStatus _state;
        private bool _isSelected;
        private string _serverBookState;
        private double _progress;
        private Mode _mode;
        private string _progressInPercent;
        private bool _isNotLoaded;
        private bool _isLoaded;
        private bool _isLoading;
        private double _localVersion;
        private double _serverVersion;
        private string _expireAt;
        private int _id;
        private FormattedString _formattedText;
        /// <summary>
        /// Both opacities start at 1, so the checkbox and the action button are visible until the
        /// Mode setter sets each of them to 0 or 1.
        /// </summary>
        private double _checkBoxOpacity = 1;
        private double _actionOpacity = 1;
        private string _externalReaderId;
        private string _catalogId;
        private string _size;
        private string _slug;
        private string _lastDocRef;
        private string _nomenklatura;

        /// <summary>
        /// Each command property is assigned once in the constructor; the setter raises a change
        /// only when a different instance is set.
        /// </summary>
        public ICommand DeleteBookCommand
        {
            get { return _deleteBookCommand; }
            set
            {
                if (Equals(_deleteBookCommand, value))
                    return;
                _deleteBookCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenBookCommand
        {
            get { return _openBookCommand; }
            set
            {
                if (Equals(_openBookCommand, value))
                    return;
                _openBookCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenBookInfoCommand
        {
            get { return _openBookInfoCommand; }
            set
            {
                if (Equals(_openBookInfoCommand, value))
                    return;
                _openBookInfoCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DownloadBookCommand
        {
            get { return _downloadBookCommand; }
            set
            {
                if (Equals(_downloadBookCommand, value))
                    return;
                _downloadBookCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand BookClickCommand
        {
            get { return _bookClickCommand; }
            set
            {
                if (Equals(_bookClickCommand, value))
                    return;
                _bookClickCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand BookSelectedCommand
        {
            get { return _bookSelectedCommand; }
            set
            {
                if (Equals(_bookSelectedCommand, value))
                    return;
                _bookSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stores the services, builds the commands and subscribes to BookChange; no book data is
        /// shown until UpdateBook is called.
        /// </summary>
        public BookItemViewModel(
            ISchoolBagService schoolbagService,
            IDownloadService downloadService,
            IRepository repository,
            INetworkConnection networkConnection,
            INavigationService navigationService,
            IEventBusManager eventBusManager,
            IAppSettings appSettings,
            Mode mode = Mode.Normal)
        {
            _repository = repository;
            _downloadService = downloadService;
            _schoolbagService = schoolbagService;
            _networkConnection = networkConnection;
            _navigationService = navigationService;
            _eventBusManager = eventBusManager;
            _appSettings = appSettings;

            BookClickCommand = new ActionCommand(BookClickAction);

            DeleteBookCommand = new ActionCommand(DeleteBookAction);
            DownloadBookCommand = new ActionCommand(DownloadBookAction);
            OpenBookCommand = new ActionCommand(OpenBookAction);
            OpenBookInfoCommand = new ActionCommand(OpenBookInfoAction);
            BookSelectedCommand = new ActionCommand(BookSelect);

            // The service holds this item weakly, so an item that nothing else holds is collected.
            var item = new WeakReference<BookItemViewModel>(this);
            _bookChange = (sender, e) =>
            {
                if (item.TryGetTarget(out var target))
                    target.DownloadService_BookChange(sender, e);
            };
            _downloadService.BookChange += _bookChange;
        }

        /// <summary>
        /// The handler is removed when this object is finalized.
        /// </summary>
        ~BookItemViewModel()
        {
            _downloadService.BookChange -= _bookChange;
        }

        /// <summary>
        /// The sender is cast directly to string and compared with Udid, so it must be a string or
        /// null, and events for other books are ignored. The passed action edits the held entity in
        /// place, and UpdateBook then republishes the entity's fields, reruns SetDownloadState and
        /// may start an auto-update.
        /// </summary>
        private void DownloadService_BookChange(object sender, Action<BookEntity> e)
        {
            if ((string) sender != Udid)
                return;


            e.Invoke(_book);
            // Passing the current Mode makes the Mode setter return early, so the selection and
            // the opacities stay as they are while the book data refreshes.
            UpdateBook(_book, Mode);
        }

        /// <summary>
        /// In selecting mode a tap only toggles IsSelected and opens nothing.
        /// </summary>
        private void OpenBookAction()
        {
            if (Mode == Mode.Selecting)
            {
                IsSelected = !IsSelected;
                return;
            }


            // OnlinePath prefers OnlineReadingUrl and falls back to DownloadUrl when that is null.
            // ToolbarDisabled is set to true for every book opened from here.
            var openBookInfo = new OpenBookInfo
            {
                OnlinePath = _book.OnlineReadingUrl ?? _book.DownloadUrl,
                Udid = _book.Udid,
                Num = _book.Nomenklatura,
                ExternalReaderId = _book.ExternalRiderId,
                CatalogId = _book.CatalogId,
                Title = _book.Title,
                ToolbarDisabled = true,
                Slug = _book.Slug
            };

            // A ReadyForOpen or Update book is opened from the folder named by its Udid under the
            // bundle storage path; any other book gets the same online address as OnlinePath. This
            // test reads the entity's State, while OpenBook tests the item's State, and both
            // accept the same two values.
            if (_book.State == BookStatus.ReadyForOpen ||
                _book.State == BookStatus.Update)
            {
                openBookInfo.Path = Path.Combine(PathHelper.BundlesStoragePath, openBookInfo.Udid);
            }
            else
            {
                openBookInfo.Path = _book.OnlineReadingUrl ?? _book.DownloadUrl;
            }

            OpenBook(openBookInfo);
        }

        /// <summary>
        /// A book that is still queued or downloading is stopped through the download service. Any
        /// other book is deleted from storage on a background task. The item is marked NotReady
        /// and saved at once, without waiting for the deletion to finish.
        /// </summary>
        private void DeleteBookAction()
        {
            if (State == BookStatus.Downloading ||
                State == BookStatus.WaitingForDownload ||
                State == BookStatus.WaitingForServerResponse)
            {
                _downloadService.StopBook(_book);
            }
            else
            {
                // The task is not awaited, so an exception from DeleteBook stays in the discarded
                // task and does not reach this method.
                Task.Factory.StartNew(() => _schoolbagService.DeleteBook(_book));
            }

            // NotReady is set in both branches before the flags are recomputed, so the item shows
            // the not-loaded look at once; Save then writes NotReady into the entity and the
            // repository.
            State = BookStatus.NotReady;

            SetDownloadState();

            Save();
        }

        /// <summary>
        /// The card page receives this item instance as its navigation parameter;
        /// DownloadBookAction reuses this method for a ReadyForOpen book.
        /// </summary>
        private void BookClickAction()
        {
            _navigationService.NavigateModal<BookCardPageViewModel>(this);
        }

        /// <summary>
        /// A local book (ReadyForOpen or Update) always opens the reader. Any other book needs a
        /// network connection unless its Slug marks it as a catalog book. Without a connection only
        /// the notification is sent, and no navigation happens.
        /// </summary>
        private void OpenBook(OpenBookInfo openBookInfo)
        {
            if (State == BookStatus.ReadyForOpen || State == BookStatus.Update)
            {
                // In both branches the close message goes out before navigating to the reader.
                _eventBusManager.Send(new CloseModalWindowMessage());
                _navigationService.Navigate<ReaderPageViewModel>(openBookInfo);
            }
            else
            {
                var isCatalog = BookUtilities.GetBookType(Slug) == BookType.Catalog;
                if (!_networkConnection.CheckNetworkConnection() && !isCatalog)
                {
                    SendNotificationMessage();
                    return;
                }

                _eventBusManager.Send(new CloseModalWindowMessage());
                _navigationService.Navigate<ReaderPageViewModel>(openBookInfo);
            }
        }

        /// <summary>
        /// The message carries no data about which book changed.
        /// </summary>
        private void BookSelect()
        {
            _eventBusManager.Send(new BookSelectedMessage());
        }

        /// <summary>
        /// Sent whenever an action needs the network and CheckNetworkConnection reports none.
        /// </summary>
        private void SendNotificationMessage()
        {
            _eventBusManager.Send(new ShowNotificationMessage
            {
                NotificationMessage = "Отсутствует подключение к интернету"
            });
        }

        /// <summary>
        /// Passes the entity itself, not this item, to the info page.
        /// </summary>
        private void OpenBookInfoAction()
        {
            _navigationService.Navigate<BookInfoPageViewModel>(_book);
        }

        /// <summary>
        /// Acts as one toggle button keyed on State. NotReady, Pause and Update start or resume a
        /// download, the active and waiting states and Error stop it, and ReadyForOpen opens the
        /// book card. For example, a paused book with a connection, no Wi-Fi-only restriction and a
        /// non-null DownloadUrl goes back to DownloadBook.
        /// </summary>
        private void DownloadBookAction()
        {
            switch (State)
            {
                case BookStatus.NotReady:
                case BookStatus.Pause:
                case BookStatus.Update:
                    if (!_networkConnection.CheckNetworkConnection())
                    {
                        SendNotificationMessage();
                        return;
                    }

                    // With UseWiFiOnly on and no Wi-Fi, no download starts here; the entity is
                    // passed to the Wi-Fi-only modal page instead.
                    if (_appSettings.Settings.UseWiFiOnly && !_networkConnection.IsWiFiConnection())
                    {
                        _navigationService.NavigateModal<WiFiOnlyModalPageViewModel>(_book);
                    }
                    else
                    {
                        // Only null is rejected here. An empty DownloadUrl still reaches
                        // DownloadBook, although BookViewModelState reports such a book as
                        // NotAvailable.
                        if (DownloadUrl == null)
                        {
                            _eventBusManager.Send(new ShowNotificationMessage
                            {
                                NotificationMessage = "Книга недоступна для скачивания"
                            });
                            return;
                        }

                        _downloadService.DownloadBook(_book);
                    }
                    break;
                case BookStatus.Downloading:
                case BookStatus.WaitingForDownload:
                case BookStatus.WaitingForServerResponse:
                    _downloadService.StopBook(_book);
                    break;
                // Error is handled like an active download: StopBook is called, not a new
                // DownloadBook.
                case BookStatus.Error:
                    _downloadService.StopBook(_book);
                    break;
                case BookStatus.ReadyForOpen:
                    BookClickAction();
                    break;
                // Any BookStatus value not listed above throws, so a new status needs its own case
                // here before this command can run for it.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Turns State into the three mutually exclusive flags IsLoading, IsLoaded and IsNotLoaded,
        /// plus a percent label. Only Downloading and Pause show a percentage.
        /// </summary>
        private void SetDownloadState()
        {
            if (State == BookStatus.Downloading ||
                State == BookStatus.Pause)
            {
                // Progress is a fraction: 0.4567 rounds to 0.46, times 100 is about 46, and the
                // outer Round gives 46, shown as "46%".
                var progressInPercent = Math.Round(100 * Math.Round(Progress, 2));
                // A negative Progress, for example -1, gives -100 and is shown as "0%".
                if (progressInPercent >= 0)
                {
                    ProgressInPercent = progressInPercent + "%";
                }
                else
                {
                    ProgressInPercent = "0%";
                }
                IsLoading = true;
                IsLoaded = false;
                IsNotLoaded = false;
            }
            else if (State == BookStatus.WaitingForDownload || State == BookStatus.WaitingForServerResponse)
            {
                ProgressInPercent = "";
                IsLoading = true;
                IsLoaded = false;
                IsNotLoaded = false;
            }
            else if (State == BookStatus.ReadyForOpen)
            {
                ProgressInPercent = "";
                IsLoading = false;
                IsLoaded = true;
                IsNotLoaded = false;
            }
            else if (State == BookStatus.Error)
            {
                ProgressInPercent = "";
                IsLoading = false;
                IsLoaded = false;
                IsNotLoaded = true;

                // This runs on every pass in the Error state, including each UpdateBook and each
                // matching BookChange event, so the same error text can be shown more than once.
                if (!string.IsNullOrEmpty(_book.DownloadError))
                {
                    _eventBusManager.Send(new ShowNotificationMessage
                    {
                        NotificationMessage = _book.DownloadError.Trim(),
                    });
                }
            }
            else
            {
                ProgressInPercent = "";
                IsLoading = false;
                IsLoaded = false;
                IsNotLoaded = true;
            }
        }

        /// <summary>
        /// DownloadingUrl and DownloadingVersion have private setters; only UpdateBook fills them
        /// from the entity, and Save writes them back.
        /// </summary>
        public string DownloadingUrl
        {
            get { return _downloadingUrl; }
            private set
            {
                if (string.Equals(_downloadingUrl, value))
                    return;

                _downloadingUrl = value;
                OnPropertyChanged();
            }
        }

        public double DownloadingVersion
        {
            get { return _downloadingVersion; }
            private set
            {
                if (_downloadingVersion == value)
                    return;

                _downloadingVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The order of steps matters. The versions are set before the Update check. Progress and
        /// SetDownloadState come after the final State. Mode comes after DownloadUrl and State,
        /// because the Mode setter reads BookViewModelState. Authors comes before FormattedText,
        /// because its setter fills MultilineAuthors.
        /// </summary>
        public void UpdateBook(BookEntity book, Mode mode)
        {
            _book = book;

            // Udid is set first; the BookChange handler matches events against it.
            Udid = _book.Udid;
            Title = _book.Title;
            Authors = _book.Authors;
            ISBN = _book.ISBN;
            BookToken = _book.BookToken;
            Thumb = _book.Thumb;
            Uri = _book.Uri;
            DownloadUrl = _book.DownloadUrl;
            DownloadingUrl = _book.DownloadingUrl;
            UserId = _book.UserId;
            // This is the entity's raw state; the version check below may raise it to Update.
            State = _book.State;

            Cover = _book.Cover;
            CoverUrl = _book.Cover.StartsWith("https://")
                ? _book.Cover
                : _appSettings.Settings.DebugSettings.APIUrl + _book.Cover;

            ServerBookState = _book.ServerBookState;

            ServerVersion = _book.ServerVersion;
            DownloadingVersion = _book.DownloadingVersion;
            LocalVersion = _book.LocalVersion;

            ExternalRiderId = _book.ExternalRiderId;
            CatalogId = _book.CatalogId;

            // Example: ServerVersion 2.0, LocalVersion 1.0 and ReadyForOpen give Update. With
            // LocalVersion 0 the book stays ReadyForOpen. Only the item's State changes here; the
            // entity keeps its own value until Save.
            if (ServerVersion > LocalVersion && State == BookStatus.ReadyForOpen && LocalVersion != 0)
                State = BookStatus.Update;

            ExpireAt = _book.ExpireAt;
            // Progress is kept only in the Downloading and Pause states, the only ones where
            // SetDownloadState shows a percentage. In every other state it is reset to 0.
            Progress = State == BookStatus.Downloading || State == BookStatus.Pause ? _book.Progress : 0.0;
            SetDownloadState();

            Publisher = _book.Publisher;
            ContentType = _book.ContentType;
            Id = _book.Id;

            Mode = mode;

            // The byte count is divided by 1048576 (1024 × 1024), and Convert.ToInt32 rounds to
            // the nearest integer, with halves going to the even number. For example, 3,000,000
            // bytes is about 2.86 and gives "3 Мб".
            var sizeDb = Convert.ToInt32(_book.Size / 1048576d);

            // Any result below 1 is shown as "1 Мб". For example, 400,000 bytes is about 0.38,
            // rounds to 0 and is shown as "1 Мб". Every size below 1.5 MiB therefore gets the same
            // label, which LoadIsVisible then tests.
            Size = sizeDb < 1 ? "1 Мб" : sizeDb + " Мб";

            Slug = _book.Slug;
            LastDocRef = _book.LastDocRef;
            Nomenklatura = _book.Nomenklatura;

            // A new FormattedString is built on each call. It holds a single grey span at font
            // size 14 with the author lines and a trailing newline, and no span when there are no
            // authors.
            var formattedString = new FormattedString();
            if (!string.IsNullOrEmpty(MultilineAuthors))
            {
                formattedString.Spans.Add(new Span
                {
                    Text = $"{MultilineAuthors}\n",
                    ForegroundColor = Color.FromHex("#9a9a9a"),
                    FontSize = 14
                });
            }

            FormattedText = formattedString;

            // An Update book starts downloading on every refresh when AutoUpdateBook is on. It
            // goes through the same network, Wi-Fi-only and DownloadUrl checks, so each refresh
            // without a connection sends the notification again.
            if (State == BookStatus.Update && _appSettings.Settings.AutoUpdateBook)
                DownloadBookAction();
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                OnPropertyChanged();
            }
        }

        public string Authors
        {
            get { return _authors; }
            set
            {
                if (string.Equals(_authors, value))
                    return;

                _authors = value;
                OnPropertyChanged();

                // The setter returns early when the value is unchanged, so a null is skipped only
                // while _authors is still null; any other null throws here. Example: "A; B, C,D"
                // becomes "A\n B\nC\nD". ", " is replaced before "," so that no space is left
                // after comma breaks, but the space after a semicolon stays.
                MultilineAuthors = value.Replace(";", "\n")
                    .Replace(", ", "\n")
                    .Replace(",", "\n");
            }
        }

        public string MultilineAuthors
        {
            get { return _multilineAuthors; }
            set
            {
                if (string.Equals(_multilineAuthors, value))
                    return;

                _multilineAuthors = value;
                OnPropertyChanged();
            }
        }

        public string ISBN
        {
            get { return _iSBN; }
            set
            {
                if (string.Equals(_iSBN, value))
                    return;

                _iSBN = value;
                OnPropertyChanged();
            }
        }

        public string BookToken
        {
            get { return _bookToken; }
            set
            {
                if (string.Equals(_bookToken, value))
                    return;

                _bookToken = value;
                OnPropertyChanged();
            }
        }

        public string OnlineReadingUrl
        {
            get { return _onlineReadingUrl; }
            set
            {
                if (string.Equals(_onlineReadingUrl, value))
                    return;

                _onlineReadingUrl = value;
                OnPropertyChanged();
            }
        }

        public string Cover
        {
            get { return _cover; }
            set
            {
                if (string.Equals(_cover, value))
                    return;

                _cover = value;
                OnPropertyChanged();
            }
        }

        public string CoverUrl
        {
            get { return _coverUrl; }
            set
            {
                if (string.Equals(_coverUrl, value))
                    return;

                _coverUrl = value;
                OnPropertyChanged();
            }
        }

        public string Thumb
        {
            get { return _thumb; }
            set
            {
                if (string.Equals(_thumb, value))
                    return;

                _thumb = value;
                OnPropertyChanged();
            }
        }

        public string Uri
        {
            get { return _uri; }
            set
            {
                if (string.Equals(_uri, value))
                    return;

                _uri = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both BookViewModelState and LoadIsVisible read DownloadUrl, so the setter raises a
        /// change for each of them.
        /// </summary>
        public string DownloadUrl
        {
            get { return _downloadUrl; }
            set
            {
                if (string.Equals(_downloadUrl, value))
                    return;

                _downloadUrl = value;
                OnPropertyChanged(nameof(BookViewModelState));
                OnPropertyChanged(nameof(LoadIsVisible));
                OnPropertyChanged();
            }
        }

        public string Udid
        {
            get { return _udid; }
            set
            {
                if (string.Equals(_udid, value))
                    return;

                _udid = value;
                OnPropertyChanged();
            }
        }

        public string Publisher
        {
            get { return _publisher; }
            set
            {
                if (string.Equals(_publisher, value))
                    return;

                _publisher = value;
                OnPropertyChanged();
            }
        }

        public string ContentType
        {
            get { return _contentType; }
            set
            {
                if (string.Equals(_contentType, value))
                    return;

                _contentType = value;
                OnPropertyChanged();
            }
        }

        public string UserId
        {
            get { return _userId; }
            set
            {
                if (string.Equals(_userId, value))
                    return;

                _userId = value;
                OnPropertyChanged();
            }
        }

        public string CounterText
        {
            get { return _counterText; }
            set
            {
                if (string.Equals(_counterText, value))
                    return;

                _counterText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// BookViewModelState is derived from State, so its change is raised here too.
        /// </summary>
        public BookStatus State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;

                _state = value;
                OnPropertyChanged(nameof(BookViewModelState));
                OnPropertyChanged();
            }
        }

        public BookViewModelState BookViewModelState
        {
            get
            {
                if (string.IsNullOrEmpty(DownloadUrl))
                {
                    return BookViewModelState.NotAvailable;
                }

                // This maps BookStatus to BookViewModelState by numeric value. Both enums must
                // keep matching underlying values. A missing DownloadUrl always overrides the
                // state and yields NotAvailable.
                return (BookViewModelState) Enum.ToObject(typeof(BookViewModelState), (int) State);
            }
        }

        /// <summary>
        /// Set by OpenBookAction in selecting mode and reset to false by every Mode change.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the mode always clears the selection. In selecting mode the action button is
        /// hidden, and the checkbox appears only when the derived state is not NotReady.
        /// </summary>
        public Mode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;

                _mode = value;
                OnPropertyChanged();


                switch (value)
                {
                    case Mode.Normal:
                        CheckBoxOpacity = 0;
                        IsSelected = false;
                        ActionOpacity = 1;

                        break;
                    case Mode.Selecting:
                        ActionOpacity = 0;
                        IsSelected = false;
                        // The test uses the derived state, so a book without DownloadUrl
                        // (NotAvailable) still shows a checkbox, while a NotReady one does not.
                        CheckBoxOpacity = BookViewModelState != BookViewModelState.NotReady ? 1 : 0;
                        break;
                }
            }
        }

        public double CheckBoxOpacity
        {
            get { return _checkBoxOpacity; }
            set
            {
                if (_checkBoxOpacity == value)
                    return;

                _checkBoxOpacity = value;
                OnPropertyChanged();
            }
        }

        public double ActionOpacity
        {
            get { return _actionOpacity; }
            set
            {
                if (_actionOpacity == value)
                    return;

                _actionOpacity = value;
                OnPropertyChanged();
            }
        }

        public string ServerBookState
        {
            get { return _serverBookState; }
            set
            {
                if (string.Equals(_serverBookState, value))
                    return;

                _serverBookState = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Changes smaller than 0.0001 are ignored, for example 0.5 to 0.50005, which avoids a
        /// notification for tiny progress steps.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (Math.Abs(_progress - value) < 0.0001)
                    return;

                _progress = value;
                OnPropertyChanged();
            }
        }


        public string ProgressInPercent
        {
            get { return _progressInPercent; }
            set
            {
                if (string.Equals(_progressInPercent, value))
                    return;

                _progressInPercent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsNotLoaded, IsLoaded and IsLoading are set together only by SetDownloadState; any other
        /// writer must keep exactly one of them true.
        /// </summary>
        public bool IsNotLoaded
        {
            get { return _isNotLoaded; }
            set
            {
                if (_isNotLoaded == value)
                    return;

                _isNotLoaded = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                if (_isLoaded == value)
                    return;

                _isLoaded = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// LocalVersion and ServerVersion are private; they are read by the Update check in
        /// UpdateBook and written back by Save.
        /// </summary>
        double LocalVersion
        {
            get { return _localVersion; }
            set
            {
                if (_localVersion == value)
                    return;

                _localVersion = value;
                OnPropertyChanged();
            }
        }

        double ServerVersion
        {
            get { return _serverVersion; }
            set
            {
                if (_serverVersion == value)
                    return;

                _serverVersion = value;
                OnPropertyChanged();
            }
        }

        public string ExpireAt
        {
            get { return _expireAt; }
            set
            {
                if (string.Equals(_expireAt, value))
                    return;

                _expireAt = value;
                OnPropertyChanged();
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        public FormattedString FormattedText
        {
            get { return _formattedText; }
            set
            {
                if (Equals(_formattedText, value))
                    return;

                _formattedText = value;
                OnPropertyChanged();
            }
        }

        public string ExternalRiderId
        {
            get { return _externalReaderId; }
            set
            {
                if (string.Equals(_externalReaderId, value))
                    return;

                _externalReaderId = value;
                OnPropertyChanged();
            }
        }

        public string CatalogId
        {
            get { return _catalogId; }
            set
            {
                if (string.Equals(_catalogId, value))
                    return;

                _catalogId = value;
                OnPropertyChanged();
            }
        }

        public string Size
        {
            get { return _size; }
            set
            {
                if (string.Equals(_size, value))
                    return;

                _size = value;
                // LoadIsVisible compares this text with "1 Мб", so the setter raises a change for
                // it too.
                OnPropertyChanged(nameof(LoadIsVisible));
                OnPropertyChanged();
            }
        }

        public string Slug
        {
            get { return _slug; }
            set
            {
                if (string.Equals(_slug, value))
                    return;

                _slug = value;
                // SlugIsVisible and LoadIsVisible both depend on Slug, so the setter raises a
                // change for each of them.
                OnPropertyChanged(nameof(SlugIsVisible));
                OnPropertyChanged(nameof(LoadIsVisible));
                OnPropertyChanged();
            }
        }

        public bool SlugIsVisible
        {
            // True for books whose Slug gives the Catalog type; the same test lets OpenBook skip
            // the network check.
            get { return BookUtilities.GetBookType(Slug) == BookType.Catalog; }
        }

        public bool LoadIsVisible
        {
            get
            {
                // The load button is shown only when a DownloadUrl exists, the size label is not
                // "1 Мб" and the book is not a catalog book. A 3,000,000-byte book with a URL
                // shows it, and a 400,000-byte book does not.
                return !string.IsNullOrEmpty(DownloadUrl) && Size != "1 Мб" &&
                       BookUtilities.GetBookType(Slug) != BookType.Catalog;
            }
        }

        public string LastDocRef
        {
            get { return _lastDocRef; }
            set
            {
                if (string.Equals(_lastDocRef, value))
                    return;

                _lastDocRef = value;
                OnPropertyChanged();
            }
        }

        public string Nomenklatura
        {
            get { return _nomenklatura; }
            set
            {
                if (string.Equals(_nomenklatura, value))
                    return;

                _nomenklatura = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copies the editable properties back into the held entity and passes it to the
        /// repository. Fields not assigned here, such as Progress, keep their entity values. State
        /// is written as shown, so a derived Update replaces the entity's ReadyForOpen.
        /// </summary>
        public void Save()
        {
            _book.ExternalRiderId = ExternalRiderId;
            _book.CatalogId = CatalogId;
            _book.Udid = Udid;
            _book.Title = Title;
            _book.Authors = Authors;
            _book.ISBN = ISBN;
            _book.BookToken = BookToken;
            _book.Thumb = Thumb;
            _book.Uri = Uri;
            _book.DownloadUrl = DownloadUrl;
            _book.UserId = UserId;
            _book.State = State;
            _book.ServerBookState = ServerBookState;
            _book.LocalVersion = LocalVersion;
            _book.ServerVersion = ServerVersion;
            _book.ExpireAt = ExpireAt;
            _book.Id = Id;
            _book.Cover = Cover;
            _book.Publisher = Publisher;
            _book.ContentType = ContentType;
            _book.DownloadingVersion = DownloadingVersion;
            _book.DownloadingUrl = DownloadingUrl;
            _book.Slug = Slug;
            _book.LastDocRef = LastDocRef;
            _book.Nomenklatura = Nomenklatura;

            _repository.BookRepository.Update(_book);
        }
    }
}
