/*
 * The contract for sending shop orders to the order service and reading them back. The OrderGroup
 * overloads map the order themselves; the ZenrilinOrder overload sends an order that is already
 * mapped.
 */
using Mediachase.Commerce.Orders;
using Zenrilin.Models;
using Zenrilin.Public.Orders.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using EPiServer.Commerce.Order;

namespace Zenrilin.EPiServer.Commerce.Orders
{
    public interface IZenrilinOrderClient
    {
        Task<Response> AddOrderAsync(OrderGroup order);
        Task<Response> AddOrderAsync(OrderGroup order, ZenrilinOrderType orderType);
        Task<Response> AddOrderAsync(ZenrilinOrder order);
        /// <summary>
        /// Maps without any network call, so callers can adjust the result before passing it to
        /// AddOrderAsync(ZenrilinOrder).
        /// </summary>
        ZenrilinOrder MapToZenrilinOrder(OrderGroup order);
        ZenrilinOrder MapToZenrilinOrder(OrderGroup order, ZenrilinOrderType orderType);

        Task<Response> AddClickAndCollectOrderAsync(OrderGroup order,
            IOrderAddress billingAddress = null);
        Task<Response<List<ZenrilinOrder>>> GetOrdersForCustomerAsync(string customerId);

        Task<Response<ZenrilinOrder>>
            GetClickAndCollectOrderForCustomerAsync(string customerId, string orderId);
    }
}
