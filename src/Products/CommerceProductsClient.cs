/*
 * Builds the ZenrilinProduct records that the sync jobs send out by reading the first commerce
 * catalog through Episerver's content loader. GetProducts chooses the markets, groups their ids by
 * each market's default language, and for each language walks the node tree recursively from the
 * catalog root, turning every product found under a node into a record. Each product record
 * carries its variants, and each variant carries NOR-market prices and warehouse stock read from
 * the price and inventory services. Meta fields are picked by reflection over attribute-tagged
 * properties. Results accumulate in the shared products field, which GetProducts resets at the
 * start of every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Zenrilin.EPiServer.Commerce.Configuration;
using Zenrilin.Public.Attributes;
using Zenrilin.Public.Prices.Models;
using Zenrilin.Public.Products.Models;
using Mediachase.Commerce;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Dto;
using Mediachase.Commerce.InventoryService;
using Mediachase.Commerce.Markets;
using Mediachase.Commerce.Pricing;
using Mediachase.MetaDataPlus.Configurator;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.Catalog.Linking;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;

namespace Zenrilin.EPiServer.Commerce.Products
{
    /// <inheritdoc />
    /// <summary>
    /// CommerceProductsClient class.
    /// </summary>
    public class CommerceProductsClient : ICommerceProductClient
    {
        /// <summary>
        /// The services are resolved from the service locator once per instance, as the field
        /// initializers run.
        /// </summary>
        private readonly ReferenceConverter _referenceConverter =
            ServiceLocator.Current.GetInstance<ReferenceConverter>();

        private readonly IContentLoader _contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();

        private readonly IMarketService _marketService = ServiceLocator.Current.GetInstance<IMarketService>();
        private readonly IRelationRepository _relationRepository = ServiceLocator.Current.GetInstance<IRelationRepository>();
        private readonly IPriceService _priceService = ServiceLocator.Current.GetInstance<IPriceService>();
        private readonly IInventoryService _inventoryService = ServiceLocator.Current.GetInstance<IInventoryService>();

        private readonly UrlResolver _urlResolver = ServiceLocator.Current.GetInstance<UrlResolver>();
        
        private IZenrilinEPiServerConfiguration _configuration;

        /// <summary>
        /// Accumulator for the current GetProducts call. It is reset at the start of that call and
        /// appended to by GetChildrenNodes as the recursion visits each node.
        /// </summary>
        private List<ZenrilinProduct> products;

        public CommerceProductsClient()
        {
            _configuration = new ZenrilinEPiServerConfiguration();
        }
        /// <summary>
        /// A null or blank marketId selects every market; any other value asks for that single
        /// market, and one the market service does not know gives no products. The response is set
        /// to OK with whatever products were gathered, and exceptions from the services propagate
        /// to the caller instead of producing a non-OK response.
        /// </summary>
        public Models.Response<List<ZenrilinProduct>> GetProducts(string marketId = null)
        {
            products = new List<ZenrilinProduct>();
            var response = new Models.Response<List<ZenrilinProduct>>();
            var languagesAndMarkets = new Dictionary<string, List<string>>();

            IEnumerable<IMarket> markets;
            if (string.IsNullOrWhiteSpace(marketId))
            {
                markets = _marketService.GetAllMarkets();
            }
            else
            {
                markets = new List<IMarket>
                {
                    _marketService.GetMarket(marketId)
                };
            }

            // Markets that share a default language are merged, so the tree is read once per
            // language. For example, markets A and B with language en and market C with sv give en
            // -> [A, B] and sv -> [C], which means two walks of the catalog.
            foreach (var market in markets.Where(m => m != null))
            {
                if (languagesAndMarkets.ContainsKey(market.DefaultLanguage.Name))
                {
                    languagesAndMarkets[market.DefaultLanguage.Name].Add(market.MarketId.Value);
                }
                else
                {
                    languagesAndMarkets.Add(market.DefaultLanguage.Name,
                        new List<string> {market.MarketId.Value});
                }
            }

            foreach (var lang in languagesAndMarkets)
            {
                GetProductsAndVariants(lang.Key, lang.Value);
            }
            
            response.HttpStatusCode = HttpStatusCode.OK;
            response.Value = products;

            return response;
        }

        private void GetProductsAndVariants(string language, List<string> marketIds)
        {
            //This has to be excuted to be able to get all nodes and all products in the tree
            var pageProducts = _contentLoader.GetChildren<ProductContent>(Root, new LanguageSelector(language));
            var variants = _contentLoader.GetChildren<VariationContent>(Root, new LanguageSelector(language));

            // Only the node children of the root start the walk. Products are added solely inside
            // GetChildrenNodes, so only products placed under some node are collected.
            var catalogChildren = _contentLoader.GetChildren<NodeContentBase>(Root, new LanguageSelector(language));

            if (catalogChildren != null && catalogChildren.Any())
            {
                GetChildrenNodes(catalogChildren, language, marketIds);
            }
        }

        /// <summary>
        /// Depth-first walk. For each node, its product children are converted and appended before
        /// the walk descends into its child nodes, so a node's products come before those of its
        /// descendants. Every level issues its own GetChildren calls in languageBranch.
        /// </summary>
        private void GetChildrenNodes(IEnumerable<NodeContentBase> catalogChildren,
            string languageBranch, List<string> marketIds)
        {
            // ToList materializes the children before the loop, so the loop iterates over a fixed
            // snapshot.
            foreach (var catalogChild in catalogChildren.ToList())
            {
                var childrenNodes =
                    _contentLoader.GetChildren<NodeContentBase>(catalogChild.ContentLink,
                        new LanguageSelector(languageBranch));

                var childrenProducts =
                    _contentLoader.GetChildren<ProductContent>(catalogChild.ContentLink, new LanguageSelector(languageBranch));
                if (childrenProducts != null && childrenProducts.Any())
                {
                    // The current node is passed as the catalog argument, so each product's
                    // Catalog value becomes the name of its direct parent node.
                    products.AddRange(GenerateProducts(childrenProducts, catalogChild, marketIds));
                }

                var childrenVariants = _contentLoader.GetChildren<VariationContent>(catalogChild.ContentLink, new LanguageSelector(languageBranch));

                if (childrenNodes != null && childrenNodes.Any())
                {
                    GetChildrenNodes(childrenNodes, languageBranch, marketIds);
                } 
            }
        }

        /// <summary>
        /// Builds one record per product. Every record built in this call shares the same marketIds
        /// list instance, and IsActive is set to true without reading any status from the content.
        /// </summary>
        private IEnumerable<ZenrilinProduct> GenerateProducts(IEnumerable<ProductContent> products, NodeContentBase nodeContentBase, List<string> marketIds)
        {
            var zenrilinProducts = new List<ZenrilinProduct>();

            foreach (var product in products)
            {
                var zenrilinProduct = new ZenrilinProduct();

                zenrilinProduct.Id = product.Code;
                zenrilinProduct.Language = product.Language.Name;
                zenrilinProduct.MarketIds = marketIds;
                zenrilinProduct.Name = product.DisplayName;
                zenrilinProduct.IsActive = true;
                zenrilinProduct.IsSku = false;
                zenrilinProduct.EntryType = "Product"; //Finnes også Variant
                zenrilinProduct.Catalog = nodeContentBase.Name;
                zenrilinProduct.CatalogNodes = GetCatalogNodes(product.ParentLink); //Hente alle parents opp til roten
                zenrilinProduct.Variants = GetVariants<VariationContent>(product);
                zenrilinProduct.MainImageUrl = GetImageUrl(product);

                // The product-level price list always holds exactly one element: the first NOR
                // price of the first variant. If there are no variants, or the first variant has
                // no NOR price, that element is null, so the list contains one null entry rather
                // than being empty. The string comparison here is ordinal and case-sensitive.
                zenrilinProduct.Prices = new List<ZenrilinPrice>
                {
                    zenrilinProduct.Variants
                        .FirstOrDefault()?.Prices?.FirstOrDefault(p => p.MarketId.Equals("NOR"))
                };

                zenrilinProduct.MainMetaFields = GetMainMetaFields(product);
                zenrilinProduct.SecondaryMetaFields = GetSecondaryMetaFields(product);
                zenrilinProducts.Add(zenrilinProduct);
            }

            return zenrilinProducts;
        }

        /// <summary>
        /// Merges the main meta fields of several records and keeps the first field for each
        /// distinct Name and Value pair, in encounter order. For example, Color=Red, Color=Red and
        /// Color=Blue across variants yield Color=Red and Color=Blue. Both parts of the pair are
        /// matched with Equals.
        /// </summary>
        private List<ZenrilinMetaFieldProperty> GetMainMetaFieldsFromVariants(
            List<ZenrilinProduct> zenrilinProductVariants)
        {
            var zenrilinMainMetaFields = new List<ZenrilinMetaFieldProperty>();
            
            foreach (var variant in zenrilinProductVariants)
            {
                foreach (var metaField in variant.MainMetaFields)
                {
                    if (!zenrilinMainMetaFields.Exists(x =>
                        x.Name.Equals(metaField.Name) && x.Value.Equals(metaField.Value)))
                    {
                        zenrilinMainMetaFields.Add(metaField);
                    }
                }
            }

            return zenrilinMainMetaFields;
        }
        /// <summary>
        /// Same first-occurrence merge as the main-field version, applied to SecondaryMetaFields.
        /// Each candidate is checked with a linear Exists scan, so the cost grows with the square
        /// of the number of distinct fields.
        /// </summary>
        private List<ZenrilinMetaFieldProperty> GetSecondaryMetaFieldsFromVariants(
            List<ZenrilinProduct> zenrilinProductVariants)
        {
            var zenrilinSecondaryMetaFields = new List<ZenrilinMetaFieldProperty>();
            foreach (var variant in zenrilinProductVariants)
            {
                foreach (var metaField in variant.SecondaryMetaFields)
                {
                    if (!zenrilinSecondaryMetaFields.Exists(x =>
                        x.Name.Equals(metaField.Name) && x.Value.Equals(metaField.Value)))
                    {
                        zenrilinSecondaryMetaFields.Add(metaField);
                    }
                }
            }

            return zenrilinSecondaryMetaFields;
        }
        
        /// <summary>
        /// Returns node names from the product's parent upward, nearest first, and stops before the
        /// catalog root. For example, a product in Boots, where Boots sits under Shoes and Shoes
        /// sits under the root, yields [Boots, Shoes]. If the parent link does not load as a
        /// NodeContentBase, the list is empty.
        /// </summary>
        private List<string> GetCatalogNodes(ContentReference parentContentReference)
        {
            var parentNodes = new List<string>();
            NodeContentBase node;

            if (_contentLoader.TryGet(parentContentReference, out node))
            {
                parentNodes.Add(node.Name);
                // Each comparison with Root runs that getter again, which queries the catalog
                // system anew.
                if (node.ParentLink != ContentReference.EmptyReference && node.ParentLink != Root)
                {
                    AddParents(node, parentNodes);
                }
            }

            return parentNodes;
        }

        /// <summary>
        /// Recursive step of GetCatalogNodes. It appends the parent's name and continues while the
        /// next link is neither empty nor the root; a link that fails to load ends the chain at
        /// that point.
        /// </summary>
        private void AddParents(NodeContentBase node, List<string> parentNodes)
        {
            NodeContentBase parentNode;
            if (_contentLoader.TryGet(node.ParentLink, out parentNode))
            {
                parentNodes.Add(parentNode.Name);
                if (parentNode.ParentLink != ContentReference.EmptyReference && parentNode.ParentLink != Root)
                {
                    AddParents(parentNode, parentNodes);
                }
            }
        }

        /// <summary>
        /// Only the first entry of CommerceMediaCollection is used. When there is no media, the
        /// method returns an empty string rather than null.
        /// </summary>
        private string GetImageUrl(ProductContent product)
        {
            var media = product.CommerceMediaCollection.FirstOrDefault();
            if (media != null)
            {
                return _urlResolver.GetUrl(media.AssetLink);
            }

            return string.Empty;
        }

        /// <summary>
        /// The foreach calls the public overload that takes content links and a culture. That
        /// overload loads the product's variant links in the product's language and keeps only
        /// items of type T. Language and MarketIds are not assigned to variants. Each variant gets
        /// an empty Catalog and node list and reuses the parent product's image.
        /// </summary>
        private List<ZenrilinProduct> GetVariants<T>(ProductContent product) where T : VariationContent
        {
            var variations = new List<ZenrilinProduct>();
            foreach (var variant in GetVariants<T>(
                product.GetVariants(_relationRepository),
                product.Language))
            {
                var zenrilinVariant = new ZenrilinProduct();
                zenrilinVariant.Id = variant.Code;
                zenrilinVariant.Name = variant.DisplayName;
                zenrilinVariant.IsSku = true;
                zenrilinVariant.IsActive = true;
                zenrilinVariant.EntryType = "Variant";
                zenrilinVariant.Catalog = "";
                zenrilinVariant.CatalogNodes = new List<string>();
                zenrilinVariant.Prices = GetPrices(variant);
                zenrilinVariant.WarehouseInventories = GetWarehouseInventories(variant);
                zenrilinVariant.MainImageUrl = GetImageUrl(product);
                zenrilinVariant.MainMetaFields = GetMainMetaFields(variant);
                zenrilinVariant.SecondaryMetaFields = GetSecondaryMetaFields(variant);

                variations.Add(zenrilinVariant);
            }

            return variations;
        }

        /// <summary>
        /// Reflection runs over the runtime type of content, so properties declared on a derived
        /// content type also count. Only public properties that carry ZenrilinMainMetaField are
        /// kept.
        /// </summary>
        private List<ZenrilinMetaFieldProperty> GetMainMetaFields<T>(T content) where T: EntryContentBase
        {
            var mainProperties = content.GetType().GetProperties()
                .Where(p => p.GetCustomAttributes(typeof(ZenrilinMainMetaField)).Any()).ToList();
            return CreateMetaFields(content, mainProperties);
        }

        private List<ZenrilinMetaFieldProperty> GetSecondaryMetaFields<T>(T content) where T : EntryContentBase
        {
            // Same selection as the main-field version, but filtered on
            // ZenrilinSecondaryMetaField.
            var secondaryProperties = content.GetType().GetProperties()
                .Where(p => p.GetCustomAttributes(typeof(ZenrilinSecondaryMetaField)).Any()).ToList();
            return CreateMetaFields(content, secondaryProperties);
        }

        /// <summary>
        /// Each reflected property is looked up by name in the content's Property collection, and
        /// names with no entry or no value there are skipped. Type is the text form of the
        /// property's data type.
        /// </summary>
        private List<ZenrilinMetaFieldProperty> CreateMetaFields<T>(T content, List<PropertyInfo> metaProperties) where T: EntryContentBase
        {
            var metaFields = new List<ZenrilinMetaFieldProperty>();
            if (metaProperties.Any())
            {
                foreach (var prop in metaProperties)
                {
                    if (content.Property[prop.Name]?.Value != null)
                    {
                        var metaField = new ZenrilinMetaFieldProperty();
                        var property = content.Property[prop.Name];
                        metaField.Name = property.Name;
                        metaField.Type = property.Type.ToString();
                        metaField.Value = property.Value.ToString();
                        metaFields.Add(metaField);
                    }
                }
            }

            return metaFields;
        }


        /// <summary>
        /// All links are loaded in a single GetItems call. OfType then drops any loaded item that
        /// is not a T.
        /// </summary>
        public IEnumerable<T> GetVariants<T>(
            IEnumerable<ContentReference> contentLinks, System.Globalization.CultureInfo cultureInfo) where T : VariationContent
        {
            return _contentLoader.GetItems(contentLinks, cultureInfo).OfType<T>();
        }

        /// <summary>
        /// Produces one inventory record for each row the inventory service returns for the
        /// variant's code. AllowBackorder, AllowPreorder and InventoryStatus are fixed values
        /// rather than values read from the row. InStockQuantity is taken from
        /// PurchaseAvailableQuantity.
        /// </summary>
        private List<ZenrilinWarehouseInventory> GetWarehouseInventories(VariationContent variation)
        {
            var warehouseInventories = new List<ZenrilinWarehouseInventory>();
            foreach (var variantInventory in _inventoryService.QueryByEntry(new List<string>() { variation.Code }))
            {
                var inventory = new ZenrilinWarehouseInventory();
                inventory.AllowBackorder = true;
                inventory.AllowPreorder = true;
                inventory.BackorderAvailabilityDate = variantInventory.BackorderAvailableUtc;
                inventory.BackorderQuantity = variantInventory.BackorderAvailableQuantity;
                inventory.EntryId = variation.Code;
                inventory.InStockQuantity = variantInventory.PurchaseAvailableQuantity;
                inventory.InventoryStatus = "Enabled";
                inventory.PreorderAvailabilityDate = variantInventory.PreorderAvailableUtc;
                inventory.PreorderQuantity = variantInventory.PreorderAvailableQuantity;
                inventory.WarehouseCode = variantInventory.WarehouseCode;

                warehouseInventories.Add(inventory);
            }
            
            return warehouseInventories;
        }

        /// <summary>
        /// Keeps only prices whose MarketId equals NOR. Each kept price becomes its own record, so
        /// tiered prices with different MinQuantity values or validity windows appear as separate
        /// entries.
        /// </summary>
        private List<ZenrilinPrice> GetPrices(VariationContent variation)
        {
            var prices = new List<ZenrilinPrice>();
            foreach (var price in variation.GetPrices().Where(x => x.MarketId.Equals(new MarketId("NOR"))))
            {
                var zenrilinPrice = new ZenrilinPrice();
                zenrilinPrice.MarketId = price.MarketId.Value;
                zenrilinPrice.CurrencyCode = price.UnitPrice.Currency.CurrencyCode;
                zenrilinPrice.MinQuantity = price.MinQuantity;
                zenrilinPrice.ValidFrom = price.ValidFrom;
                zenrilinPrice.ValidUntil = price.ValidUntil;
                zenrilinPrice.UnitPrice = price.UnitPrice.Amount;
                prices.Add(zenrilinPrice);
            }

            return prices;
        }

        /// <summary>
        /// Recomputed on every access. The getter queries the catalog system, takes the first
        /// catalog id, and converts it to a content link with work id 0, so only the first catalog
        /// is ever walked. When there are no catalogs, it returns EmptyReference.
        /// </summary>
        public ContentReference Root
        {
            get
            {
                var catalogIds = GetCatalogIds().ToList();
                if (catalogIds.Any())
                {
                    return _referenceConverter.GetContentLink(catalogIds.First(), CatalogContentType.Catalog, 0);
                }

                return ContentReference.EmptyReference;
            }
        }

        /// <summary>
        /// This is an iterator, so the catalog system is queried only when enumeration begins. Ids
        /// are yielded in the order of the CatalogDto rows.
        /// </summary>
        protected IEnumerable<int> GetCatalogIds()
        {
            var catalogSystem = ServiceLocator.Current.GetInstance<ICatalogSystem>();

            var catalogs = catalogSystem.GetCatalogDto();

            foreach (CatalogDto.CatalogRow catalog in catalogs.Catalog)
            {
                yield return catalog.CatalogId;
            }
        }
    }
}
