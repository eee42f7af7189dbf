/*
 * Shows a payment web page. The WebViewModel is made once with payment-script injection and with
 * every navigation accepted. Each navigation then points it at the address it was given. A
 * parameter that is not a string sets the address to null.
 */
using System.Threading.Tasks;
using Mivovan.Core.Services;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.PageViewModel
{
    /// <summary>
    /// Web page of a payment: loads the address it is opened with, with the payment script
    /// injected.
    /// </summary>
    public class PaymentWebPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// The flags are set when the field is made, so each navigation only needs to change the
        /// address.
        /// </summary>
        private WebViewModel _webViewModel = new WebViewModel
        {
            InjectMivovanPay = true,
            AcceptAllNavigations = true
        };

        public PaymentWebPageViewModel(INavigationService navigationService, IAnalytics analytics)
            : base(navigationService, analytics)
        {
        }

        /// <summary>
        /// The name stays empty, so this page shows no title of its own.
        /// </summary>
        public override string PageName { get; } = "";

        public WebViewModel WebViewModel
        {
            get { return _webViewModel; }
            set
            {
                if (Equals(_webViewModel, value))
                    return;

                _webViewModel = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnNavigateTo(object objParam = null)
        {
            // A non-string parameter gives null here, leaving the web view with no address.
            WebViewModel.Url = objParam as string;

            await base.OnNavigateTo(objParam);
        }
    }
}
