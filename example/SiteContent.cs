/*
 * The site's own catalog content types, with the properties it exports as meta fields.
 */
using EPiServer.Commerce.Catalog.ContentTypes;
using Zenrilin.Public.Attributes;

namespace Example
{
    public class FashionProduct : ProductContent
    {
        [ZenrilinMainMetaField]
        public string Brand { get; set; }

        [ZenrilinSecondaryMetaField]
        public string Material { get; set; }
    }

    public class FashionVariant : VariationContent
    {
        [ZenrilinMainMetaField]
        public string Color { get; set; }

        [ZenrilinMainMetaField]
        public string Size { get; set; }

        [ZenrilinSecondaryMetaField]
        public int? Weight { get; set; }
    }
}
