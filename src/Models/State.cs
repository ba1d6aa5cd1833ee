namespace RcmxGui.Models
{
    /// <summary>
    /// Switch state; the number is the one sent to the device
    /// </summary>
    public enum State
    {
        Disconnected = 0,
        Port_1 = 1,
        Port_2 = 2,
        Port_3 = 3,
        Port_4 = 4,
        Port_5 = 5,
        Port_6 = 6,
        Port_7 = 7,
        Port_8 = 8,
        Port_9 = 9,
        Port_10 = 10,
        Port_11 = 11,
        Port_12 = 12
    }
}
