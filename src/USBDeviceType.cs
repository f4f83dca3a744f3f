namespace HADS
{
    /// <summary>
    /// Kind of USB-connected device, stored as "Type" in the device table each one registers with
    /// the USB device container.
    /// </summary>
    public enum USBDeviceType
    {
        RFIO8,
        ExternalMixLo
    }
}
