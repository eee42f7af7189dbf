/*
 * The values are pinned to 2 and 3, so casting to int gives the EPUB version number.
 */
namespace Mivovan.Core.Services.Content.EpubModels
{
    public enum EpubVersion
    {
        EPUB_2 = 2,
        EPUB_3 = 3
    }
}
