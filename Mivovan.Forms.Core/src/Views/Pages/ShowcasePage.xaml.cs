/*
 * Sets up the showcase page from its XAML, gives the book list container a tighter margin on small
 * displays, and fills it with a Windows catalog list on WPF or the shared catalog list elsewhere.
 */
using Mivovan.Forms.Core.Views.Controls.CatalogsControls;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowcasePage
    {
        public ShowcasePage() 
        {
            InitializeComponent();
            // InitializeComponent has to run first, because it creates BookListContainer, which
            // every later line uses.
            if (Mivovan.Core.Services.Helper.DisplayMetric.IsSmallDisplay)
            {
                BookListContainer.Margin = new Thickness(20, 20, 10, 0);
                BookListContainer.IsEnabled = true;
            }
            if (Device.RuntimePlatform == "WPF")
            {
                BookListContainer.Content = new CatalogsListViewWindows();
            }
            else
            {
                BookListContainer.Content = new CatalogsListView();
            }
        }
    }
}
