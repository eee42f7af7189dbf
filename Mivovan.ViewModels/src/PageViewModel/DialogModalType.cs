/*
 * Enum naming modal dialog kinds: download control, resets, log package, update and notification.
 */
namespace Mivovan.ViewModels.PageViewModel
{
    public enum DialogModalType
    {
        DownloadAll,
        StopDownloadAll,
        ResetBookCovers,
        ResetWebCache,
        ResetOfflineEfu,
        MakeLogPackage,

        Update,

        Notify
    }
}
