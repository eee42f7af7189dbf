/*
 * Modal view model that asks whether downloads may use mobile data. OnNavigateTo stores the book
 * passed in, or null, and that value decides what confirming does. With a book, only that book is
 * downloaded; without one, a download of the whole school bag starts in the background. Cancel and
 * a completed confirm close the modal by sending a message on the event bus rather than through
 * the navigation service.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Xamarin.Forms;

namespace Mivovan.ViewModels.PageViewModel
{
    public class WiFiOnlyModalPageViewModel : BasePageViewModel
    {
        private readonly IEventBusManager _busManager;
        private readonly IAppSettings _appSettings;
        private readonly IDownloadService _downloadService;
        private readonly ISchoolBagService _schoolBagService;
        private readonly ILogger _logger;
        private BookEntity _book;
        public override string PageName { get; } = "Скачивание контента";
        public WiFiOnlyModalPageViewModel(IEventBusManager busManager, IAppSettings appSettings,
            IDownloadService downloadService, ISchoolBagService schoolBagService, ILogger logger,
            INavigationService navigationService, IAnalytics analytics) : base(navigationService, analytics)
        {
            _busManager = busManager;
            _appSettings = appSettings;
            _downloadService = downloadService;
            _schoolBagService = schoolBagService;
            _logger = logger;
            AllowUseMobileTraffic = new ActionCommand(AllowUseMobileTrafficHandler);
            CancelCommand = new ActionCommand(CancelHandler);
        }

        public ActionCommand CancelCommand { get; }

        private void CancelHandler()
        {
            _busManager.Send(new CloseModalWindowMessage());
        }

        public ActionCommand AllowUseMobileTraffic { get; }

        private void AllowUseMobileTrafficHandler()
        {
            // The Wi-Fi-only setting is cleared and saved before any download begins. It therefore
            // stays off even if the book turns out to have no download URL.
            _appSettings.Settings.UseWiFiOnly = false;
            _appSettings.SaveSettings();
            if (_book!=null)
            {
                if (_book?.DownloadUrl == null)
                {
                    _busManager.Send(new ShowNotificationMessage()
                    { NotificationMessage = "Книга недоступна для скачивания" });
                    // This early return skips the close message at the end, so the modal stays
                    // open while the notification is shown.
                    return;
                }
                _downloadService.DownloadBook(_book);
            }
            else
            {
                // DownloadAll runs on a worker task that is not awaited, so the modal closes at
                // once. Any exception it throws is only written to the debug log.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _schoolBagService.DownloadAll();
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e);
                    }
                });
            }
            _busManager.Send(new CloseModalWindowMessage());

        }

        public override async Task OnNavigateTo(object objParam)
        {
            if (objParam!=null)
            {
                // Any argument that is not a BookEntity becomes null through the as-cast. It is
                // then treated like no argument, which means everything is downloaded.
                _book = (objParam as BookEntity);
            }
            else
            {
                _book = null;
            }
            // The base handler always receives null, not objParam.
            await base.OnNavigateTo(null);
        }
    }
}
