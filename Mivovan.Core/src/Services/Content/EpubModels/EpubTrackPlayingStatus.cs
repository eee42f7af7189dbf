/*
 * Two-state playback flag for an EPUB track: playing or stopped.
 */
namespace Mivovan.Core.Services.Content.EpubModels
{
    public enum EpubTrackPlayingStatus
    {
        Playing,
        Stopped
    }
}
