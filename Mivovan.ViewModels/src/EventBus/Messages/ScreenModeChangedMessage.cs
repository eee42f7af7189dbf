/*
 * Event bus message carrying the new ScreenMode in its Mode property.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class ScreenModeChangedMessage
    {
        public ScreenMode Mode { get; set; }
    }
}
