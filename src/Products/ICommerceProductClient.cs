/*
 * The contract for fetching the service's products, with an optional marketId that defaults to
 * null.
 */
using Zenrilin.Models;
using Zenrilin.Public.Products.Models;
using System.Collections.Generic;

namespace Zenrilin.EPiServer.Commerce.Products
{
    public interface ICommerceProductClient
    {
        Response<List<ZenrilinProduct>> GetProducts(string marketId = null);
    }
}
