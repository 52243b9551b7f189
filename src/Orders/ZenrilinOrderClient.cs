/*
 * Adapts Commerce order groups to the service's order client. Each send overload maps the group
 * with OrderMappings, stamps OrderType with an enum name and forwards the result, while the read
 * methods pass straight through. The underlying client is either injected or, with the
 * parameterless constructor, built over a new configuration read from appSettings.
 */
using System;
using Mediachase.Commerce.Orders;
using Zenrilin.EPiServer.Commerce.Configuration;
using Zenrilin.EPiServer.Commerce.Mappings;
using Zenrilin.Orders.Clients;
using Zenrilin.Orders.Interfaces;
using Zenrilin.Public.Orders.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using EPiServer.Commerce.Order;
using Zenrilin.Models;

namespace Zenrilin.EPiServer.Commerce.Orders
{
    public class ZenrilinOrderClient : IZenrilinOrderClient
    {
        private readonly IOrderClient _orderClient;

        /// <summary>
        /// Reads appSettings at construction time through a new configuration instance.
        /// </summary>
        public ZenrilinOrderClient()
        {
            _orderClient = new OrderClient(new ZenrilinEPiServerConfiguration());
        }

        public ZenrilinOrderClient(IOrderClient orderClient)
        {
            _orderClient = orderClient;
        }

        /// <summary>
        /// Sends as a regular purchase, so OrderType becomes "Purchase".
        /// </summary>
        public async Task<Response> AddOrderAsync(OrderGroup order)
        {
            return await AddOrderAsync(order, ZenrilinOrderType.Purchase);
        }

        public async Task<Response> AddOrderAsync(OrderGroup order, ZenrilinOrderType orderType)
        {
            var zenrilinOrder = OrderMappings.ConvertToZenrilinOrder(order);
            // OrderType is the enum member's name; for example, ZenrilinOrderType.ClickAndCollect
            // gives "ClickAndCollect".
            zenrilinOrder.OrderType = orderType.ToString();
            return await _orderClient.AddOrderAsync(zenrilinOrder);
        }

        /// <summary>
        /// Sends an already mapped order unchanged, such as one returned by MapToZenrilinOrder and
        /// then edited.
        /// </summary>
        public async Task<Response> AddOrderAsync(ZenrilinOrder order)
        {
            return await _orderClient.AddOrderAsync(order);
        }

        /// <summary>
        /// Maps without sending and leaves OrderType unset.
        /// </summary>
        public ZenrilinOrder MapToZenrilinOrder(OrderGroup order)
        {
            return OrderMappings.ConvertToZenrilinOrder(order);
        }

        public ZenrilinOrder MapToZenrilinOrder(OrderGroup order, ZenrilinOrderType orderType)
        {
            var zenrilinOrder = OrderMappings.ConvertToZenrilinOrder(order);
            zenrilinOrder.OrderType = orderType.ToString();
            return zenrilinOrder;
        }

        public async Task<Response> AddClickAndCollectOrderAsync(OrderGroup order, IOrderAddress billingAddress = null)
        {
            // Passes the optional billing address through to the mapping, where it takes
            // precedence over the first payment's address.
            var zenrilinOrder = OrderMappings.ConvertToZenrilinOrder(order, billingAddress);
            zenrilinOrder.OrderType = ZenrilinOrderType.ClickAndCollect.ToString();
            return await _orderClient.AddOrderAsync(zenrilinOrder);
        }

        public async Task<Response<List<ZenrilinOrder>>> GetOrdersForCustomerAsync(string customerId)
        {
            return await _orderClient.GetOrdersForCustomerAsync(customerId);
        }

        public async Task<Response<ZenrilinOrder>> GetClickAndCollectOrderForCustomerAsync(string customerId, string orderId)
        {
            return await _orderClient.GetClickAndCollectOrderForCustomerAsync(customerId, orderId);
        }
    }
}
