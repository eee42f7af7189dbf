using Mivovan.ViewModels.PageViewModel;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
    public class SchoolBagItemCellVertical : ViewCell
    {
        public SchoolBagItemCellVertical()
        {
            View = new SchoolBagItemView();

            // Starts with no tap handlers; the book's command is attached per binding.
            View.GestureRecognizers.Clear();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is null)
            {
                return;
            }

            // Each context change replaces the earlier tap recognizer, so a
            // reused cell keeps only the one for the book currently bound.
            if (BindingContext is BookItemViewModel)
            {
                BookItemViewModel model = BindingContext as BookItemViewModel;

                View.GestureRecognizers.Clear();
                View.GestureRecognizers.Add(new TapGestureRecognizer { Command = model?.BookClickCommand });
            }
        }
    }
}
