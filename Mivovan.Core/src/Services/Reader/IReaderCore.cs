/*
 * Drives the reader. LoadBook opens a url for an OpenBookInfo, the document and page are changed
 * by ref, by number, or by moving to the next or previous document, and CloseBook ends reading.
 * Results go out as events covering url and page changes, load and close completion, errors,
 * search index, table of contents, back and next availability, book info and mobile index.
 */
using Mivovan.Core.Models.Book;
using Mivovan.Core.Services.Content.EpubModels;
using Mivovan.Core.Services.Helper;
using System.Collections.Generic;

namespace Mivovan.Core.Services.Reader
{
    public interface IReaderCore
    {
        #region Events

        event System.EventHandler<UrlInfo> UrlChanged;
        /// <summary>
        /// This is an event, not a property; the current page is read through CurrentPageNumber.
        /// </summary>
        event System.EventHandler<int> PageNumber;
        event System.EventHandler LoadComplete;
        event System.EventHandler CloseComplete;
        event System.EventHandler<string> OnError;
        event System.EventHandler<List<SearchIndexItem>> SearchIndexesLoaded;
        event System.EventHandler<List<TableOfContent>> TableOfContentChanged;
        event System.EventHandler<int> GotoPaperPage;
        event System.EventHandler<bool> CanGoBack;
        event System.EventHandler<bool> CanGoNext;
        event System.EventHandler<BookInfo> BookInfoChanged;
        event System.EventHandler<EpubMobileIndex> MobileIndexChanged;

        #endregion Events

        /// <summary>
        /// Both refs are settable directly, besides ChangeCurrentDocRef and the Load calls.
        /// </summary>
        string CurrentDocRef { get; set; }
        string CurrentPageRef { get; set; }

        void LoadNextDocRef();
        void LoadPrevDocRef();
        void ChangeCurrentDocRef(string docRef);
        void ChangeCurrentPageNumber(int pageNumber, bool isSilent = false);
        void LoadBook(string url, OpenBookInfo book);
        void ClearValues();
        void CloseBook();
        /// <summary>
        /// PagePerContainer can be set both through its setter and through SetPagePerContainer.
        /// </summary>
        int PagePerContainer { get; set; }
        int CurrentPageNumber { get; set; }
        bool UrlIsInteractive(string url);
        void SetPagePerContainer(int page);
    }
}
