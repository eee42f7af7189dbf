/*
 * Page whose constructor only loads its XAML layout through the generated InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class UserMenuPage : BaseContentPage
    {
        public UserMenuPage()
        {
            InitializeComponent();
        }
    }
}
