/*
 * Treats two entities as equal when their Id values match, whatever their concrete type; hashing
 * uses the same Id so both agree.
 */
using System.Collections.Generic;

using Mivovan.Core.Services.DataBase.@interface;

namespace Mivovan.Core.Models
{
    public class ISchoolBagItemsComparer : IEqualityComparer<IEntity>
    {
        public bool Equals(IEntity x, IEntity y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(IEntity obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
