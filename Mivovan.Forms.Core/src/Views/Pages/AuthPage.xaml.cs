/*
 * Hosts a web view in a page and tears it down in Clear: base cleanup first, then the web view,
 * then the view model's leave-page hook, then the grid's children.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthPage : BaseContentPage
    {
        private Button _button;

        public AuthPage()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The null check skips the call once Clear has set the control to null.
            webViewControl?.ShowDevTools();
        }

        public override async Task Clear()
        {
            await base.Clear();

            webViewControl?.Clear();

            if (BindingContext is BasePageViewModel basePageViewModel)
            {
                await basePageViewModel.OnNavigateFrom();
            }

            // After this, a repeated Clear or a later click skips the control through its null
            // checks.
            webViewControl = null;

            AuthGrid?.Children.Clear();
        }
    }
}
