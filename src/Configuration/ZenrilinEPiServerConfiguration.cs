/*
 * A configuration section that copies six appSettings values into its own property bag when
 * constructed and exposes them as string properties. The three service values (endpoint, user
 * name, token) can also be set; the three EPiServer values are read-only. Each new instance
 * re-reads appSettings, so it reflects the configuration at the time it was built.
 */
using System.Configuration;

namespace Zenrilin.EPiServer.Commerce.Configuration
{
    public class ZenrilinEPiServerConfiguration : ConfigurationSection, IZenrilinEPiServerConfiguration
    {
        /// <summary>
        /// Static and reassigned by every constructor call, so all instances share the last
        /// reference read.
        /// </summary>
        private static System.Collections.Specialized.NameValueCollection _appSettings;

        /// <summary>
        /// Each key serves as both the appSettings name and the section's property name. The
        /// matching ConfigurationProperty attribute uses the same constant, because the indexer
        /// accepts only declared property names.
        /// </summary>
        private const string ZenrilinEndpointUrlKey = "zenrilin:endpointUrl";
        private const string ZenrilinUserNameKey = "zenrilin:username";
        private const string ZenrilinTokenKey = "zenrilin:token";
        private const string EPiServerEndpointUrlKey = "zenrilin:episerverEndpointUrl";
        private const string EPiServerUsernameKey = "zenrilin:episerverUsername";
        private const string EPiServerPasswordKey = "zenrilin:episerverPassword";

        public ZenrilinEPiServerConfiguration()
        {
            _appSettings = ConfigurationManager.AppSettings;
            ReadConfiguration();
        }

        /// <summary>
        /// A key missing from appSettings stores null, which the getters then return.
        /// </summary>
        private void ReadConfiguration()
        {
            this[ZenrilinEndpointUrlKey] = _appSettings[ZenrilinEndpointUrlKey];
            this[ZenrilinUserNameKey] = _appSettings[ZenrilinUserNameKey];
            this[ZenrilinTokenKey] = _appSettings[ZenrilinTokenKey];
            this[EPiServerEndpointUrlKey] = _appSettings[EPiServerEndpointUrlKey];
            this[EPiServerUsernameKey] = _appSettings[EPiServerUsernameKey];
            this[EPiServerPasswordKey] = _appSettings[EPiServerPasswordKey];
        }

        [ConfigurationProperty(ZenrilinEndpointUrlKey, IsRequired = true)]
        public string ZenrilinEndpointUrl
        {
            get
            {
                // The as cast yields null rather than throwing if a non-string value was stored.
                return this[ZenrilinEndpointUrlKey] as string;
            }
            set
            {
                this[ZenrilinEndpointUrlKey] = value;
            }
        }

        [ConfigurationProperty(ZenrilinUserNameKey, IsRequired = true)]
        public string ZenrilinUserName
        {
            get
            {
                return this[ZenrilinUserNameKey] as string;
            }
            set
            {
                this[ZenrilinUserNameKey] = value;
            }
        }

        [ConfigurationProperty(ZenrilinTokenKey, IsRequired = true)]
        public string ZenrilinToken
        {
            get
            {
                return this[ZenrilinTokenKey] as string;
            }
            set
            {
                this[ZenrilinTokenKey] = value;
            }
        }

        /// <summary>
        /// Has no setter, matching the read-only contract of IZenrilinEPiServerConfiguration.
        /// </summary>
        [ConfigurationProperty(EPiServerEndpointUrlKey, IsRequired = true)]
        public string EPiServerEndpointUrl
        {
            get
            {
                return this[EPiServerEndpointUrlKey] as string;
            }
        }

        [ConfigurationProperty(EPiServerUsernameKey, IsRequired = true)]
        public string EPiServerUsername
        {
            get
            {
                return this[EPiServerUsernameKey] as string;
            }
        }

        [ConfigurationProperty(EPiServerPasswordKey, IsRequired = true)]
        public string EPiServerPassword
        {
            get
            {
                return this[EPiServerPasswordKey] as string;
            }
        }
    }
}
