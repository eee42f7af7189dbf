/*
 * Contract for a view model holding school bag items: it is rebuilt from entities through
 * UpdateCollection and offers Delete and a settable Mode.
 */
using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Services.DataBase.@interface;
using Mivovan.ViewModels.PageViewModel;

namespace Mivovan.ViewModels
{
    public interface ISchoolBagItemsViewModel
    {
        void UpdateCollection(IList<IEntity> schoolBagEntities);

        void Delete();

        IList<IBookItem> SchoolBagItemViewModels { get; set; }

        Mode Mode { get; set; }
    }
}
