/*
 * Holds the state for the shop page and for each shop entry shown on it. On each arrival, the page
 * view model logs an analytics event and rebuilds the shared toolbar with the logo, authorization
 * view, menu icon and title. On leaving, it hides any cart notification. Each ShopItemViewModel is
 * filled from a ShopEntity by Update, which derives the button text, author lines, slug visibility
 * and a formatted title block. A click either asks the payment service to buy the entry or, for an
 * unauthorized user, opens the auth page. Purchase progress comes back through payment service
 * events that an item receives only between Subscribe and UnSubscribe. Status changes are matched
 * to an item by its Udid.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.PaymentService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.PageViewModel.PageViewModelAttributes;
using Mivovan.ViewModels.PageViewModel.ToolbarItems;

namespace Mivovan.ViewModels.PageViewModel
{
    [OwnNavigationStack]
    public class ShopPageViewModel : UserActionBaseViewModel, IEventBusSubscriber
    {
        private bool _hasInternetConnection = true;
        private bool _shopListVisible;
        private bool _isNoInternet;
        /// <summary>
        /// Starts true, so the shop counts as available until something sets it otherwise.
        /// </summary>
        private bool _isShopAvailable = true;
        private readonly ILogger _logger;
        private readonly IAppConst _appConst;
        private readonly IEventBusManager _busManager;
        private bool _isTitleVisible = true;
        private string _searchText;
        private bool _isErrorTechnical;
        private IShopItemsViewModel _shopItemsViewModel;

        /// <summary>
        /// Navigation, auth, constants and analytics go to the base class. The constructor keeps
        /// the logger, constants and event bus for itself.
        /// </summary>
        public ShopPageViewModel(IShopItemsViewModel shopItemsViewModel,
                                INavigationService navigationService,
                                ILogger logger,
                                IAuthService authService,
                                IAppConst appConst,
                                IEventBusManager busManager,
                                IAnalytics analytics)
            : base(navigationService, authService, appConst, analytics)
        {
            _logger = logger;
            _appConst = appConst;
            _busManager = busManager;
        }

        public bool ShopListVisible
        {
            get { return _shopListVisible; }
            set
            {
                if (_shopListVisible == value) return;
                _shopListVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsNoInternet
        {
            get { return _isNoInternet; }
            set
            {
                if (_isNoInternet == value) return;
                _isNoInternet = value;
                OnPropertyChanged();
            }
        }

        public bool IsShopAvailable
        {
            get { return _isShopAvailable; }
            set
            {
                if (_isShopAvailable == value) return;
                _isShopAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool IsTitleVisible
        {
            get { return _isTitleVisible; }
            set
            {
                if (_isTitleVisible == value) return;
                _isTitleVisible = value;
                OnPropertyChanged();
            }
        }




        public override string PageName => "Магазин";

        /// <summary>
        /// The toolbar is configured before the base navigation logic runs.
        /// </summary>
        public override async Task OnNavigateTo(object objParam = null)
        {
            _analytics.LogEvent("open_shop");
            InitToolbar();
            await base.OnNavigateTo(objParam);
        }

        public override async Task OnNavigateFrom()
        {
            // Sent before the base call, so a cart notification raised on this page does not stay
            // on screen after leaving.
            _busManager.Send(new HideCartNotificationMessage());
            await base.OnNavigateFrom();
        }

        public void MessageReceived(object message)
        {

        }

        /// <summary>
        /// Only the left toolbar items are cleared. The remaining toolbar properties are then set
        /// explicitly, with the title taken from PageName.
        /// </summary>
        private void InitToolbar()
        {

            ToolbarViewModel.Clear(ToolbarItemPosition.Left);

            ToolbarViewModel.IsLogoVisible = true;
            ToolbarViewModel.IsAutorizationViewViewVisible = true;
            ToolbarViewModel.NavigationButtonState = NavigationIconState.Menu;
            ToolbarViewModel.IsTitleVisible = true;
            ToolbarViewModel.IsCenterViewVisible = false;
            ToolbarViewModel.Title = PageName;

            IsAuthorizationAvailable = true;
        }

        private void SendNotificationMessage(string message)
        {
            // Uses the same ShowNotificationMessage type that shop items send for payment errors.
            _busManager.Send(new ShowNotificationMessage { NotificationMessage = message });
        }
    }

    /// <summary>
    /// Represents one shop entry. Its display fields are valid only after Update has been called
    /// with an entity.
    /// </summary>
    public class ShopItemViewModel : BaseViewModel, IBookItem
    {
        private readonly IEventBusManager _eventBusManager;
        private readonly IPaymentService _paymentService;
        private readonly IAuthService _authService;
        private readonly INavigationService _navigationService;
        private readonly ILogger _logger;
        private ShopEntity _book;
        /// <summary>
        /// This is the free-item label. Update sets the same text whenever the cost is zero.
        /// </summary>
        private string _buyButtonText = "Получить";
        private ICommand _bookClickCommand;
        private string _multilineAuthors;
        private ShopStatus _state;
        private FormattedString _formattedText;
        private int id;
        private string _slug;
        private bool _slugIsVisible;

        public ShopItemViewModel(IEventBusManager eventBusManager,
            IPaymentService paymentService,
            IAuthService authService,
            INavigationService navigationService,
            ILogger logger)
        {
            _eventBusManager = eventBusManager;
            _paymentService = paymentService;
            _authService = authService;
            _logger = logger;
            _navigationService = navigationService;
            BookClickCommand = new ActionCommand(BookClickAction);
        }

        /// <summary>
        /// Действие по нажатию
        /// </summary>
        public ICommand BookClickCommand
        {
            get { return _bookClickCommand; }
            set
            {
                if (object.Equals(_bookClickCommand, value)) return;
                _bookClickCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Текст на кнопке
        /// </summary>
        public string BuyButtonText
        {
            get { return _buyButtonText; }
            set
            {
                if (string.Equals(_buyButtonText, value, StringComparison.Ordinal)) return;
                _buyButtonText = value;
                OnPropertyChanged();
            }
        }

        public string MultilineAuthors
        {
            get { return _multilineAuthors; }

            set
            {
                if (string.Equals(_multilineAuthors, value, StringComparison.Ordinal)) return;
                _multilineAuthors = value;

                OnPropertyChanged();
            }
        }


        public ShopStatus State
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Наименование книги
        /// </summary>
        public FormattedString FormattedText
        {
            get
            {
                return _formattedText;
            }
            set
            {
                if (object.Equals(_formattedText, value)) return;
                _formattedText = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Книга - Экземпляр
        /// </summary>
        public ShopEntity Book
        {
            get { return _book; }
            set
            {
                if (object.Equals(_book, value)) return;
                _book = value;
                OnPropertyChanged();
            }
        }



        public int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                OnPropertyChanged();
            }
        }
        public string Slug
        {
            get { return _slug; }
            set
            {
                if (string.Equals(_slug, value, StringComparison.Ordinal)) return;
                _slug = value;
                OnPropertyChanged();
            }
        }

        public bool SlugIsVisible
        {
            get { return _slugIsVisible; }
            set
            {
                if (_slugIsVisible == value) return;
                _slugIsVisible = value;
                OnPropertyChanged();
            }

        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave exactly one
        /// subscription of each kind. UnSubscribe detaches both handlers. Until then, the payment
        /// service holds a reference to this item and keeps calling it.
        /// </summary>
        public void Subscribe()
        {
            _paymentService.StatusChanged -= _paymentService_OnStatusChanged;
            _paymentService.StatusChanged += _paymentService_OnStatusChanged;
            _paymentService.Error -= _paymentService_OnError;
            _paymentService.Error += _paymentService_OnError;
        }

        public void UnSubscribe()
        {
            _paymentService.StatusChanged -= _paymentService_OnStatusChanged;
            _paymentService.Error -= _paymentService_OnError;
        }

        /// <summary>
        /// Update mutates the entity that is passed in. When the cart is enabled or the cost is
        /// zero, any state other than Bought becomes AvailableToBuy. For example, a free entry in
        /// InCart becomes AvailableToBuy. A paid entry with the cart disabled keeps its state.
        /// Math.Abs makes any nonzero cost, including a negative one, count as paid.
        /// </summary>
        public void Update(ShopEntity book)
        {
            if (_paymentService.IsCartEnable || !(Math.Abs(book.Cost) > 0))
            {
                if (book.State != ShopStatus.Bought)
                    book.State = ShopStatus.AvailableToBuy;
            }

            Book = book;

            // For example, a cost of 150 gives "Купить за 150 р.", and a cost of 0 gives
            // "Получить".
            BuyButtonText = Math.Abs(book.Cost) > 0 ? $"Купить за {book.Cost} р." : "Получить";
            // Only the commas are replaced. For example, "A, B" becomes "A", a line break, then "
            // B", so the space after each comma stays at the start of the next line.
            MultilineAuthors = Book.Authors.Replace(",", "\n");
            Slug = book.Slug;
            // The slug is shown only when BookUtilities classifies it as an AccessKey type.
            SlugIsVisible = Core.Services.Helper.BookUtilities.GetBookType(book.Slug) ==
                            Core.Services.Helper.BookType.AccessKey;

            // The title is bold and black at size 12, followed by a blank line. The gray author
            // lines come next, also followed by a blank line, and then the gray publisher. Authors
            // are read from MultilineAuthors, so it must be set first.
            var f = new FormattedString();

            f.Spans.Add(new Span { Text = Book.Title + "\n\n", ForegroundColor = Color.Black, FontAttributes = FontAttributes.Bold, FontSize = 12 });

            f.Spans.Add(new Span { Text = MultilineAuthors + "\n\n", ForegroundColor = Color.FromHex("#6a6a6a"), });
            f.Spans.Add(new Span { Text = Book.Publisher, ForegroundColor = Color.FromHex("#6a6a6a") });
            FormattedText = f;
        }
        private void BookClickAction()
        {
            _logger.Debug("click: " + Book.Udid);
            // Clicks are ignored while the entry is already bought, in the cart, being bought, or
            // in the Error state. Only the remaining states can start a purchase or the auth
            // redirect.
            if (Book.State == ShopStatus.Bought || Book.State == ShopStatus.InCart || Book.State == ShopStatus.BuyingProgress || Book.State == ShopStatus.Error)
                return;

            if (_authService.IsAuthorize)
                _paymentService.BuyItem(Book);
            else
                _navigationService.Navigate<AuthPageViewModel>();
        }


        /// <summary>
        /// The sender is cast to string and compared with this item's Udid. A non-string sender
        /// throws on the cast. The payment service supplies the action that changes the Book, so
        /// the resulting state is decided there.
        /// </summary>
        private void _paymentService_OnStatusChanged(object sender, Action<ShopEntity> e)
        {
            if ((string)sender != Book.Udid)
                return;
            e.Invoke(Book);
        }

        /// <summary>
        /// Unlike status changes, errors are not matched by Udid. Every subscribed item forwards
        /// the text as a notification.
        /// </summary>
        private void _paymentService_OnError(object sender, string e)
        {
            _eventBusManager.Send(new ShowNotificationMessage { NotificationMessage = e });
        }
    }


}
