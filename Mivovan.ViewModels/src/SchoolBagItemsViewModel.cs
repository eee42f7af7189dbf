/*
 * Keeps the school-bag list the user sees in step with a list of entities from elsewhere.
 * UpdateCollection reuses the existing BookItemViewModel whose Udid matches each BookEntity and
 * creates a new one otherwise. It replaces the bound list only when the order or identity of items
 * has changed. The Mode property is pushed down to every BookItemViewModel, and Delete runs the
 * delete command of each selected one after logging an analytics event. _mode is shared state:
 * UpdateCollection passes it into every UpdateBook call, so items rebuilt later follow the mode
 * currently set.
 */
using System.Collections.Generic;
using System.Linq;
using Mivovan.Core.Models;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using Mivovan.Core.Services;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels
{
    public class SchoolBagItemsViewModel : BaseViewModel, ISchoolBagItemsViewModel
    {
        private readonly IRepository _repository;
        private readonly IDownloadService _downloadService;
        private readonly ISchoolBagService _schoolbagService;
        private readonly INetworkConnection _networkConnection;
        private readonly INavigationService _navigationService;
        private readonly IEventBusManager _eventBusManager;
        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        /// <summary>
        /// Starts as an empty list so Delete, UpdateMode and the Udid lookup in UpdateCollection
        /// can iterate before any data has arrived.
        /// </summary>
        private IList<IBookItem> _items = new List<IBookItem>();
        private Mode _mode;

        public SchoolBagItemsViewModel(ISchoolBagService schoolbagService, 
            IDownloadService downloadService, 
            IRepository repository,
            IAppSettings appSettings,			
            INetworkConnection networkConnection,
            INavigationService navigationService,
            IEventBusManager eventBusManager,
            IAnalytics analytics)			
        {
            _eventBusManager = eventBusManager;
            _navigationService = navigationService;
            _networkConnection = networkConnection;
            _repository = repository;
            _downloadService = downloadService;
            _schoolbagService = schoolbagService;
            _appSettings = appSettings;
            _analytics = analytics;
        }

        public IList<IBookItem> SchoolBagItemViewModels
        {
            get { return _items; }
            set
            {
                // Uses Equals, which for list types normally means the same instance; assigning
                // the same list object raises no notification even if its contents changed in
                // place.
                if (Equals(_items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(SchoolBagItemViewModels));
            }
        }

        public Mode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode == value)
                {
                    return;
                }
                _mode = value;
                OnPropertyChanged(nameof(Mode));
                // Runs only after a real change, because the early return above skips equal
                // values.
                UpdateMode(value);
            }
        }

        public void Delete()
        {
            // Items that are not BookItemViewModel are skipped, and a null DeleteBookCommand is
            // tolerated through the null-conditional call.
            foreach (var t in SchoolBagItemViewModels)
            {
                var item = t as BookItemViewModel;
                if (item != null && item.IsSelected)
                {
                    // The analytics event is logged before the delete command runs, so the title,
                    // Udid and Nomenklatura are read while the item is still intact.
                    _analytics.LogEvent("book_deleted", new Dictionary<string, string>
                    {
                        { "book_title", item.Title },
                        { "book_udid", item.Udid },
                        { "book_num", item.Nomenklatura }
                    });
                    ((BookItemViewModel)t).DeleteBookCommand?.Execute(null);
                }
            }
        }

        private void UpdateMode(Mode value)
        {
            foreach (var t in SchoolBagItemViewModels)
            {
                if (t is BookItemViewModel)
                {
                    ((BookItemViewModel) t).Mode = value;
                }
            }
        }

        public void UpdateCollection(IList<IEntity> schoolBagEntities)
        {
            List<IBookItem> items = new List<IBookItem>();
            foreach (var schoolBagEntity in schoolBagEntities)
            {
                // Entities that are not BookEntity are dropped, so they never appear in the
                // rebuilt list.
                if ((schoolBagEntity as BookEntity) != null)
                {

                    // Matches on Udid against the current list; if two existing items share a
                    // Udid, the first one found is reused.
                    var book = SchoolBagItemViewModels.FirstOrDefault(x => x is BookItemViewModel && 
                        ((BookItemViewModel)x).Udid == ((BookEntity)schoolBagEntity).Udid);
                    if (book != null)
                    {
                        if (book is BookItemViewModel)
                        {
                            ((BookItemViewModel)book).UpdateBook(schoolBagEntity as BookEntity, _mode);
                            items.Add(book);
                            BookItemViewModel tmp = (BookItemViewModel)book;
                            // Only reused items report their Udid and State back to the school bag
                            // service; newly created items below skip this call.
                            _schoolbagService.UpdateBookStatus(tmp.Udid, tmp.State);
                        }
                    }
                    else
                    {
                        // New items are constructed with Mode.Normal, and UpdateBook then receives
                        // the current _mode.
                        BookItemViewModel item = new BookItemViewModel(_schoolbagService, _downloadService, _repository,
                            _networkConnection,
                            _navigationService,
                            _eventBusManager,
                            _appSettings,
                            Mode.Normal);
                        item.UpdateBook(schoolBagEntity as BookEntity, _mode);
                        items.Add(item);
                    }
                }
            }
            // Leaves the old list in place when nothing changed, so no PropertyChanged is raised
            // and bound views are not rebuilt.
            if (!IsEqual(SchoolBagItemViewModels, items))
            {
                SchoolBagItemViewModels = items;
            }
        }

        private bool IsEqual(IList<IBookItem> schoolBagItemViewModels, List<IBookItem> list)
        {
            if (Equals(schoolBagItemViewModels, list))
            {
                return true;
            }
            if (schoolBagItemViewModels == null || list == null)
            {
                return false;
            }
            if (schoolBagItemViewModels.Count != list.Count)
            {
                return false;
            }
            // Compares position by position by reference through the interface; for example, an
            // old list [A, B] and a new list [B, A] have equal counts, but index 0 differs, so the
            // result is false and the list is replaced.
            return !list.Where((t, i) => schoolBagItemViewModels[i] != t).Any();
        }
    }
}
