/*
 * Stand-in for the Commerce host platform's orders: order groups (purchase orders and carts) with
 * forms, shipments, line items, payments, addresses and extended properties, the totals Commerce
 * computes from them, and the order repository that loads and saves carts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using EPiServer.Commerce.Order;
using EPiServer.Commerce.Storage;
using Mediachase.Commerce;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Orders;
using Newtonsoft.Json;

namespace EPiServer.Commerce.Storage
{
    /// <summary>
    /// A bag of named values stored with an order part.
    /// </summary>
    public interface IExtendedProperties
    {
        IDictionary Properties { get; }
    }
}

namespace EPiServer.Commerce.Order
{
    public interface IOrderAddress
    {
        string FirstName { get; }
        string LastName { get; }
        string DaytimePhoneNumber { get; }
        string Email { get; }
        string Line1 { get; }
        string Line2 { get; }
        string PostalCode { get; }
        string City { get; }
    }

    public interface ILineItem : IExtendedProperties
    {
        int LineItemId { get; }
        string Code { get; }
        string DisplayName { get; }
        decimal PlacedPrice { get; }
        decimal Quantity { get; set; }
        decimal LineItemDiscountAmount { get; }
        decimal OrderLevelDiscountAmount { get; }
    }

    public interface IShipment : IExtendedProperties
    {
        int ShipmentId { get; }
        string WarehouseCode { get; }
        IOrderAddress ShippingAddress { get; }
        ICollection<ILineItem> LineItems { get; }
        string ShipmentTrackingNumber { get; }
        string ShippingMethodName { get; }
        decimal ShippingRate { get; }
        decimal ShippingDiscountAmount { get; }
    }

    /// <summary>
    /// Carts by customer and name.
    /// </summary>
    public interface IOrderRepository
    {
        /// <summary>
        /// Commerce's LoadOrCreateCart takes the cart type as a type argument; this one always
        /// gives an OrderGroup.
        /// </summary>
        OrderGroup LoadOrCreateCart(Guid customerId, string name);
        void Save(OrderGroup cart);
    }

    /// <summary>
    /// What Commerce computes from an order's line items and shipments.
    /// </summary>
    public static class OrderGroupExtensions
    {
        public static OrderForm GetFirstForm(this OrderGroup order) => order.OrderForms.FirstOrDefault();

        public static IShipment GetFirstShipment(this OrderGroup order) => order.GetFirstForm()?.Shipments.FirstOrDefault();

        public static IEnumerable<ILineItem> GetAllLineItems(this OrderForm form) => form.Shipments.SelectMany(s => s.LineItems);

        public static Money GetShippingSubTotal(this OrderGroup order) =>
            new Money(order.OrderForms.SelectMany(f => f.Shipments).Sum(s => s.ShippingRate), order.BillingCurrency);

        public static Money GetShippingDiscountTotal(this OrderGroup order) =>
            new Money(order.OrderForms.SelectMany(f => f.Shipments).Sum(s => s.ShippingDiscountAmount), order.BillingCurrency);

        /// <summary>
        /// The shipment's rate before discounts; this stand-in has one rate per shipment in every market.
        /// </summary>
        public static Money GetShippingCost(this IShipment shipment, IMarket market, Currency currency) =>
            new Money(shipment.ShippingRate, currency);

        /// <summary>
        /// Placed price times quantity, less the line's own discounts.
        /// </summary>
        public static Money GetDiscountedPrice(this ILineItem lineItem, Currency currency) =>
            new Money(lineItem.PlacedPrice * lineItem.Quantity - lineItem.LineItemDiscountAmount, currency);

        /// <summary>
        /// The discounted price less the line's share of order-level discounts.
        /// </summary>
        public static Money GetExtendedPrice(this ILineItem lineItem, Currency currency) =>
            new Money(lineItem.GetDiscountedPrice(currency).Amount - lineItem.OrderLevelDiscountAmount, currency);
    }
}

namespace Mediachase.Commerce.Orders
{
    /// <summary>
    /// A purchase order or, with a Name, a customer's cart.
    /// </summary>
    public class OrderGroup : IExtendedProperties
    {
        public int OrderGroupId { get; set; }
        public string Name { get; set; }
        public Guid CustomerId { get; set; }
        public MarketId MarketId { get; set; }
        public string BillingCurrency { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public List<OrderForm> OrderForms { get; } = new List<OrderForm>();
        public IDictionary Properties { get; } = new OrderedDictionary();
        public decimal SubTotal => OrderForms.Sum(f => f.SubTotal);
        public decimal TaxTotal => OrderForms.Sum(f => f.TaxTotal);
        public decimal Total => OrderForms.Sum(f => f.Total);
    }

    /// <summary>
    /// Payment and handling figures and taxes are stored; sub total, shipping total and total are
    /// computed from the shipments and their line items.
    /// </summary>
    public class OrderForm : IExtendedProperties
    {
        public decimal AuthorizedPaymentTotal { get; set; }
        public decimal CapturedPaymentTotal { get; set; }
        public decimal HandlingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public ICollection<IShipment> Shipments { get; } = new List<IShipment>();
        public PaymentCollection Payments { get; } = new PaymentCollection();
        public IDictionary Properties { get; } = new OrderedDictionary();
        /// <summary>
        /// Computed on every read from the line items' extended prices. In Commerce, an order
        /// form's SubTotal, like its ShippingTotal and Total, is a stored value that the order
        /// calculators set.
        /// </summary>
        public decimal SubTotal => this.GetAllLineItems().Sum(l => l.GetExtendedPrice(null).Amount);
        public decimal ShippingTotal => Shipments.Sum(s => s.ShippingRate - s.ShippingDiscountAmount);
        public decimal Total => SubTotal + ShippingTotal + HandlingTotal + TaxTotal;
    }

    public class Shipment : IShipment
    {
        public int ShipmentId { get; set; }
        public string WarehouseCode { get; set; }
        public IOrderAddress ShippingAddress { get; set; }
        public ICollection<ILineItem> LineItems { get; } = new List<ILineItem>();
        public string ShipmentTrackingNumber { get; set; }
        public string ShippingMethodName { get; set; }
        public decimal ShippingRate { get; set; }
        public decimal ShippingDiscountAmount { get; set; }
        public IDictionary Properties { get; } = new OrderedDictionary();
    }

    public class LineItem : ILineItem
    {
        public int LineItemId { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public decimal PlacedPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal LineItemDiscountAmount { get; set; }
        public decimal OrderLevelDiscountAmount { get; set; }
        public IDictionary Properties { get; } = new OrderedDictionary();
    }

    public class OrderAddress : IOrderAddress
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DaytimePhoneNumber { get; set; }
        public string Email { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
    }

    public enum PaymentType
    {
        CreditCard,
        CashCard,
        Invoice,
        GiftCard,
        Other
    }

    public class Payment : IExtendedProperties
    {
        public int PaymentId { get; set; }
        public Guid PaymentMethodId { get; set; }
        public string PaymentMethodName { get; set; }
        public PaymentType PaymentType { get; set; }
        public string CustomerName { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public string AuthorizationCode { get; set; }
        public string TransactionID { get; set; }
        public string TransactionType { get; set; }
        public string ValidationCode { get; set; }
        public string ImplementationClass { get; set; }
        public IOrderAddress BillingAddress { get; set; }
        public IDictionary Properties { get; } = new OrderedDictionary();
    }

    public class PaymentCollection : List<Payment>
    {
    }
}

namespace Mediachase.Commerce.Orders.Managers
{
    /// <summary>
    /// Keeps saved carts as JSON, so a loaded cart is a copy that only Save stores. A new cart has
    /// one form with one shipment.
    /// </summary>
    public class OrderRepository : IOrderRepository
    {
        private readonly Dictionary<string, string> _carts = new Dictionary<string, string>();

        public OrderGroup LoadOrCreateCart(Guid customerId, string name)
        {
            lock (_carts)
            {
                if (_carts.TryGetValue(customerId + "/" + name, out var json))
                {
                    return JsonConvert.DeserializeObject<OrderGroup>(json, EPiServer.Site.JsonSettings);
                }
            }
            var cart = new OrderGroup { CustomerId = customerId, Name = name, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
            cart.OrderForms.Add(new OrderForm { Shipments = { new Shipment() } });
            return cart;
        }

        public void Save(OrderGroup cart)
        {
            cart.Modified = DateTime.UtcNow;
            lock (_carts)
            {
                // Carts are kept only in this in-memory dictionary, so they are lost when the
                // process ends. Commerce saves them to its database.
                _carts[cart.CustomerId + "/" + cart.Name] = JsonConvert.SerializeObject(cart, EPiServer.Site.JsonSettings);
            }
        }
    }
}
