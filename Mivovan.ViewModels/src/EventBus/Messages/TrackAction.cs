/*
 * Enum of five track commands: play, pause, next, previous and stop.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public enum TrackAction
    {
        Play,
        Pause,
        Next,
        Previous,
        Stop,
    }
}
