using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;

namespace HADS.SigAcq
{
	/// <summary>
	/// Base for ADC-based generators; the defaults here do nothing, and derived classes supply the
	/// real DMA and scaling.
	/// </summary>
	public abstract class SacqAdcGenerator : SacqGenerator
	{
		public SacqAdcGenerator() 
		{
		}

		/// <summary>
		/// directly configures the DMA destination offset to the provided offset parameter.
		/// There might be an SACQ HW error writing at offset 0 when setting up the next capture.
		/// To work around this issue add a dummy offset of fpgadma.pBurstBuffer.sampleCount.
		/// </summary>
		public virtual int SetupDmaOnly(int offset)
		{
			// Will be defined in the derived classes
			return 0;
		}

		/// <summary>
		/// tells the DMA controller to acquire one batch of data.
		/// </summary>
		public virtual bool PerformDma()
		{
			// Will be defined in the derived classes
			return false;
		}

		/// <summary>
		/// The default returns 0, and DeriveADCScaling returns 1, the neutral gain.
		/// </summary>
		public virtual double DeriveScaling(double externalScaling )
		{
			return 0;
		}

		public virtual double DeriveADCScaling(double sigPathGain)
		{
			return 1.0;
		}

	}
}
