/*
 * Binds only the base latches, then fills the dB-to-latch table from fixed pairs instead of a
 * formula. After that it copies the configured limits into the properties the base class uses.
 * Bind must run before any setting is made.
 */
using Agilent.SAPhysics.ReferenceCapabilities;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// 
	/// This class implements the AifVarAttenuator class for hardware available
	/// in the AifVarAttenuatorLite.
	/// 
	/// The latch values are set by table-lookup (non-linear).
	///
	/// </summary>
	public class AifVarAttenuatorLite : AifVarAttenuator 
	{
		// ---------------------------------------------
		//                Class Methods
		// ---------------------------------------------
        public override void Bind(HardwareManager hardwareManager)
        {
            BindBaseLatches(hardwareManager);
            
            // Covers each whole dB from 0 to 15. Codes do not rise with dB, so any change to a
            // setting must edit this table rather than a conversion formula.
            InitValueMap(0, 0);
            InitValueMap(1, 8);
            InitValueMap(2, 4);
            InitValueMap(3, 12);
            InitValueMap(4, 2);
            InitValueMap(5, 10);
            InitValueMap(6, 6);
            InitValueMap(7, 14);
            InitValueMap(8, 1);
            InitValueMap(9, 9);
            InitValueMap(10, 5);
            InitValueMap(11, 13);
            InitValueMap(12, 3);
            InitValueMap(13, 11);
            InitValueMap(14, 7);
            InitValueMap(15, 15);

            MinValueInDB = this.MinAttenInDB;
            MaxValueInDB = this.MaxAttenInDB;
            HwMinValueInDB = this.HwMinAttenInDB;
            HwMaxValueInDB = this.HwMaxAttenInDB;
            RefValueInDB = this.RefAttenInDB;
            StepValueInDB = this.AttenStepInDB;
        }
	}
}
