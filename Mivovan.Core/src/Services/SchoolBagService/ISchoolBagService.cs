/*
 * Loads the school bag, demo and search book lists and passes each result to a callback. It also
 * starts and stops book downloads, one at a time or all at once, and deletes books. Init and
 * Subscribe are awaitable, and start, stop and low space are announced as events.
 */
using System.Threading;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Services.DownloadService;

namespace Mivovan.Core.Services.SchoolBagService
{
    /// <summary>
    /// Парсинг ответа с сервера(получение) книг,загрузка книг.
    /// </summary>
    public interface ISchoolBagService
    {
        IFilter Filter { get; }

        event System.EventHandler StartDownloading;
        event System.EventHandler StopDownloading;
        event System.EventHandler LowAvailableSpace;

        Task Subscribe(IDownloadServiceCallback downloadServiceCallback);
        /// <summary>
        /// refresh defaults to true. cancellationToken defaults to new CancellationToken(), which
        /// equals CancellationToken.None and can never be cancelled.
        /// </summary>
        Task LoadSchoolBagItems(System.Action<LoadSchoolBagItemsCallbackModel> callback, bool refresh = true,
        	string searchText = null, CancellationToken cancellationToken = new CancellationToken());
        Task LoadDemoItems(System.Action<LoadSchoolBagItemsCallbackModel> callback);
        Task LoadBookSearchItems(System.Action<LoadSchoolBagItemsCallbackModel> callback, string nomenklatura);
        Task DeleteBook(BookEntity book);
        Task Init();

        Task BookDownload(BookEntity book);
        Task BookStop(BookEntity book);

        Task DownloadAll();
        Task StopAll();

        void SetRefreshFromServer();

        Task DeleteUnusedBooks();
        /// <summary>
        /// Status updates are synchronous and keyed by udid, with separate calls for demo books and
        /// regular books.
        /// </summary>
        void UpdateDemoBookStatus(string bookUdid, BookStatus status);
        void UpdateBookStatus(string bookUdid, BookStatus status);
    }
}
