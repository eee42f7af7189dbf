/*
 * Keeps a list of book item view models in step with a list of demo book entities and pushes
 * list-wide actions down to the items. UpdateCollection rebuilds the list from entities, reusing
 * existing view models matched by Udid, and only swaps the list when its contents or order
 * changed. Setting Mode forwards the new mode to every BookItemViewModel in the list. Delete runs
 * the delete command of each selected one after logging it to analytics.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.Core.Models;
using Mivovan.Core.Services.SchoolBagService;
using Mivovan.Core.Services.DownloadService;
using Mivovan.Core.Services.Repository;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Interfaces;
using System.Linq;
using Mivovan.ViewModels.PageViewModel;
using Mivovan.ViewModels.Services.ViewModelNavigation;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.ItemViewModel;
using Mivovan.Core.Services;

namespace Mivovan.ViewModels
{
    public class DemoItemsViewModel : BaseViewModel, IDemoItemsViewModel
    {
        private readonly IRepository _repository;
        private readonly IDownloadService _downloadService;
        private readonly ISchoolBagService _schoolbagService;
        private readonly INetworkConnection _networkConnection;
        private readonly INavigationService _navigationService;
        private readonly IEventBusManager _eventBusManager;
        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        private Mode _mode;
        /// <summary>
        /// Starts as an empty list, so Delete, UpdateMode and UpdateCollection can enumerate it
        /// before any update arrives.
        /// </summary>
        private IList<IBookItem> demoItemViewModels = new List<IBookItem>();

        public DemoItemsViewModel(ISchoolBagService schoolBagService,
                                  IDownloadService downloadService,
                                  IRepository repository,
                                  IAppSettings appSettings,
                                  INetworkConnection networkConnection,
                                  INavigationService navigationService,
                                  IEventBusManager eventBusManager,
                                  IAnalytics analytics)
        {
            _eventBusManager = eventBusManager;
            _schoolbagService = schoolBagService;
            _navigationService = navigationService;
            _networkConnection = networkConnection;
            _repository = repository;
            _downloadService = downloadService;
            _appSettings = appSettings;
            _analytics = analytics;
        }

        public IList<IBookItem> DemoItemViewModels
        {
            get { return demoItemViewModels; }
            set
            {
                if (object.Equals(demoItemViewModels, value)) return;
                demoItemViewModels = value;
                OnPropertyChanged();
            }
        }

        public Mode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value) return;
                _mode = value;
                OnPropertyChanged();
                // Runs after the notification so the items follow this mode; it is skipped
                // entirely when the value is unchanged.
                UpdateMode(value);
            }
        }

        /// <summary>
        /// Only BookItemViewModel entries with IsSelected true are affected; other IBookItem types
        /// are ignored.
        /// </summary>
        public void Delete()
        {
            foreach (var bookItem in DemoItemViewModels)
            {
                var item = bookItem as BookItemViewModel;
                if (item != null && item.IsSelected == true)
                {
                    _analytics.LogEvent("book_deleted", new Dictionary<string, string>{{"book_title", item.Title},
                                                                                   {"book_udid", item.Udid},
                                                                                   {"book_num", item.Nomenklatura}});

                    // The analytics event is logged before this call whether or not the item has a
                    // delete command.
                    item.DeleteBookCommand?.Execute(null);
                }
            }
        }

        private void UpdateMode(Mode value)
        {
            foreach (var item in DemoItemViewModels)
            {
                if (item is BookItemViewModel)
                {
                    ((BookItemViewModel)item).Mode = value;
                }
            }
        }

        /// <summary>
        /// Entities that are not DemoBookEntity are skipped, and view models whose Udid no longer
        /// appears are dropped from the result. Example: an old list [A, B] and entities for B then
        /// C give [B (updated), new C].
        /// </summary>
        public void UpdateCollection(IList<IEntity> demoEntities)
        {
            List<IBookItem> newCollection = new List<IBookItem>();
            foreach (var demoEntity in demoEntities)
            {
                if ((demoEntity as DemoBookEntity) != null)
                {
                    // Searches the old list, not newCollection, so two entities with the same Udid
                    // both reuse the same view model and it appears twice.
                    var itemViewModel = DemoItemViewModels.FirstOrDefault(x => x is BookItemViewModel && ((BookItemViewModel)x).Udid == ((DemoBookEntity)demoEntity).Udid);
                    if (itemViewModel != null)
                    {
                        if (itemViewModel is BookItemViewModel)
                        {
                            ((BookItemViewModel)itemViewModel).UpdateBook((DemoBookEntity)demoEntity, _mode);
                            newCollection.Add(itemViewModel);
                            var vm = (BookItemViewModel)itemViewModel;
                            // Only reused items report their Udid and State to the school bag
                            // service here; newly created ones go through UpdateBook only.
                            _schoolbagService.UpdateDemoBookStatus(vm.Udid, vm.State);
                        }
                    }
                    else
                    {
                        // Constructed in Normal mode, then UpdateBook receives the current _mode.
                        var sbVm = new BookItemViewModel(_schoolbagService, _downloadService, _repository, _networkConnection, _navigationService, _eventBusManager, _appSettings, Mode.Normal);
                        sbVm.UpdateBook((DemoBookEntity)demoEntity, _mode);
                        newCollection.Add(sbVm);
                    }
                }
            }
            // Avoids replacing the list, and the change notification that follows, when the
            // rebuilt list holds the same instances in the same order.
            if (!IsEqual(DemoItemViewModels, newCollection))
                DemoItemViewModels = newCollection;
        }

        private bool IsEqual(IList<IBookItem> demoItemViewModels, List<IBookItem> list)
        {
            if (object.Equals(demoItemViewModels, list)) return true;
            if (demoItemViewModels == null || list == null) return false;
            if (demoItemViewModels.Count != list.Count) return false;
            // Compares elements by reference, index by index: [A, B] against [B, A] differs at
            // index 0, so the lists are unequal.
            return !list.Where((t, i) => demoItemViewModels[i] != t).Any();
        }
    }
}
