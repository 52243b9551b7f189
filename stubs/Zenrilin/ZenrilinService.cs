/*
 * Stand-in for the Zenrilin web service: an HttpListener with Basic auth keeping orders and products.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Zenrilin.Models;
using Zenrilin.Public.Orders.Models;
using Zenrilin.Public.Products.Models;

namespace Zenrilin.Service
{
    /// <summary>
    /// Local Zenrilin service; one request at a time, locking the list it touches.
    /// </summary>
    public class ZenrilinService : IDisposable
    {
        private readonly HttpListener _listener = new();
        private string _auth;

        public List<ZenrilinOrder> Orders { get; } = new();
        public List<ZenrilinProduct> Products { get; } = new();

        public static void Main(string[] args)
        {
            Start(args[0], args[1], args[2]);
            Console.WriteLine("Zenrilin service listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ZenrilinService Start(string prefix, string userName, string token)
        {
            var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + token));
            var service = new ZenrilinService { _auth = "Basic " + auth };
            service._listener.Prefixes.Add(prefix);
            service._listener.Start();
            new Thread(service.Loop) { IsBackground = true }.Start();
            return service;
        }

        public void Dispose() => _listener.Close();

        private void Loop()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = _listener.GetContext();
                    using var response = context.Response;
                    var request = context.Request;
                    var body = new StreamReader(request.InputStream).ReadToEnd();
                    string json = null;
                    response.StatusCode = 400;
                    response.StatusCode = request.Headers["Authorization"] == _auth ? Handle(request, body, out json) : 401;
                    response.OutputStream.Write(Encoding.UTF8.GetBytes(json ?? ""));
                }
                catch
                {
                }
            }
        }

        private int Handle(HttpListenerRequest request, string body, out string json)
        {
            json = null;
            var route = request.HttpMethod + " " + request.RawUrl.Split('?')[0].Trim('/');
            if (route == "POST orders")
            {
                lock (Orders)
                {
                    Orders.Add(JsonConvert.DeserializeObject<ZenrilinOrder>(body));
                }
                return 200;
            }
            if (route == "POST products")
            {
                var products = JsonConvert.DeserializeObject<List<ZenrilinProduct>>(body);
                lock (Products)
                {
                    Products.RemoveAll(p => products.Any(n => n.Id == p.Id && n.Language == p.Language));
                    Products.AddRange(products);
                }
                return 200;
            }
            var parts = route.Split(' ', '/').Select(Uri.UnescapeDataString).ToArray();
            if (parts[0] != "GET" || parts.Length < 4 || parts[1] != "customers" || parts[3] != "orders")
            {
                return 404;
            }
            lock (Orders)
            {
                var orders = Orders.Where(o => o.CustomerId == parts[2]).ToList();
                var type = nameof(ZenrilinOrderType.ClickAndCollect);
                var order = orders.Find(o => o.OrderNumber == parts[^1] && o.OrderType == type);
                if (parts.Length == 4 || (parts.Length == 6 && parts[4] == "clickandcollect" && order != null))
                {
                    json = JsonConvert.SerializeObject(parts.Length == 4 ? orders : (object)order);
                }
            }
            return json == null ? 404 : 200;
        }
    }
}
