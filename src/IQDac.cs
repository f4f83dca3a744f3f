namespace HADS
{
    /// <summary>The source FPGA's IQ modulator DAC, handed out by the source wrapper.</summary>
    public class IQDac
    {
    }
}
