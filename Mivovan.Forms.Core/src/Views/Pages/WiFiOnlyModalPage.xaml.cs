/*
 * Code-behind for a page whose constructor only builds the layout declared in its XAML.
 */
namespace Mivovan.Forms.Core.Views.Pages
{
    using Mivovan.Forms.Core.DIContainer;
    using Mivovan.ViewModels.PageViewModel;
    using Xamarin.Forms.Xaml;

    public partial class WiFiOnlyModalPage : BaseContentPage
    {
        public WiFiOnlyModalPage()
        {
            // Creates the XAML-declared controls; without this call the page stays empty.
            this.InitializeComponent();
        }
    }
}
