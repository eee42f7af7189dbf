/*
 * Event bus message carrying a PlayStatus value in its Status property.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class TrackPlayStatusMessage
    {
        public PlayStatus Status { get; set; }
    }
}
