// Stand-in for Plugin.DownloadManager.Abstractions (package not served): the types the app's
// FileDownloader and MainActivity use.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        RUNNING,
        COMPLETED,
        FAILED,
        CANCELED
    }

    /// <summary>One download; raises PropertyChanged for Status, TotalBytesExpected and TotalBytesWritten.</summary>
    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }
        IDictionary<string, string> Headers { get; }
        DownloadFileStatus Status { get; }
        float TotalBytesExpected { get; }
        float TotalBytesWritten { get; }
    }

    public interface IDownloadManager
    {
        IEnumerable<IDownloadFile> Queue { get; }

        /// <summary>Gives the local path a finished download is written to.</summary>
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers);

        void Start(IDownloadFile file, bool mobileNetworkAllowed);

        void Abort(IDownloadFile file);
    }
}
