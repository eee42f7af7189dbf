/*
 * Controls playback of EPUB audio tracks: a list set by SetTrackList, play, pause, stop, next and
 * previous, and seeking by SetPosition. Position changes are raised as ints through
 * TrackPositionChanged.
 */
using System;
using System.Collections.ObjectModel;
using Mivovan.Core.Services.Content.EpubModels;

namespace Mivovan.Core.Services
{
    public interface IAudioService
    {
        event EventHandler<int> TrackPositionChanged;
        void PlayAudio(EpubAudioTrack track);
        void StopAudio();
        void Pause();
        void NextTrack();
        void PrevTrack();

        void SetTrackList(ObservableCollection<EpubAudioTrack> tracks);
        void SetPosition(int position, bool isPlay);
    }
}
