/*
 * One book download. Start receives the book and a callback that takes a string when the download
 * stops.
 */
using System;
using System.Threading.Tasks;
using Mivovan.Core.Models;

namespace Mivovan.Core.Services.DownloadService
{
    public interface IBookDownloadTask
    {
        BookEntity Book { get; }
        Task Start(BookEntity book, Action<string> downloadStoped);
        void Stop();
    }
}
