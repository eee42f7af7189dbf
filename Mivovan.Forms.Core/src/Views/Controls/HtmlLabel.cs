/*
 * A Label subtype that adds no behavior beyond an empty constructor.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class HtmlLabel: Label
    {
		public HtmlLabel()
        {
        }
    }
}
