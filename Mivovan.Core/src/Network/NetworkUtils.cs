/*
 * Action kinds for note changes and for bookmark changes; bookmarks have no update action.
 */
namespace Mivovan.Core.Network
{
    public enum NoteActionType
    {
        Create,
        Delete,
        Update
    }
    public enum BookmarkActionType
    {
        Create,
        Delete
    }
}
