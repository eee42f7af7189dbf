/*
 * Opened container that yields file streams by uri. Close is awaitable and separate from
 * IDisposable.Dispose.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Mivovan.Core.Services.Container.Interfaces
{
    public interface IContainer : IDisposable
    {
        Task<Stream> GetFileStream(string uri);
        Task Close();
    }
}
