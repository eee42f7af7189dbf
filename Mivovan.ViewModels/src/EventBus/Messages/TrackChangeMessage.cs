/*
 * Event bus message carrying an EpubAudioTrack in its Track property.
 */
using Mivovan.Core.Services.Content.EpubModels;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class TrackChangeMessage
    {
        public EpubAudioTrack Track { get; set; }
    }
}
