/*
 * Queues note changes tagged with a NoteActionType and raises OnListSyncronized with the synced
 * notes. Unlike the bookmark sync service, it has no IsInQueue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Models;
using Mivovan.Core.Network;

namespace Mivovan.Core.Services.Notes
{
    public interface INoteSyncService
    {
        event System.EventHandler<List<NoteLocal>> OnListSyncronized;

        void AddToQueue(NoteLocal note, NoteActionType type);
        void StartQueueIfExist(string bookId = null);
        Task LoadNotesForBook(string bookId);
    }
}
