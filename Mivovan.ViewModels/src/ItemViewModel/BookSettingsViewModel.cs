/*
 * Holds the reader's settings panel state: font size, line size, which controls are visible and
 * whether pages are shown two at a time. Slider changes arrive through UpdateUICommand, are sent
 * on the event bus as ApplySettingMessage and saved to the app settings. The multi-page flag is
 * also saved and announced through ChangePagesMode as 1 or 2. An OrientationChangedMessage from
 * the event bus updates the shared screen orientation, which decides whether multi-page mode can
 * be turned on.
 */
using System;

using Mivovan.Core.Services;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Content;
using Mivovan.Forms.Core.Services;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Xamarin.Forms;


namespace Mivovan.ViewModels.ItemViewModel
{
	public class BookSettingsViewModel : BaseViewModel, IEventBusSubscriber
	{
		/// <summary>
		/// Screen width in pixels that must be exceeded before the orientation switch is shown.
		/// </summary>
		const double MINIMUM_WIDTH_FOR_MULTIPAGE_MODE = 1300;
		private readonly IEventBusManager _eventBus;


		private readonly IAppSettings _appSettings;
		private readonly IContentFeatures _contentFeatures;
		private readonly IAnalytics _analytics;

		public event EventHandler<int> ChangePagesMode;

		public BookSettingsViewModel(IEventBusManager eventBus, IThreadService threadService,
			IAppSettings appSettings, IContentFeatures contentFeatures, IAnalytics analytics)
		{
			_eventBus = eventBus;
			_appSettings = appSettings;
			_contentFeatures = contentFeatures;
			_analytics = analytics;

			var isPdf = _contentFeatures.IsPdf;
			// Stored in the fields rather than through the properties, so no change notifications
			// are raised during construction.
			_fontSize = _appSettings.Settings.FontSize;
			_lineSize = _appSettings.Settings.LineSize;

			FontSizeVisible = !isPdf;

			// The orientation switch appears only for PDF content on WPF or GTK with a screen
			// wider than 1300 pixels.
			ChangeOrientationVisible = isPdf
			                           && (Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "GTK")
			                           && UIHelper.PixelScreenSize.Width > MINIMUM_WIDTH_FOR_MULTIPAGE_MODE;


			// A stored value of 2 enables multi-page mode, and with no settings the mode counts as
			// 1. Because this goes through the setter, a stored 2 is ignored in portrait
			// orientation and otherwise saved again; ChangePagesMode can have no handlers at this
			// point.
			int mode = _appSettings?.Settings?.PagePerContainer ?? 1;
			IsMultiPageModeEnabled = mode != 1;

			UpdateUICommand = new ActionCommand<SliderData>(UpdateUIHandler);

			_eventBus.Subscribe<OrientationChangedMessage>(this);
		}

		bool _isMultiPageModeEnabled;

		public bool IsMultiPageModeEnabled
		{
			get
			{
				return _isMultiPageModeEnabled;
			}
			set
			{
				if (_isMultiPageModeEnabled == value)
					return;

				// Multi-page mode cannot be turned on in portrait orientation; turning it off is
				// always allowed.
				if (value && UIHelper.ScreenOrientationMode == UIHelper.ScreenOrientation.Portrait)
					return;

				_isMultiPageModeEnabled = value;
				OnPropertyChanged();

				// Saved as 2 pages per container when on and 1 when off, and listeners get the
				// same number with a null sender.
				var mode = value ? 2 : 1;

				_appSettings.Settings.PagePerContainer = mode;
				_appSettings.SaveSettings();

				ChangePagesMode?.Invoke(null, mode);
			}
		}
		
		
		
		
		ActionCommand<SliderData> _updateUiCommand;
		int _fontSize;
		int _lineSize;
		bool _fontSizeVisible;
		/// <summary>
		/// The line size control is hidden on small displays.
		/// </summary>
		bool _lineSizeVisible = !Core.Services.Helper.DisplayMetric.IsSmallDisplay;
		bool _changeOrientationVisible;

		public ActionCommand<SliderData> UpdateUICommand
		{
			get { return _updateUiCommand; }
			set
			{
				if (Equals(_updateUiCommand, value))
					return;
				_updateUiCommand = value;
				OnPropertyChanged();
			}
		}

		public bool FontSizeVisible
		{
			get { return _fontSizeVisible; }
			set
			{
				if (_fontSizeVisible == value)
					return;
				_fontSizeVisible = value;
				OnPropertyChanged();
			}
		}

		public bool LineSizeVisible
		{
			get { return _lineSizeVisible; }
			set
			{
				if (_lineSizeVisible == value)
					return;
				_lineSizeVisible = value;
				OnPropertyChanged();
			}
		}

		public bool ChangeOrientationVisible
		{
			get { return _changeOrientationVisible; }
			set
			{
				if (_changeOrientationVisible == value)
					return;
				_changeOrientationVisible = value;
				OnPropertyChanged();
			}
		}

		public int FontSize
		{
			get { return _fontSize; }
			set
			{
				if (_fontSize == value)
					return;

				_fontSize = value;
				OnPropertyChanged();
			}
		}

		public int LineSize
		{
			get { return _lineSize; }
			set
			{
				if (_lineSize == value)
					return;
				_lineSize = value;
				OnPropertyChanged();
			}
		}

		public void Subscribe()
		{
		}

		public void UnSubscribe()
		{
		}

		void UpdateUIHandler(SliderData obj)
		{
			// Any slider other than the font size slider is treated as the line size slider, and
			// its message is typed ImageSizeChangeSlider.
			if (obj.SliderType == SliderType.FontSizeChangeSlider)
			{
				FontSize = obj.SliderValue;

				_eventBus.Send(new ApplySettingMessage()
				{
					Value = FontSize,
					Type = SliderType.FontSizeChangeSlider
				});
			}
			else
			{
				LineSize = obj.SliderValue;

				_eventBus.Send(new ApplySettingMessage()
				{
					Value = LineSize,
					Type = SliderType.ImageSizeChangeSlider
				});
			}

			// Both values are saved after either slider moves, so the stored pair always matches
			// the properties.
			_appSettings.Settings.FontSize = FontSize;
			_appSettings.Settings.LineSize = LineSize;
			
			_appSettings.SaveSettings();
		}

		public void MessageReceived(object message)
		{
			if (message is OrientationChangedMessage msg)
			{
				var paperPerPage = msg.PaperPerPage;
				// One paper page per screen means portrait; any other count means album.
				UIHelper.ScreenOrientationMode = paperPerPage == 1
					? UIHelper.ScreenOrientation.Portrait
					: UIHelper.ScreenOrientation.Album;

				// With ZoomFont content only the orientation is updated, and no page mode change
				// is raised.
				if (_contentFeatures.ZoomFont)
					return;

				// In album orientation the page mode changes only if multi-page mode is already
				// stored; a message for one page raises ChangePagesMode with 1. The mode received
				// here is not saved.
				if (UIHelper.ScreenOrientationMode == UIHelper.ScreenOrientation.Album
				    && _appSettings.Settings.PagePerContainer == 1)
					return;

				ChangePagesMode?.Invoke(null, paperPerPage);
			}
		}
	}
}
