/*
 * Plain data holder: a list of entities plus two boolean flags, fromServer and IsFiltered, set by
 * whoever fills it.
 */
namespace Mivovan.Core.Services.SchoolBagService
{
    using System.Collections.Generic;
    using DataBase.@interface;

    public class LoadSchoolBagItemsCallbackModel
    {
        public IList<IEntity> SchoolBagItems { get; set; }

        public bool fromServer { get; set; }

        public bool IsFiltered { get; set; }
    }
}
