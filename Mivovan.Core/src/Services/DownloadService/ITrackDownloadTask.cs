/*
 * One track download, shaped like IBookDownloadTask: Start takes the TrackInfo and a callback that
 * receives a TrackInfo.
 */
using System;
using Mivovan.Core.Services.Content.EpubModels;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.DownloadService
{
    public interface ITrackDownloadTask
    {
        TrackInfo TrackInfo { get; }
        Task Start(TrackInfo trackInfo, Action<TrackInfo> action);
        void Stop();
    }
}
