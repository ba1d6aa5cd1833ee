namespace RcmxGui.Models
{
    /// <summary>
    /// Model to hold the data populated from the UDP discovery process
    /// </summary>
    public class DeviceUdpSummary
    {
        /// <summary>
        /// One-liner summary of this device
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the model name of the device
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the device
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the current IP address of the device
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the netmask
        /// </summary>
        public string SubnetMask { get; set; }

        /// <summary>
        /// Gets or sets the configured network gateway
        /// </summary>
        public string NetworkGateway { get; set; }

        /// <summary>
        /// Gets or sets the MAC Address of the device
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the HTTP port for the device
        /// </summary>
        public string HttpPort { get; set; }

        /// <summary>
        /// Gets or sets the Telnet port for the device
        /// </summary>
        public string TelnetPort { get; set; }

        /// <summary>
        /// Gets or sets the SSH port for the device
        /// </summary>
        public string SshPort { get; set; }
    }
}
