/*
 * The contract the cart queue receiver calls with each deserialized cart message.
 */
using Zenrilin.Public.Carts.Models;

namespace Zenrilin.EPiServer.Commerce.Business.Initialization
{
    public interface ICartUpdaterService
    {
        void HandleCartUpdate(ZenrilinCart zenrilinCart);
    }
}
