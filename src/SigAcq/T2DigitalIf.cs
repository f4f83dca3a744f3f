using System;
using Agilent.Physics;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics;

namespace HADS.SigAcq
{
	/// <summary>
	/// Digital IF path for T2 (Feldspar) hardware.
	/// </summary>
	public class T2DigitalIf : ToronadoDigitalIf
	{
		public override bool isT2Hardware
		{get{return true;}}
		//
		// Constants
		//
		// Min delay IF value specific to feldspar
		private const int sm_MinDelayIF			= 1147;
		private const int sm_MinDelayIF_Rev1	= 2154;	// DCRev1 specific minimum delay IF value


		/*===============================================================
		 * Public Methods
		 *===============================================================*/
		//--------------------------------------------------------------

		public ManagedLatch ml_FpgaRevision;

		protected ChirpSweepConfig m_chirpConfig;

		private int m_Revision;

		//--------------------------------------------------------------
		/// <summary>
		/// Constructor - T2DigitalIf class
		/// </summary>
		public T2DigitalIf()
		{
		}

		//--------------------------------------------------------------
		/// <summary>
		/// Get handles to DACs, ADC, and DSP hardware and to control
		/// client & manager objects for IF path.
		/// </summary>
		/// <param name="hwMgr">HardwareManager object</param>
		public override void Bind(HardwareManager hwMgr)
		{
			// Derived specific BindToHardware code
			base.Bind(hwMgr);
			// Bind this latch to get the FPGA revision
			ml_FpgaRevision.Bind(hwMgr);

			// These were changed to be specific to Feldspar 
			// Feldspar supports only 65MS sample rate.

			// Gaussian 50dB BwSettling = 5.17 measured on Feldspar HW at 65 MHz
			m_bwSettlingGaussian	= 5.17;

			// Flattop 50dB BwSettling
			m_bwSettlingFlattop		= 12.98;

			// The cast gives null when the hardware entry is missing or of another type. Every
			// chirp branch checks for null and falls back to the base behaviour.
			m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;
		}
		//--------------------------------------------------------------
		/// <summary>
		/// Provides a hook into the initialization phase of the Physics layer
		/// </summary>
		public override void Init()
		{
			base.Init();

			int revisionNumber= 0;
			// The latch may be null or not bound, and then m_Revision keeps its earlier value.
			if (ml_FpgaRevision != null && ml_FpgaRevision.Bound)
			{
				ml_FpgaRevision.Get(ref revisionNumber);
				m_Revision= revisionNumber;
			}
		}

		//--------------------------------------------------------------
		/// <summary>
		/// Get minimum allowable delay IF value
		/// </summary>
		/// <return>minimum delay IF	</return>
		public override int PreviewMinDelayIF()
		{
			// The revision is 0 until Init reads a bound latch, so an unbound latch always selects
			// the revision-0 minimum.
			if(Revision < 1)
			{
				return sm_MinDelayIF;
			}
			return sm_MinDelayIF_Rev1;
		}

		public override int PreviewMinDelayIF(double requestBW)
		{
			int delayIf = 0;

			if(Revision >= 1)
			{
				if(requestBW < 4700)
				{
					// The result is truncated toward zero. Bandwidths of 4700 or more, or any
					// revision below 1, return 0 and add no extra minimum delay.
					delayIf = (int)(135773 * System.Math.Pow(requestBW,-1.012));
				}
			}

			return delayIf;
		}

		/// <summary>
		/// Gets the delay per TFS Measurement Latency Spec.  This delay is if and only if trigger ext delay is zero
		/// and is associated with the delay of using the external trigger reported as seconds.
		/// </summary>
		/// <returns></returns>
		public virtual double GetSweptFeldsparDelay()
		{
			int delay = this.Revision >= 1
				? sm_MinDelayIF_Rev1
				: sm_MinDelayIF;
			// The count is in samples of the Toronado clock and is divided by it to give seconds.
			return delay / sm_ToronadoClockRate;
		}


