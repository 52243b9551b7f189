/*
 * Stand-in for the Commerce host platform's data: the site's markets, catalogs, catalog content,
 * relations, prices, stock, URLs and orders, loaded from one JSON file and served through the
 * host's content loader, catalog system, relation repository, price, inventory and market services.
 * Catalog content names its content type in "ContentType" (a class of the site or of this stand-in).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.Order;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Dto;
using Mediachase.Commerce.InventoryService;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;
using Mediachase.Commerce.Pricing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EPiServer
{
    public class Site : IContentLoader, ICatalogSystem, IRelationRepository, IPriceService, IInventoryService, IMarketService
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters =
            {
                new ConcreteConverter(typeof(IShipment), typeof(Shipment)),
                new ConcreteConverter(typeof(ILineItem), typeof(LineItem)),
                new ConcreteConverter(typeof(IOrderAddress), typeof(OrderAddress)),
                new ConcreteConverter(typeof(CatalogContentBase), null)
            }
        };

        public List<MarketImpl> Markets { get; } = new List<MarketImpl>();
        public List<CatalogDto.CatalogRow> Catalogs { get; } = new List<CatalogDto.CatalogRow>();
        public List<CatalogContentBase> Content { get; } = new List<CatalogContentBase>();
        public List<Relation> Relations { get; } = new List<Relation>();
        public List<PriceValue> Prices { get; } = new List<PriceValue>();
        public List<InventoryRecord> Inventory { get; } = new List<InventoryRecord>();
        public Dictionary<int, string> Urls { get; } = new Dictionary<int, string>();
        public List<OrderGroup> Orders { get; } = new List<OrderGroup>();

        public static Site Load(string path)
        {
            return JsonConvert.DeserializeObject<Site>(File.ReadAllText(path), JsonSettings);
        }

        /// <summary>
        /// Registers the host's services as instances, as the host does before the modules start.
        /// </summary>
        public void Register(ServiceContainer services)
        {
            services.AddSingleton<IContentLoader>(this);
            services.AddSingleton<ICatalogSystem>(this);
            services.AddSingleton<IRelationRepository>(this);
            services.AddSingleton<IPriceService>(this);
            services.AddSingleton<IInventoryService>(this);
            services.AddSingleton<IMarketService>(this);
            services.AddSingleton(new ReferenceConverter());
            services.AddSingleton(new UrlResolver(Urls));
            services.AddSingleton<IOrderRepository>(new OrderRepository());
        }

        private static bool InLanguage(CatalogContentBase content, string language) =>
            content.Language == null || content.Language.Name == language;

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, LanguageSelector selector) where T : CatalogContentBase =>
            Content.OfType<T>().Where(c => c.ParentLink == contentLink && InLanguage(c, selector.LanguageBranch)).ToList();

        /// <summary>
        /// Matches on content link alone, whatever the content's Language, and gives the first
        /// match in list order. The platform's TryGet loads the content in the current content
        /// language instead.
        /// </summary>
        public bool TryGet<T>(ContentReference contentLink, out T content) where T : CatalogContentBase
        {
            content = Content.OfType<T>().FirstOrDefault(c => c.ContentLink == contentLink);
            return content != null;
        }

        public IEnumerable<CatalogContentBase> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language) =>
            contentLinks.Select(link => Content.FirstOrDefault(c => c.ContentLink == link && InLanguage(c, language.Name)))
                .Where(c => c != null).ToList();

        public CatalogDto GetCatalogDto() => new CatalogDto { Catalog = Catalogs.ToList() };

        public IEnumerable<ContentReference> GetChildren(ContentReference parentLink) =>
            Relations.Where(r => r.Parent == parentLink).Select(r => r.Child).ToList();

        public IEnumerable<PriceValue> GetCatalogEntryPrices(string catalogEntryCode) =>
            Prices.Where(p => p.CatalogEntryCode == catalogEntryCode).ToList();

        public IEnumerable<InventoryRecord> QueryByEntry(IEnumerable<string> entryCodes) =>
            Inventory.Where(i => entryCodes.Contains(i.CatalogEntryCode)).ToList();

        public IEnumerable<IMarket> GetAllMarkets() => Markets.ToList();

        public IMarket GetMarket(MarketId marketId) => Markets.FirstOrDefault(m => m.MarketId.Equals(marketId));

        /// <summary>
        /// Reads an interface as its concrete class, or catalog content as the class its
        /// "ContentType" names.
        /// </summary>
        private class ConcreteConverter : JsonConverter
        {
            private readonly Type _type;
            private readonly Type _concreteType;

            public ConcreteConverter(Type type, Type concreteType)
            {
                _type = type;
                _concreteType = concreteType;
            }

            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == _type;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (_concreteType != null)
                {
                    return serializer.Deserialize(reader, _concreteType);
                }
                var item = JObject.Load(reader);
                var name = (string)item["ContentType"];
                var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                    .FirstOrDefault(t => t.Name == name && _type.IsAssignableFrom(t) && !t.IsAbstract)
                    ?? throw new JsonSerializationException("Unknown content type " + name);
                return item.ToObject(type, serializer);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
