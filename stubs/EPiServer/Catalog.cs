/*
 * Stand-in for the Commerce host platform's catalog: content references, catalog content (nodes,
 * products, variants) with their typed properties, relations, media, URLs, prices and inventory.
 * The site's own data serves these contracts (see Site.cs).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Pricing;
using Mediachase.MetaDataPlus.Configurator;

namespace EPiServer.Core
{
    /// <summary>
    /// Points at one content item; equal when the ids and work ids are.
    /// </summary>
    public class ContentReference
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);

        public ContentReference(int id, int workId = 0)
        {
            ID = id;
            WorkID = workId;
        }

        public int ID { get; }

        public int WorkID { get; }

        /// <summary>
        /// Lets the site data give a reference as its id.
        /// </summary>
        public static implicit operator ContentReference(long id) => new ContentReference((int)id);

        public static bool operator ==(ContentReference a, ContentReference b) => Equals(a, b);

        public static bool operator !=(ContentReference a, ContentReference b) => !Equals(a, b);

        /// <summary>
        /// Compares only ID and WorkID. EPiServer's ContentReference also carries a ProviderName
        /// that takes part in equality, so two references that differ only in provider are equal
        /// here but not there.
        /// </summary>
        public override bool Equals(object obj) => obj is ContentReference other && other.ID == ID && other.WorkID == WorkID;

        public override int GetHashCode() => HashCode.Combine(ID, WorkID);
    }

    public class LanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch;
        }

        public string LanguageBranch { get; }
    }

    public class PropertyData
    {
        public string Name { get; set; }
        public MetaDataType Type { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// A content item's properties by name: its content type's public properties, with or without a value.
    /// </summary>
    public class PropertyDataCollection
    {
        private readonly object _owner;

        public PropertyDataCollection(object owner)
        {
            _owner = owner;
        }

        public PropertyData this[string name]
        {
            get
            {
                var property = _owner.GetType().GetProperty(name);
                // Each read builds a new PropertyData from the object's CLR property by
                // reflection, so setting its Value leaves the content unchanged. EPiServer's
                // collection holds the content's own property objects instead; an unknown name
                // gives null in both.
                return property == null ? null : new PropertyData { Name = name, Type = MetaDataTypes.Of(property.PropertyType), Value = property.GetValue(_owner) };
            }
        }
    }
}

namespace Mediachase.MetaDataPlus.Configurator
{
    public enum MetaDataType
    {
        ShortString,
        Integer,
        Decimal,
        Boolean,
        DateTime,
        LongString
    }

    internal static class MetaDataTypes
    {
        public static MetaDataType Of(Type type)
        {
            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type))
            {
                case TypeCode.String: return MetaDataType.ShortString;
                case TypeCode.Int32: case TypeCode.Int64: return MetaDataType.Integer;
                case TypeCode.Decimal: case TypeCode.Double: return MetaDataType.Decimal;
                case TypeCode.Boolean: return MetaDataType.Boolean;
                case TypeCode.DateTime: return MetaDataType.DateTime;
                default: return MetaDataType.LongString;
            }
        }
    }
}

namespace EPiServer.Commerce.Catalog.ContentTypes
{
    /// <summary>
    /// A catalog content item in one language; with no Language it is the same in every language.
    /// </summary>
    public abstract class CatalogContentBase
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; }
        public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
        public CultureInfo Language { get; set; }
        public PropertyDataCollection Property => new PropertyDataCollection(this);
    }

    public abstract class NodeContentBase : CatalogContentBase
    {
    }

    public class NodeContent : NodeContentBase
    {
    }

    public abstract class EntryContentBase : CatalogContentBase
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }

    public class ProductContent : EntryContentBase
    {
        public List<CommerceMedia> CommerceMediaCollection { get; } = new List<CommerceMedia>();
    }

    public class VariationContent : EntryContentBase
    {
    }

    public static class EntryContentExtensions
    {
        /// <summary>
        /// The links of the product's variants, in relation order.
        /// </summary>
        public static IEnumerable<ContentReference> GetVariants(this ProductContent product, IRelationRepository relationRepository)
        {
            return relationRepository.GetChildren(product.ContentLink);
        }

        /// <summary>
        /// The variant's prices in every market, from the registered price service.
        /// </summary>
        public static IEnumerable<PriceValue> GetPrices(this VariationContent variation)
        {
            return ServiceLocator.Current.GetInstance<IPriceService>().GetCatalogEntryPrices(variation.Code);
        }
    }
}

namespace EPiServer.Commerce.Catalog.Linking
{
    public class Relation
    {
        public ContentReference Parent { get; set; }
        public ContentReference Child { get; set; }
    }

    public interface IRelationRepository
    {
        IEnumerable<ContentReference> GetChildren(ContentReference parentLink);
    }
}

namespace EPiServer.Commerce.SpecializedProperties
{
    public class CommerceMedia
    {
        public ContentReference AssetLink { get; set; }
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, LanguageSelector selector) where T : CatalogContentBase;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : CatalogContentBase;
        IEnumerable<CatalogContentBase> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language);
    }
}

namespace EPiServer.Web.Routing
{
    /// <summary>
    /// The public URLs of the site's content, by content id.
    /// </summary>
    public class UrlResolver
    {
        private readonly IDictionary<int, string> _urls;

        public UrlResolver(IDictionary<int, string> urls)
        {
            _urls = urls;
        }

        public virtual string GetUrl(ContentReference contentLink)
        {
            return _urls.TryGetValue(contentLink.ID, out var url) ? url : null;
        }
    }
}

namespace Mediachase.Commerce.Catalog
{
    public enum CatalogContentType
    {
        Catalog
    }

    /// <summary>
    /// In this stand-in a catalog's content id is its catalog id.
    /// </summary>
    public class ReferenceConverter
    {
        public ContentReference GetContentLink(int objectId, CatalogContentType contentType, int versionId)
        {
            return new ContentReference(objectId, versionId);
        }
    }

    public interface ICatalogSystem
    {
        Dto.CatalogDto GetCatalogDto();
    }
}

namespace Mediachase.Commerce.Catalog.Dto
{
    public class CatalogDto
    {
        public List<CatalogRow> Catalog { get; set; } = new List<CatalogRow>();

        public class CatalogRow
        {
            public int CatalogId { get; set; }
            public string Name { get; set; }
        }
    }
}

namespace Mediachase.Commerce.Pricing
{
    public class PriceValue
    {
        public string CatalogEntryCode { get; set; }
        public MarketId MarketId { get; set; }
        public Money UnitPrice { get; set; }
        public decimal MinQuantity { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidUntil { get; set; }
    }

    public interface IPriceService
    {
        IEnumerable<PriceValue> GetCatalogEntryPrices(string catalogEntryCode);
    }
}

namespace Mediachase.Commerce.InventoryService
{
    /// <summary>
    /// An entry's stock in one warehouse.
    /// </summary>
    public class InventoryRecord
    {
        public string CatalogEntryCode { get; set; }
        public string WarehouseCode { get; set; }
        public decimal PurchaseAvailableQuantity { get; set; }
        public decimal BackorderAvailableQuantity { get; set; }
        public DateTime BackorderAvailableUtc { get; set; }
        public decimal PreorderAvailableQuantity { get; set; }
        public DateTime PreorderAvailableUtc { get; set; }
    }

    public interface IInventoryService
    {
        IEnumerable<InventoryRecord> QueryByEntry(IEnumerable<string> entryCodes);
    }
}
