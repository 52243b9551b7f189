/*
 * Converts a Commerce order group into the service's order model. ConvertToZenrilinOrder fills the
 * order header, then GetOrderForm builds the nested form from the first order form. It calls
 * GetLineItems, GetShipments and GetPayments, and MapAddress for the billing and shipping
 * addresses. ToPropertyList copies the extended properties at every level (order, form, shipment,
 * line item, payment) as string key/value pairs. The only shared state is a static market service
 * used to price shipments.
 */
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Orders;
using Zenrilin.Public.Models;
using Zenrilin.Public.Orders.Models;
using Zenrilin.Public.Payments.Models;
using Zenrilin.Public.Shipments.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Commerce.Storage;

namespace Zenrilin.EPiServer.Commerce.Mappings
{
    public static class OrderMappings
    {
        /// <summary>
        /// Resolved once, when the class is first used, so the service locator must already be set
        /// up by then; all calls share this instance.
        /// </summary>
        private static readonly IMarketService _marketService = ServiceLocator.Current.GetInstance<IMarketService>();

        /// <summary>
        /// Map episerver order to zenrilin order, optionally providing a billing address in case the orders billing address is invalid or otherwise doesn't represent who is billed for the order
        /// For example, this may be preferrable in click n collect cases in which the order's Shipping Address belongs to the store used to fullfil the order
        /// </summary>
        /// <param name="order"></param>
        /// <param name="billingAddress"></param>
        /// <returns></returns>
        public static ZenrilinOrder ConvertToZenrilinOrder(OrderGroup order, IOrderAddress billingAddress = null)
        {
            // Billing address precedence: an explicit billingAddress argument wins, otherwise the
            // first payment's billing address on the first form is used; if neither exists,
            // MapAddress yields an empty address. Status always starts as "New". StoreId is the
            // first shipment's warehouse code, or null when there is no shipment.
            var result = new ZenrilinOrder
            {
                BillingCurrency = order.BillingCurrency,
                Created = order.Created,
                CustomerId = order.CustomerId.ToString(),
                BillingAddress = MapAddress(billingAddress ?? order?.GetFirstForm()?.Payments?.FirstOrDefault()?.BillingAddress),
                OrderNumber = order.OrderGroupId.ToString(),
                MarketId = order.MarketId.Value,
                Modified = order.Modified,
                Status = "New",
                StoreId = order.GetFirstShipment()?.WarehouseCode,
                SubTotal = order.SubTotal,
                Total = order.Total,
                ShippingDiscountTotal = (decimal)order.GetShippingDiscountTotal(),
                ShippingSubTotal = (decimal)order.GetShippingSubTotal(),
                TaxTotal = order.TaxTotal,
                Properties = order.ToPropertyList()
            };
            // MapAddress never returns null, so no null check is needed here; FirstName "A" and
            // LastName "B" give "A B", and an empty address gives a single space.
            result.CustomerName = result.BillingAddress.FirstName + " " + result.BillingAddress.LastName; // Provided by episerver orders are poorly mapped, this fixes that by setting customer name based on the billing address
            // The key match is exact and case-sensitive, and the first matching property wins.
            var trackingNumber = result.Properties?
                .Where(x => x.Key.Equals("TrackingNumber"))
                .Select(x => x.Value).FirstOrDefault();
            // A non-empty tracking number replaces the group id as the order number: group id 42
            // with TrackingNumber "T-42" is sent as "T-42".
            if (!String.IsNullOrEmpty(trackingNumber))
            {
                result.OrderNumber = trackingNumber;
            }
            result.OrderForm = GetOrderForm(order);
            return result;
        }

        /// <summary>
        /// Enumerates the property bag in its own order and converts each key and value with
        /// ToString. A null value is kept as an entry with a null Value rather than dropped.
        /// </summary>
        public static List<ZenrilinPropertyItem> ToPropertyList(this IExtendedProperties extendedProperties)
        {
            var properties = new List<ZenrilinPropertyItem>();

            foreach (var propertyKey in extendedProperties.Properties.Keys)
            {
                var key = propertyKey.ToString();
                var propertyValue = extendedProperties.Properties[propertyKey];
                string value = propertyValue == null ? null : propertyValue.ToString();
                var prop = new ZenrilinPropertyItem()
                {
                    Key = key,
                    Value = value
                };
                properties.Add(prop);
            }

            return properties;
        }

