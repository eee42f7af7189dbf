/*
 * Contract for subscribing to messages by type, sending messages, and unsubscribing.
 */
namespace Mivovan.ViewModels.EventBus
{
    public interface IEventBusManager
    {
        void Subscribe<T>(IEventBusSubscriber subscriber);

        void Send(object message);

        void Unsubscribe<T>(IEventBusSubscriber subscriber);
    }
}
