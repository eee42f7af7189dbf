/*
 * Shows a product page whose cached cover image follows the view model's Cover; when a
 * ShowcaseProductPageViewModel becomes the context, the image gets Cover at once and is rebound.
 */
using Mivovan.Forms.Core.DIContainer;
using Mivovan.ViewModels.PageViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mivovan.Forms.Core.Views.Controls;

namespace Mivovan.Forms.Core.Views.Pages
{
	// Compiled like the other pages: runtime loading sets the XAML's BindingContext before
	// coverImage is assigned, and OnBindingContextChanged then throws.
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShowcaseProductPage : BaseContentPage
	{
        public ShowcaseProductPage()
		{
            InitializeComponent();

            // This must run after InitializeComponent, which assigns coverImage.
            coverImage.SetBinding(CrossCachedImage.SourceProperty, "Cover");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var model = BindingContext as ShowcaseProductPageViewModel;
            if (model == null)
            {
                // Any other context, including null, leaves the image unchanged.
                return;
            }
            coverImage.SetValue(CrossCachedImage.SourceProperty, model.Cover);
            // A direct SetValue can drop the existing binding, so binding again keeps later Cover
            // changes flowing.
            coverImage.SetBinding(CrossCachedImage.SourceProperty, "Cover");
        }
	}
}