		public override void SetupDemod(double signalPower)
		{
			base.SetupDemod(signalPower);

			if(m_chirpConfig != null)
			{	if( m_chirpConfig.UseChirpFilter )
				{
					double decFine = this.m_chirpConfig.DecFine;
					double scale = this.m_chirpConfig.InterpScale;
					// Each bit of log2(decFine+1), doubled, is taken off the interpolation scale.
					// Example: scale 8 and decFine 3 give 8 - 2*2 = 4, and gain_dB is about
					// -24.08.
					double decimateTotal = scale - 2*System.Math.Log(decFine+1,2);
					double gain_dB = -6.0206*(decimateTotal);
					// The first two branches share the gain test, and the second is reached only
					// when scale or decFine is zero. Only that case selects DacAttn=1 and
					// DacShift1=0.
					if( gain_dB > -3.528 && scale != 0 && decFine != 0 )
					{	DacAttn=0;
						DacShift1=1;	}
					else
					if( gain_dB > -3.528 )
					{	DacAttn=1;
						DacShift1=0;	}
					else
					{	DacAttn=0;
						DacShift1=1;	}

				}
			}

		}

		/// <summary>
		/// Predicts ifBw filter group delay.
		/// </summary>
		/// <param name="requestBw">requested ifBw setting</param>
		/// <param name="mode">ifbw mode</param>
		/// <param name="type">acquisition type</param>
		/// <returns> predicted ifbw filter group delay </returns>
		public override int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type)
		{
			int ipceDelay = base.PreviewIfBwDelay(requestBw,mode,type);

			return ipceDelay;
		}

		// Specialized to account for dual path delays and noise factor in the chirp path

		public override double PreviewIfBwNoiseFactor(double requestBw, IfBwTypeSELECT mode)
		{
			if(this.m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
			{
				// With the chirp filter in use, this fixed noise factor replaces the base value
				// for any bandwidth and mode.
				return 1.06;
			}
			else
				return base.PreviewIfBwNoiseFactor(requestBw,mode);
		}
		
		//
		// Predicts ifBw filter group delay.
		// Only the time based FIRs are taken into consideration.
		// The frequency filters (eg _Flat,_RBW) are NOT
		//

		public override int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type, double sweepRate_Hz_per_s)
		{
			int delays;
			
			if(this.m_chirpConfig == null || !m_chirpConfig.UseChirpFilter)
				delays = base.PreviewIfBwDelay(requestBw,mode,type);
			else
			{
					{
						double chirpTapDelay = this.m_chirpConfig.ChirpTapDelay;
						double outputSampleRate = ChirpSweepConfig.PreviewFeldsparSampleRate_Hz(sweepRate_Hz_per_s,requestBw,mode);

						// The cast through uint wraps a rounded value that is negative or too
						// large before it reaches int. Example: a tap delay of 10 with a sample
						// clock 20 times the output rate gives 200, and 151 after the next line.
						delays = (int)(uint)Math.Round(chirpTapDelay*ToronadoDigitalIf.SampleClockRate/outputSampleRate);
						// The fixed 49 sample offset is subtracted after rounding, so a small
						// chirp delay can produce a negative result.
						delays-=49;
				}
			}
			return delays;
		}

		//
		// Predicts the additional trigger delay, in seconds, caused by
		// the chirp filter path compared with the swept path.
		//

		public override double PreviewTriggerDelayDueToChirpInSec(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type, double sweepRate_Hz_per_s)
		{
			int delaySweep = base.PreviewIfBwDelay(requestBw, mode,type);

			// This dispatches virtually, so a further override changes the chirp delay used here.
			int delayChirp = this.PreviewIfBwDelay(requestBw,mode,type,sweepRate_Hz_per_s);

			// The chirp delay is measured against the base swept delay, so the result is negative
			// when the chirp path is shorter.
			double delayChirpSec = (delayChirp-delaySweep)/ToronadoDigitalIf.SampleClockRate;

			return delayChirpSec;
		}
	


		/// <summary>
		/// Calculates amount of time to wait for IFBW filter transients to diminish.
		/// </summary>
		/// <param name="mode">IF BW mode.</param>
		/// <returns>Amount of time to wait for IFBW to settle after frequency change.</returns>
		protected override double CalculateBWSettling(IfBwTypeSELECT mode, double actualBwSet)
		{
			double bwSettle = base.CalculateBWSettling(mode, actualBwSet);
									
			if(this.m_chirpConfig != null)
			{	if( m_chirpConfig.UseChirpFilter )
				{	bwSettle *= 2;
				}
			}

			return bwSettle;
		}


		protected override double IQNetGainInLog2()
		{
			double iqNetGain;

			if(m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
			{iqNetGain = 0;
			}
			else
				iqNetGain = base.IQNetGainInLog2();

			return iqNetGain;
		}

		/*===============================================================
		 * Private Methods
		 *===============================================================*/

		private int Revision
		{
			get { return m_Revision; }
		}
	}
}
