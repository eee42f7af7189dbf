/*
 * Starts and stops book and track downloads and checks whether a track exists. Events report book
 * changes, low space, the start and stop of downloading, and track status.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Services.Content.EpubModels;
using System;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.DownloadService
{
    public interface IDownloadService
    {
        /// <summary>
        /// BookChange carries an Action&lt;BookEntity&gt; rather than a book, so a handler receives
        /// a delegate to call with a BookEntity.
        /// </summary>
        event EventHandler<Action<BookEntity>> BookChange;
        event EventHandler LowAvailableSpace;
        event EventHandler StartDownloading;
        event EventHandler StopDownloading;
        event EventHandler<TrackInfo> TrackSatusChanged;
        void StopAll();
        void DownloadBook(BookEntity book);
        void DownloadTrack(TrackInfo trackInfo);
        Task<bool> TrackExist(TrackInfo trackInfo);
        void StopBook(BookEntity book);
        void CheckDownloadStatus();
    }
}
