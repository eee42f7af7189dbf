/*
 * Load state of an EPUB track, from None through Loaded.
 */
namespace Mivovan.Core.Services.Content.EpubModels
{
    public enum EpubTrackStatus
    {
        None,
        NotLoad,
        Loading,
        Loaded
    }
}
