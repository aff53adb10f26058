using System.Linq.Expressions;


using System.Windows;


using System.Configuration;

namespace RSyncTray
{
    /// <summary>
    /// Connection settings section read through System.Configuration; every property reads and
    /// writes the section's property bag, where the configuration system puts the file's values.
    /// </summary>
    public class UserInfo : System.Configuration.ConfigurationSection
    {
        [ConfigurationProperty("username", IsRequired=true, IsKey=false)]
        public string username
        {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }


        [ConfigurationProperty("password", DefaultValue="<password>", IsRequired=true)]
        public string password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }


        [ConfigurationProperty("moduleName", IsRequired=true)]
        public string moduleName
        {
            get { return (string)this["moduleName"]; }
            set { this["moduleName"] = value; }
        }

        [ConfigurationProperty("ipAddress", DefaultValue="192.168.1.103", IsRequired=true)]
        public string ipAddress
        {
            get { return (string)this["ipAddress"]; }
            set { this["ipAddress"] = value; }
        }


        /// <summary>
        /// A string like the other settings, so its default and validator are strings too: digits
        /// only (empty when no port is stored), "8080" when the file gives none.
        /// </summary>
        [ConfigurationProperty( "portNumber", DefaultValue = "8080", IsRequired = false)]
        [RegexStringValidator(@"^\d*$")]
        public string portNumber
        {
            get { return (string)this["portNumber"]; }
            set { this["portNumber"] = value; }
        }

        
    }
}
