namespace RcmxGui.Models
{
    /// <summary>
    /// Protocol used to talk to the instrument; serial is USB
    /// </summary>
    public enum ProtocolType
    {
        serial,
        ssh,
        telnet,
        http
    }
}
