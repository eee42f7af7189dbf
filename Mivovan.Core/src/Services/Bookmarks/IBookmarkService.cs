/*
 * Manages bookmarks for the book named by CurrentBookUdid, with the page, chapter, package and
 * text held as properties. Results come back as events: the updated bookmark list, whether the
 * page has a bookmark, and a page number to go to.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Services.Helper;
using System.Collections.Generic;

namespace Mivovan.Core.Services.Bookmarks
{
    public interface IBookmarkService
    {
        /// <summary>
        /// Adding takes only a cfi string, while removing takes the whole BookmarkLocal.
        /// </summary>
        void AddBookmark(string cfi);
        void RemoveBookmark(BookmarkLocal bookmark);
        void LoadBookMarks();
        string CurrentBookUdid { get; set; }

        event System.EventHandler<List<BookmarkLocal>> BookmarksListChanged;
        event System.EventHandler<bool> PageHaveBookmark;
        event System.EventHandler<int> GotToPaperPage;

        int PageNumber { get; set; }

        string ChapterHref { get; set; }
        string PackageHref { get; set; }
        string Text { get; set; }

        void ChangePageNumber(int number);
        void GoToBookmark(int pageNum);
    }
}
