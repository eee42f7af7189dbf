/*
 * Request to open or close a modal window, holding the content view, title, view model and a
 * modal-type string.
 */
using Mivovan.Forms.Core.Views;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Messages
{
    public class OpenModalWindowMessage
    {
        public View DropView { get; set; }

        public string Title { get; set; }

        public string ModalType { get; set; }

        public bool IsOpen { get; set; }

        public object BindingContext { get; set; }
    }
}
