/*
 * Stand-in for the Zenrilin client library's clients: configuration, base HTTP, orders, products.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zenrilin.BaseClients;
using Zenrilin.Configuration;
using Zenrilin.Models;
using Zenrilin.Public.Orders.Models;
using Zenrilin.Public.Products.Models;

namespace Zenrilin.Configuration
{
    /// <summary>
    /// The service endpoint and credentials.
    /// </summary>
    public interface IZenrilinConfiguration
    {
        string ZenrilinEndpointUrl { get; }
        string ZenrilinUserName { get; }
        string ZenrilinToken { get; }
    }
}

namespace Zenrilin.BaseClients
{
    /// <summary>
    /// Sends JSON requests to the service.
    /// </summary>
    public interface IZenrilinClient
    {
        Task<Response> PostAsync(string path, object body);
        Task<Response<T>> GetAsync<T>(string path);
    }

    /// <summary>
    /// HTTP client on the endpoint with a Basic user name:token header.
    /// </summary>
    public class ZenrilinClient : IZenrilinClient
    {
        private readonly HttpClient _http;

        public ZenrilinClient(IZenrilinConfiguration configuration)
        {
            var url = configuration.ZenrilinEndpointUrl;
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("zenrilin:endpointUrl is not set");
            }
            var auth = Encoding.UTF8.GetBytes(configuration.ZenrilinUserName + ":" + configuration.ZenrilinToken);
            _http = new HttpClient { BaseAddress = new Uri(url.TrimEnd('/') + "/") };
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(auth));
        }

        public async Task<Response> PostAsync(string path, object body)
        {
            var json = JsonConvert.SerializeObject(body);
            using var message = await _http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));
            return new Response { HttpStatusCode = message.StatusCode };
        }

        public async Task<Response<T>> GetAsync<T>(string path)
        {
            using var message = await _http.GetAsync(path);
            var response = new Response<T> { HttpStatusCode = message.StatusCode };
            if (message.IsSuccessStatusCode)
            {
                response.Value = JsonConvert.DeserializeObject<T>(await message.Content.ReadAsStringAsync());
            }
            return response;
        }
    }
}

namespace Zenrilin.Orders.Interfaces
{
    /// <summary>
    /// Sends orders and reads a customer's orders.
    /// </summary>
    public interface IOrderClient
    {
        Task<Response> AddOrderAsync(ZenrilinOrder order);
        Task<Response<List<ZenrilinOrder>>> GetOrdersForCustomerAsync(string customerId);
        Task<Response<ZenrilinOrder>> GetClickAndCollectOrderForCustomerAsync(string customerId, string orderId);
    }
}

namespace Zenrilin.Orders.Clients
{
    /// <summary>
    /// The order calls over a ZenrilinClient.
    /// </summary>
    public class OrderClient(IZenrilinConfiguration configuration) : Zenrilin.Orders.Interfaces.IOrderClient
    {
        private readonly IZenrilinClient _client = new ZenrilinClient(configuration);

        public Task<Response> AddOrderAsync(ZenrilinOrder order) => _client.PostAsync("orders", order);

        public Task<Response<List<ZenrilinOrder>>> GetOrdersForCustomerAsync(string customerId) =>
            _client.GetAsync<List<ZenrilinOrder>>($"customers/{Uri.EscapeDataString(customerId)}/orders");

        public Task<Response<ZenrilinOrder>> GetClickAndCollectOrderForCustomerAsync(string customerId, string orderId) =>
            _client.GetAsync<ZenrilinOrder>(
                $"customers/{Uri.EscapeDataString(customerId)}/orders/clickandcollect/{Uri.EscapeDataString(orderId)}");
    }
}

namespace Zenrilin.Products.Interfaces
{
    /// <summary>
    /// Sends products.
    /// </summary>
    public interface IProductClient
    {
        Task AddProductsAsync(List<ZenrilinProduct> products);
    }
}

namespace Zenrilin.Products.Clients
{
    /// <summary>
    /// The product call over a ZenrilinClient; a failed status throws.
    /// </summary>
    public class ProductClient(IZenrilinConfiguration configuration) : Zenrilin.Products.Interfaces.IProductClient
    {
        private readonly IZenrilinClient _client = new ZenrilinClient(configuration);

        public async Task AddProductsAsync(List<ZenrilinProduct> products)
        {
            var response = await _client.PostAsync("products", products);
            if ((int)response.HttpStatusCode / 100 != 2)
            {
                throw new HttpRequestException("Products not sent: " + response.HttpStatusCode);
            }
        }
    }
}
