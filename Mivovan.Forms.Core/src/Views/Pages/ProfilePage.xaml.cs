/*
 * A button click opens developer tools on webViewControl, and Clear tears the page down in order
 * after the base cleanup.
 */
using Mivovan.ViewModels.PageViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : BaseContentPage
    {
        Button _button;

        public ProfilePage()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            webViewControl?.ShowDevTools();
        }

        public override async Task Clear()
        {
            await base.Clear();
            webViewControl?.Clear();
            // Only a BasePageViewModel binding context gets OnNavigateFrom; a null or other
            // context skips the call.
            if (BindingContext is BasePageViewModel pageControl)
                await pageControl.OnNavigateFrom();
            // The field is cleared only after its Clear call and the view-model hook, so any later
            // ?. call on it does nothing.
            webViewControl = null;
            AuthGrid?.Children.Clear();
        }
    }
}
