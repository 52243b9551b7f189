/*
 * The example host: loads the site data file, registers the host's services, starts the module's
 * [InitializableModule] classes as the Commerce host does, runs the job its command line names and
 * prints the result. Usage: Example <site.json> <job> [arguments]; the jobs are listed in README.md.
 */
using System;
using System.Linq;
using System.Threading;
using EPiServer;
using EPiServer.Commerce.Order;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenrilin.EPiServer.Commerce.Business.Initialization;
using Zenrilin.EPiServer.Commerce.Orders;
using Zenrilin.EPiServer.Commerce.Products;
using Zenrilin.EPiServer.Commerce.ScheduledJobs;
using Zenrilin.Models;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var site = Site.Load(args[0]);
            var services = new ServiceContainer();
            site.Register(services);
            // Expects at least the site data path and a job name. The engine starts only after
            // site.Register has filled the container, because Initialize makes that container
            // current and runs every module's ConfigureContainer on it before any module
            // initializes.
            var engine = new InitializationEngine(services, typeof(ZenrilinInitialization).Assembly);
            engine.Initialize();
            try
            {
                var result = Run(site, services, args[1], args.Skip(2).ToArray());
                // A job that returns a string, including the unknown-job message, is printed as it
                // is; any other result is printed as indented JSON with enum values written as
                // their names.
                Console.WriteLine(result as string ?? JsonConvert.SerializeObject(result, Formatting.Indented, new StringEnumConverter()));
            }
            finally
            {
                // Runs even when the job throws, so the modules are still uninitialized.
                engine.Uninitialize();
            }
        }

        private static object Run(Site site, ServiceContainer services, string job, string[] a)
        {
            // Resolved before the switch, so every job needs the order client registered, even a
            // job that never uses it.
            var client = services.GetInstance<IZenrilinOrderClient>();
            // For order jobs a[0] is an order id compared as text with OrderGroupId, so "send 42"
            // picks the order whose id is 42. With no match or no arguments, order is null and is
            // passed on as null.
            var order = a.Length > 0 ? site.Orders.FirstOrDefault(o => o.OrderGroupId.ToString() == a[0]) : null;
            switch (job)
            {
                case "products":
                    return services.GetInstance<ICommerceProductClient>().GetProducts(a.FirstOrDefault());
                case "sync":
                    return new ZenrilinProductSyncJob().Execute();
                case "sync-demo":
                    return new ZenrilinProductSyncJobDemo().Execute();
                case "map":
                    // A second argument is parsed as a ZenrilinOrderType name, and Enum.Parse
                    // throws on a name it doesn't know; without one, the overload that takes no
                    // type is called.
                    return a.Length > 1 ? client.MapToZenrilinOrder(order, Enum.Parse<ZenrilinOrderType>(a[1])) : client.MapToZenrilinOrder(order);
                case "send":
                    // "send 42" sends the order itself, "send 42 mapped" maps it first and sends
                    // the result, and "send 42 Type" sends it with that order type; Result blocks
                    // until the call completes.
                    return (a.Length == 1 ? client.AddOrderAsync(order)
                        : a[1] == "mapped" ? client.AddOrderAsync(client.MapToZenrilinOrder(order))
                        : client.AddOrderAsync(order, Enum.Parse<ZenrilinOrderType>(a[1]))).Result;
                case "click-and-collect":
                    // The address is built only when first name, last name and email all follow
                    // the order id; with fewer arguments, null is passed.
                    var billingAddress = a.Length > 3 ? new OrderAddress { FirstName = a[1], LastName = a[2], Email = a[3] } : null;
                    return client.AddClickAndCollectOrderAsync(order, billingAddress).Result;
                case "orders":
                    // Here a[0] is read as a customer id; the order looked up above goes unused.
                    return client.GetOrdersForCustomerAsync(a[0]).Result;
                case "cc-order":
                    return client.GetClickAndCollectOrderForCustomerAsync(a[0], a[1]).Result;
                case "cart-queue":
                    // Waits a[1] seconds, or 5 when it is missing, before the cart is read.
                    Thread.Sleep(TimeSpan.FromSeconds(a.Length > 1 ? int.Parse(a[1]) : 5));
                    // a[0] must be a Guid customer id. The name is the one CartUpdaterService
                    // saves under, so this reads the cart that service last saved, or a new empty
                    // cart when none was saved.
                    var cart = services.GetInstance<IOrderRepository>().LoadOrCreateCart(new Guid(a[0]), CartUpdaterService.DefaultCartName);
                    return cart.GetFirstShipment().LineItems;
                default:
                    return "Unknown job " + job;
            }
        }
    }
}
