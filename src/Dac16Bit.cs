using Agilent.Physics;

namespace HADS
{
    /// <summary>
	/// This class is responsible for setting 16 bit DAC values and settling times.
    /// See Dac8Bit class for inherited methods and properties offered by this class.
	/// </summary>
    public class Dac16Bit : Dac8Bit
    {
		/// <summary>
		/// Constructor.
		/// </summary>
        public Dac16Bit()
        {
            // 65535 fits exactly in the two-byte (ushort) write.
            this.MaxDacValue = 65535;
            m_Size = 2;
        }
    }
}
