namespace HADS
{
    /// <summary>
    /// Readback ports of the front end's diagnostic ADC block (port 1 to 8 in this order).
    /// </summary>
    public enum DiagAdcPortIndex : uint
    {
        Port1ReadIF3225Amplitude = 0,
        Port2ReadIF225Amplitude = 1,
        Port3ReadLOPower = 2,
        Port4ReadVRET = 3,
        Port5Read10VREF = 4,
        Port6Read10VRET = 5,
        Port7Read2LOPower = 6,
        Port8ReadTemperature = 7
    }
}
