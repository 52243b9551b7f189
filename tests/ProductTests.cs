/*
 * The catalog export and the product sync jobs, over the example's site data.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenrilin.EPiServer.Commerce.Products;
using Zenrilin.EPiServer.Commerce.ScheduledJobs;
using Zenrilin.Public.Products.Models;

namespace Zenrilin.EPiServer.Commerce.Tests
{
    public class ProductTests
    {
        /// <summary>
        /// A null market id exports every market; the result's Value holds the product list.
        /// </summary>
        private static List<ZenrilinProduct> Products(string marketId = null) =>
            Host.Services.GetInstance<ICommerceProductClient>().GetProducts(marketId).Value;

        /// <summary>
        /// Flattens each meta field to name=value:type so whole lists compare as strings in order.
        /// </summary>
        private static IEnumerable<string> Fields(List<ZenrilinMetaFieldProperty> fields) =>
            fields.Select(f => $"{f.Name}={f.Value}:{f.Type}");

        [Fact]
        public void ExportsTheCatalogForAllMarketsAndForOne()
        {
            // One entry per product and language: the English shirt and sneaker in DEFAULT and US,
            // the Norwegian shirt only in NOR, three in all.
            Assert.Equal(new[] { "SHIRT en DEFAULT,US", "SNEAKER en DEFAULT,US", "SHIRT nb NOR" },
                Products().Select(p => $"{p.Id} {p.Language} {string.Join(",", p.MarketIds)}"));

            // Assert.Single returns the only element and fails on zero or several, so NOR holds
            // just the Norwegian shirt.
            var shirt = Assert.Single(Products("NOR"));
            Assert.Equal("Oxfordskjorte", shirt.Name);
            Assert.Equal("Shirts", shirt.Catalog);
            Assert.Equal(new[] { "Shirts", "Clothes" }, shirt.CatalogNodes);
            Assert.Equal("/globalassets/oxford-shirt.jpg", shirt.MainImageUrl);
            Assert.Equal(new[] { "SHIRT-S-BLUE", "SHIRT-M-RED" }, shirt.Variants.Select(v => v.Id));
            // Stock is listed per warehouse for the first variant, in stock then backorder.
            Assert.Equal(new[] { "OSLO 12 5", "BERGEN 3 0" },
                shirt.Variants[0].WarehouseInventories.Select(i => $"{i.WarehouseCode} {i.InStockQuantity} {i.BackorderQuantity}"));
        }

        [Fact]
        public void OnlyNorPricesAreExported()
        {
            var products = Products("DEFAULT");
            var shirt = products.Single(p => p.Id == "SHIRT");

            // The first variant carries two prices, 499 and 449, while the product itself carries
            // only 499.
            Assert.Equal(new[] { 499m, 449m }, shirt.Variants[0].Prices.Select(p => p.UnitPrice));
            Assert.Equal(499m, Assert.Single(shirt.Prices).UnitPrice);
            // The sneaker's price list holds exactly one entry, and that entry is null.
            Assert.Null(Assert.Single(products.Single(p => p.Id == "SNEAKER").Prices));
        }

        [Fact]
        public void MetaFieldsComeFromAttributedPropertiesWithValues()
        {
            var shirt = Products("NOR")[0];

            Assert.Equal(new[] { "Brand=Nordkapp:ShortString" }, Fields(shirt.MainMetaFields));
            Assert.Equal(new[] { "Material=Bomull:ShortString" }, Fields(shirt.SecondaryMetaFields));
            Assert.Equal(new[] { "Color=Blue:ShortString", "Size=S:ShortString" }, Fields(shirt.Variants[0].MainMetaFields));
            Assert.Equal(new[] { "Weight=300:Integer" }, Fields(shirt.Variants[0].SecondaryMetaFields));
            // The second variant's secondary fields are an empty list, not null.
            Assert.Empty(shirt.Variants[1].SecondaryMetaFields);
        }

        [Fact]
        public void SyncJobSendsEveryMarketsProductsAndTheDemoTheDefaultMarkets()
        {
            lock (Host.Zenrilin.Products)
            {
                Host.Zenrilin.Products.Clear();
            }

            Assert.Equal("3 of 3 products sent to Zenrilin", new ZenrilinProductSyncJob().Execute());
            Assert.Equal(new[] { "SHIRT en", "SNEAKER en", "SHIRT nb" }, Host.Zenrilin.Products.Select(p => $"{p.Id} {p.Language}"));
            Assert.Equal("2 of 2 products sent to Zenrilin", new ZenrilinProductSyncJobDemo().Execute());
        }

        [Fact]
        public void SyncJobsReportStopAndClientErrors()
        {
            var job = new ZenrilinProductSyncJob();
            var demo = new ZenrilinProductSyncJobDemo();
            // Stopping before Execute makes each job return the abort text without sending
            // anything.
            job.Stop();
            demo.Stop();
            Assert.Equal("Aborted by user", job.Execute());
            Assert.Equal("Aborted by user", demo.Execute());

            // Removing the endpoint makes client creation fail inside Execute, which reports it as
            // text; finally restores it because other tests share the host's settings.
            Host.SetAppSetting("zenrilin:endpointUrl", null);
            try
            {
                Assert.StartsWith("Error getting EPiServer client: ", new ZenrilinProductSyncJob().Execute());
                Assert.StartsWith("Error getting EPiServer client: ", new ZenrilinProductSyncJobDemo().Execute());
            }
            finally
            {
                Host.SetAppSetting("zenrilin:endpointUrl", Host.EndpointUrl);
            }
        }
    }
}
