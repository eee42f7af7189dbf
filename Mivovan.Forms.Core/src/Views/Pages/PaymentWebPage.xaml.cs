/*
 * Hosts a web view for a payment page, with a button that opens its developer tools, and tears the
 * page down in Clear.
 */
using Mivovan.ViewModels.PageViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentWebPage : BaseContentPage
    {
        /// <summary>
        /// Does nothing once Clear has set WebViewControl to null.
        /// </summary>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            WebViewControl?.ShowDevTools();
        }

        Xamarin.Forms.Button _button;
        public PaymentWebPage()
        {
            InitializeComponent();
        }
        public override async Task Clear()
        {
            await base.Clear();
            WebViewControl?.Clear();
            if (BindingContext is BasePageViewModel viewModel)
            {
                await viewModel.OnNavigateFrom();
            }

            // The control is nulled only after it is cleared and the view model is notified, so
            // later calls see null and skip it.
            WebViewControl = null;
            RootGrid?.Children.Clear();
        }
    }
}
