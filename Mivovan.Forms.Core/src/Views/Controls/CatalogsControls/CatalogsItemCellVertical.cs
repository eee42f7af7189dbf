/*
 * A list cell whose view is a CatalogsItemView with its gesture recognizers cleared.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.CatalogsControls
{
  public class CatalogsItemCellVertical : ViewCell
    {
        public CatalogsItemCellVertical ()
		{
			View = new CatalogsItemView();
            View.GestureRecognizers.Clear();
		}
    }
}
