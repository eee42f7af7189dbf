/*
 * Contract for a view model that holds IBookItem entries and a Mode. It offers UpdateCollection,
 * which takes IEntity records, and a Delete operation.
 */
using System.Collections.Generic;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.ViewModels.ItemViewModel
{
    public interface IDemoItemsViewModel
    {
        IList<IBookItem> DemoItemViewModels { get; set; }
        void UpdateCollection(IList<IEntity> demoEntities);
        void Delete();
        Mode Mode { get; set; }
    }
}
