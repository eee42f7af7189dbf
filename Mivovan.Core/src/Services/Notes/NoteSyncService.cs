/*
 * Keeps local note changes in step with the server through a stored queue. Each create or delete
 * is first written to the note queue table, then either started at once on the single
 * NoteQueueTask or held in an in-memory waiting queue. When a run ends, the finish or error
 * handler records the result in the table and starts the next waiting entry, so entries run one
 * after another. Once the queue drains after a success, the book's notes are fetched again and
 * published through OnListSyncronized. Signing in or loading a book replays stored entries,
 * skipping any that are already running or waiting.
 */
using System;
using System.Collections.Generic;
using Mivovan.Core.Network;
using Mivovan.Core.Services.Auth;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Models;


namespace Mivovan.Core.Services.Notes
{
    public class NoteSyncService : INoteSyncService
    {
        public event EventHandler<List<NoteLocal>> OnListSyncronized;

        private readonly INetworkService _networkService;
        private readonly IAuthService _authService;
        private readonly IRepository _repository;

        /// <summary>
        /// The only task instance; its IsWorking flag decides whether a new entry starts at once or
        /// waits.
        /// </summary>
        private NoteQueueTask _noteQueueTask;
        private IWaitingQueue<NoteQueueTableEntity> _waitingQueue;
        /// <summary>
        /// The entry most recently handed to the task. Both handlers clear it before picking the
        /// next entry, and IsPending compares against it so a replay does not start the same entry
        /// twice.
        /// </summary>
        private NoteQueueTableEntity _runningItem;
        private readonly Mivovan.Core.Models.Interfaces.ILogger _logger;

        public NoteSyncService(INetworkService networkService, IAuthService authService, IRepository repository, Mivovan.Core.Models.Interfaces.ILogger logger)
        {
            _networkService = networkService;
            _authService = authService;
            _repository = repository;
            _logger = logger;

            this._noteQueueTask = new NoteQueueTask(networkService, authService, logger);
            _noteQueueTask.OnFinished += _noteQueueTask_OnFinished;
            _noteQueueTask.OnError += _noteQueueTask_OnError;
            _authService.OnAutorizeChange += authService_OnAutorizeChange;

            // The waiting queue lives only in memory. Every entry in it is also in the table, so
            // entries still waiting when the process ends are picked up again on the next replay.
            this._waitingQueue = new WaitingQueue<NoteQueueTableEntity>();
        }

        /// <summary>
        /// Signing in replays every stored queue item of the user.
        /// </summary>
        private void authService_OnAutorizeChange(object sender, bool e)
        {
            // Only signing in (e true) triggers a replay of the current user's stored entries;
            // signing out does nothing here.
            if (e)
            {
                StartQueueIfExist();
            }
        }

