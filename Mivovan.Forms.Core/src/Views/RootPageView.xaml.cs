/*
 * Hosts the application's root page, which holds a left navigation panel, a toolbar, a content
 * panel that swaps in BaseContentPage instances, and overlay views for drop-downs, context menus,
 * modals and notifications. The constructor resolves services and the RootViewModel from
 * AppContainer, makes that view model the BindingContext and subscribes the page to the event-bus
 * message types. MessageReceived then moves each message to the main thread and dispatches it by
 * type name to a popup, notification or navigation handler. Size and display changes lead to
 * OrientationChange, which recomputes UIHelper's orientation mode, broadcasts the papers-per-page
 * count and resizes the panels. Panel changes end in UpdatePanelState, which syncs menu input and
 * the blocking layer with whether LeftPanel is open.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Autofac;
using Mivovan.Core.Models;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Helper;
using Mivovan.Core.Models.Interfaces;
using Xamarin.Forms;
using Mivovan.ViewModels;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.Forms.Core.Messages;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.Forms.Core.Services;
using Mivovan.Forms.Core.DIContainer;
using Xamarin.Forms.Xaml;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.PageView;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Mivovan.ViewModels.ItemViewModel;
using Xamarin.Essentials;

namespace Mivovan.Forms.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPageView : ContentPage, IEventBusSubscriber
    {
        const int CART_NOTIFICATION_DISPLAY_TIME = 3000;
        /// <summary>
        /// Width of left panel
        /// </summary>
        private const double LeftPanelWidth = 250;

        /// <summary>
        /// Notification titles picked by NavigateToContent from the type of the OnNavigateTo
        /// failure. BookIsNotAvailableText is used for NoBundleException, ConnectionErrorText for
        /// WebException and HttpRequestException, and PageInitErrorText for anything else.
        /// PageNavigateErrorText is the log text used by HandleError and by the outer catch.
        /// </summary>
        private const string BookIsNotAvailableText = "Данный учебник временно недоступен";
        private const string ConnectionErrorText = "Отсутствует подключение к интернету";
        private const string PageInitErrorText = "Ошибка инициализации страницы";
        private const string PageNavigateErrorText = "Ошибка навигации на страницу";
        private readonly IAuthService _authService;
        /// <summary>
        /// System message bus
        /// </summary>
        private readonly IEventBusManager _eventBus;

        private readonly IThreadService _threadService;
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Backing field for IsOverlayPanel. It starts true and is overwritten with CanShowOver by
        /// each navigated page whose BindingContext is an IContentPage.
        /// </summary>
        private bool _isOverlayPanel = true;
        /// <summary>
        /// Set on iOS by OrientationChange and cleared by the next PopupDropDownModalView, which
        /// then lays ModalView out once against its parent's size.
        /// </summary>
        private bool _modalWillNeedLayout;
        double _deltaX = 0;

        /// <summary>
        /// On iOS only the first SizeChanged is acted on. Later iOS changes arrive through
        /// MainDisplayInfoChanged, which the constructor hooks only on iOS.
        /// </summary>
        private bool _sizeChanged = false;

        /// <summary>
        /// Guards OnAppearing so the LeftMenuItemCicked handler is attached once, however often the
        /// page appears.
        /// </summary>
        private bool _leftMenuItemClickedSubscribed;

        private CancellationTokenSource _cartCancelationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Services are resolved before the event-bus subscriptions because _eventBus is assigned
        /// inside the scope block and is used right after it.
        /// </summary>
        public RootPageView()
        {
            InitializeComponent();

            this.SizeChanged += RootPageView_SizeChanged;

            if (Device.OS == TargetPlatform.iOS)
            {
                DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
            }

            NavigationPage.SetHasNavigationBar(this, false);
            // On iOS a top padding of 20 keeps content below the status bar. Other platforms get
            // no padding.
            Padding = Device.OS == TargetPlatform.iOS
                ? new Thickness(0, 20, 0, 0)
                : new Thickness(0);
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _logger = AppContainer.Container.Resolve<ILogger>();
                _navigationService = AppContainer.Container.Resolve<INavigationService>();
                _authService = AppContainer.Container.Resolve<IAuthService>();
                var rootViewModel = AppContainer.Container.Resolve<RootViewModel>();

                _eventBus = AppContainer.Container.Resolve<IEventBusManager>();

                // Both view-model events are attached to the same instance that becomes
                // BindingContext, so the RootViewModel property returns this object.
                rootViewModel.CloseModalEvent += RootViewModel_CloseModalEvent;
                rootViewModel.UpdatePanelState += RootViewModel_UpdatePanelState;

                BindingContext = rootViewModel;
                _threadService = AppContainer.Container.Resolve<IThreadService>();
            }

            // Each message type subscribed here has a matching case in MessageReceived.
            _eventBus.Subscribe<OpenDropDownWindowMessage>(this);
            _eventBus.Subscribe<OpenModalWindowMessage>(this);
            _eventBus.Subscribe<DiaglogViewMessage>(this);
            _eventBus.Subscribe<OpenContextMenu>(this);
            _eventBus.Subscribe<ShowNotificationMessage>(this);
            _eventBus.Subscribe<BackButtonPressedMessage>(this);
            _eventBus.Subscribe<ShowCartNotificationMessage>(this);
            _eventBus.Subscribe<HideCartNotificationMessage>(this);
            _eventBus.Subscribe<CloseModalWindowWithWebViewMessage>(this);
            _eventBus.Subscribe<OpenLoginPageMessage>(this);
        }

        private void RootPageView_SizeChanged(object sender, EventArgs e)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                if (!_sizeChanged)
                {
                    OrientationChange();
                    _sizeChanged = true;
                }
            }
            else
            {
                OrientationChange();
            }

        }

        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            OrientationChange();
        }

        /// <summary>
        /// Both platforms reset ContentPanel.HeightRequest to 1 before SetOrientation, and only iOS
        /// also marks the drop-down modal for a one-time re-layout. SetOrientation is started
        /// without being awaited, so its work after the first Task.Delay runs after this method has
        /// returned.
        /// </summary>
        private void OrientationChange()
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                _modalWillNeedLayout = true;
                ContentPanel.HeightRequest = 1;
            }

            if (Device.OS == TargetPlatform.Android)
            {
                ContentPanel.HeightRequest = 1;
            }
            SetOrientation();
        }

        /// <summary>
        /// Recomputes the orientation mode and logs it to analytics. It then sends
        /// OrientationChangedMessage with PaperPerPage 2 in Album mode and 1 in Portrait. The panel
        /// and toolbar geometry below is adjusted only when UIHelper.IsTopOffset is set.
        /// </summary>
        private async Task SetOrientation()
        {
            SetOrientationMode();
            AppContainer.Container.Resolve<IAnalytics>().LogEvent("screen_orientation_change", new Dictionary<string, string>
            {
                {"screen_orientation", UIHelper.ScreenOrientationModeName}
            });
            var paperCount = UIHelper.ScreenOrientationMode == UIHelper.ScreenOrientation.Album ? 2 : 1;
            _eventBus.Send(new OrientationChangedMessage { PaperPerPage = paperCount });

            if (UIHelper.IsTopOffset)
            {
                var orientation = DeviceDisplay.MainDisplayInfo.Rotation;

                // Widths and paddings are reset to their defaults first, so each branch below
                // applies only its own offsets and no padding from a previous rotation stays
                // behind.
                LeftPanel.WidthRequest = LeftPanelWidth;
                LeftPanel.Padding = new Thickness(0, 0, 0, 0);
                LeftPanelBlock.Padding = new Thickness(0, 0, 0, 0);
                pageBlock.Padding = new Thickness(0, 0, 0, 0);

                //рельный размер нав панели на планшете вертикальный LeftPanelWidth+Top offset
                if (UIHelper.ScreenOrientationMode == UIHelper.ScreenOrientation.Portrait)
                {
                    // In portrait the toolbar is 77 high. In landscape it is 57 high and LeftPanel
                    // has no top padding.
                    toolbarView.HeightRequest = 77;
                    //бывшая область под статусбаром - поделилась между тулбаром и панелью (NS-3799)
                    LeftPanel.Padding = new Thickness(0, 20, 0, 0);
                }
                else
                {
                    toolbarView.HeightRequest = 57;
                    LeftPanel.Padding = new Thickness(0, 0, 0, 0);
                    // At Rotation90 the panel widens to 250 + 55 = 305, and the panel block and
                    // then the page block get a left padding of 30, the page block after a 100 ms
                    // delay. At Rotation270 only the page block gets a right padding of 30, and
                    // the panel stays 250 wide.
                    if (orientation == DisplayRotation.Rotation90)
                    {
                        LeftPanel.WidthRequest = LeftPanelWidth + 55;
                        LeftPanelBlock.Padding = new Thickness(30, 0, 0, 0);
                        await Task.Delay(100);
                        pageBlock.Padding = new Thickness(30, 0, 0, 0);
                    }
                    if (orientation == DisplayRotation.Rotation270)
                    {
                        pageBlock.Padding = new Thickness(0, 0, 30, 0);
                    }
                }

                // The panel is hidden after every layout pass, and UpdatePanelState waits for that
                // animation together with the content-state update.
                var task = LeftPanel.SetHidden();
                UpdatePanelState(task);
            }
        }

        /// <summary>
        /// On iOS the mode comes from the display rotation: Rotation90 or Rotation270 gives Album,
        /// and any other rotation gives Portrait. Elsewhere the root view bounds are compared, so
        /// 1280 x 800 gives Album, 800 x 1280 gives Portrait, and equal sides give Portrait.
        /// </summary>
        private void SetOrientationMode()
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                var orientation = DeviceDisplay.MainDisplayInfo.Rotation;
                UIHelper.ScreenOrientationMode = orientation == DisplayRotation.Rotation90 || orientation == DisplayRotation.Rotation270
                    ? UIHelper.ScreenOrientation.Album
                    : UIHelper.ScreenOrientation.Portrait;
            }
            else
            {
                // Для платформ, отличных от iOS
                // Логика отличается от предыдущей идеи (Высота > Ширины):
                //    Эта реализация опирается на измерения размера страницы текущего приложения
                UIHelper.ScreenOrientationMode = UIHelper.GetRootViewBound(this).Width > UIHelper.GetRootViewBound(this).Height 
                    ? UIHelper.ScreenOrientation.Album 
                    : UIHelper.ScreenOrientation.Portrait;
            }
            
        }



        public RootViewModel RootViewModel
        {
            // The "as" cast yields null when BindingContext holds any other type.
            get { return BindingContext as RootViewModel; }
        }

        /// <summary>
        /// Shadow on main menu
        /// </summary>
        public bool IsOverlayPanel
        {
            get { return _isOverlayPanel; }
            // Assigning the current value returns early and skips the update. A real change runs
            // UpdatePanelState with no panel animation task.
            set
            {
                if (_isOverlayPanel == value)
                {
                    return;
                }

                _isOverlayPanel = value;

                UpdatePanelState();
            }
        }


        /// <summary>
        /// Receive data from the system message bus
        /// </summary>
        /// <param name="message"></param>
        public void MessageReceived(object message)
        {
            // Null messages are dropped before marshalling. Dispatch compares the runtime type's
            // simple Name with nameof of each class, so a subclass of a subscribed message reaches
            // the default branch and is ignored.
            if (message == null)
            {
                return;
            }
            // Every branch touches UI elements, so all handling runs inside InvokeOnMainThread.
            _threadService.InvokeOnMainThread(() =>
            {
                switch (message.GetType().Name)
                {
                    case nameof(OpenDropDownWindowMessage):
                        PopupDropDownModalView((OpenDropDownWindowMessage)message);
                        break;

                    case nameof(OpenModalWindowMessage):
                        PopupModal((OpenModalWindowMessage)message);
                        break;

                    case nameof(DiaglogViewMessage):
                        DialogViewMethod((DiaglogViewMessage)message);
                        break;

                    case nameof(OpenContextMenu):
                        PopupContextMenu((OpenContextMenu)message);
                        break;

                    case nameof(ShowNotificationMessage):
                        RecieveShowNotification((ShowNotificationMessage)message);
                        break;

                    case nameof(ShowCartNotificationMessage):
                        ReceiveShowCartNotification();
                        break;

                    case nameof(HideCartNotificationMessage):
                        ReceiveHideCartNotification();
                        break;

                    case nameof(BackButtonPressedMessage):
                        BackButtonPressed();
                        break;

                    case nameof(CloseModalWindowWithWebViewMessage):
                        CloseModal();
                        break;

                    case nameof(OpenLoginPageMessage):
                        // The login page is opened with a null navigation parameter.
                        _navigationService.Navigate<AuthPageViewModel>(null);
                        break;
                    default:
                        break;
                }
            });
        }

        #region Update state

        /// <summary>
        /// Update main page state
        /// </summary>
        /// <returns></returns>
        public async Task NavigateToContent(BaseContentPage contentPage, object param = null,
            bool disableAddingToHistory = false)
        {
            var currentPage = ContentPanel.Content as BaseContentPage;

            // The type check protects currentPage, which is null when the panel does not hold a
            // BaseContentPage.
            if (ContentPanel.Content is BaseContentPage)
            {
                await currentPage.OnNavigateFrom();
            }

            try
            {
                await ContentPanel.FadeTo(0, 150);

                ContentPanel.Content = contentPage;
                // An InvalidOperationException from the fade-in is only logged at debug level, so
                // navigation continues with the new content.
                try
                {
                    await ContentPanel.FadeTo(1, 150);
                }
                catch (InvalidOperationException ex)
                {
                    _logger.Debug(ex);
                }
                // A null page leaves the panel empty, and the finally block still refreshes the
                // panel state.
                if (contentPage == null)
                {
                    return;
                }

                if (contentPage.BindingContext is IContentPage contentProperties)
                {
                    // Any OpenViewState other than Default hides LeftPanel before the page starts.
                    if (contentProperties.NavigationPanelPanelBehavior.OpenViewState !=
                        NavigationPanelState.Default)
                    {
                        await LeftPanel.SetHidden();
                    }

                    IsOverlayPanel = contentProperties.NavigationPanelPanelBehavior.CanShowOver;
                }

                contentPage.SetToolbar(RootViewModel.ToolbarViewModel);

                // The specific exception types are caught before Exception, which takes the rest
                // with PageInitErrorText. None of them is rethrown, so the outer catch does not
                // restore the old content for OnNavigateTo failures.
                try
                {
                    await contentPage.OnNavigateTo(param);
                }
                catch (NoBundleException ex)
                {
                    await HandleError(ex, BookIsNotAvailableText);
                }
                catch (WebException ex)
                {
                    await HandleError(ex, ConnectionErrorText);
                }
                catch (HttpRequestException ex)
                {
                    await HandleError(ex, ConnectionErrorText);
                }
                catch (Exception ex)
                {
                    await HandleError(ex, PageInitErrorText);
                }
            }
            catch (Exception e)
            {
                // Logs the failure and puts currentPage back into the panel. currentPage can be
                // null, which leaves the panel empty.
                var logger = AppContainer.Container.Resolve<ILogger>();

                logger.Error(e, PageNavigateErrorText);

                ContentPanel.Content = currentPage;
            }
            finally
            {
                UpdatePanelState();
            }
        }

        /// <summary>
        /// Startup navigation runs on every appearance. Non-empty RunArguments open the reader with
        /// the first argument. Otherwise the schoolbag page opens when SchoolbagEnabled is set, and
        /// the demo page opens when it is not.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_leftMenuItemClickedSubscribed)
            {
                _leftMenuItemClickedSubscribed = true;
                RootViewModel.LeftMenuItemCicked += (sender, eventArgs) =>
                {
                    // The SwipeIsOpen task goes to UpdatePanelState, so menu input and the
                    // blocking layer follow the panel once its animation is awaited.
                    var task = LeftPanel.SwipeIsOpen();
                    UpdatePanelState(task);
                };
            }

            if (RunArguments.Args != null && RunArguments.Args.Any())
            {
                AppContainer.Container.Resolve<INavigationService>()
                    .Navigate<ReaderPageViewModel>(RunArguments.Args.First());
            }
            else if (RootViewModel.SchoolbagEnabled)
            {
                AppContainer.Container.Resolve<INavigationService>().Navigate<SchoolbagPageViewModel>();
            }
            else
            {
                AppContainer.Container.Resolve<INavigationService>().Navigate<DemoPageViewModel>();
            }
        }

        private void RootViewModel_UpdatePanelState(object sender, EventArgs e)
        {
            var task = LeftPanel.SwipeIsOpen();
            UpdatePanelState(task);
        }

        /// <summary>
        /// A null message is ignored. DisplayAlert shows the title and text with a single OK button
        /// inside an async main-thread callback.
        /// </summary>
        private void DialogViewMethod(DiaglogViewMessage dialogMessage)
        {
            if (dialogMessage == null)
            {
                return;
            }
            _threadService.InvokeOnMainThread(async () =>
            {
                await DisplayAlert(dialogMessage.Title, dialogMessage.Message, "OK");
            });

        }

        private void RootViewModel_CloseModalEvent(object sender, EventArgs e)
        {
            CloseModal();
        }

        /// <summary>
        /// Hides whichever modal host is visible and then clears the modal content. Exceptions are
        /// logged and not thrown, so neither the view-model event nor the message path fails.
        /// </summary>
        private void CloseModal()
        {
            try
            {
                if (ModalView.IsVisible)
                {
                    ModalView.IsVisible = false;
                }

                if (MobileModalView.IsVisible)
                {
                    MobileModalView.IsVisible = false;
                }

                HideAndCleanModalView();
            }
            catch (Exception e)
            {
                _logger.Error(e, "RootViewModel_CloseModalEvent error");
            }
        }

        private void PopupDropDownModalView(OpenDropDownWindowMessage message)
        {
            // The previous modal is always cleared first, so a message with IsOpen false just
            // closes the current one.
            HideAndCleanModalView();
            if (!message.IsOpen)
            {
                return;
            }

            ModalView.IsVisible = true;

            // After an iOS orientation change the modal is laid out once at Bounds.Location, using
            // the parent's width and the parent's height minus the anchor's height. For example, a
            // 1024 x 768 parent with a 48-high anchor gives 1024 x 720.
            if (_modalWillNeedLayout)
            {
                _modalWillNeedLayout = false;

                var panelSize = ModalView.Parent as VisualElement;
                var bounds = message.PositionRectangle;
                ModalView.Layout(new Rectangle(Bounds.Location,
                    new Size(panelSize.Width, panelSize.Height - bounds.Height)));
            }

            ModalView.ItemContent = message.DropView;
            ModalView.Title = message.Title;

            // Contexts are compared by hash code, so a context with the same hash is not
            // reassigned.
            if (ModalView.BindingContext?.GetHashCode() != message.BindingContext?.GetHashCode())
            {
                ModalView.BindingContext = message.BindingContext;
            }

            // Setting ItemContent's BindingContext to null and back makes its bindings re-evaluate
            // even when the same object is reused. The context type then selects Bookmarks, Notes
            // or None as the modal type.
            if (ModalView.ItemContent.BindingContext != null)
            {
                var bindingContext = ModalView.ItemContent.BindingContext;
                ModalView.ItemContent.BindingContext = null;
                ModalView.ItemContent.BindingContext = bindingContext;
                switch (bindingContext)
                {
                    case BookmarkViewModel _:
                        ModalView.ModalType = ModalType.Bookmarks;
                        break;
                    case NotesViewModel _:
                        ModalView.ModalType = ModalType.Notes;
                        break;
                    default:
                        ModalView.ModalType = ModalType.None;
                        break;
                }
            }


            // With IsAdjustToParent the drop-down sits at the anchor rectangle. Otherwise its
            // position is computed against the page size, with optional horizontal centering.
            if (message.IsAdjustToParent)
            {
                ModalView.ShowRealDropDown(message.PositionRectangle, message.ShowTitle);
            }
            else
            {
                ModalView.ShowDropDownPosition(message.PositionRectangle, Bounds.Size, message.IsHorizontalAlignByCenter);
            }

            // The fade-in is not awaited, so the method returns while the animation runs.
            ModalView.FadeTo(1, 150);
        }

        /// <summary>
        /// Uses the same close-then-open pattern as the drop-down, without a title, a modal type or
        /// the iOS layout pass. Placement uses the message's Position against the page size.
        /// </summary>
        private void PopupContextMenu(OpenContextMenu message)
        {
            HideAndCleanModalView();
            if (!message.IsOpen)
            {
                return;
            }
            else
            {
                ModalView.IsVisible = true;

                ModalView.ItemContent = message.DropView;

                if (ModalView.BindingContext?.GetHashCode() != message.BindingContext?.GetHashCode())
                {
                    ModalView.BindingContext = message.BindingContext;
                }

                ModalView.ShowContextMenuPosition(message.PositionRectangle, Bounds.Size, message.Position);

                ModalView.FadeTo(1, 150);
            }
        }

        /// <summary>
        /// When the dropped view's context is a BasePageViewModel, it is cleared before it is
        /// shown, and an interactive one also receives the root toolbar. Interactive pages on a
        /// small display go to MobileModalView, and all other cases go to ModalView. Both paths
        /// prefer the view model's PageName over message.Title.
        /// </summary>
        private void PopupModal(OpenModalWindowMessage message)
        {
            HideAndCleanModalView();
            var context = message.DropView.BindingContext as BasePageViewModel;
            context?.Clear();
            if (context is InteractivePageViewModel)
            {
                context.ToolbarViewModel = (BindingContext as RootViewModel).ToolbarViewModel;
            }

            if (_isSmallDisplay && context is InteractivePageViewModel)
            {
                MobileModalView.IsVisible = true;

                MobileModalView.ItemContent = message.DropView;
                MobileModalView.BindingContext = message.BindingContext;

                MobileModalView.Title = context?.PageName ?? message.Title;

                MobileModalView.SetModalPosition(message.DropView);

                MobileModalView.FadeTo(1, 150);
            }
            else
            {
                _threadService.InvokeOnMainThread(async () =>
                {
                    ModalView.IsVisible = true;

                    ModalView.ItemContent = message.DropView;
                    ModalView.BindingContext = message.BindingContext;

                    ModalView.Title = context?.PageName ?? message.Title;

                    // SetModalPosition runs 100 ms after ModalView has been made visible and given
                    // its content and binding context.
                    await Task.Delay(100);
                    ModalView.SetModalPosition(message.DropView);

                    ModalView.FadeTo(1, 150);
                });
            }
        }

        /// <summary>
        /// The method is async void, so callers continue at once. The content update always starts
        /// immediately, and when a panel animation task is given, both tasks are awaited together.
        /// </summary>
        private async void UpdatePanelState(Task panelAnimationTask = null)
        {
            var animationTask = ContentAnimationTask();
            if (panelAnimationTask != null)
            {
                await Task.WhenAll(panelAnimationTask, animationTask);
            }
            else
            {
                await animationTask;
            }
        }

        /// <summary>
        /// When the panel is closed, the method waits 200 ms and then reads IsOpen again before
        /// setting the state. When the panel is open, Menu takes input and NonNavigationBlock
        /// appears at once. For example, a closed panel leaves Menu input-transparent and the block
        /// hidden.
        /// </summary>
        private async Task ContentAnimationTask()
        {
            if (!LeftPanel.IsOpen)
            {
                await Task.Delay(200);
            }

            Menu.InputTransparent = !LeftPanel.IsOpen;
            NonNavigationBlock.IsVisible = LeftPanel.IsOpen;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Task.Yield returns control to the awaiting caller first. The error is then logged under
        /// PageNavigateErrorText, the given title is shown as a notification, and the app navigates
        /// back if it can.
        /// </summary>
        private async Task HandleError(Exception ex, string title)
        {
            await Task.Yield();
            _logger.Error(ex, PageNavigateErrorText);
            ShowNotification(title);
            NavigateBack();
        }

        /// <summary>
        /// Nothing happens when there is no history to go back to. Failures in resolving the
        /// service or in GoBack are logged and not thrown.
        /// </summary>
        private void NavigateBack()
        {
            try
            {
                var navigationService = AppContainer.Container.Resolve<INavigationService>();

                if (navigationService.CanGoBack)
                {
                    navigationService.GoBack();
                }
            }
            catch (Exception e)
            {
                var logger = AppContainer.Container.Resolve<ILogger>();

                logger.Error(e, $"Ошибка возврата на предыдущую страницу после попытки навигации на страницу");
            }
        }
        #endregion

        /// <summary>
        /// Null messages are ignored, and the text is shown through ShowNotification on the main
        /// thread.
        /// </summary>
        private void RecieveShowNotification(ShowNotificationMessage notificationMessage)
        {
            if (notificationMessage == null)
            {
                return;
            }
            _threadService.InvokeOnMainThread(() =>
            {
                ShowNotification(notificationMessage.NotificationMessage);
            });
        }

        /// <summary>
        /// The method is async void, so the caller continues while the notification stays visible
        /// for 5000 ms before HideNotification runs.
        /// </summary>
        private async void ShowNotification(string message)
        {
            NotificationMessage.Text = message;
            NotificationControl.IsVisible = true;
            await Task.Delay(5000);
            HideNotification();
        }
    }
}
