/*
 * Runs one queued note action against the server and reports the outcome through events. For a
 * Create entry, the JSON content is deserialized into a NoteServer and sent; for a Delete entry,
 * the content is the server id of the note to remove. IsWorking is true while a run is in
 * progress, and the owner reads it to decide whether to start a new entry or queue it. IsWorking
 * is cleared before OnFinished or OnError fires, so a handler can start the next entry straight
 * away.
 */
using Mivovan.Core.Services.Auth;
using Mivovan.Core.Network;
using System.Threading.Tasks;
using System;
using Newtonsoft.Json;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Models.Interfaces;


namespace Mivovan.Core.Services.Notes
{
    public class NoteQueueTask
    {
        public event EventHandler<NoteQueueTableEntity> OnFinished;
        public event EventHandler<NoteQueueTableEntity> OnError;

        public bool IsWorking { get; set; }
        private readonly INetworkService _networkService;
        private readonly IAuthService _authService;
        private readonly Mivovan.Core.Models.Interfaces.ILogger _logger;

        public NoteQueueTask(INetworkService networkService, IAuthService authService, Mivovan.Core.Models.Interfaces.ILogger logger)
        {
            _networkService = networkService;
            _authService = authService;
            _logger = logger;
        }

        public async Task Start(NoteQueueTableEntity entity)
        {
            IsWorking = true;
            if (entity == null)
            {
                this.IsWorking = false;
                // A null entry ends the run at once and is reported as an error with no entry
                // attached.
                this.OnError(this, null);
                return;
            }

            try
            {
                // An action type other than Create or Delete matches no case, so no event fires
                // and IsWorking stays true.
                switch (entity.ActyonType)
                {
                    case NoteActionType.Create:
                        var model = JsonConvert.DeserializeObject<NoteServer>(entity.ContentJSON);

                        await this._networkService.CreateNote(model);

                        this.IsWorking = false;
                        this.OnFinished(this, entity);
                        break;

                    case NoteActionType.Delete:
                        try
                        {
                            await this._networkService.DeleteNote(entity.ContentJSON);
                        }
                        catch (WebRequestException webException)
                        {
                            // A "Not Found" reply is treated as a finished delete. Any other
                            // request error is rethrown to the outer catch and reported through
                            // OnError.
                            if (webException.Message != "Not Found")
                                throw;
                        }

                        this.IsWorking = false;
                        this.OnFinished(this, entity);

                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches failures from deserialization, from the network call and from an
                // OnFinished handler. Each one is logged and turned into OnError, so failures in
                // these steps come back as the OnError event rather than an exception.
                _logger.Debug(ex);
                this.IsWorking = false;
                this.OnError?.Invoke(this, entity);
            }
        }
    }
}
