/*
 * Two cells show a ShopItemView: the FastGridCell creates it in InitializeCell, and the ViewCell
 * variant clears the view's gesture recognizers after creating it.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.ShopControls
{
    public class ShopItemCell : FastGridCell
    {
        protected override void InitializeCell()
        {
            View = new ShopItemView();
        }

        protected override void SetupCell(bool isRecycled)
        {
        }
    }

    public class ShopItemCellVertical : ViewCell
    {
        public ShopItemCellVertical()
        {
            View = new ShopItemView();

            View.GestureRecognizers.Clear();
        }
    }
}
