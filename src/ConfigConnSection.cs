/*
 * Configuration section exposing two optional string attributes, ConnectionString and Provider,
 * which are read and written through the base section's indexer under the same names.
 */
namespace BaseLibrary.CDataContext
{
    using System.Configuration;


    public class ConfigConnSection : ConfigurationSection
    {
        [ConfigurationProperty("ConnectionString", IsRequired = false)]
        public string ConnectionString
        {
            get { return (string)this["ConnectionString"]; }
            set { this["ConnectionString"] = value; }
        }
        [ConfigurationProperty("Provider", IsRequired = false)]
        public string Provider
        {
            get { return (string)this["Provider"]; }
            set { this["Provider"] = value; }
        }
    }
}
