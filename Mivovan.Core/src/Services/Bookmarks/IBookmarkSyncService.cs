/*
 * Queues bookmark changes, each tagged with a BookmarkActionType, and raises OnListSyncronized
 * with the synced list. IsInQueue lets callers check for a pending change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Network;

namespace Mivovan.Core.Services.Bookmarks
{
    public interface IBookmarkSyncService
    {
        event System.EventHandler<List<BookmarkLocal>> OnListSyncronized;

        void AddToQueue(BookmarkLocal bookmark, BookmarkActionType type);
        bool IsInQueue(BookmarkLocal bookmark);
        void StartQueueIfExist(string bookId = null);
        Task LoadBookmarksForBook(string bookId);
    }
}
