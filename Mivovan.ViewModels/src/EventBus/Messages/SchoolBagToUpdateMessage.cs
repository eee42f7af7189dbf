/*
 * Event bus message with one flag, IsRefresh, for a school bag update.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class SchoolBagToUpdateMessage
    {
        public bool IsRefresh { get; set; }
    }
}
