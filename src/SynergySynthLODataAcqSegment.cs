using System;

namespace HADS
{
	/// <summary>
	/// Summary description for SynergySynthLODataAcqSegment.
	/// </summary>
	public class SynergySynthLODataAcqSegment : LODataAcqSegment, ICloneable
	{
		private const double SynergyRefFreq = 50.0E6;
		
		// See documentation for different subsystems of a segment.
        private const double MinStartFreq = -100.0E6;
		private const double OverSweepLimit = 80.0E6;
		protected bool m_IntTGState;

		public SynergySynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, Agilent.Physics.LOMode loMode) 
			: base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
		{
			m_IntTGState = false;

			// Both listed modes use 20 us. Any other mode keeps the PreSweepTime set by the base.
			if(loMode == Agilent.Physics.LOMode.FAST)
			{
				PreSweepTime = 20.0E-6;
			}
			else if(loMode == Agilent.Physics.LOMode.STANDARD)
			{
				PreSweepTime = 20.0E-6;
			}

			m_DataAcqStart = new SynergySynthLOFreqInfo(this);
			m_DataAcqStop  = new SynergySynthLOFreqInfo(this);
			m_Start = new SynergySynthLOFreqInfo(this);
			m_Stop  = new SynergySynthLOFreqInfo(this);
		}

		public override double RefFreq
		{
			get
			{
				return SynergyRefFreq;
			}
		}
		
		public override int RefSelect
		{
			set
			{
				// Not exposed.
			}
		}

		public override double ShortGateLengthSwitchPoint
		{
			get
			{
				// Minimum gate time for Synergy.
				return 100.0E-9;
			} // set isn't needed.
		}
	
		public bool IntTGState
		{
			get { return m_IntTGState; }
			set { m_IntTGState = value; }
		}

		#region Segment to LO translation
		public override void Apply()
		{
			CalcParameters();
		}

		protected override void CalculateGateParameters()
		{
			m_GateBackupNFStep = 0.0;

			if((Agilent.Physics.GateMethod.Internal == GateMethod) && (GateType == Agilent.Physics.GateType.LO))
			{
				double freqRate = (m_Start.FracNFreq - m_Stop.FracNFreq)/ SweepTime;
				double TGBackupFreqRate = freqRate * GatedBackupTime;
				m_GateBackupNFStep = TGBackupFreqRate / RefFreq;
				StepStrobeCount = 1;

				int		nSteps;

				if(!TGState)
					nSteps = (int)Math.Round(m_DataAcqSweepTime/ GateLengthQuantizedSecs);
				else
					nSteps = NBuckets;

				if(nSteps > 1)
				{
					double nfDiff = m_DataAcqStop.FracNFreq - m_DataAcqStart.FracNFreq;
					// Spreads the data-range difference over nSteps - 1 intervals, expressed in
					// units of RefFreq.
					double nfIncr = nfDiff/((nSteps - 1) * RefFreq);

					if(TGState)
					{
						ClearNFIncrements();
						m_NFStep = 0.0;
						// With TGState set, the backup step equals one bucket's increment and the
						// regular NF increments are cleared.
						m_GateBackupNFStep = nfIncr;
					}
				}
			}
		}

		/// <summary>
		/// This method will always clamp the over sweep regions to +/- a specified value set below.
		/// It will adjust the delay value if it exists.
		/// </summary>
		protected virtual void ClampOverSweep()
		{
			if(m_Start.Freq < MinStartFreq)
			{
				// note that this can generate negative delta... so yes, drop it and go to absolute.
				SweepDelay = Math.Min(0x1000000u, (uint)Math.Abs((m_Start.Freq - MinStartFreq) / m_SweepRate / 100.0E-9));
				m_Start.Freq = MinStartFreq;
			}
			else if((m_DataAcqStart.Freq - m_Start.Freq) > OverSweepLimit)
			{
				// Same tick count, here for the time spent before the allowed 80 MHz lead-in.
				// Starting 100 MHz early at 1e12 Hz/s gives 20 MHz / 1e12 = 200 ticks.
				SweepDelay = Math.Min(0x1000000u, (uint)Math.Abs((m_DataAcqStart.Freq - m_Start.Freq - OverSweepLimit)/ m_SweepRate / 100.0E-9));
				m_Start.Freq = m_DataAcqStart.Freq - OverSweepLimit; // 80MHz before that
			}
			// Only the lead-in converts the trimmed time into a delay. A trimmed stop just ends
			// the sweep sooner.
			if((m_Stop.Freq - m_DataAcqStop.Freq) > OverSweepLimit)
			{
                m_Stop.Freq = m_DataAcqStop.Freq + OverSweepLimit; // 80MHz beyond that
            }
		}

