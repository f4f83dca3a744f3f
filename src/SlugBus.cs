namespace HADS
{
    /// <summary>The source FPGA's serial bus to the synthesizer boards: its read and write bit rates.</summary>
    public class SlugBus
    {
        public BaudRate ReadRate;
        public BaudRate WriteRate;
    }
}
