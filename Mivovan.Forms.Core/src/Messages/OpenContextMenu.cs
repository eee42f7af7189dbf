/*
 * Data for a context-menu request: target rectangle, view to show, open flag, view model and a
 * point.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Messages
{
    public class OpenContextMenu
    {
        public Rectangle PositionRectangle { get; set; }

        public View DropView { get; set; }

        public bool IsOpen { get; set; }

        public object BindingContext { get; set; }

        public Point Position { get; set; }
    }
}
