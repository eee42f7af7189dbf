/*
 * A ScrollView subtype whose constructor adds no behavior.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class ScrollViewWithoutScrollBar : ScrollView
    {
        public ScrollViewWithoutScrollBar()
        {
            
        }
    }
}
