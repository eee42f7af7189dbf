/*
 * Plain holders for package metadata: creators and contributors with file-as name and role, dated
 * events, identifiers with a scheme, and generic meta entries, all kept as strings.
 */
using System.Collections.Generic;

namespace Mivovan.Core.Services.Content.EpubModels
{
    public class EpubMetadata
    {
        // One list per kind of entry holder below; EpubPackage only carries it.
        public List<EpubMetadataCreator> Creators { get; set; }
        /// <summary>
        /// None of the lists is created here, so each stays null until it is assigned.
        /// </summary>
        public List<EpubMetadataContributor> Contributors { get; set; }
        public List<EpubMetadataDate> Dates { get; set; }
        public List<EpubMetadataIdentifier> Identifiers { get; set; }
        public List<EpubMetadataMeta> MetaItems { get; set; }
    }

    public class EpubMetadataContributor
    {
        public string Contributor { get; set; }
        public string FileAs { get; set; }
        public string Role { get; set; }
    }

    public class EpubMetadataCreator
    {
        public string Creator { get; set; }
        public string FileAs { get; set; }
        public string Role { get; set; }
    }

    public class EpubMetadataDate
    {
        public string Date { get; set; }
        public string Event { get; set; }
    }

    public class EpubMetadataIdentifier
    {
        public string Id { get; set; }
        public string Scheme { get; set; }
        public string Identifier { get; set; }
    }

    /// <summary>
    /// Holds the attributes of both EPUB 2 name/content meta elements and EPUB 3 property/refines
    /// ones, so either kind fits one class.
    /// </summary>
    public class EpubMetadataMeta
    {
        public string Name { get; set; }
        public string Content { get; set; }
        public string Id { get; set; }
        public string Refines { get; set; }
        public string Property { get; set; }
        public string Scheme { get; set; }
    }
}
