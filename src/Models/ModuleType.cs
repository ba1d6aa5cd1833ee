namespace RcmxGui.Models
{
    /// <summary>
    /// Switch module types; the name is the command prefix sent to the device
    /// </summary>
    public enum ModuleType
    {
        SPDT,
        MTS,
        SP4T,
        SP6T,
        SP8T,
        SP12T
    }
}