        private void _noteQueueTask_OnError(object sender, NoteQueueTableEntity e)
        {
            // A failed entry is updated rather than deleted, so it stays in the table and the next
            // replay retries it. This path never reloads the notes.
            this._repository.NoteQueryRepository.Update(e);
            _runningItem = null;
            if (_waitingQueue.HasNext())
            {
                var nextTask = _waitingQueue.DequeueNext();
                _runningItem = nextTask;
                // The next run starts on a thread-pool task, so this handler, which runs inside
                // Start of the previous run, returns without waiting for it.
                Task.Run(async () =>
                {
                    try
                    {
                        await _noteQueueTask.Start(nextTask);
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                });
            }
        }

        private void _noteQueueTask_OnFinished(object sender, NoteQueueTableEntity e)
        {
            // Removing the entry from the table keeps it from being replayed.
            this._repository.NoteQueryRepository.Delete(e);
            _runningItem = null;
            if (_waitingQueue.HasNext())
            {
                var nextTask = _waitingQueue.DequeueNext();
                _runningItem = nextTask;
                Task.Run(async () =>
                {
                    try
                    {
                        await _noteQueueTask.Start(nextTask);
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                });
            }
            else
            {
                // The reload happens only when nothing is waiting. LoadNotesForBook checks the
                // table first, so if entries for the book remain, for example ones that failed
                // earlier, it replays them instead of fetching.
                Task.Run(async () =>
                {
                    try
                    {
                        await LoadNotesForBook(e.BookUdid);
                    }
                    catch(Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Add notes, updates or deletes to the queue
        /// </summary>
        public void AddToQueue(NoteLocal note, NoteActionType type)
        {
            NoteQueueTableEntity noteQueueEntity;
            string json;

            switch (type)
            {
                case NoteActionType.Create:

                    // Title is filled from the note's text as well as MetadataNote.Text; a page
                    // number of 12 is sent as "12".
                    var content = new NoteServer()
                    {
                        FragmentCfi = note.CFI,
                        PaperPage = note.PageNumber.ToString(),
                        Comment = note.Comment,
                        MetadataNote = new MetadataNote()
                        {
                            Text = note.Text
                        },
                        Title = note.Text
                    };

                    json = JsonConvert.SerializeObject(content);
                    noteQueueEntity = new NoteQueueTableEntity()
                    {
                        ActyonType = type,
                        BookUdid = note.BookUdid,
                        ContentJSON = json,
                        UserId = note.UserId
                    };
                    break;

                case NoteActionType.Delete:

                    // A delete carries only the note's server id as its content.
                    json = note.ServerId;
                    noteQueueEntity = new NoteQueueTableEntity()
                    {
                        ActyonType = type,
                        BookUdid = note.BookUdid,
                        ContentJSON = json,
                        UserId = note.UserId
                    };
                    break;

                default:
                    // Other action types are dropped without being stored or sent.
                    return;
            }

            // Every item is stored in the table, so an item is replayed if the request fails.
            this._repository.NoteQueryRepository.Create(noteQueueEntity);
            // If the task is idle, the entry runs at once and becomes the running item; otherwise
            // it waits in memory behind the entries already queued.
            if (!this._noteQueueTask.IsWorking)
            {
                _runningItem = noteQueueEntity;
                Task.Run(async () =>
                {
                    try
                    {
                        await this._noteQueueTask.Start(noteQueueEntity);
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                });
            }
            else
            {
                this._waitingQueue.AddToQueue(noteQueueEntity);
            }
        }

        /// <summary>
        /// Replays the current user's stored entries, for one book when bookId is given. For stored
        /// entries A, B and C with the task idle and none pending, A starts and B and C wait; if
        /// the task is busy, all three wait.
        /// </summary>
        public void StartQueueIfExist(string bookId = null)
        {
            List<NoteQueueTableEntity> queueItems;
            if (bookId == null)
            {
                queueItems = this._repository.NoteQueryRepository.GetWhere(x => x.UserId == _authService.UserId).ToList();
            }
            else
            {
                queueItems = this._repository.NoteQueryRepository.GetWhere(x => x.BookUdid == bookId && x.UserId == _authService.UserId).ToList();
            }

            var started = false;
            foreach (var queueItem in queueItems)
            {
                // Skipping pending entries stops a second replay, such as sign-in followed by a
                // book load, from queueing the same entry twice.
                if (IsPending(queueItem))
                {
                    continue;
                }

                if (!started && !this._noteQueueTask.IsWorking)
                {
                    started = true;
                    _runningItem = queueItem;
                    Task.Run(async () =>
                    {
                        try
                        {
                            await this._noteQueueTask.Start(queueItem);
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug(ex);
                        }
                    });
                }
                else
                {
                    this._waitingQueue.AddToQueue(queueItem);
                }
            }
        }

        /// <summary>
        /// The item is the one running or already waits; the running one stays set until its
        /// result is written to the table.
        /// </summary>
        private bool IsPending(NoteQueueTableEntity item)
        {
            // Ids are compared rather than object references, because entries read again from the
            // table are new objects.
            return _runningItem?.Id == item.Id || _waitingQueue.TryFoundBookByQuery(x => x.Id == item.Id);
        }

        /// <summary>
        /// each time notes are reloaded - we clean DB and save only notes, created by the user
        /// </summary>
        public async Task LoadNotesForBook(string bookId)
        {
            //don't load notes for a book until all notes are synchronized
            if (this._repository.NoteQueryRepository.GetWhere(x => x.UserId == _authService.UserId && x.BookUdid == bookId).Any())
            {
                // Replays the book's queued entries instead of fetching; the fetch runs later,
                // from the finish handler, when the last waiting entry succeeds.
                StartQueueIfExist(bookId);
            }
            else
            {
                try
                {
                    // GetNotes takes no book id here, and every note it returns is stored under
                    // bookId.
                    var notes = await this._networkService.GetNotes();

                    // Local notes for this book and user are deleted only after the fetch
                    // succeeds, so a network failure leaves them in place.
                    this._repository.NoteRepository.DeleteWhere(x => x.BookUdid == bookId && x.UserId == _authService.UserId);

                    var list = new List<NoteLocal>();
                    foreach (var note in notes)
                    {
                        var offlineData = new NoteLocal()
                        {
                            CFI = note.FragmentCfi,
                            PageNumber = int.Parse(note.PaperPage ?? "0"),
                            Comment = note.Comment,
                            ServerId = note.Id,
                            BookUdid = bookId,
                            Text = note.MetadataNote?.Text ?? note.Title,
                            UserId = _authService.UserId,
                            CreatedAt = note.CreatedAt
                        };

                        list.Add(offlineData);
                        this._repository.NoteRepository.Create(offlineData);
                    }
                    // NotesService replaces its whole list with this one.
                    OnListSyncronized?.Invoke(this, list);
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex);
                }
            }
        }
    }
}
