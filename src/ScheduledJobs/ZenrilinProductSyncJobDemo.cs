/*
 * Runs a stoppable scheduled job that fetches the DEFAULT market's products from whatever
 * ICommerceProductClient the service locator resolves, then pushes them in one blocking call
 * through a ProductClient built from ZenrilinEPiServerConfiguration. The string Execute returns
 * becomes the job's result message. It is the exception text if the ProductClient constructor
 * throws, an abort text if Stop was called, and otherwise a count of products sent out of the
 * total. Stop only sets a flag, and Execute reads that flag after the upload has finished.
 */
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using EPiServer.ServiceLocation;
using System;
using System.Net.Http;
using Zenrilin.EPiServer.Commerce.Configuration;
using Zenrilin.EPiServer.Commerce.Products;
using Zenrilin.Products.Clients;
using Zenrilin.Products.Interfaces;

namespace Zenrilin.EPiServer.Commerce.ScheduledJobs
{
    /// <summary>
    /// Scheduled job that add/update products to Zenrilin
    /// </summary>
    [ScheduledPlugIn(DisplayName = "DEMO - Zenrilin Product Sync Job", Description = "Only DEFAULT market.", DefaultEnabled = false)]
    public class ZenrilinProductSyncJobDemo : ScheduledJobBase
    {
        private bool _stopSignaled;
        private int _totalNumberOfProducts = 0;
        private int _processedNumberOfProducts = 0;

        public ZenrilinProductSyncJobDemo()
        {
            IsStoppable = true;
        }

        public override void Stop()
        {
            _stopSignaled = true;
        }

        public override string Execute()
        {
            OnStatusChanged("Started sending of products to Zenrilin");

            using (new HttpClient())
            {
                var commerceClient = ServiceLocator.Current.GetInstance<ICommerceProductClient>();
                var commerceProducts = commerceClient.GetProducts("DEFAULT").Value;

                _totalNumberOfProducts = commerceProducts.Count;

                IProductClient zenrilinApiClient;
                try
                {
                    zenrilinApiClient = new ProductClient(new ZenrilinEPiServerConfiguration());
                }
                catch (Exception e)
                {
                    return "Error getting EPiServer client: " + e.Message;
                }
                
                // Wait blocks until the whole list has been sent. A failure inside the task is
                // rethrown here as an AggregateException and, because it is outside the try block,
                // it ends Execute without a result string.
                zenrilinApiClient.AddProductsAsync(commerceProducts).Wait();

                _processedNumberOfProducts = _totalNumberOfProducts;
            }

            if (_stopSignaled)
            {
                return "Aborted by user";
            }

            return $"{_processedNumberOfProducts} of {_totalNumberOfProducts} products sent to Zenrilin";
        }
    }
}
