/*
 * Listens to an Azure Service Bus queue for cart updates when the zenrilin:enableCartQueue
 * appSetting is true. Initialize opens the queue client from the configured connection string and
 * queue name, then registers a handler. The handler reads each message body as UTF-8 JSON,
 * deserializes it to a ZenrilinCart and passes it to ICartUpdaterService. Uninitialize checks the
 * same flag before closing the client.
 */
using Microsoft.Azure.ServiceBus;
using Newtonsoft.Json;
using Zenrilin.Public.Carts.Models;
using System;
using System.Configuration;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Commerce.Order;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders.Managers;

namespace Zenrilin.EPiServer.Commerce.Business.Initialization
{
    [InitializableModule]
    public class ZenrilinCartReceiverInitialization : IInitializableModule
    {
        /// <summary>
        /// Created only when the queue is enabled; otherwise it stays null.
        /// </summary>
        private QueueClient _queueClient;
        /// <summary>
        /// Resolved from the container when Service is read, so an ICartUpdaterService
        /// implementation must be registered in the container.
        /// </summary>
        protected Injected<ICartUpdaterService> CartUpdateService { get; set; }

        public void Initialize(InitializationEngine context)
        {
            if (this.IsCartQueueEnabled())
            {
                _queueClient = new QueueClient(GetConnectionString(), GetQueueName());

                RegisterOnMessageHandlerAndReceiveMessages();
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
            if (this.IsCartQueueEnabled())
            {
                _queueClient.CloseAsync();
            }
        }

        private bool IsCartQueueEnabled()
        {
            // Convert.ToBoolean treats a missing setting (null) as false and accepts "true" or
            // "false" in any letter case; any other text throws FormatException.
            return Convert.ToBoolean(ConfigurationManager.AppSettings["zenrilin:enableCartQueue"]);
        }

        private string GetConnectionString()
        {
            return ConfigurationManager.AppSettings["zenrilin:cartQueueConnectionString"];
        }

        private string GetQueueName()
        {
            return ConfigurationManager.AppSettings["zenrilin:cartQueueName"];
        }

        private void RegisterOnMessageHandlerAndReceiveMessages()
        {
            // A MaxConcurrentCalls of 1 makes this client handle messages one at a time.
            var messageHandlerOptions = new MessageHandlerOptions(ExceptionReceivedHandler)
            {
                MaxConcurrentCalls = 1,
                AutoComplete = false
            };
            _queueClient.RegisterMessageHandler(ProcessMessagesAsync, messageHandlerOptions);
        }

        private async Task ProcessMessagesAsync(Message message, CancellationToken token)
        {
            // Deserialization sits outside the try, so malformed JSON escapes this handler and is
            // reported to ExceptionReceivedHandler.
            var zenrilinCart =
                JsonConvert.DeserializeObject<ZenrilinCart>(Encoding.UTF8.GetString(message.Body));

            // Failures in the cart update are written to the console and rethrown, so the message is
            // not completed below and stays with the queue.
            try
            {
                CartUpdateService.Service.HandleCartUpdate(zenrilinCart);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            await _queueClient.CompleteAsync(message.SystemProperties.LockToken);
        }

        /// <summary>
        /// Only logs the exception with its endpoint, entity path and action; it does not retry.
        /// </summary>
        private Task ExceptionReceivedHandler(ExceptionReceivedEventArgs exceptionReceivedEventArgs)
        {
            Console.WriteLine($"Message handler encountered an exception {exceptionReceivedEventArgs.Exception}.");
            var context = exceptionReceivedEventArgs.ExceptionReceivedContext;
            Console.WriteLine("Exception context for troubleshooting:");
            Console.WriteLine($"- Endpoint: {context.Endpoint}");
            Console.WriteLine($"- Entity Path: {context.EntityPath}");
            Console.WriteLine($"- Executing Action: {context.Action}");
            return Task.CompletedTask;
        }
    }
}
