/*
 * Message carrying only the object that asks for a drop-down window to close.
 */
namespace Mivovan.Forms.Core.Messages
{
    public class HideDropDownWindowMessage
    {
        public object Sender { get; set; }
    }
}
