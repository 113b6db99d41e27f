using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    /// <summary>
    /// Wi-Fi, static IP and proxy settings written to and read from an appliance over BLE. Every
    /// field starts empty, and an empty optional field means "use the default" (DHCP, no proxy).
    /// </summary>
    public class ApplianceNetworkSettings : ValidatableBase
    {
        /// <summary>
        /// Dotted IPv4 address; blank passes because the optional fields may stay empty.
        /// </summary>
        private const string IPv4Pattern = @"^\s*((25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(25[0-5]|2[0-4]\d|1?\d?\d)\s*$";

        /// <summary>
        /// Port number 1 to 65535.
        /// </summary>
        private const string PortPattern = @"^\s*([1-9]\d{0,3}|[1-5]\d{4}|6[0-4]\d{3}|65[0-4]\d{2}|655[0-2]\d|6553[0-5])\s*$";

        private string _SSID = string.Empty;
        [Required]
        public string SSID
        {
            get { return _SSID; }
            set { SetProperty(ref _SSID, value); }
        }

        private string _WifiPassword = string.Empty;
        [Required]
        public string WifiPassword
        {
            get { return _WifiPassword; }
            set { SetProperty(ref _WifiPassword, value); }
        }

        private string _StaticIP = string.Empty;
        [RegularExpression(IPv4Pattern)]
        public string StaticIP
        {
            get { return _StaticIP; }
            set { SetProperty(ref _StaticIP, value); }
        }

        private string _StaticIPGateway = string.Empty;
        [RegularExpression(IPv4Pattern)]
        public string StaticIPGateway
        {
            get { return _StaticIPGateway; }
            set { SetProperty(ref _StaticIPGateway, value); }
        }

        private string _StaticIPSubnet = string.Empty;
        [RegularExpression(IPv4Pattern)]
        public string StaticIPSubnet
        {
            get { return _StaticIPSubnet; }
            set { SetProperty(ref _StaticIPSubnet, value); }
        }

        private string _DnsServer1 = string.Empty;
        [RegularExpression(IPv4Pattern)]
        public string DnsServer1
        {
            get { return _DnsServer1; }
            set { SetProperty(ref _DnsServer1, value); }
        }

        private string _DnsServer2 = string.Empty;
        [RegularExpression(IPv4Pattern)]
        public string DnsServer2
        {
            get { return _DnsServer2; }
            set { SetProperty(ref _DnsServer2, value); }
        }

        /// <summary>
        /// The appliance takes the proxy server as an IPv4 address, not a host name.
        /// </summary>
        private string _ProxyAddress = string.Empty;
        [RegularExpression(IPv4Pattern)]
        public string ProxyAddress
        {
            get { return _ProxyAddress; }
            set { SetProperty(ref _ProxyAddress, value); }
        }

        private string _ProxyPort = string.Empty;
        [RegularExpression(PortPattern)]
        public string ProxyPort
        {
            get { return _ProxyPort; }
            set { SetProperty(ref _ProxyPort, value); }
        }

        private string _ProxyUsername = string.Empty;
        public string ProxyUsername
        {
            get { return _ProxyUsername; }
            set { SetProperty(ref _ProxyUsername, value); }
        }

        private string _ProxyPassword = string.Empty;
        public string ProxyPassword
        {
            get { return _ProxyPassword; }
            set { SetProperty(ref _ProxyPassword, value); }
        }
    }
}
