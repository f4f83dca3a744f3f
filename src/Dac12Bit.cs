using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// This class is responsible for setting 12 bit DAC values and settling times.
    /// See Dac8Bit class for inherited methods and properties offered by this class.
	/// </summary>
	public class Dac12Bit : Dac8Bit
    {
        // ---------------------------------------------
        //                Class Methods
        // ---------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
        public Dac12Bit()
        {
            // Only the maximum changes, and the minimum stays at 0 from the base constructor.
            this.MaxDacValue = 4095;
            // A two-byte write holds 12-bit values up to 4095.
            m_Size = 2;
        } // end of constructor
	}
}
