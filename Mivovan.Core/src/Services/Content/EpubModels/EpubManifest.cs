/*
 * Manifest as a list of items, each keeping its id, href, media type, fallback and property
 * attributes as raw strings. ToString shows only id, href and media type.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services.Content.EpubModels
{
    public class EpubManifest : List<EpubManifestItem>
    {
    }

    public class EpubManifestItem
    {
        public string Id { get; set; }
        public string Href { get; set; }
        public string MediaType { get; set; }
        public string RequiredNamespace { get; set; }
        public string RequiredModules { get; set; }
        public string Fallback { get; set; }
        public string FallbackStyle { get; set; }
        public string Properties { get; set; }

        public override string ToString()
        {
            return string.Format("Id: {0}, Href = {1}, MediaType = {2}", Id, Href, MediaType);
        }
    }
}
