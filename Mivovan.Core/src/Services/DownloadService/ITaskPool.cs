/*
 * Holds active downloads. Book tasks are checked, started and stopped by id or udid with bool
 * results, tracks download with a callback, GetTaskCount gives the number of tasks, and
 * AllTaskStopped is raised by the implementation.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Services.Content.EpubModels;

namespace Mivovan.Core.Services.DownloadService
{
    public interface ITaskPool
    {
        event EventHandler AllTaskStopped;

        bool Exists(string bookId);
        bool TryDownload(BookEntity book);
        Task TrackDownload(TrackInfo trackInfo, Action<TrackInfo> action);
        bool TryStopTaskByBookUdid(string udid);
        void TryStopAll();
        int GetTaskCount();
    }
}
