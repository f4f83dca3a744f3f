using System;
using Agilent.SA.SigAcq;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.PhysicsServices;


namespace HADS.SigAcq
{
	/// <summary>
	/// The ToronadoLiteWideBandIQCreator derives from the ToronadoWideBandIQCreator
	/// and adds wide-band Toronado-Lite specific features.
	/// </summary>
	public class ToronadoLiteWideBandIQCreator : ToronadoWideBandIQCreator
	{
		// Member variables
		private SAFrontEndLite m_FrontEnd;

		public ToronadoLiteWideBandIQCreator() : base()
		{
			m_FrontEnd = null;
		}

		#region ILogicalFix

		/// <summary>
		/// Binds children logial hardware.
		/// </summary>
		/// <param name="hwMgr">Hardware manager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			m_FrontEnd = (SAFrontEndLite)hwMgr.GetHardware("FrontEnd");

			// Call the base class just to bind to the children
			base.Bind (hwMgr);
		}
		#endregion

		#region IChainOfCommandIQ

		/// <summary>
		/// Retrieval code, executed by the data acquisition control system.
		/// Performs adc genera tor auto retrieval, and then converts that data
		/// from ADC units to I/Q units.  It also does the DDC.
		/// </summary>
		/// <param name="abortHandler">Object for confirming measurement has not been aborted early by the test system</param>
		/// <returns>true for success, false for failure</returns>
		/// <exception cref="SCPI_DeviceExecutionError">
		/// if any hardware or measurement function fails
		/// </exception>
		public override bool AutoRetrieval( AbortHandler abortHandler)
		{
			// Runs after the base class has filled the result, so the correction applies to the
			// final decimated I/Q.
			bool returnVal = base.AutoRetrieval(abortHandler);
			if (returnVal && m_FrontEnd != null &&
				m_AdcResult.AcquiredPoints >= m_IQConfig.AcquisitionPoints * m_IQResult.ActualVideoDecimation)
			{
				MixFreqBandRouteSelectEnum mixRoute = m_FrontEnd.MixFreqBandRoute;
				// These mixer bands flip the spectrum, so Q is negated again to correct for it.
				if (mixRoute == MixFreqBandRouteSelectEnum.UWBand4 || mixRoute == MixFreqBandRouteSelectEnum.UWBand5 ||
					mixRoute == MixFreqBandRouteSelectEnum.UWBand6)
				{
					double [] target = (double []) m_IQResult.Signal.Data.Buffer;
					int _target = m_IQResult.Signal.Data.Offset;

					// Covers only the requested point count, which the base writes only when
					// enough points were captured.
					for (int j=0; j < m_IQConfig.AcquisitionPoints*2; j+=2)
					{
						target[_target + j+1] = 0.0 - target[_target + j+1];
					}
				}
			}
			return returnVal;
		}
		#endregion
	}
}
