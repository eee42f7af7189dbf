/*
 * Event bus message carrying an integer PaperPerPage count for the new orientation.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class OrientationChangedMessage
    {
        public int PaperPerPage { get; set; }
    }
}
