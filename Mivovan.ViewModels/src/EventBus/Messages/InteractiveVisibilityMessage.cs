/*
 * Event bus message carrying a single visibility flag, IsVisible.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class InteractiveVisibilityMessage
    {
        public bool IsVisible { get; set; }
    }
}
