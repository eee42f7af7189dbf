/*
 * Supplies a fast grid cell whose view is a new catalog item view created at initialization.
 * SetupCell does nothing, so recycled cells rely on the view's own binding-context handling.
 */
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Services.Helper;
using Mivovan.ViewModels.ItemViewModel;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.CatalogsControls
{
    public class CatalogsItemCell : FastGridCell
    {
        protected override void InitializeCell()
        {
            View = new CatalogItemView();
        }

        protected override void SetupCell(bool isRecycled)
        {          
        }
    }
}
