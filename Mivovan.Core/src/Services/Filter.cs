/*
 * Keeps the user's current filter selections and loads the option lists that feed them.
 * LoadFilters runs four fetches at once, for units, subjects, authors and publishers. Each one
 * puts a placeholder entry with an empty Id at the top of its list and raises that list's event
 * through the thread service. After all four finish, OnFiltersEnabled reports whether at least one
 * list arrived. Reset clears every selection and then raises OnFiltersChanged, as ApplyFilters
 * does on its own.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Services.Auth;

#endregion

namespace Mivovan.Core.Services
{
    public class Filter : IFilter
    {
        private readonly IAuthService _authService;

        private readonly INetworkService _networkService;
        private readonly ILogger _logger;
        private readonly IThreadService _threadService;
        public event EventHandler<List<Subject>> OnSubjectLoaded;
        public event EventHandler<List<ProductType>> OnProductTypeLoaded;
        public event EventHandler<List<Publisher>> OnPublisherLoaded;
        public event EventHandler<List<Unit>> OnUnitsLoaded;
        public event EventHandler<List<Author>> OnAuthorLoaded;
        public event EventHandler<bool> OnFiltersEnabled;
        public event EventHandler OnFiltersChanged;
        /// <summary>
        /// Current selections; null means no choice for that filter, which is the state Reset
        /// restores.
        /// </summary>
        public Author Author { get; set; }
        public Publisher Publisher { get; set; }
        public Subject Subject { get; set; }
        public ProductType Type { get; set; }
        public Unit Unit { get; set; }

        public Filter(IAuthService authService, INetworkService networkService, IThreadService threadService, ILogger logger)
        {
            _networkService = networkService;
            _authService = authService;
            _threadService = threadService;
            _logger = logger;
        }

        public async Task LoadFilters()
        {
            // Shared by the four tasks. Each task only ever sets it to true, and it is read only
            // after WhenAll, so it ends true when any single list loaded.
            var filtersEnable = false;

            var any1Task = Task.Run(async () =>
            {
                try
                {
                    var row = await _networkService.GetShopListsForFilters<ShopUnitsResponse, ShopUnitsRequest>(_authService.UserId);
                    // A null list here throws on Insert and lands in the catch, so that list's
                    // event is not raised.
                    var response = row.UnitCollectionResponse;
                    // The placeholder sits at index 0 with an empty Id; its Number of -1 makes
                    // Unit.Name show "Класс".
                    response.Insert(0, new Unit {Id = "", Number = -1});
                    filtersEnable = true;
                    // Subscribers are called through the thread service rather than on this pool
                    // thread.
                    _threadService.InvokeOnMainThread(() => { OnUnitsLoaded?.Invoke(this, response); });
                }
                catch (Exception e)
                {
                    // Failures are only logged, so a failed fetch does not fault WhenAll and
                    // leaves the flag as the other tasks set it.
                    _logger.Debug(e);
                }
            });

            var any2Task = Task.Run(async () =>
            {
                try
                {
                    var row = await _networkService.GetShopListsForFilters<ShopSubjectsResponse, ShopSubjectsRequest>(_authService.UserId);
                    var response = row.SubjectCollectionResponse;
                    // Subjects, authors and publishers each get a placeholder titled "Все" with an
                    // empty Id at index 0.
                    response.Insert(0, new Subject {Id = "", Title = "Все"});
                    filtersEnable = true;
                    _threadService.InvokeOnMainThread(() => { OnSubjectLoaded?.Invoke(this, response); });
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            });

            var any3Task = Task.Run(async () =>
            {
                try
                {
                    var row = await _networkService.GetShopListsForFilters<ShopAuthorsResponse, ShopAuthorsRequest>(_authService.UserId);
                    var response = row.AuthorCollectionResponse;
                    response.Insert(0, new Author {Id = "", Title = "Все"});
                    filtersEnable = true;
                    _threadService.InvokeOnMainThread(() => { OnAuthorLoaded?.Invoke(this, response); });
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            });

            var any4Task = Task.Run(async () =>
            {
                try
                {
                    var row = await _networkService.GetShopListsForFilters<ShopPublishersResponse, ShopPublishersRequest>(_authService.UserId);

                    var response = row.PublisherCollectionResponse;
                    response.Insert(0, new Publisher {Id = "", Title = "Все"});
                    filtersEnable = true;
                    _threadService.InvokeOnMainThread(() => { OnPublisherLoaded?.Invoke(this, response); });
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            });

            // Waits for all four fetches, whether they succeeded or not, before reporting.
            await Task.WhenAll(any1Task, any2Task, any3Task, any4Task);
            // True if at least one list loaded; false only when all four failed.
            _threadService.InvokeOnMainThread(() => { OnFiltersEnabled?.Invoke(this, filtersEnable); });
        }

        /// <summary>
        /// Clears all five selections first, so handlers of OnFiltersChanged see the cleared state.
        /// </summary>
        public void Reset()
        {
            Author = null;
            Unit = null;
            Publisher = null;
            Type = null;
            Subject = null;
            ApplyFilters();
        }

        public void ApplyFilters()
        {
            // The event carries null as its data; the selections live in this object's properties.
            OnFiltersChanged?.Invoke(this, null);
        }
    }
}
