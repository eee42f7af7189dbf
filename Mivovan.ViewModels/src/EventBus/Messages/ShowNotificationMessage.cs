/*
 * Event bus message carrying the notification text to show.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class ShowNotificationMessage
    {
        public string NotificationMessage { get; set; }
    }
}
