/*
 * JSON reading order for a rendition: localised titles, one descriptor per paper page, and the
 * representation id, with keys mapped by Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mivovan.Core.Models
{
    public class Spine
    {
        [JsonProperty("title")]
        public List<TitleEntity> TitleEntityList;

        [JsonProperty("spine")]
        public List<PaperPageDescriptor> PaperPageDescriptorList;

        [JsonProperty("representation_id")]
        public string RepresentationId;
    }

    public class TitleEntity
    {
        [JsonProperty("locale")]
        public string locale;
        [JsonProperty("title")]
        public string title;
    }
}
