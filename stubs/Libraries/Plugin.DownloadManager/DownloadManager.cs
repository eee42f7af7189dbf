// Stand-in for Plugin.DownloadManager (package not served). The device's download service is
// replaced by HttpClient: Start fetches the file with its headers and writes it to the path that
// PathNameForDownloadedFile names, reporting size, progress and status as it goes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        private static readonly Lazy<IDownloadManager> _implementation =
            new Lazy<IDownloadManager>(() => new DownloadManagerImplementation());

        public static IDownloadManager Current => _implementation.Value;
    }

    public class DownloadManagerImplementation : IDownloadManager
    {
        // FileDownloader casts Queue to List<IDownloadFile>, so the list itself is handed out.
        private readonly List<IDownloadFile> _queue = new List<IDownloadFile>();

        /// <summary>No downloads UI exists here; the flag is kept for the app to set.</summary>
        public bool IsVisibleInDownloadsUi { get; set; }

        public IEnumerable<IDownloadFile> Queue => _queue;

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url, IDictionary<string, string> headers)
        {
            return new DownloadFileImplementation(url, headers ?? new Dictionary<string, string>());
        }

        /// <summary>
        /// The mobileNetworkAllowed argument is ignored here, so a download runs on any network,
        /// unlike the plugin, which keeps a download off mobile data when the argument is false.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed)
        {
            var download = (DownloadFileImplementation)file;
            lock (_queue)
            {
                _queue.Add(download);
            }
            Task.Run(() => Download(download));
        }

        public void Abort(IDownloadFile file)
        {
            var download = (DownloadFileImplementation)file;
            download.Cancellation.Cancel();
            RemoveFromQueue(download);
            download.SetStatus(DownloadFileStatus.CANCELED);
        }

        private async Task Download(DownloadFileImplementation file)
        {
            var path = PathNameForDownloadedFile?.Invoke(file)
                       ?? Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(file.Url).LocalPath));
            try
            {
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Get, file.Url))
                {
                    foreach (var header in file.Headers)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    file.SetStatus(DownloadFileStatus.RUNNING);
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, file.Cancellation.Token))
                    {
                        response.EnsureSuccessStatusCode();
                        file.SetTotalBytesExpected(response.Content.Headers.ContentLength ?? 0);

                        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                        Directory.CreateDirectory(folder);
                        using (var input = await response.Content.ReadAsStreamAsync())
                        using (var output = File.Create(path))
                        {
                            var buffer = new byte[81920];
                            long written = 0;
                            int read;
                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length, file.Cancellation.Token)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read, file.Cancellation.Token);
                                written += read;
                                file.SetTotalBytesWritten(written);
                            }
                        }
                    }
                }
                RemoveFromQueue(file);
                file.SetStatus(DownloadFileStatus.COMPLETED);
            }
            catch (OperationCanceledException) when (file.Cancellation.IsCancellationRequested)
            {
                // Abort has already reported CANCELED.
            }
            catch (Exception)
            {
                RemoveFromQueue(file);
                file.SetStatus(DownloadFileStatus.FAILED);
            }
        }

        private void RemoveFromQueue(IDownloadFile file)
        {
            lock (_queue)
            {
                _queue.Remove(file);
            }
        }
    }

    public class DownloadFileImplementation : IDownloadFile
    {
        internal readonly CancellationTokenSource Cancellation = new CancellationTokenSource();

        public DownloadFileImplementation(string url, IDictionary<string, string> headers)
        {
            Url = url;
            Headers = headers;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        public IDictionary<string, string> Headers { get; }

        public DownloadFileStatus Status { get; private set; }

        public float TotalBytesExpected { get; private set; }

        public float TotalBytesWritten { get; private set; }

        internal void SetStatus(DownloadFileStatus status)
        {
            Status = status;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
        }

        internal void SetTotalBytesExpected(long bytes)
        {
            TotalBytesExpected = bytes;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalBytesExpected)));
        }

        internal void SetTotalBytesWritten(long bytes)
        {
            TotalBytesWritten = bytes;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalBytesWritten)));
        }
    }
}
