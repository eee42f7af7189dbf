/*
 * List of BagResponse items whose only constructor copies an input sequence into the list in its
 * original order.
 */
using System.Collections.Generic;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network.Models
{
    public class BagCollectionResponse : List<BagResponse>
    {
        public BagCollectionResponse(IEnumerable<BagResponse> result)
        {
            // A null sequence leaves the list empty instead of throwing.
            if (result == null)
            {
                return;
            }


            foreach (var b in result)
            {
                Add(b);
            }
        }

    }
}
