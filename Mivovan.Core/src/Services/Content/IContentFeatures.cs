/*
 * Reports what opened content supports: font zoom, whether it is a PDF, whether it is web or
 * local, and its mobile index.
 */
using Mivovan.Core.Services.Content.EpubModels;

namespace Mivovan.Core.Services.Content
{
    public enum ContentTypeByPath
    {
        /// <summary>
        /// None is 0, so it is the default of ContentTypeByPath.
        /// </summary>
        None,
        Web,
        Local
    }

    public interface IContentFeatures
    {
        bool ZoomFont { get; }
        bool IsPdf { get; }
        ContentTypeByPath ContentType { get; }
        EpubMobileIndex MobileIndex { get; }
    }
}
