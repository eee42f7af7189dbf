/*
 * A first-in, first-out queue backed by a linked list that holds each item once.
 */
using System.Linq;
using System.Collections.Generic;
using System;

namespace Mivovan.Core.Services.DownloadService
{
    public class WaitingQueue<T> : IWaitingQueue<T>
    {
        private readonly LinkedList<T> _queue = new LinkedList<T>();

        /// <summary>
        /// Null returns false, while an item already present by Equals returns true without moving
        /// it.
        /// </summary>
        public bool AddToQueue(T item)
        {
            if(item == null)
            {
                return false;
            }

            if (_queue.Contains(item))
            {
                return true;
            }
            
            _queue.AddLast(item);
            return true;
        }

        public void RemoveFromQueue(T item)
        {
            _queue.Remove(item);
        }

        /// <summary>
        /// Returns and removes the front item, or default(T) when empty; since null is never added,
        /// null means empty for reference types.
        /// </summary>
        public T DequeueNext()
        {
            if (HasNext())
            {
                var book = _queue.First();
                _queue.RemoveFirst();
                return book;
            }
            return default(T);
        }

        public bool HasNext()
        {
            return _queue.Any();
        }

        public bool TryFoundBookByQuery(Func<T, bool> filter)
        {
            return _queue.Any(filter);
        }

        public void TryToClear()
        {
            _queue.Clear();
        }
    }
}
