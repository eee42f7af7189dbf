/*
 * Copies a ShopResponse into a new object that also implements INetworkResponse.
 */
using System.Collections.Generic;
using Mivovan.Core.Models;
using Mivovan.Core.Network.Models.interfaces;

namespace Mivovan.Core.Network.Models
{
    public class ShopCollectionResponse : ShopResponse, INetworkResponse
    {
        public ShopCollectionResponse(ShopResponse result)
        {
            // If result or its Products is null, nothing is copied, not even Meta, so Products and
            // Meta stay null.
            if (result?.Products == null)
            {
                return;
            }

            // This is a new list, so later changes to Products here leave result.Products as it
            // was.
            Products = new List<Product>();
            Meta = result.Meta;

            foreach (var b in result.Products)
            {
                Products.Add(b);
            }
        }
    }
}
