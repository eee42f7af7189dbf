/*
 * A page whose constructor only loads its XAML layout; any other behaviour comes from
 * BaseContentPage.
 */
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    public partial class NotificationPage : BaseContentPage
    {
        public NotificationPage()
        {
            InitializeComponent();
        }
    }
}
