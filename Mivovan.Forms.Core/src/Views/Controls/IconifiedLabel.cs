/*
 * Label subclass whose constructor gives every instance one fixed font family.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
	public class IconifiedLabel : Label
	{
		public IconifiedLabel() : base()
		{
			FontFamily = "Pelrevex_font";
		}
	}
}
