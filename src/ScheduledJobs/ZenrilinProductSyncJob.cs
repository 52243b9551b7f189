/*
 * Runs an enabled-by-default scheduled job that fetches every market's products from the
 * registered ICommerceProductClient and sends them through a ProductClient configured by
 * ZenrilinEPiServerConfiguration. Execute returns the job's result text: the exception message if
 * the ProductClient constructor throws, an abort message if Stop set the flag, or otherwise the
 * sent count out of the total.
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
    [ScheduledPlugIn(DisplayName = "Zenrilin Product Sync Job", DefaultEnabled = true)]
    public class ZenrilinProductSyncJob : ScheduledJobBase
    {
        private bool _stopSignaled;
        private int _totalNumberOfProducts = 0;
        private int _processedNumberOfProducts = 0;

        public ZenrilinProductSyncJob()
        {
            IsStoppable = true;
        }

        /// <summary>
        /// Stop only sets a flag. Execute reads it once the upload is done, so a stop request
        /// changes the reported message but does not cut the send short.
        /// </summary>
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
                var commerceProducts = commerceClient.GetProducts().Value;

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
                
                zenrilinApiClient.AddProductsAsync(commerceProducts).Wait();

                // The processed count is copied from the total once Wait returns. An exception
                // from AddProductsAsync leaves Execute before this line, because the try block
                // covers only the ProductClient constructor.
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
