/*
 * Implements the app's audio-service contract on Android and can receive event bus messages. Each
 * instance keeps a public track list, a current track and two creation timestamps, and offers a
 * TrackPositionChanged event for position updates.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Mivovan.Core.Services;
using Mivovan.Droid.Application;
using Mivovan.Core.Services.Content.EpubModels;
using Android.Content;
using Xamarin.Forms;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.EventBus;
using Mivovan.Core.Services.DownloadService;

namespace Mivovan.Droid.Services
{
    /// <summary>
    /// Exported = false keeps other apps from starting or binding this service.
    /// </summary>
    [Service(Exported = false)]
    public class AudioService : IAudioService, IEventBusSubscriber
    {
        private MediaPlayer _player;
        private MediaPlayerService _mediaPlayerService;
        private readonly IThreadService _threadService;
        private readonly IEventBusManager _busManager;
        private bool _trackIsPaused;
        private Timer _timer;

        /// <summary>
        /// These are public fields rather than properties, so callers can replace the collection or
        /// the track object outright.
        /// </summary>
        public ObservableCollection<EpubAudioTrack> Tracks;
        public EpubAudioTrack CurrentTrack;
        /// <summary>
        /// The int argument carries the track position.
        /// </summary>
        public event EventHandler<int> TrackPositionChanged;

        /// <summary>
        /// Tracks and CurrentTrack start non-null: an empty collection and a blank track.
        /// </summary>
        public AudioService()
        {
            Tracks = new ObservableCollection<EpubAudioTrack>();
            CurrentTrack = new EpubAudioTrack();
        }

        ~AudioService()
        {
        }

        /// <summary>
        /// Private, so the position is read and set only inside this class.
        /// </summary>
        private int Position { get; set; }

        /// <summary>
        /// lastDT and currentDT both hold the time the instance was created.
        /// </summary>
        public DateTimeOffset lastDT = DateTimeOffset.Now;


        public DateTimeOffset currentDT = DateTimeOffset.Now;

        public void PlayAudio(EpubAudioTrack track)
        {
       
        }

        private void Stop()
        {
        }

        public void StopAudio()
        {
            
        }

        public void Pause()
        {
        }

        public void SetPosition(int position, bool isPlay)
        {
            
        }

        private void ChangePosition()
        {
        }

        private void ResetTimer()
        {
        }


        public void NextTrack()
        {
            
        }

        public void PrevTrack()
        {
            
        }

        public void SetTrackList(ObservableCollection<EpubAudioTrack> tracks)
        {

        }

        /// <summary>
        /// Messages arrive typed as object, so any handling depends on their runtime type.
        /// </summary>
        public void MessageReceived(object message)
        {
        }
    }
}
