namespace HADS
{
    /// <summary>
    /// Test points of the AIF140 diagnostic ADC, one per readback port (port 1 to 8 in this order).
    /// </summary>
    public enum Aif140DiagAdcMuxValueEnum : uint
    {
        Aif140RFDet1 = 0,
        Aif140RFDet2 = 1,
        Aif140RFRef = 2,
        Aif140SampleClkRef = 3,
        Aif140RFADCLSB = 4,
        Aif140Plus10VReg = 5,
        Aif140Minus10VReg = 6,
        Aif140Temperature = 7
    }
}
