/*
 * Event bus message telling whether the list view should be vertical.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class ChangeListModeMessage
    {
        public bool IsListViewVertical { get; set; }
    }
}
