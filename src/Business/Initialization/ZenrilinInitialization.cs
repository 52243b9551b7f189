/*
 * Registers the integration's services in the EPiServer container, each as transient, so every
 * resolution builds a new instance; Initialize and Uninitialize do nothing.
 */
using EPiServer.Commerce.Order;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Zenrilin.BaseClients;
using Zenrilin.Configuration;
using Zenrilin.EPiServer.Commerce.Configuration;
using Zenrilin.EPiServer.Commerce.Orders;
using Zenrilin.EPiServer.Commerce.Products;
using Zenrilin.Orders.Clients;
using Zenrilin.Orders.Interfaces;

namespace Zenrilin.EPiServer.Commerce.Business.Initialization
{
    [InitializableModule]
    public class ZenrilinInitialization : IConfigurableModule, IInitializableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            // One configuration class backs both configuration interfaces, and each resolution
            // constructs a new instance that re-reads appSettings.
            context.Services.AddTransient<IZenrilinEPiServerConfiguration, ZenrilinEPiServerConfiguration>();
            context.Services.AddTransient<IZenrilinConfiguration, ZenrilinEPiServerConfiguration>();
            context.Services.AddTransient<IOrderClient, OrderClient>();
            context.Services.AddTransient<IZenrilinClient, ZenrilinClient>();
            context.Services.AddTransient<IZenrilinOrderClient, ZenrilinOrderClient>();
            context.Services.AddTransient<ICommerceProductClient, CommerceProductsClient>();
            context.Services.AddTransient<ICartUpdaterService, CartUpdaterService>();
        }

        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
