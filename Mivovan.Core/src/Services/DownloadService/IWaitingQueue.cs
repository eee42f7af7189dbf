using System;

namespace Mivovan.Core.Services.DownloadService
{
    public interface IWaitingQueue<T>
    {
        bool TryFoundBookByQuery(Func<T, bool> filter);
        bool HasNext();
        /// <summary>
        /// Pair with HasNext; the signature has no separate result for an empty queue.
        /// </summary>
        T DequeueNext();
        void TryToClear();

        /// <summary>
        /// Add book to queue.
        /// </summary>
        /// <param name="book">Book for download.</param>
        /// <returns>If book exists in queue, return false.</returns>
        bool AddToQueue(T book); 
        /// <summary>
        /// Returns void, unlike AddToQueue, so a book that is absent goes unreported.
        /// </summary>
        void RemoveFromQueue(T book);
    }
}
