/*
 * The host as the tests run it: the example's site data and content types, the container set up by
 * the module's own start-up, a local Zenrilin service on a free port, and appSettings written to
 * the test host's configuration file.
 */
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using EPiServer;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Xunit;
using Zenrilin.EPiServer.Commerce.Business.Initialization;
using Zenrilin.Service;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenrilin.EPiServer.Commerce.Tests
{
    internal static class Host
    {
        public const string Customer = "6f1c2a4e-8d3b-4c1a-9a55-0e2f5b7c9d10";
        public static readonly ServiceContainer Services = new ServiceContainer();
        /// <summary>
        /// Loads the site's content types before the site data names them.
        /// </summary>
        private static readonly System.Type SiteContentType = typeof(Example.FashionProduct);
        public static readonly Site Site = Site.Load("site.json");
        public static readonly string EndpointUrl;
        public static readonly ZenrilinService Zenrilin;

        static Host()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            EndpointUrl = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            SetAppSetting("zenrilin:endpointUrl", EndpointUrl);
            SetAppSetting("zenrilin:username", "tests");
            SetAppSetting("zenrilin:token", "tests-token");
            SetAppSetting("zenrilin:enableCartQueue", null);
            Zenrilin = ZenrilinService.Start(EndpointUrl, "tests", "tests-token");
            Site.Register(Services);
            new InitializationEngine(Services, typeof(ZenrilinInitialization).Assembly).Initialize();
        }

        public static void SetAppSetting(string key, string value)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                configuration.AppSettings.Settings.Add(key, value);
            }
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
