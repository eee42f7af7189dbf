/*
 * Code-behind for a compiled XAML page that builds its layout and keeps a typed copy of its
 * binding context.
 */
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookCardPage : BaseContentPage
    {
        private BookCardPageViewModel _viewModel = null;

        public BookCardPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as cast leaves the field null when the new context is null or another type.
            _viewModel = BindingContext as BookCardPageViewModel;
        }
    }
}
