/*
 * Start-up, settings and the cart queue as the host joins them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using EPiServer.Commerce.Order;
using Xunit;
using Zenrilin.BaseClients;
using Zenrilin.Configuration;
using Zenrilin.EPiServer.Commerce.Business.Initialization;
using Zenrilin.EPiServer.Commerce.Configuration;
using Zenrilin.EPiServer.Commerce.Orders;
using Zenrilin.EPiServer.Commerce.Products;
using Zenrilin.Orders.Interfaces;

namespace Zenrilin.EPiServer.Commerce.Tests
{
    public class StartupTests
    {
        [Fact]
        public void EveryRegisteredServiceResolves()
        {
            var services = new[]
            {
                typeof(IZenrilinEPiServerConfiguration), typeof(IZenrilinConfiguration), typeof(IOrderClient), typeof(IZenrilinClient),
                typeof(IZenrilinOrderClient), typeof(ICommerceProductClient), typeof(ICartUpdaterService)
            };

            // xUnit's IsAssignableFrom fails on null, so each type must resolve to a real instance
            // that implements it.
            Assert.All(services, s => Assert.IsAssignableFrom(s, Host.Services.GetInstance(s)));
        }

        [Fact]
        public void SettingsComeFromAppSettings()
        {
            // The endpoint, user name and password are set before resolving, while the Zenrilin
            // endpoint, user and token are expected to be set already by the host.
            Host.SetAppSetting("zenrilin:episerverEndpointUrl", "http://localhost/commerce");
            Host.SetAppSetting("zenrilin:episerverUsername", "commerce");
            Host.SetAppSetting("zenrilin:episerverPassword", "secret");

            var configuration = Host.Services.GetInstance<IZenrilinEPiServerConfiguration>();

            Assert.Equal(new[] { Host.EndpointUrl, "tests", "tests-token", "http://localhost/commerce", "commerce", "secret" },
                new[]
                {
                    configuration.ZenrilinEndpointUrl, configuration.ZenrilinUserName, configuration.ZenrilinToken,
                    configuration.EPiServerEndpointUrl, configuration.EPiServerUsername, configuration.EPiServerPassword
                });
        }
    }

    /// <summary>
    /// xUnit builds a new instance per test and calls Dispose after it, so each test gets its own
    /// temporary folder and receiver.
    /// </summary>
    public class CartQueueTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps folders of separate runs and tests apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zenrilin-queue-" + Guid.NewGuid());
        private readonly ZenrilinCartReceiverInitialization _receiver = new ZenrilinCartReceiverInitialization();

        public CartQueueTests()
        {
            // The queue connection string is a folder path, and the queue is the "carts" subfolder
            // made below.
            Host.SetAppSetting("zenrilin:cartQueueConnectionString", _folder);
            Host.SetAppSetting("zenrilin:cartQueueName", "carts");
            Directory.CreateDirectory(Path.Combine(_folder, "carts"));
        }

        public void Dispose()
        {
            // The receiver is stopped before the folder is deleted, and the flag is cleared so
            // later tests start with the queue off.
            _receiver.Uninitialize(null);
            Host.SetAppSetting("zenrilin:enableCartQueue", null);
            Directory.Delete(_folder, true);
        }

        private void Start(string enableCartQueue)
        {
            // The flag is set before Initialize, so the receiver sees the value meant for this
            // test.
            Host.SetAppSetting("zenrilin:enableCartQueue", enableCartQueue);
            _receiver.Initialize(null);
        }

        private string Drop(string name, string json)
        {
            var path = Path.Combine(_folder, "carts", name);
            File.WriteAllText(path, json);
            return path;
        }

        private static void WaitUntilGone(string path)
        {
            // Waits at most 100 × 100 ms, about ten seconds, and returns quietly on timeout,
            // leaving the callers' asserts to catch it.
            for (var i = 0; i < 100 && File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void QueuedCartsAreAppliedToTheCustomersCart()
        {
            var customer = Guid.NewGuid();
            Start("true");

            // The first file is consumed before the second is written, so the two messages apply
            // in a fixed order.
            WaitUntilGone(Drop("1.json", $"{{\"CustomerId\":\"{customer}\",\"LineItems\":[{{\"Code\":\"A\",\"Quantity\":1}},{{\"Code\":\"B\",\"Quantity\":2}}]}}"));
            var second = Drop("2.json", $"{{\"CustomerId\":\"{customer}\",\"LineItems\":[{{\"Code\":\"B\",\"Quantity\":5}},{{\"Code\":\"C\",\"Quantity\":1}}]}}");
            WaitUntilGone(second);

            var cart = Host.Services.GetInstance<IOrderRepository>().LoadOrCreateCart(customer, CartUpdaterService.DefaultCartName);
            Assert.False(File.Exists(second));
            // The cart holds B 5 and C 1, not A 1, B 7 and C 1, so the second message replaces the
            // cart's lines rather than adding to them; quantities print with no decimals.
            Assert.Equal(new[] { "B 5", "C 1" }, cart.GetFirstShipment().LineItems.Select(l => $"{l.Code} {l.Quantity:0}"));
        }

        [Fact]
        public void MalformedMessagesAndFailedUpdatesAreNotCompleted()
        {
            Start("true");

            Drop("1.json", "{\"CustomerId\":");
            var failingUpdate = Drop("2.json", "{\"CustomerId\":\"not-a-guid\",\"LineItems\":[]}");
            WaitUntilGone(failingUpdate);

            // Both the malformed message and the one whose update fails are moved to a failed
            // subfolder rather than deleted.
            Assert.True(File.Exists(Path.Combine(_folder, "carts", "failed", "1.json")));
            Assert.True(File.Exists(Path.Combine(_folder, "carts", "failed", "2.json")));
            Assert.False(File.Exists(failingUpdate));
        }

        [Fact]
        public void NothingListensWhenTheFlagIsOff()
        {
            Start("false");

            var cart = Drop("1.json", "{}");
            // Half a second without the file being taken shows that no receiver started with the
            // flag off.
            Thread.Sleep(500);

            Assert.True(File.Exists(cart));
        }
    }
}
