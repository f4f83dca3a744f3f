namespace HADS
{
    /// <summary>
    /// Bit 0 is JtagSel and bit 1 is ClkEnable, so 3 sets both.
    /// </summary>
    public enum JTAGControl
    {
        JtagOff = 0,        //ClkEnable = 0, JtagSel = 0
        TmsLo = 1,          //ClkEnable = 0, JtagSel = 1
        TmsHi = 3,          //ClkEnable = 1, JtagSel = 1
    }
}
