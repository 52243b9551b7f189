/*
 * Extends the base configuration contract with a read-only endpoint and credentials for the
 * EPiServer side.
 */
using Zenrilin.Configuration;

namespace Zenrilin.EPiServer.Commerce.Configuration
{
    public interface IZenrilinEPiServerConfiguration : IZenrilinConfiguration
    {
        string EPiServerEndpointUrl { get; }
        string EPiServerUsername { get; }
        string EPiServerPassword { get; }
    }
}
