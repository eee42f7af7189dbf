/*
 * Enum of three playback states: playing, paused or stopped.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public enum PlayStatus
    {
        Playing,
        Paused,
        Stopped
    }
}
