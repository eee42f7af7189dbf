/*
 * Two enums: an open, set or save action, and its bookmarks-or-notes target.
 */
namespace Mivovan.ViewModels.EventBus.Messages
{
    public enum BookmarksOrNotesMethod
    {
        Open,
        Set,
        Save
    }

    public enum BookmarksOrNotesType
    {
        Bookmarks,
        Notes
    }
}
