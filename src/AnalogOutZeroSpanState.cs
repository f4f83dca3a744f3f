namespace HADS
{
    /// <summary>
    /// How the analog output behaves in zero span; Default keeps the digital zero-span output.
    /// </summary>
    public enum AnalogOutZeroSpanState
    {
        Default,
        MaxAveraged,
        Limited,
        Zero
    }
}
