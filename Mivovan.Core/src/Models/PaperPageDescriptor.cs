using Newtonsoft.Json;

namespace Mivovan.Core.Models
{
    /// <summary>
    /// Links one printed page number to a document reference and an offset within it. The offset is
    /// either a CFI or a character offset, as given by OffsetKind.
    /// </summary>
    public class PaperPageDescriptor
    {
        /// <summary>
        /// Номер страницы 
        /// </summary>
        [JsonProperty("paper_page_number")]
        public int PaperPageNumber { get; set; }

        /// <summary>
        /// Доктор референс или картинка предварительного просмотра
        /// </summary>
        [JsonProperty("doc_ref")]
        public string DocRef { get; set; }

        /// <summary>
        /// тип ссылки cfi/characters
        /// </summary>
        [JsonProperty("offset_kind")]
        public string OffsetKind { get; set; }

        /// <summary>
        /// Ссылка для возможности определить страницу
        /// </summary>
        [JsonProperty("offset")]
        public string Offset { get; set; }

        /// <summary>
        /// Линейный файл для просмотра?
        /// </summary>
        [JsonProperty("linear")]
        public bool Linear { get; set; }
    }
}
