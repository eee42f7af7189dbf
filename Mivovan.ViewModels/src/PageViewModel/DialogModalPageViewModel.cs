/*
 * Drives a confirmation dialog. OnNavigateTo takes a DialogModalMessage, shows its text and
 * enables buttons by its Type, and OkMethod later reads the same stored message to choose an
 * action. Download actions first check connectivity and the Wi-Fi-only setting, then call the
 * school bag service on a background task and log any exception. Reset and log actions write a log
 * line and call the reset service. Nearly every path ends by sending CloseModalWindowMessage on
 * the event bus; the no-network path sends a notification instead and leaves the dialog open.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.PageViewModel.ToolbarItems;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
	public class DialogModalPageViewModel : BasePageViewModel
	{
		private readonly IAuthService _authService;
		private readonly IAppSettings _appSettings;
		private readonly IEventBusManager _busManager;
		private readonly INetworkService _networkService;
		private readonly IThreadService _threadService;
		/// <summary>
		/// Set on each navigation and read by OkMethod. It stays null when the navigation parameter
		/// is not a DialogModalMessage, and OK then does nothing.
		/// </summary>
		private DialogModalMessage _dialogMessage;
		private readonly ISchoolBagService _schoolBagService;
		private readonly INetworkConnection _networkConnection;
		private readonly ILogger _logger;
		private readonly IResetService _resetService;

		public DialogModalPageViewModel(
			INavigationService navigationService,
			ISchoolBagService schoolBagService,
			IAuthService authService,
			IAppSettings appSettings,
			IEventBusManager busManager,
			INetworkService networkService,
			INetworkConnection networkConnection,
			IResetService resetService,
			ILogger logger,
			IThreadService threadService,
			IAnalytics analytics)
			: base(navigationService, analytics)
		{
			_authService = authService;
			_appSettings = appSettings;
			_busManager = busManager;
			_networkService = networkService;
			_threadService = threadService;
			_networkConnection = networkConnection;
			_schoolBagService = schoolBagService;
			_resetService = resetService;
			_logger = logger;
			// Both commands are bound once here; the enable flags set in OnNavigateTo decide which
			// buttons the user can press.
			OkCommand = new ActionCommand(OkMethod);
			CancelCommand = new ActionCommand(CancelMethod);
		}

		public override async Task OnNavigateTo(object param = null)
		{
			// A parameter of another type becomes null through "as". Message is then cleared and
			// the button flags keep their previous values, which start as OK on, Cancel on and
			// Update off.
			_dialogMessage = param as DialogModalMessage;
			Message = _dialogMessage?.Message;

			if (_dialogMessage != null)
			{
				if (_dialogMessage.Type == DialogModalType.Update)
				{
					UpdateButtonEnable = true;
					OkButtonEnable = false;
					CancelButtonEnable = false;
				}
				else if (_dialogMessage.Type == DialogModalType.Notify)
				{
					UpdateButtonEnable = false;
					OkButtonEnable = true;
					CancelButtonEnable = false;
				}
				else
				{
					// Every other type, such as DownloadAll or ResetWebCache, enables both OK and
					// Cancel and disables Update.
					UpdateButtonEnable = false;
					OkButtonEnable = true;
					CancelButtonEnable = true;
				}
			}

			await base.OnNavigateTo();
		}

		public override string PageName { get; } = "Внимание";

		private string _message;

		public string Message
		{
			get { return _message; }

			set
			{
				if (string.Equals(_message, value)) return;
				_message = value;
				OnPropertyChanged();
			}
		}

		private bool _updateButtonEnable;

		public bool UpdateButtonEnable
		{
			get { return _updateButtonEnable; }
			set
			{
				if (_updateButtonEnable == value) return;
				_updateButtonEnable = value;
				OnPropertyChanged();
			}
		}

		private bool _okButtonEnable = true;

		public bool OkButtonEnable
		{
			get { return _okButtonEnable; }
			set
			{
				if (_okButtonEnable == value) return;
				_okButtonEnable = value;
				OnPropertyChanged();
			}
		}

		private bool _cancelButtonEnable = true;

		public bool CancelButtonEnable
		{
			get { return _cancelButtonEnable; }
			set
			{
				if (_cancelButtonEnable == value) return;
				_cancelButtonEnable = value;
				OnPropertyChanged();
			}
		}

		private ActionCommand _ok;

		public ActionCommand OkCommand
		{
			get { return _ok; }
			set
			{
				if (Equals(_ok, value)) return;
				_ok = value;
				OnPropertyChanged();
			}
		}

		private ActionCommand _cancel;


		public ActionCommand CancelCommand
		{
			get { return _cancel; }
			set
			{
				if (Equals(_cancel, value)) return;
				_cancel = value;
				OnPropertyChanged();
			}
		}

		private void OkMethod()
		{
			// Returns when OnNavigateTo received no DialogModalMessage. A Type with no branch
			// below, such as Update, also does nothing here.
			if (_dialogMessage == null) return;

			if (_dialogMessage.Type == DialogModalType.DownloadAll) DownloadAll();
			else if (_dialogMessage.Type == DialogModalType.StopDownloadAll) StopDownloadAll();
			else if (_dialogMessage.Type == DialogModalType.ResetBookCovers) ResetBookCovers();
			else if (_dialogMessage.Type == DialogModalType.ResetWebCache) ResetWebCache();
			else if (_dialogMessage.Type == DialogModalType.ResetOfflineEfu) ResetOfflineEfu();
			else if (_dialogMessage.Type == DialogModalType.MakeLogPackage) MakeLogPackage();
			else if (_dialogMessage.Type == DialogModalType.Notify) CancelMethod();
		}

		/// <summary>
		/// Only closes the modal. OkMethod reuses it for Notify, so OK on a notice just dismisses
		/// it.
		/// </summary>
		private void CancelMethod()
		{
			_busManager.Send(new CloseModalWindowMessage());
		}

		private void DownloadAll()
		{
			_analytics.LogEvent("download_all_books", null);

			// With no connection the user gets a notification and the dialog stays open, because
			// this branch returns before any close message is sent.
			if (!_networkConnection.CheckNetworkConnection())
			{
				_busManager.Send(new ShowNotificationMessage { NotificationMessage = "Отсутствует подключение к интернету" });
				return;
			}

			// If the Wi-Fi-only setting is on and the link is not Wi-Fi, this dialog is closed
			// first and the Wi-Fi-only modal opens in its place; no download starts.
			if (_appSettings.Settings.UseWiFiOnly && !_networkConnection.IsWiFiConnection())
			{
				_busManager.Send(new CloseModalWindowMessage());
				_navigationService.NavigateModal<WiFiOnlyModalPageViewModel>();
				return;
			}

			// The download runs on a thread-pool task that is not awaited, so the dialog closes at
			// once. Errors inside the task are logged rather than reaching the caller.
			Task.Run(() =>
			{
				try
				{
					_schoolBagService?.DownloadAll();
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			});

			_busManager.Send(new CloseModalWindowMessage());
		}

		/// <summary>
		/// Applies the same connection and Wi-Fi-only checks as DownloadAll before stopping all
		/// downloads in the background.
		/// </summary>
		private void StopDownloadAll()
		{
			if (!_networkConnection.CheckNetworkConnection())
			{
				_busManager.Send(new ShowNotificationMessage { NotificationMessage = "Отсутствует подключение к интернету" });
				return;
			}

			if (_appSettings.Settings.UseWiFiOnly && !_networkConnection.IsWiFiConnection())
			{
				_busManager.Send(new CloseModalWindowMessage());
				_navigationService.NavigateModal<WiFiOnlyModalPageViewModel>();
				return;
			}

			Task.Run(() =>
			{
				try
				{
					_schoolBagService?.StopAll();
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			});

			_busManager.Send(new CloseModalWindowMessage());
		}

		private void ResetBookCovers()
		{
			_logger.Info("Запущена процедура сброса обложек портфеля");
			_resetService.ResetBookCovers();
			_busManager.Send(new CloseModalWindowMessage());
		}

		private void ResetWebCache()
		{
			_logger.Info("Запущена процедура сброса веб-кеша");
			// Logout is called before the web cache reset, and both run before the close message
			// is sent.
			_authService.Logout();
			_resetService.ResetWebCache();
			_busManager.Send(new CloseModalWindowMessage());
		}

		private void ResetOfflineEfu()
		{
			_logger.Info("Запущена процедура очистки загруженных учебников");
			_resetService.ResetOfflineEfu();
			_busManager.Send(new CloseModalWindowMessage());
		}

		private void MakeLogPackage()
		{
			_logger.Info("Запущена процедура формирования архива с логами");
			_resetService.MakeLogPackage();
			_busManager.Send(new CloseModalWindowMessage());
		}
	}
}
