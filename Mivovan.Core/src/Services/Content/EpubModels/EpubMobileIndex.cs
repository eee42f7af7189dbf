/*
 * JSON index for a book's mobile view: cover, title, author and tracks. The tracks are kept in an
 * ObservableCollection, so bound lists follow added and removed tracks.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Mivovan.Core.Services.Content.EpubModels
{
    public class EpubMobileIndex
    {
        [JsonProperty("cover")]
        public string Cover { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("tracks")]
        public ObservableCollection<EpubAudioTrack> Tracks { get; set; }
    }
}
