/*
 * An Image subclass that adds no behavior of its own.
 */
using Xamarin.Forms;


namespace Mivovan.Forms.Core.Views.Controls
{
	public class CrossImage : Image
	{
		public CrossImage()
		{
		}
	}
}
