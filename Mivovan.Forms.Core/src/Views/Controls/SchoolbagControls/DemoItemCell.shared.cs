/*
 * Supplies a grid cell whose view is a new DemoItemView with exactly one tap recognizer; per-use
 * setup does nothing.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls.SchoolbagControls
{
	public class DemoItemCell : FastGridCell
	{
		protected override void InitializeCell()
		{
			View = new DemoItemView ();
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
