using System.Threading.Tasks;
using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class InteractivePage : BaseContentPage
    {
        private Xamarin.Forms.Button _button;

        public InteractivePage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Does nothing once Clear has set WebViewControl to null, because of the null-conditional
        /// call.
        /// </summary>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            WebViewControl?.ShowDevTools();
        }

        public override async Task Clear()
        {
            await base.Clear();
            WebViewControl?.Clear();
            // Only a BasePageViewModel binding context is told about leaving the page; any other
            // context is skipped.
            if (BindingContext is BasePageViewModel viewModel) {
                await viewModel.OnNavigateFrom();
            }

            // Dropping the reference makes later calls such as Button_Clicked and a second Clear
            // no-ops on the control.
            WebViewControl = null;
            RootGrid?.Children.Clear();
        }
    }
}
