/*
 * Applies a cart received from the cart queue to the customer's Commerce cart: loads or creates the
 * customer's default cart through the order repository, makes its line items match the message's
 * lines by code and quantity, and saves it.
 */
using System;
using System.Linq;
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders;
using Zenrilin.Public.Carts.Models;

namespace Zenrilin.EPiServer.Commerce.Business.Initialization
{
    public class CartUpdaterService : ICartUpdaterService
    {
        /// <summary>
        /// The name Commerce gives a customer's shopping cart.
        /// </summary>
        public const string DefaultCartName = "Default";

        protected Injected<IOrderRepository> OrderRepository { get; set; }

        /// <summary>
        /// Lines whose code is not in the message are removed, lines in both get the message's
        /// quantity, and new codes are added to the first shipment.
        /// </summary>
        public void HandleCartUpdate(ZenrilinCart zenrilinCart)
        {
            var cart = OrderRepository.Service.LoadOrCreateCart(new Guid(zenrilinCart.CustomerId), DefaultCartName);
            var lineItems = cart.GetFirstShipment().LineItems;

            foreach (var lineItem in lineItems.Where(l => !zenrilinCart.LineItems.Exists(x => x.Code == l.Code)).ToList())
            {
                lineItems.Remove(lineItem);
            }

            foreach (var line in zenrilinCart.LineItems)
            {
                var lineItem = lineItems.FirstOrDefault(l => l.Code == line.Code);
                if (lineItem == null)
                {
                    lineItems.Add(new LineItem { Code = line.Code, Quantity = line.Quantity });
                }
                else
                {
                    lineItem.Quantity = line.Quantity;
                }
            }

            OrderRepository.Service.Save(cart);
        }
    }
}
