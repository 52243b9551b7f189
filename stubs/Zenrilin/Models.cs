/*
 * Stand-in for the Zenrilin client library's models: the orders, products, prices, payments,
 * shipments and carts sent to and read from the Zenrilin service, the meta-field attributes and
 * the response types. Only the members the module uses.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Zenrilin.Public.Models;
using Zenrilin.Public.Payments.Models;
using Zenrilin.Public.Prices.Models;
using Zenrilin.Public.Shipments.Models;

namespace Zenrilin.Models
{
    /// <summary>
    /// The kind of order sent; its member name travels as ZenrilinOrder.OrderType.
    /// </summary>
    public enum ZenrilinOrderType
    {
        Purchase,
        ClickAndCollect
    }

    /// <summary>
    /// The status code of a call to the service.
    /// </summary>
    public class Response
    {
        public HttpStatusCode HttpStatusCode { get; set; }
    }

    /// <summary>
    /// The status code of a call and the value it returned, default when the call failed.
    /// </summary>
    public class Response<T> : Response
    {
        public T Value { get; set; }
    }
}

namespace Zenrilin.Public.Models
{
    public class ZenrilinPropertyItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

namespace Zenrilin.Public.Attributes
{
    /// <summary>
    /// Marks a content property that is exported as a main meta field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ZenrilinMainMetaField : Attribute
    {
    }

    /// <summary>
    /// Marks a content property that is exported as a secondary meta field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ZenrilinSecondaryMetaField : Attribute
    {
    }
}

namespace Zenrilin.Public.Orders.Models
{
    public class ZenrilinOrder
    {
        public string OrderNumber { get; set; }
        public string OrderType { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string MarketId { get; set; }
        public string StoreId { get; set; }
        public string Status { get; set; }
        public string BillingCurrency { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal ShippingDiscountTotal { get; set; }
        public decimal ShippingSubTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public ZenrilinOrderAddress BillingAddress { get; set; }
        public ZenrilinOrderForm OrderForm { get; set; }
        public List<ZenrilinPropertyItem> Properties { get; set; }
    }

    public class ZenrilinOrderForm
    {
        public decimal AuthorizedPaymentTotal { get; set; }
        public decimal CapturedPaymentTotal { get; set; }
        public decimal ShippingSubTotal { get; set; }
        public decimal HandlingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public List<ZenrilinOrderLine> LineItems { get; set; }
        public List<ZenrilinShipment> Shipments { get; set; }
        public List<ZenrilinPayment> Payments { get; set; }
        public List<ZenrilinPropertyItem> Properties { get; set; }
    }

    public class ZenrilinOrderLine
    {
        public string LineItemId { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public decimal Quantity { get; set; }
        public decimal PlacedPrice { get; set; }
        public decimal ExtendedPrice { get; set; }
        public decimal DiscountedPrice { get; set; }
        public List<ZenrilinPropertyItem> Properties { get; set; }
    }

    public class ZenrilinOrderAddress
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
}

namespace Zenrilin.Public.Payments.Models
{
    public class ZenrilinPayment
    {
        public int PaymentId { get; set; }
        public Guid PaymentMethodId { get; set; }
        public string PaymentMethodName { get; set; }
        public string PaymentType { get; set; }
        public string CustomerName { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public string AuthorizationCode { get; set; }
        public string TransactionID { get; set; }
        public string TransactionType { get; set; }
        public string ValidationCode { get; set; }
        public string ImplementationClass { get; set; }
        public List<ZenrilinPropertyItem> Properties { get; set; }
    }
}

namespace Zenrilin.Public.Shipments.Models
{
    public class ZenrilinShipment
    {
        public string ShipmentId { get; set; }
        public string WarehouseCode { get; set; }
        public string ShippingMethodName { get; set; }
        public string ShipmentTrackingNumber { get; set; }
        public decimal ShippingSubTotal { get; set; }
        public Zenrilin.Public.Orders.Models.ZenrilinOrderAddress Address { get; set; }
        public List<Zenrilin.Public.Orders.Models.ZenrilinOrderLine> LineItems { get; set; }
        public List<ZenrilinPropertyItem> Properties { get; set; }
    }
}

namespace Zenrilin.Public.Prices.Models
{
    public class ZenrilinPrice
    {
        public string MarketId { get; set; }
        public string CurrencyCode { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal MinQuantity { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidUntil { get; set; }
    }
}

namespace Zenrilin.Public.Products.Models
{
    /// <summary>
    /// A product or, with IsSku set, one of its variants.
    /// </summary>
    public class ZenrilinProduct
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Language { get; set; }
        public string EntryType { get; set; }
        public bool IsSku { get; set; }
        public bool IsActive { get; set; }
        public string Catalog { get; set; }
        public string MainImageUrl { get; set; }
        public List<string> MarketIds { get; set; }
        public List<string> CatalogNodes { get; set; }
        public List<ZenrilinProduct> Variants { get; set; }
        public List<ZenrilinPrice> Prices { get; set; }
        public List<ZenrilinWarehouseInventory> WarehouseInventories { get; set; }
        public List<ZenrilinMetaFieldProperty> MainMetaFields { get; set; }
        public List<ZenrilinMetaFieldProperty> SecondaryMetaFields { get; set; }
    }

    public class ZenrilinMetaFieldProperty
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ZenrilinWarehouseInventory
    {
        public string EntryId { get; set; }
        public string WarehouseCode { get; set; }
        public string InventoryStatus { get; set; }
        public decimal InStockQuantity { get; set; }
        public bool AllowBackorder { get; set; }
        public decimal BackorderQuantity { get; set; }
        public DateTime BackorderAvailabilityDate { get; set; }
        public bool AllowPreorder { get; set; }
        public decimal PreorderQuantity { get; set; }
        public DateTime PreorderAvailabilityDate { get; set; }
    }
}

namespace Zenrilin.Public.Carts.Models
{
    /// <summary>
    /// A customer's cart as the cart queue carries it: the lines the customer's cart should hold.
    /// </summary>
    public class ZenrilinCart
    {
        public string CustomerId { get; set; }
        public List<ZenrilinCartLine> LineItems { get; set; }
    }

    public class ZenrilinCartLine
    {
        public string Code { get; set; }
        public decimal Quantity { get; set; }
    }
}
