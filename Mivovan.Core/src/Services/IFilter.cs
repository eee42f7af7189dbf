/*
 * Shop filter state. Five Loaded events carry the lists of units, subjects, authors, publishers
 * and product types. The five selected values are settable properties. LoadFilters is awaitable,
 * while Reset and ApplyFilters are synchronous, and OnFiltersEnabled and OnFiltersChanged report
 * changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mivovan.Core.Network.Models;

namespace Mivovan.Core.Services
{
    public interface IFilter
    {
        event System.EventHandler<List<Unit>> OnUnitsLoaded;
        event System.EventHandler<List<Subject>> OnSubjectLoaded;
        event System.EventHandler<List<Author>> OnAuthorLoaded;
        event System.EventHandler<List<Publisher>> OnPublisherLoaded;
        event System.EventHandler<List<ProductType>> OnProductTypeLoaded;
        event System.EventHandler<bool> OnFiltersEnabled;
        event System.EventHandler OnFiltersChanged;

        /// <summary>
        /// One selection per category; Type holds the ProductType.
        /// </summary>
        Author Author { get; set; }
        Publisher Publisher { get; set; }
        Subject Subject { get; set; }
        ProductType Type { get; set; }
        Unit Unit { get; set; }

        Task LoadFilters();
        void Reset();
        void ApplyFilters();
    }
}