        /// <summary>
        /// Expects at least one order form and maps only the first. LineItems holds every line item
        /// of that form, and the same items appear again under their shipments, so one line item
        /// can be present in both lists.
        /// </summary>
        private static ZenrilinOrderForm GetOrderForm(OrderGroup order)
        {
            var firstOrderForm = order.OrderForms.FirstOrDefault();
            var orderForm = new ZenrilinOrderForm()
            {
                AuthorizedPaymentTotal = firstOrderForm.AuthorizedPaymentTotal,
                CapturedPaymentTotal = firstOrderForm.CapturedPaymentTotal,
                ShippingSubTotal = firstOrderForm.ShippingTotal,
                HandlingTotal = firstOrderForm.HandlingTotal,
                TaxTotal = firstOrderForm.TaxTotal,
                DiscountAmount = firstOrderForm.DiscountAmount,
                SubTotal = firstOrderForm.SubTotal,
                Total = firstOrderForm.Total,
                LineItems = GetLineItems(firstOrderForm.GetAllLineItems(), order.BillingCurrency),
                Shipments = GetShipments(order.GetFirstForm().Shipments, order.BillingCurrency, order.MarketId.Value),
                Payments = GetPayments(firstOrderForm.Payments),
                Properties = firstOrderForm.ToPropertyList()
            };
            return orderForm;
        }

        /// <summary>
        /// Copies each payment field by field; PaymentType is sent as its enum name, and the
        /// payment's own extended properties travel with it.
        /// </summary>
        private static List<ZenrilinPayment> GetPayments(PaymentCollection orderFormPayments)
        {
            var result = new List<ZenrilinPayment>();
            foreach (Payment payment in orderFormPayments)
            {
                result.Add(new ZenrilinPayment
                {
                    PaymentMethodName = payment.PaymentMethodName,
                    CustomerName = payment.CustomerName,
                    Amount = payment.Amount,
                    AuthorizationCode = payment.AuthorizationCode,
                    PaymentId = payment.PaymentId,
                    PaymentMethodId = payment.PaymentMethodId,
                    PaymentType = payment.PaymentType.ToString(),
                    Status = payment.Status,
                    TransactionID = payment.TransactionID,
                    ImplementationClass = payment.ImplementationClass,
                    TransactionType = payment.TransactionType,
                    ValidationCode = payment.ValidationCode,
                    Properties = payment.ToPropertyList()
                });
            }
            return result.ToList();
        }

        /// <summary>
        /// The market is looked up by marketId for each shipment and used with the billing currency
        /// to compute that shipment's shipping cost, of which only the amount is kept.
        /// </summary>
        private static List<ZenrilinShipment> GetShipments(ICollection<IShipment> orderFormShipments, string orderBillingCurrency, string marketId)
        {
            var result = new List<ZenrilinShipment>();
            foreach (var shipment in orderFormShipments)
            {
                result.Add(new ZenrilinShipment
                {
                    ShipmentId = shipment.ShipmentId.ToString(),
                    ShippingSubTotal = shipment.GetShippingCost(_marketService.GetMarket(marketId), orderBillingCurrency).Amount,
                    WarehouseCode = shipment.WarehouseCode,
                    Address = MapAddress(shipment.ShippingAddress),
                    LineItems = GetLineItems(shipment.LineItems, orderBillingCurrency),
                    ShipmentTrackingNumber = shipment.ShipmentTrackingNumber,
                    ShippingMethodName = shipment.ShippingMethodName,
                    Properties = shipment.ToPropertyList()
                });
            }

            return result.ToList();
        }

        /// <summary>
        /// The currency is built once from the order's currency code and used for every line.
        /// Extended and discounted prices are recomputed in it and reduced to amounts, while
        /// PlacedPrice is copied as stored.
        /// </summary>
        private static List<ZenrilinOrderLine> GetLineItems(IEnumerable<ILineItem> lineItems, string orderBillingCurrency)
        {
            var billingCurrency = new Currency(orderBillingCurrency);
            var result = new List<ZenrilinOrderLine>();
            foreach (var lineItem in lineItems)
            {
                result.Add(new ZenrilinOrderLine
                {
                    Code = lineItem.Code,
                    DisplayName = lineItem.DisplayName,
                    PlacedPrice = lineItem.PlacedPrice,
                    ExtendedPrice = lineItem.GetExtendedPrice(billingCurrency).Amount,
                    DiscountedPrice = lineItem.GetDiscountedPrice(billingCurrency).Amount,
                    LineItemId = lineItem.LineItemId.ToString(),
                    Quantity = lineItem.Quantity,
                    Properties = lineItem.ToPropertyList()
                });
            }
            return result.ToList();
        }

        /// <summary>
        /// Returns an empty address instead of null, so callers can read its fields directly. Only
        /// the names, phone, email, both address lines, postal code and city are carried over.
        /// </summary>
        private static ZenrilinOrderAddress MapAddress(IOrderAddress orderAddress)
        {
            if (orderAddress == null)
            {
                return new ZenrilinOrderAddress();
            }
            return new ZenrilinOrderAddress
            {
                FirstName = orderAddress.FirstName,
                LastName = orderAddress.LastName,
                DaytimePhoneNumber = orderAddress.DaytimePhoneNumber,
                Email = orderAddress.Email,
                Line1 = orderAddress.Line1,
                Line2 = orderAddress.Line2,
                PostalCode = orderAddress.PostalCode,
                City = orderAddress.City
            };
        }
    }
}
