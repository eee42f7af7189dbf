/*
 * Holds the in-memory note list for the open book and keeps it, the local repository and the
 * server queue in step. Adding, removing and editing notes change the list, raise
 * NotesListChanged, queue the matching server action and write to the repository. LoadNotes
 * creates the list, so it must run before the other list methods; it then asks the sync service to
 * refresh from the server, whose result replaces the list through OnListSyncronized.
 * CurrentBookUdid and PageNumber give the book and page that new notes are stamped with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mivovan.Core.Network;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Models;

namespace Mivovan.Core.Services.Notes
{
    public class NotesService : INotesService
    {
        private readonly INoteSyncService _noteSyncService;
        private readonly Repository.IRepository _repository;
        private readonly IAuthService _authService;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// A static lock shared by every instance, taken only in RemoveNote.
        /// </summary>
        private static readonly Object _lockObj = new Object();

        public event EventHandler<List<NoteLocal>> NotesListChanged;
        public event EventHandler<int> GotToPaperPage;

        private List<NoteLocal> _list;

        public NotesService(INoteSyncService noteSyncService, IRepository repository, IAuthService authService, IAnalytics analytics)
        {
            _noteSyncService = noteSyncService;
            _repository = repository;
            _authService = authService;
            _analytics = analytics;

            noteSyncService.OnListSyncronized += NoteSyncService_OnListSyncronized;
        }

        public string CurrentBookUdid { get; set; }
        public int PageNumber { get; set; }

        public void AddNote(string cfi, string text, string comment = "")
        {
            _analytics.LogEvent("add_note");
            var note = new NoteLocal()
            {
                Text = text.Trim(),
                CFI = "epubcfi(" + cfi + ")",
                BookUdid = CurrentBookUdid,
                UserId = _authService.UserId,
                PageNumber = PageNumber,
                CreatedAt = DateTime.Now,
                Comment = comment
            };

            this._list.Add(note);

            this.NotesListChanged?.Invoke(this, this._list);

            _noteSyncService.AddToQueue(note, NoteActionType.Create);
            _repository.NoteRepository.Create(note);
        }

        public void RemoveNote(NoteLocal note)
        {
            lock (_lockObj)
            {
                // A note that is not in the list is ignored, so removing it again queues no second
                // delete.
                if (!_list.Contains(note))
                    return;

                this._list.Remove(note);
            }

            _analytics.LogEvent("remove_note");

            this.NotesListChanged?.Invoke(this, this._list);

            _noteSyncService.AddToQueue(note, NoteActionType.Delete);
            _repository.NoteRepository.Delete(note);
        }

        public void UpdateNote(NoteLocal note)
        {
            if (!_list.Contains(note))
                return;

            // An edit is sent as a delete followed by a create. They are queued in that order, so
            // the server removes the old copy before the new one is made; the new copy gets a
            // fresh server id when notes are fetched again.
            _noteSyncService.AddToQueue(note, NoteActionType.Delete);
            _noteSyncService.AddToQueue(note, NoteActionType.Create);

            _repository.NoteRepository.Update(note);
            // Rereads the list from the repository and starts a server refresh, which waits while
            // the book still has queued entries.
            LoadNotes();
        }

        public void LoadNotes()
        {
            _list =
                 _repository.NoteRepository.GetWhere(x => x.BookUdid == this.CurrentBookUdid && x.UserId == _authService.UserId).ToList();

            NotesListChanged?.Invoke(this, _list);
            // The refresh runs without being awaited, and its exceptions are swallowed.
            Task.Run(async () =>
            {
                try
                {
                    await _noteSyncService.LoadNotesForBook(CurrentBookUdid);
                }
                catch
                {

                }
            });
        }

        public void ChangePageNumber(int number)
        {
            this.PageNumber = number;
        }

        public void GoToNote(int pageNum)
        {
           GotToPaperPage?.Invoke(this, pageNum);
        }

        private void NoteSyncService_OnListSyncronized(object sender, List<NoteLocal> list)
        {
            // The server result replaces the list wholesale, including any notes added since the
            // load began.
            this._list = list;
            this.NotesListChanged?.Invoke(this, this._list);
        }
    }
}
