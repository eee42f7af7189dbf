/*
 * Extends BaseWebViewModel with boolean switches for a web view, each raising a property change
 * only when its value actually changes. Every flag starts false because none has an initializer.
 * This class only stores and announces the values; acting on them is left to whatever binds to
 * these properties.
 */
namespace Mivovan.ViewModels.PageViewModel.ReaderPageModels
{
    public class WebViewModel : BaseWebViewModel
    {
		private bool _isInteractive;

		public bool IsInteractive
		{
			get { return _isInteractive; }
			set
			{
				if (_isInteractive == value) return;
				_isInteractive = value;
				OnPropertyChanged(nameof(IsInteractive));
			}
		}


		/// <summary>
		/// The Inject flags follow the same pattern: setting one to true only records it and
		/// notifies listeners.
		/// </summary>
		private bool _injectReadium;

		public bool InjectReadium
		{
			get { return _injectReadium; }
			set
			{
				if (_injectReadium == value) return;
				_injectReadium = value;
				OnPropertyChanged(nameof(InjectReadium));
			}
		}

		private bool _injectMivovanPay;

		public bool InjectMivovanPay
		{
			get { return _injectMivovanPay; }
			set
			{
				if (_injectMivovanPay == value) return;
				_injectMivovanPay = value;
				OnPropertyChanged(nameof(InjectMivovanPay));
			}
		}

		private bool _injectPageBreak;

		public bool InjectPageBreak
		{
			get { return _injectPageBreak; }
			set
			{
				if (_injectPageBreak == value) return;
				_injectPageBreak = value;
				OnPropertyChanged(nameof(InjectPageBreak));
			}
		}

		private bool _useLocalServerAsProxy;

		public bool UseLocalServerAsProxy
		{
			get { return _useLocalServerAsProxy; }
			set
			{
				if (_useLocalServerAsProxy == value) return;
				_useLocalServerAsProxy = value;
				OnPropertyChanged(nameof(UseLocalServerAsProxy));
			}
		}

		private bool _acceptAllNavigations;

		public bool AcceptAllNavigations
		{
			get { return _acceptAllNavigations; }
			set
			{
				if (_acceptAllNavigations == value) return;
				_acceptAllNavigations = value;
				OnPropertyChanged(nameof(AcceptAllNavigations));
			}
		}

		private bool _canLoadZipFiles;

		public bool CanLoadZipFiles
		{
			get { return _canLoadZipFiles; }
			set
			{
				if (_canLoadZipFiles == value) return;
				_canLoadZipFiles = value;
				OnPropertyChanged(nameof(CanLoadZipFiles));
			}
		}


		/// <summary>
		/// ClearCookies is a stored flag like the rest; this class clears nothing itself.
		/// </summary>
		private bool _clearCookies;

		public bool ClearCookies
		{
			get { return _clearCookies; }
			set
			{
				if (_clearCookies == value) return;
				_clearCookies = value;
				OnPropertyChanged(nameof(ClearCookies));
			}
		}
	}
}
