// Stand-in for the DSP signal library's merged data buffer (outside HADS): one data buffer made of
// several sub-buffers, one per receiver; ActiveBuffer (1-based, 0 for none) selects the one the next
// write goes to and GetBuffer hands a sub-buffer's storage out.
namespace Agilent.SAPhysics.DSPSignal
{
    public interface IMergedDataBuffer : IDataBuffer
    {
        uint ActiveBuffer { get; set; }

        /// <summary>The sub-buffer the calling thread writes (-1 for none).</summary>
        int ThreadBuffer { get; set; }

        object GetBuffer(uint index);
    }
}
