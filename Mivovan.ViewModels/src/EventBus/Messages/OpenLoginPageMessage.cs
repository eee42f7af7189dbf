/*
 * Event bus message whose only content is the sending object.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class OpenLoginPageMessage
    {
        public object Sender { get; set; }
    }
}
