/*
 * Supplies a grid cell whose view is a new SchoolBagItemView with exactly one tap recognizer;
 * per-use setup does nothing.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
	public class SchoolBagItemCell : FastGridCell
	{
		protected override void InitializeCell()
		{
			View = new SchoolBagItemView ();
			View.GestureRecognizers.Clear ();
			View.GestureRecognizers.Add (
				new TapGestureRecognizer ()
			);
		}

		protected override void SetupCell (bool isRecycled)
		{
		}
	}
}
