using System.Linq.Expressions;


using System.Windows;


using System.Configuration;

namespace RSyncTray
{
    /// <summary>
    /// Connection settings section read through System.Configuration; every property is backed by a
    /// plain field, so values are held in those fields rather than in the section's property bag.
    /// </summary>
    public class UserInfo : System.Configuration.ConfigurationSection
    {
        [ConfigurationProperty("username", IsRequired=true, IsKey=false)]
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }
        private string _username = string.Empty;


        [ConfigurationProperty("password", DefaultValue="<password>", IsRequired=true)]
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
        private string _password = string.Empty;


        [ConfigurationProperty("moduleName", IsRequired=true)]
        public string moduleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }
        private string _moduleName = string.Empty;

        [ConfigurationProperty("ipAddress", DefaultValue="192.168.1.103", IsRequired=true)]
        public string ipAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        private string _ipAddress = string.Empty;


        /// <summary>
        /// Declared as a string while the default is the integer 8080 and the validator expects an
        /// integer between 0 and 8080 inclusive.
        /// </summary>
        [ConfigurationProperty( "portNumber", DefaultValue = 8080, IsRequired = false)]
        [IntegerValidator( MinValue = 0, MaxValue = 8080, ExcludeRange=false )]
        public string portNumber
        {
            get { return _portno; }
            set { _portno = value; }
        }
        private string _portno = string.Empty;

        
    }
}
