/*
 * Reading order as a list of manifest id references, each with a linear flag. Toc holds the
 * spine's toc attribute.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services.Content.EpubModels
{
    public class EpubSpine : List<EpubSpineItemRef>
    {
        public string Toc { get; set; }
    }

    public class EpubSpineItemRef
    {
        public string IdRef { get; set; }
        public bool IsLinear { get; set; }

        public override string ToString()
        {
            return "IdRef: " + IdRef;
        }
    }
}
