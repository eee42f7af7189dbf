/*
 * Event bus message with visible area height and window height integers.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public class SoftwareKeyboardState
    {
        public int VisibleAreaHeight { get; set; }
        public int WindowHeight { get; set; }
    }
}