		protected virtual bool CalcRefSelect()
		{
			return true;
		}
	
		private void CalcParameters()
		{
			// Retrace and transition segments treat the whole start-to-stop span as the data
			// range.
			if(this.SegmentType == SegmentType.Retrace || this.SegmentType == SegmentType.Transition)
			{
			
				// This is Video BW and such.
				m_DataAcqStart = (LOFreqInfo)m_Start.Clone();
				m_DataAcqStop  = (LOFreqInfo)m_Stop.Clone();
			
				// Setup the sweep...
				if(m_Stop.Freq != m_Start.Freq)
				{
					m_SweepMode = LOSweepMode.Swept;
					m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate; 
					CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime); 
					m_NFStep = 0.0;
					// Unequal retrace or transition endpoints that still yield a zero increment
					// are rejected here. The data path instead only marks the resolution as NA.
					if(m_NFIncrement == 0)
						throw new Exception("Invalid Resolution");
				}
				else
				{
					// They really want zero span.
					m_SweepMode = LOSweepMode.ZeroSpan;
					CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime); 
					m_NFStep = 0.0;
				}
			}
			
			else 
			{
				if(m_DataAcqStart.Freq != m_DataAcqStop.Freq)
				{
					m_SweepMode = LOSweepMode.Swept;
					CalcNFIncrement(m_DataAcqStart.FracNFreq, m_DataAcqStop.FracNFreq, m_DataAcqSweepTime); 
					
					//normal operation.
					m_ResolutionStatus = ResolutionStatus.OK;
					if(m_NFIncrement == 0)
						m_ResolutionStatus = ResolutionStatus.NA;
					
					if(m_SweepMode == LOSweepMode.Swept)
					{
						// These really don't have 0 length of time.
						m_SweepRate = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;
						// Example: data range 1.0 to 1.1 GHz in 10 ms gives 1e10 Hz/s. The 20 us
						// pre-sweep then moves the start down by 200 kHz.
						m_Start.Freq = m_DataAcqStart.Freq - m_SweepRate * PreSweepTime;
						m_Stop.Freq = m_DataAcqStop.Freq + m_SweepRate * (PostSweepTime + this.ExtendSweepTime);
						
						// m_TGStart is taken before ClampOverSweep and m_TGStop after it, so only
						// the stop side of the TG span reflects the clamp.
						m_TGStart = m_Start.Freq; 
			
						// Now adjust for overswept in Synergy
						ClampOverSweep();
						m_TGStop = m_Stop.Freq; 			
						m_TGSweepTime = Math.Abs(m_TGStop - m_TGStart) / m_SweepRate;
						
						// Recomputed after the clamp, so the sweep time covers the clamped start
						// and stop.
						m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
						CalculateGateParameters();
					}
				}
				else
				{
					// All zero span.
					m_SweepMode = LOSweepMode.ZeroSpan; 
					m_Start.Freq = m_DataAcqStart.Freq;
					m_Stop.Freq = m_DataAcqStop.Freq;
					// Start equals stop here, so any nonzero rate makes SweepTime 0. The value
					// only keeps the division defined.
					m_SweepRate = 500E9;	// Synergy doesn't use.
					m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
					CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime); 
					m_StepRateCount = 4;

					// Tune is added only when the data acquisition time is exactly zero.
					if(m_DataAcqSweepTime == 0.0)
						m_SweepMode |= LOSweepMode.Tune;

					m_TGStart = m_Start.Freq; 
					m_TGStop = m_Stop.Freq; 			
					m_TGSweepTime = m_SweepTime;
				}
			}
			
			// Figure out if we get the extra tuning overhead.
			AdjustPostSweepDelay();

			CalcActualSweepTime();
	}
		#endregion

	}
}
