/*
 * Mapping orders, sending them (purchase, given type, mapped, click-and-collect) and reading them
 * back, through the container's order client and the local Zenrilin service.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Mediachase.Commerce.Orders;
using Xunit;
using Zenrilin.EPiServer.Commerce.Mappings;
using Zenrilin.EPiServer.Commerce.Orders;
using Zenrilin.Models;

namespace Zenrilin.EPiServer.Commerce.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// Resolves the order client from the shared host's container on every access, so each test
        /// uses whatever the container hands out at that moment.
        /// </summary>
        private static IZenrilinOrderClient Client => Host.Services.GetInstance<IZenrilinOrderClient>();

        /// <summary>
        /// Picks an order from the host's site data by its group id; Single throws if the id is
        /// missing or appears twice, so ids 42 and 43 must each be present exactly once.
        /// </summary>
        private static OrderGroup Order(int id) => Host.Site.Orders.Single(o => o.OrderGroupId == id);

        /// <summary>
        /// Empties the local service's received-order list so a test sees only the orders it sends;
        /// taking the list's own lock serializes the clear with any other code locking the same
        /// list.
        /// </summary>
        private static void ClearService()
        {
            lock (Host.Zenrilin.Orders)
            {
                Host.Zenrilin.Orders.Clear();
            }
        }

        [Fact]
        public void MapsAnOrderWithAndWithoutType()
        {
            var order = Client.MapToZenrilinOrder(Order(42));

            Assert.Null(order.OrderType);
            // Mixed numbers and strings are compared through ToString, so a decimal kept with a
            // scale, such as 958.00, would not match "958"; the values agree with each other: 479
            // + 479 = 958 subtotal, and 958 + 99 shipping - 10 shipping discount = 1047 total.
            Assert.Equal(new[] { "OSLO", "958", "1047", "99", "10" },
                new object[] { order.StoreId, order.SubTotal, order.Total, order.ShippingSubTotal, order.ShippingDiscountTotal }.Select(x => x.ToString()));
            Assert.Equal(new[] { "SHIRT-S-BLUE 499 479", "SHIRT-M-RED 479 479" },
                order.OrderForm.LineItems.Select(l => $"{l.Code} {l.DiscountedPrice} {l.ExtendedPrice}"));
            // Both line items are expected inside the one shipment, not split across shipments.
            Assert.Equal(2, order.OrderForm.Shipments.Single().LineItems.Count);
            Assert.Equal("CreditCard", order.OrderForm.Payments.Single().PaymentType);
            Assert.Equal("WINTER", order.OrderForm.Properties.Single(p => p.Key == "Campaign").Value);
            Assert.Equal("ClickAndCollect", Client.MapToZenrilinOrder(Order(43), ZenrilinOrderType.ClickAndCollect).OrderType);
        }

        [Fact]
        public void BillingAddressAndOrderNumberRules()
        {
            var fromPayment = OrderMappings.ConvertToZenrilinOrder(Order(42));
            var given = OrderMappings.ConvertToZenrilinOrder(Order(42), new OrderAddress { FirstName = "Ola", LastName = "Hansen" });
            var none = OrderMappings.ConvertToZenrilinOrder(Order(43));

            Assert.Equal("Kari Nordmann", fromPayment.CustomerName);
            Assert.Equal("Ola Hansen", given.CustomerName);
            // Order 43 with no address passed maps to a name of a single space and keeps its plain
            // id as the order number, while order 42 yields the name Kari Nordmann and the number
            // T-42.
            Assert.Equal(" ", none.CustomerName);
            Assert.Equal("T-42", fromPayment.OrderNumber);
            Assert.Equal("43", none.OrderNumber);
        }

        [Fact]
        public async Task SendsOrdersAsPurchaseGivenTypeOrMapped()
        {
            ClearService();
            var mapped = Client.MapToZenrilinOrder(Order(43));
            // The mapped object is edited before sending, which shows that AddOrderAsync sends a
            // given mapped order as it stands; its OrderType stays null, so its entry formats as
            // "edited " with a trailing space.
            mapped.OrderNumber = "edited";

            // With no type given, the order is expected to arrive typed Purchase.
            Assert.Equal(HttpStatusCode.OK, (await Client.AddOrderAsync(Order(42))).HttpStatusCode);
            await Client.AddOrderAsync(Order(43), ZenrilinOrderType.ClickAndCollect);
            await Client.AddOrderAsync(mapped);

            // Each send is awaited before the next one, so the list order matches the call order.
            Assert.Equal(new[] { "T-42 Purchase", "43 ClickAndCollect", "edited " },
                Host.Zenrilin.Orders.Select(o => $"{o.OrderNumber} {o.OrderType}"));
        }

        [Fact]
        public async Task SendsClickAndCollectOrdersAndReadsThemBack()
        {
            ClearService();
            await Client.AddClickAndCollectOrderAsync(Order(43));
            // A given address overrides the name taken from order 42's payment, so Ola Hansen
            // replaces Kari Nordmann.
            await Client.AddClickAndCollectOrderAsync(Order(42), new OrderAddress { FirstName = "Ola", LastName = "Hansen" });

            var orders = (await Client.GetOrdersForCustomerAsync(Host.Customer)).Value;
            var order = await Client.GetClickAndCollectOrderForCustomerAsync(Host.Customer, "T-42");

            // Order 43's name is a single space, so with the separator it becomes two leading
            // spaces.
            Assert.Equal(new[] { "  ClickAndCollect", "Ola Hansen ClickAndCollect" }, orders.Select(o => $"{o.CustomerName} {o.OrderType}"));
            Assert.Equal("Ola Hansen", order.Value.CustomerName);
        }

        [Fact]
        public async Task ReadsThatFindNothing()
        {
            ClearService();
            await Client.AddOrderAsync(Order(43));

            // Order 43 was sent as a plain purchase, so looking it up as click-and-collect by
            // number 43 is expected to give NotFound and a null value.
            var purchase = await Client.GetClickAndCollectOrderForCustomerAsync(Host.Customer, "43");

            // A customer with no orders gets an empty list rather than null.
            Assert.Empty((await Client.GetOrdersForCustomerAsync(Guid.Empty.ToString())).Value);
            Assert.Equal(HttpStatusCode.NotFound, purchase.HttpStatusCode);
            Assert.Null(purchase.Value);
        }
    }
}
