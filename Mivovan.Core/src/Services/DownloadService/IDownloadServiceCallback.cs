/*
 * Callback keyed by book udid that hands over an Action<BookEntity>.
 */
using System;
using Mivovan.Core.Models;

namespace Mivovan.Core.Services.DownloadService
{
    public interface IDownloadServiceCallback
    {
        void Callback(string udid, Action<BookEntity> callback);
    }
}
