namespace RcmxGui.Models
{
    /// <summary>
    /// Simple data structure with the ethernet settings needed to configure
    /// the device
    /// </summary>
    public class EthernetConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether to use DHCP settings
        /// </summary>
        public bool UseDhcpMode { get; set; }

        /// <summary>
        /// Gets or sets the device hostname when using DHCP
        /// </summary>
        public string DhcpHostname { get; set; }

        /// <summary>
        /// Gets or sets the IP address to use when using manual DHCP
        /// </summary>
        public string DhcpModeIpAddress { get; set; }

        /// <summary>
        /// Gets or sets the subnet mask in manual DHCP mode
        /// </summary>
        public string DhcpModeSubnetMask { get; set; }

        /// <summary>
        /// Gets or sets the gateway in manual DHCP mode
        /// </summary>
        public string DhcpModeGateway { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use static ethernet mode
        /// </summary>
        public bool UseStaticMode { get; set; }

        /// <summary>
        /// Gets or sets the static IP address in use
        /// </summary>
        public string StaticModeIpAddress { get; set; }

        /// <summary>
        /// Gets or sets the static subnet mask to use
        /// </summary>
        public string StaticModeSubnetMask { get; set; }

        /// <summary>
        /// Gets or sets the static gateway to use
        /// </summary>
        public string StaticModeGateway { get; set; }

        /// <summary>
        /// Gets or sets the SSH login username
        /// </summary>
        public string SshUsername { get; set; }

        /// <summary>
        /// Gets or sets the SSH login password
        /// </summary>
        public string EthernetPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a password is required
        /// </summary>
        public bool RequirePassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to not mess with the device SSH settings
        /// </summary>
        public bool IgnoreSshEnable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to not mess with the device HTTP settings
        /// </summary>
        public bool IgnoreHttpEnable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to not mess with the device Telnet settings
        /// </summary>
        public bool IgnoreTelnetEnable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable SSH
        /// </summary>
        public bool SshEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable HTTP
        /// </summary>
        public bool HttpEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable Telnet
        /// </summary>
        public bool TelnetEnabled { get; set; }

        /// <summary>
        /// Gets or sets the SSH port the device should use when SSH is enabled
        /// </summary>
        public int SshPort { get; set; }

        /// <summary>
        /// Gets or sets the HTTP port that the device should use when HTTP is enabled
        /// </summary>
        public int HttpPort { get; set; }

        /// <summary>
        /// Gets or sets the Telnet port that the device should use when Telnet is enabled
        /// </summary>
        public int TelnetPort { get; set; }
    }
}
