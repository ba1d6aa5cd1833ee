namespace RcmxGui.Models
{
    /// <summary>
    /// How the instrument is connected to this computer
    /// </summary>
    public enum ComType
    {
        usb,
        ethernet
    }
}
