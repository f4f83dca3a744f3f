using Agilent.SAPhysics.ReferenceCapabilities;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// 
	/// This class implements the AifVarAttenuator class for Aif140 hardware.
	/// 
	/// </summary>
	public class  Aif140VarAttenuator : AifVarAttenuator
	{
		// ---------------------------------------------
		//                Class Methods
		// ---------------------------------------------
		
		public override void Init() 
		{
			// Sync is held true so the settling time is stored even if it already equals 3, and it
			// is cleared right after.
			this.Sync = true;
			// settling time
			this.SettlingInMilliSecs = 3;
			this.Sync = false;		
		}
	}
}
