/*
 * Enum selecting between the normal screen layout and full-screen display.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public enum ScreenMode
    {
        Normal,
        FullScreen
    }
}
