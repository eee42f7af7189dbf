/*
 * Runs one stored bookmark action against the server and reports the outcome through events. Start
 * sets IsWorking, sends a create or a delete, then Success or Error clears IsWorking and raises
 * OnFinished or OnError. BookmarkSyncService listens to those events to remove or update the
 * stored item and start the next one. Start is async void, so callers cannot await it and learn of
 * completion only through the events.
 */
using System;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Services.Repository;
using Newtonsoft.Json;

namespace Mivovan.Core.Services.Bookmarks
{
    public class BookmarkQueueTask
    {
        #region Private Properties
        private readonly INetworkService _networkService;
        private readonly IAuthService _authService;
        private readonly IRepository _repository;
        private readonly ILogger _logger;
        #endregion

        #region Public Properties
        /// <summary>
        /// Read by the owner to decide whether to start an item or put it in the waiting queue;
        /// cleared just before either event is raised.
        /// </summary>
        public bool IsWorking { get; set; }
        #endregion

        #region Public EventHandlers
        public event EventHandler<BookmarkQueueTableEntity> OnFinished;

        public event EventHandler<BookmarkQueueTableEntity> OnError;
        #endregion

        #region Constructor
        public BookmarkQueueTask(INetworkService networkService, IAuthService authService, IRepository repository, ILogger logger)
        {
            _networkService = networkService;
            _logger = logger;
            _authService = authService;
            _repository = repository;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns to the caller at the first await, so the network call is still running when
        /// Start returns.
        /// </summary>
        public async void Start(BookmarkQueueTableEntity entity)
        {
            IsWorking = true;

            // A null entity is reported through OnError with a null argument.
            if (entity == null)
            {
                Error(entity);
                return;
            }

            try
            {
                switch (entity.ActionType)
                {
                    case BookmarkActionType.Create:
                        BookmarkServer bookmark = null;

                        try
                        {
                            // Unparsable ContentJSON is logged and leaves bookmark null, so
                            // nothing is sent, yet the item is still reported as finished and its
                            // owner deletes it instead of retrying.
                            bookmark = JsonConvert.DeserializeObject<BookmarkServer>(entity.ContentJSON);
                        }
                        catch (Exception e)
                        {
                            _logger.Debug(e);
                        }

                        if (bookmark != null)
                        {
                            await _networkService.CreateBookmark(bookmark);
                        }

                        Success(entity);
                        break;

                    case BookmarkActionType.Delete:
                        try
                        {
                            // For deletes, ContentJSON holds the bookmark's server id rather than
                            // JSON.
                            await _networkService.DeleteBookmark(entity.ContentJSON);
                        }
                        catch (WebRequestException e)
                        {
                            // Responses with the messages "Not Found" or "405 Not Allowed" count
                            // as success, so the item leaves the queue; any other
                            // WebRequestException reaches the outer catch and is reported through
                            // OnError.
                            if (e.Message != "Not Found" && e.Message != "405 Not Allowed")
                            {
                                throw;
                            }
                        }

                        Success(entity);
                        break;
                }
            }
            catch (Exception e)
            {
                Error(entity, e);
            }
        }
        #endregion

        #region Helper Methods
        private void Success(BookmarkQueueTableEntity entity)
        {
            IsWorking = false;
            OnFinished?.Invoke(this, entity);
        }

        private void Error(BookmarkQueueTableEntity entity, Exception e = null)
        {
            if (e != null)
            {
                _logger.Debug(e);
            }

            IsWorking = false;
            OnError?.Invoke(this, entity);
        }
        #endregion
    }
}
