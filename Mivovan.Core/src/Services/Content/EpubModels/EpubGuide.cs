/*
 * Guide as a list of references, each with a type, title and href. ToString shows only type and
 * href, leaving out the title.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services.Content.EpubModels
{
    public class EpubGuide : List<EpubGuideReference>
    {
    }

    public class EpubGuideReference
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Href { get; set; }

        public override string ToString()
        {
            return string.Format("Type: {0}, Href: {1}", Type, Href);
        }
    }
}
