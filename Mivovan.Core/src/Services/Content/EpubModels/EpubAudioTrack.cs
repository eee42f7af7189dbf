/*
 * Bindable model of one audio track in a book's track list. The JSON fields src, number, name,
 * duration and size arrive as strings; the other members are display values derived from them or
 * from two status enums. Setting Status picks the status icon, with "Assets/" prefixed on
 * platforms other than iOS and Android, and setting PlayingStatus switches between the pause icon
 * and the track number. Each of the five backed properties raises PropertyChanged only when its
 * value changes, while the computed strings raise no events and are rebuilt on every read.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Mivovan.Core.Services.Container;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Mivovan.Core.Services.Content.EpubModels
{
    public class EpubAudioTrack : INotifyPropertyChanged
    {
        /// <summary>
        /// The initial icon matches the initial NotLoad status, so the starting state needs no
        /// event.
        /// </summary>
        private EpubTrackStatus _status = EpubTrackStatus.NotLoad;
        private EpubTrackPlayingStatus _playingStatus = EpubTrackPlayingStatus.Stopped;
        private string _statusImage = Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android
                ? "PageImages/audio_load.png"
                :"Assets/PageImages/audio_load.png" ;
        private bool _playingImageVisible = false;
        private bool _trackNumVisible = true;

        [JsonProperty("src")]
        public string Src { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        public string BookName { get; set; }
        public string File { get; set; }

        public int Num { get; set; }

        public string NumberAndName => Number + ". " + Name;

        /// <summary>
        /// A change first sets StatusImage, which raises its own event, and then raises Status.
        /// None clears the icon to an empty string.
        /// </summary>
        public EpubTrackStatus Status
        {
            get { return _status; }
            set
            {
                if (value == _status)
                    return;

                _status = value;
                switch (value)
                {
                    case EpubTrackStatus.NotLoad:
                        StatusImage = (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
                                ? "PageImages/audio_load.png"
                                : "Assets/PageImages/audio_load.png";
                        break;
                    case EpubTrackStatus.Loaded:
                        StatusImage = (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android) 
                                ? "PageImages/audio_load_complete.png"
                                :"Assets/PageImages/audio_load_complete.png";
                        break;
                    case EpubTrackStatus.Loading:
                        StatusImage = (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
                                ? "PageImages/audio_loading.png"
                                :"Assets/PageImages/audio_loading.png";
                        break;
                    case EpubTrackStatus.None:
                        StatusImage = "";
                        break;
                }
                
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Playing shows the pause icon and hides the track number; Stopped does the reverse. Each
        /// visibility change raises its own event before PlayingStatus does.
        /// </summary>
        public EpubTrackPlayingStatus PlayingStatus
        {
            get { return _playingStatus; }
            set
            {
                if (value == _playingStatus)
                    return;

                _playingStatus = value;
                switch (value)
                {
                    case EpubTrackPlayingStatus.Playing:
                        PlayingImageVisible = true;
                        TrackNumVisible = false;
                        break;
                    case EpubTrackPlayingStatus.Stopped:
                        PlayingImageVisible = false;
                        TrackNumVisible = true;
                        break;
                }
               
                OnPropertyChanged("PlayingStatus");
            }
        }

        public string StatusImage
        {
            get { return _statusImage; }
            set
            {
                // A null value is ignored, so the icon can be cleared only with an empty string,
                // as Status does for None.
                if (value == null)
                    return;
                if (value == _statusImage)
                    return;

                _statusImage = value;
                OnPropertyChanged("StatusImage");
            }
        }

        /// <summary>
        /// Fixed pause icon shown while playing, chosen by platform the same way as the status
        /// icons.
        /// </summary>
        public string PlayingImage => (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
                ? "PageImages/audio_pause.png"
                :"Assets/PageImages/audio_pause.png" ;

        public bool PlayingImageVisible
        {
            get { return _playingImageVisible; }
            set
            {
                if (value == _playingImageVisible)
                    return;

                _playingImageVisible = value;
                OnPropertyChanged("PlayingImageVisible");
            }
        }

        public bool TrackNumVisible
        {
            get { return _trackNumVisible; }
            set
            {
                if (value == _trackNumVisible)
                    return;

                _trackNumVisible = value;
                OnPropertyChanged("TrackNumVisible");
            }
        }

        /// <summary>
        /// Duration is a count of seconds, e.g. "3725" shows as 01:02:05. hh holds only the hours
        /// part, so whole days do not appear. double.Parse uses the current culture and throws on
        /// text that is not a number.
        /// </summary>
        public string DurationString => string.IsNullOrEmpty(Duration) 
            ? "00:00:00"
            : (System.TimeSpan.FromSeconds(double.Parse(Duration))).ToString(@"hh\:mm\:ss");

        /// <summary>
        /// Size is in bytes, divided by 1024*1024 and rounded to two decimals, e.g. "1572864" gives
        /// 1.5 followed by the suffix. The decimal separator follows the current culture.
        /// </summary>
        public string SizeInMb=> string.IsNullOrEmpty(Size)
            ?"0Мб"
            :(System.Math.Round(double.Parse(Size)/(1024.0*1024), 2)).ToString()+"Мб";

        public string DurationAndSize => DurationString + "  |  " + SizeInMb;
        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters in this class pass property names explicitly; the CallerMemberName default
        /// applies only when no name is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// Plain data about a track download. Status starts as NotLoad, and nothing here raises change
    /// events.
    /// </summary>
    public class TrackInfo
    {
        public string BookUdid { get; set; }
        public string DownloadUrl { get; set; }

        public string FileName { get; set; }

        public EpubTrackStatus Status { get; set; } = EpubTrackStatus.NotLoad;

        public bool StartTrack { get; set; }
    }
}
