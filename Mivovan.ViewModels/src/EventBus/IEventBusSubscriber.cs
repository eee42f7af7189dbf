/*
 * Callback contract through which the event bus delivers each sent message object.
 */
namespace Mivovan.ViewModels.EventBus
{
    public interface IEventBusSubscriber
    {
        void MessageReceived(object message);
    }
}
