/*
 * Computes the sweep plan for a YTO-synthesizer LO segment. It turns requested data-acquisition
 * start and stop frequencies and a sweep time into sweep endpoints, rate, mode and N-factor
 * increment and compensation values. Apply repeats this work, lowering the sweep rate by a factor
 * of 0.9 on each pass, until no lock-time, increment or compensation error remains. Single-loop
 * modes use a linear increment from CalcNFIncrement. Dual-loop modes first search for an offset
 * frequency and reference divider, then fit an increment plus a quadratic compensation, with
 * AlternateDualLoopIncrement as the fallback fit.
 */
using System;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
	public class YTOSynthLODataAcqSegment : LODataAcqSegment, ICloneable
	{
		/// <summary>
		/// Starts in single-loop form with divider 2 and a step rate count of 1. All four
		/// frequency-info objects are bound to this segment, and spur data stays null until a
		/// dual-loop search sets it.
		/// </summary>
		public YTOSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, LOMode loMode)
			: base(nBuckets, ifFreq, loHarmonic, 1, loMode)
		{
			FastLockEnable = true;
			DitherResetEnable = false;

			m_StepRateCount = 1;
			RefSelect = (int)RefDivide.SingleLoopDivide;
			
			PreSweepTime = YTOSynthesizer.GetPreSweepTime(loMode);

			m_DataAcqStart = new YTOSynthLOFreqInfo(this);
			m_DataAcqStop = new YTOSynthLOFreqInfo(this);
			m_Start = new YTOSynthLOFreqInfo(this);
			m_Stop = new YTOSynthLOFreqInfo(this);

			m_SpurData = null;
		}

		#region IYTOSynthLODataAcqSegment Members

		/// <summary>
		/// Each pass recomputes endpoints from the current rates, and each retry only lowers rates,
		/// so the loop ends once AdjustSweepParameters has slowed the sweep enough for every error
		/// check to pass.
		/// </summary>
		public override void Apply()
		{
			// Working copy of the maximum rate; retries lower it, and it is written back to
			// MaximumSweepRate only after the loop.
			m_ApplyMaxSweepRate = MaximumSweepRate;

			bool LockTimeIssue;
			do
			{
				LockTimeIssue = false;
				// compute start/stop values and sweep control parameters
				if (SegmentType == SegmentType.Acquisition)
				{
					
					if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
					{
						// The rate is signed, so a downward sweep extends the start upward and the
						// stop downward. Example: 1 GHz to 2 GHz over 0.1 s gives 1e10 Hz/s; a 1
						// ms pre-sweep moves the start to 0.99 GHz.
						double sweepRate = (m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;
						
						m_SweepMode = LOSweepMode.Swept;
						m_Start.Freq = m_DataAcqStart.Freq - sweepRate * PreSweepTime;
						// Flags a pass where extending the start pushes it across the
						// synthesizer's LO limit while the data-acquisition start lies inside it;
						// the retry lowers the rate so the extension shrinks.
						if (((YTOSynthesizer.MinLOFreq > m_Start.LOFreq) && (YTOSynthesizer.MinLOFreq < m_DataAcqStart.LOFreq))
							|| ((YTOSynthesizer.MaxLOFreq < m_Start.LOFreq) && (YTOSynthesizer.MaxLOFreq > m_DataAcqStart.LOFreq)))
						{
							LockTimeIssue = true;
						}

						m_Stop.Freq = m_DataAcqStop.Freq + sweepRate * (PostSweepTime + ExtendSweepTime + RetraceDelay);
						if (((YTOSynthesizer.MaxLOFreq < m_Stop.LOFreq) && (YTOSynthesizer.MaxLOFreq > m_DataAcqStop.LOFreq))
							|| ((YTOSynthesizer.MinLOFreq > m_Stop.LOFreq) && (YTOSynthesizer.MinLOFreq < m_DataAcqStop.LOFreq)))
						{
							LockTimeIssue = true;
						}

						m_SweepRate = Math.Abs(sweepRate);
						// Numerator and rate share a sign, so the total time, extensions included,
						// comes out positive.
						m_SweepTime = (m_Stop.Freq - m_Start.Freq) / sweepRate;

						if (LOSweepMode.Swept == m_SweepMode)
						{
							m_ResolutionStatus = ResolutionStatus.OK;
							m_NFStep = 0;
						}
						else if (LOSweepMode.Stepped == m_SweepMode)
						{
							m_ResolutionStatus = ResolutionStatus.Stepped;
							CalcStepParameters();
						}
					}
					else		// start == stop
					{
						m_ResolutionStatus = ResolutionStatus.NA;
						ApplyDelayCompensation = false;
						m_Start.Freq = m_DataAcqStart.Freq;
						m_NFStep = 0;
						// A zero requested time means a tune-only segment; the two mode flags are
						// combined bitwise.
						if (m_DataAcqSweepTime == 0)
						{
							m_SweepMode = LOSweepMode.ZeroSpan | LOSweepMode.Tune;
						}
						else
						{
							m_SweepMode = LOSweepMode.ZeroSpan;
							m_SweepTime = m_DataAcqSweepTime;
						}
						// Even with equal requested endpoints, the stop moves away from the start
						// by rate times time at half the maximum rate, so the N-factor endpoints
						// used below differ.
						m_SweepRate = m_ApplyMaxSweepRate / 2;
						m_Stop.Freq = m_Start.Freq + m_SweepRate * m_SweepTime;
					}
				}
				else if ((SegmentType == SegmentType.Transition) || (SegmentType == SegmentType.Retrace))
				{
					// Transition and retrace segments take m_Start, m_Stop and m_SweepRate as
					// already set and copy the endpoints into the data-acquisition slots;
					// m_SweepRate must be nonzero here.
					m_DataAcqStart = (HADS.LOFreqInfo)m_Start.Clone();
					m_DataAcqStop = (HADS.LOFreqInfo)m_Stop.Clone();
					if (m_Stop.Freq != m_Start.Freq)
					{
						m_SweepMode = LOSweepMode.Swept;
						// The absolute span keeps the time positive for either sweep direction.
						m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
						m_NFStep = 0;
					}
					else	// start == stop
					{
						ApplyDelayCompensation = false;
						if (m_DataAcqSweepTime != 0)
						{
							m_SweepTime = m_DataAcqSweepTime;
						}
						m_SweepMode = LOSweepMode.ZeroSpan;
						m_Stop.Freq = m_Start.Freq + m_SweepRate * m_SweepTime;
						m_NFStep = 0;
					}
				}
				else
				{
					throw new Exception("YTOSynthLODataAcqSegment::Apply(): Unsupported SegmentType");
				}

				// compute N-factor increments
				if (Synthesizer.DualLoop(LOMode))
				{
					ApplyDelayCompensation = false;
					ApplyDualLoopParameters();
				}
				else		// single loop
				{
					RefSelect = (int)RefDivide.SingleLoopDivide;
					CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);

					if (SegmentType == SegmentType.Acquisition)
					{
						if ((m_SweepMode == LOSweepMode.Swept) || (m_SweepMode == LOSweepMode.Stepped))
						{
							CalculateGateParameters();
						}
					}
				}

				// tweak the sweep control parameters as necessary
				if (LockTimeIssue || (m_IncrementError != 0) || (m_CompensationError != 0))
				{
					// Lowers rates for the next pass; without it the loop would repeat the same
					// values.
					AdjustSweepParameters();
				}
			} while (LockTimeIssue || (m_IncrementError != 0) || (m_CompensationError != 0));

			MaximumSweepRate = m_ApplyMaxSweepRate;
			// Runs after the loop so it sees the final endpoints, mode and quantized increment.
			AdjustPostSweepDelay();
			CalcActualSweepTime();
		}

		public override double ShortGateLengthSwitchPoint
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns the unquantized high-resolution value, not the quantized magnitude.
		/// </summary>
		public override decimal NFIncrement
		{
			get
			{
				return m_HiResNFIncrement;
			}
		}

		public decimal HiResNFIncrement
		{
			get
			{
				return m_HiResNFIncrement;
			}
		}

		public decimal HiResNFCompensation
		{
			get
			{
				return m_HiResNFCompensation;
			}
		}

		/// <summary>
		/// 1e8 Hz divided by the selected divider: 50 MHz for 2, about 33.33 MHz for 3, about 16.67
		/// MHz for 6. A non-positive selection is reset to 2 first so the division is valid.
		/// </summary>
		public override double RefFreq
		{
			get
			{
				if (RefSelect <= 0)
				{
					RefSelect = (int)RefDivide.SingleLoopDivide;
				}
				return (ReferenceInputFreq / RefSelect);
			}
		}

		/// <summary>
		/// Only the three RefDivide values are kept; any other value falls back to the single-loop
		/// divider 2.
		/// </summary>
		public override int RefSelect
		{
			set
			{
				switch (value)
				{
					case (int)RefDivide.SingleLoopDivide:
					case (int)RefDivide.DualLoopDividePrimary:
					case (int)RefDivide.DualLoopDivideSecondary:
						m_RefSelect = value;
						break;
					default:
						m_RefSelect = (int)RefDivide.SingleLoopDivide;
						break;
				}
			}
		}

		/// <summary>
		/// Sets the sweep time directly, with no recalculation of endpoints or increments.
		/// </summary>
		public void SetSweepTime(double value)
		{
			m_SweepTime = value;
		}
		#endregion

		#region IYTOSynthLODataAcqSegment Members

		public decimal DualLoopNFStartFreq
		{
			get
			{
				return m_DualLoopNFStartFreq;
			}
		}

		public decimal DualLoopNFStopFreq
		{
			get
			{
				return m_DualLoopNFStopFreq;
			}
		}

		public double OffsetFreq
		{
			get
			{
				return (double)m_OffsetFreq;
			}
		}

		/// <summary>
		/// Offsets below 4.5 GHz are halved, others quartered: 4 GHz gives 2 GHz, and 6 GHz gives
		/// 1.5 GHz.
		/// </summary>
		public double OffsetLoopVCOFreq
		{
			get
			{
				if ((double)m_OffsetFreq < OffsetFreqBreakPoint)
				{
					return (double)m_OffsetFreq / 2;
				}
				return (double)m_OffsetFreq / 4;
			}
		}

		public int CombHarmonic
		{
			get
			{
				return m_CombHarmonic;
			}
		}

		public LOSpurCtrl SpurData
		{
			get
			{
				return m_SpurData;
			}
		}

		public bool MLIFeffectivelyCardinal
		{
			get
			{
				return m_MLIFeffectivelyCardinal;
			}
		}
		#endregion

		/// <summary>
		/// Midpoint of the two dual-loop reference frequencies: (33.33 MHz + 16.67 MHz) / 2 = 25
		/// MHz.
		/// </summary>
		public static double DualLoopRefFreqBreakPoint
		{
			get
			{
				return (ReferenceInputFreq / RefDivide.DualLoopDividePrimary + ReferenceInputFreq / RefDivide.DualLoopDivideSecondary) / 2;
			}
		}

		public static double SingleLoopRefFreq
		{
			get
			{
				return ReferenceInputFreq / RefDivide.SingleLoopDivide;
			}
		}

		/// <summary>
		/// Increment = (stop − start FracN) / (sweepTime × RefFreq²), in decimal. Example: a
		/// difference of 5e6 over 0.01 s at 50 MHz gives 5e6 / (0.01 × 2.5e15) = 2e-4. A zero time
		/// or RefFreq throws, and the exception is wrapped.
		/// </summary>
		protected override void CalcNFIncrement(double StartFracNFreq, double StopFracNFreq, double sweepTime)
		{
			try
			{
				m_HiResNFIncrement = (decimal)StopFracNFreq - (decimal)StartFracNFreq;
				m_HiResNFIncrement /= (decimal)sweepTime * (decimal)RefFreq;
				m_HiResNFIncrement /= (decimal)RefFreq;

				// The linear single-loop fit has no quadratic term, so compensation and its error
				// are cleared.
				m_HiResNFCompensation = 0;
				m_CompensationError = 0;

				m_AbsActualNFIncrement = QuantizeNFIncrement(m_HiResNFIncrement);
			}
			catch (Exception ex)
			{
				throw new Exception("YTOSynthLODataAcqSegment::CalcNFIncrement()", ex);
			}
		}

		/// <summary>
		/// Inverts the increment formula using the quantized increment, so the time reflects
		/// quantization. Tune is tested before ZeroSpan, so ZeroSpan|Tune takes m_SweepTime.
		/// </summary>
		protected override void CalcActualSweepTime()
		{
			double deltaFracNF = Stop.FracNFreq - Start.FracNFreq;

			if (m_SweepMode == LOSweepMode.Swept)
			{
				if (Synthesizer.DualLoop(LOMode))
				{
					m_ActualSweepTime = m_SweepTime;
				}
				else		// single loop
				{
					if (m_AbsActualNFIncrement > 0)
					{
						m_ActualSweepTime = (double)((decimal)Math.Abs(deltaFracNF) / (m_AbsActualNFIncrement * (decimal)RefFreq * (decimal)RefFreq));
					}
					else
					{
						m_ActualSweepTime = 0;
					}
				}
			}
			else if (m_SweepMode == LOSweepMode.Stepped)
			{
				NFflt64 localStep = new NFflt64(NFStep);
				double localBits = localStep.getBits() / NFflt64.TwoRaisedTo48;
				m_ActualSweepTime = Math.Abs(
											 (SweepTime * deltaFracNF)
											 / (localBits * StepCount * RefFreq)
											);
			}
			else if ((m_SweepMode & LOSweepMode.Tune) != 0)
			{
				m_ActualSweepTime = m_SweepTime;
			}
			else if ((m_SweepMode & LOSweepMode.ZeroSpan) != 0)
			{
				m_ActualSweepTime = m_DataAcqSweepTime;
			}
			else
			{
				throw new Exception("YTOSynthLODataAcqSegment::CalcActualSweepTime(): Unsupported SegmentType");
			}
		}

		/// <summary>
		/// Any call throws.
		/// </summary>
		protected override void ClearNFIncrements()
		{
			throw new Exception("YTOSynthLODataAcqSegment::ClearNFIncrements(): Logic error");
		}

		/// <summary>
		/// Keeps the caller's step as a backup and rebuilds a half-rate span from the
		/// data-acquisition start before recomputing the linear increment.
		/// </summary>
		protected override void SetupShortGate(double nfStep)
		{
			m_NFStep = 0;
			m_GateBackupNFStep = nfStep;
			ApplyDelayCompensation = false;
			m_Start.Freq = m_DataAcqStart.Freq;
			m_SweepRate = m_ApplyMaxSweepRate / 2;
			m_Stop.Freq = m_Start.Freq + m_SweepRate * m_SweepTime;
			CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
		}

		protected override double IncrementResolutionLimit
		{
			get
			{
				return 0;
			}
		}

		// YTO Local Oscillator interface specific functions

		private void ApplyDualLoopParameters()
		{
			// Order matters: the offset search also sets RefSelect and spur data, and the
			// increment math reads m_OffsetFreq through MLIFfreq.
			m_OffsetFreq = FindOptimalOffsetFreq();
			// Rounds to the nearest harmonic: an offset of 5.25 GHz gives 4.5 + 0.5 = 5, while
			// 5.22 GHz gives 4.7, truncated to 4.
			m_CombHarmonic = (int)((Math.Abs((double)m_OffsetFreq - 4.8E+9) / CombFreq) + .5);
			LoopControlBandWidth = CalcOffsetFreqBand();

			CalcDualLoopIncrement();
		}

		/// <summary>
		/// Fits increment and compensation so that 4.8e9/MLIF matches at the data-acquisition
		/// start, middle and stop, placed at step positions inside localN steps. Any exception,
		/// such as a zero divisor, falls back to AlternateDualLoopIncrement.
		/// </summary>
		private void CalcDualLoopIncrement()
		{
			try
			{
				decimal startMLIF = MLIFfreq(m_Start);
				decimal stopMLIF = MLIFfreq(m_Stop);

				decimal dataAcqStartMLIF = MLIFfreq(m_DataAcqStart);
				decimal dataAcqStopMLIF;

				// In zero span the data-acquisition stop equals the start; using m_Stop keeps
				// startFracN and stopFracN apart, avoiding a zero denominator.
				if ((m_SweepMode & LOSweepMode.ZeroSpan) != 0)
				{
					dataAcqStopMLIF = MLIFfreq(m_Stop);
				}
				else
				{
					dataAcqStopMLIF = MLIFfreq(m_DataAcqStop);
				}

				decimal midBandMLIF = (dataAcqStartMLIF + dataAcqStopMLIF) / 2;

				// Rounded up: with a step clock of 1e6 Hz, 0.01 s gives 10000 steps.
				decimal localN = Math.Ceiling((decimal)m_SweepTime * (decimal)YTOSynthesizer.OffsetLoopStepClock);
				decimal startFracN = localN * (dataAcqStartMLIF - startMLIF) / (stopMLIF - startMLIF);
				decimal stopFracN = localN * (dataAcqStopMLIF - startMLIF) / (stopMLIF - startMLIF);
				decimal midFracN = ((startFracN + stopFracN) / 2);
				try
				{
					// The first form scales by 1/stopFracN. A zero stopFracN throws, and the
					// second form, without that factor, is tried.
					decimal inverseMidFracN = 1 / stopFracN;
					m_HiResNFCompensation = inverseMidFracN * 9.6E+9M
						* (((startFracN - midFracN) / midBandMLIF) - ((startFracN - midFracN) / dataAcqStopMLIF)
							- ((midFracN - stopFracN) / dataAcqStartMLIF) + ((midFracN - stopFracN) / midBandMLIF))
						/ ((startFracN - midFracN) * ((inverseMidFracN * midFracN) + (inverseMidFracN * midFracN * midFracN) - 1 - stopFracN)
						   - ((midFracN - stopFracN) * ((inverseMidFracN * startFracN) + (inverseMidFracN * startFracN * startFracN) - (inverseMidFracN * midFracN) - (inverseMidFracN * midFracN * midFracN))));
				}
				catch
				{
					try
					{
						m_HiResNFCompensation = 9.6E+9M
							* (((startFracN - midFracN) / midBandMLIF) - ((startFracN - midFracN) / dataAcqStopMLIF)
								- ((midFracN - stopFracN) / dataAcqStartMLIF) + ((midFracN - stopFracN) / midBandMLIF))
							/ ((startFracN - midFracN) * (midFracN + midFracN * midFracN - stopFracN - stopFracN * stopFracN)
							   - ((midFracN - stopFracN) * (startFracN + startFracN * startFracN - midFracN - midFracN * midFracN)));
					}
					catch
					{
						AlternateDualLoopIncrement();
						return;
					}
				}

				try
				{
					m_HiResNFIncrement = (4.8E+9M / (startFracN - midFracN))
						* ((1 / dataAcqStartMLIF) - (1 / midBandMLIF))
						- (m_HiResNFCompensation * ((startFracN + startFracN * startFracN - midFracN - midFracN * midFracN) / (2 * (startFracN - midFracN))));

					// The start N value is the target at startFracN minus the linear and
					// triangular sums accumulated over those steps.
					m_DualLoopNFStartFreq = (4.8E+9M / dataAcqStartMLIF) - (m_HiResNFIncrement * startFracN) - ((m_HiResNFCompensation * (startFracN + (startFracN * startFracN))) / 2);
					m_DualLoopNFStopFreq = 4.8E+9M / stopMLIF;
				}
				catch
				{
					AlternateDualLoopIncrement();
					return;
				}

				m_AbsActualNFIncrement = QuantizeNFIncrement(m_HiResNFIncrement);
				QuantizeNFCompensation();
			}
			catch
			{
				AlternateDualLoopIncrement();
			}
		}

		/// <summary>
		/// Fits through the full sweep start, middle and stop. Example: MLIFs of 1 and 2 GHz give N
		/// values 4.8, 3.2 and 2.4; with n = 100, compensation = (2.4 + 4.8 − 6.4) × 4 / 10000 =
		/// 3.2e-4, and increment = −0.032 − 1.6e-4 × 51 = −0.04016.
		/// </summary>
		private void AlternateDualLoopIncrement()
		{
			try
			{
				decimal startMLIF = MLIFfreq(m_Start);
				decimal stopMLIF = MLIFfreq(m_Stop);
				decimal midBandMLIF = ((startMLIF + stopMLIF) / 2);
				decimal n = Math.Ceiling((decimal)m_SweepTime * (decimal)YTOSynthesizer.OffsetLoopStepClock);
				m_HiResNFCompensation = ((((4.8E+9M / stopMLIF) + (4.8E+9M / startMLIF)) - (9.6E+9M / midBandMLIF)) * 4) / (n * n);

				m_HiResNFIncrement = (
									  ((4.8E+9M / midBandMLIF) - (4.8E+9M / startMLIF)) * 2
									  / n
									 ) - (
									  (
									   (m_HiResNFCompensation / 2) * ((n / 2M) + 1)
									  )
									 );
				m_DualLoopNFStartFreq = 4.8E+9M / startMLIF;
				m_DualLoopNFStopFreq = 4.8E+9M / stopMLIF;
				m_AbsActualNFIncrement = QuantizeNFIncrement(m_HiResNFIncrement);
				QuantizeNFCompensation();
			}
			catch (Exception ex)
			{
				throw new Exception("YTOSynthLODataAcqSegment::AlternateDualLoopIncrement()", ex);
			}
		}

		/// <summary>
		/// Scales compensation by NFInfo.TwoRaisedTo80D, rounding half away from zero, and requires
		/// it to fit in −2^54 to 2^54−1. Out-of-range values set m_CompensationError, which makes
		/// Apply retry.
		/// </summary>
		private void QuantizeNFCompensation()
		{
			m_CompensationError = 0;
			long nFCompensationTemp;

			if (0 > m_HiResNFCompensation)
			{
				decimal temp = (m_HiResNFCompensation * NFInfo.TwoRaisedTo80D) - 0.5M;
				try
				{
					nFCompensationTemp = (long)temp;
				}
				catch (OverflowException)
				{
					// A positive marker on overflow fails the negative-range test below.
					nFCompensationTemp = 1;
				}

				if (
					(-18014398509481984L > nFCompensationTemp)
					||
					(0 <= nFCompensationTemp)
				   )
				{
					Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
														"Compensation error.  YTOSynthLODataAcqSegment::QuantizeNFCompensation()");
					m_CompensationError = -18014398509481984L;
				}

			}
			else if (0 < m_HiResNFCompensation)
			{
				decimal temp = (m_HiResNFCompensation * NFInfo.TwoRaisedTo80D) + 0.5M;
				try
				{
					nFCompensationTemp = (long)temp;
				}
				catch (OverflowException)
				{
					nFCompensationTemp = -1;
				}

				if (
					(18014398509481983L < nFCompensationTemp)
					||
					(0 > nFCompensationTemp)
				   )
				{
					Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
														"Compensation error.  YTOSynthLODataAcqSegment::QuantizeNFCompensation()");
					m_CompensationError = 18014398509481983L;
				}
			}
		}

		private enum ConstValues
		{
			MaxStepRateCount = 16777215,
			MinRetracePatchBkts = 100
		}

		/// <summary>
		/// The count starts at 5 and rises until the scaled step meets the base class resolution
		/// limit and StepCount is within the synthesizer maximum, or until it passes 2^24−1. It
		/// uses the base limit because this class reports 0.
		/// </summary>
		private void CalcStepParameters()
		{
			double stepScale = m_Stop.FracNFreq - m_Start.FracNFreq;
			m_StepRateCount = 4;
			double bits;
			do
			{
				m_StepRateCount += 1;
				m_NFStep = (m_StepRateCount * stepScale) / (m_SweepTime * RefFreq * RefFreq);
				bits = Math.Abs(m_NFStep) * NFflt64.TwoRaisedTo48;
				if (m_StepRateCount > (int)ConstValues.MaxStepRateCount)
				{
					break;
				}
			} while ((base.IncrementResolutionLimit > bits)
				||
				(StepCount > YTOSynthesizer.MaxStepCount));
		}

		/// <summary>
		/// Example: an offset of 6 GHz falls in band 2, and 4 GHz in band 0.
		/// </summary>
		private int CalcOffsetFreqBand()
		{
			double loFreq = (double)m_OffsetFreq;
			int band;
			if (OffsetFreqBreakPoint > loFreq)
			{
				band = 0;
			}
			else if (5.7E+9 > loFreq)
			{
				band = 1;
			}
			else if (7.1E+9 > loFreq)
			{
				band = 2;
			}
			else
			{
				band = 3;
			}

			return band;
		}

		/// <summary>
		/// Zero span collapses the stop onto the start. A swept acquisition lengthens its requested
		/// time so the next pass's rate is 0.9 of this one: 1e9 Hz at 1e11 Hz/s gives 1e9 / 9e10 ≈
		/// 0.0111 s.
		/// </summary>
		private void AdjustSweepParameters()
		{
			if ((SweepMode & LOSweepMode.ZeroSpan) != 0)
			{
				m_Stop.Freq = m_Start.Freq;
				if (SegmentType == SegmentType.Acquisition)
				{
					m_ApplyMaxSweepRate = m_ApplyMaxSweepRate * SweepRateReductionFactor;
				}
				else if ((SegmentType == SegmentType.Transition) || (SegmentType == SegmentType.Retrace))
				{
					m_SweepRate = m_SweepRate * SweepRateReductionFactor;
					if (m_ApplyMaxSweepRate > m_SweepRate)
					{
						m_ApplyMaxSweepRate = m_SweepRate;
					}
				}
				else
				{
					throw new Exception("YTOSynthLODataAcqSegment::AdjustSweepParameters(): Unsupported SegmentType");
				}
			}
			else
			{
				if (SegmentType == SegmentType.Acquisition)
				{
					m_DataAcqSweepTime = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq)
						/ (m_SweepRate * SweepRateReductionFactor);
					if (m_ApplyMaxSweepRate > m_SweepRate * SweepRateReductionFactor)
					{
						m_ApplyMaxSweepRate = m_SweepRate * SweepRateReductionFactor;
					}
				}
				else if ((SegmentType == SegmentType.Transition) || (SegmentType == SegmentType.Retrace))
				{
					m_SweepRate = m_SweepRate * SweepRateReductionFactor;
					if (m_ApplyMaxSweepRate > m_SweepRate)
					{
						m_ApplyMaxSweepRate = m_SweepRate;
					}
				}
				else
				{
					throw new Exception("YTOSynthLODataAcqSegment::AdjustSweepParameters(): Unsupported SegmentType");
				}
			}
		}

		/// <summary>
		/// Candidate offsets are multiples of 100 MHz, each shifted by ± RefFreq, and must place
		/// the whole MLIF band within [mlifMin, mlifMax]. Dividers 3 and 6 are tried, then both
		/// again with no-control spur limits; the fifth state throws.
		/// </summary>
		private decimal FindOptimalOffsetFreq()
		{
			double mlifMin = 0;
			double mlifMax = 0;

			double mlif = 0;
			decimal optimOffsetFreq = -1;
			// In zero span both ends use the start LO, so the half-span loFreqDelta is 0.
			var LOFreqToUse = ((SweepMode & LOSweepMode.ZeroSpan) != 0) ? m_Start.LOFreq : m_Stop.LOFreq;

			double loFreqBase = (m_Start.LOFreq + LOFreqToUse) / 2;
			double loFreqDelta = Math.Abs(LOFreqToUse - m_Start.LOFreq) / 2;

			var LOFreqToUseInner = ((SweepMode & LOSweepMode.ZeroSpan) != 0) ? m_DataAcqStart.LOFreq : m_Stop.LOFreq;

			if (SegmentType == SegmentType.Acquisition)
			{
				m_SpurData = YTOSynthesizer.GetMLIFLimits(m_DataAcqStart.LOFreq, LOFreqToUseInner, ref mlifMin, ref mlifMax);
			}
			else
			{
				m_SpurData = null;
				YTOSynthesizer.GetDefaultedMLIFLimits(ref mlifMin, ref mlifMax);
			}

			while (true)
			{
				if (optimOffsetFreq < 0)
				{
					int failSafeState;
					for (failSafeState = 0; (failSafeState < 5) && (optimOffsetFreq < 0); ++failSafeState)
					{
						int adjWithinLO;

						switch (failSafeState)
						{
							case 0:
								RefSelect = (int)RefDivide.DualLoopDividePrimary;
								break;
							case 1:
								RefSelect = (int)RefDivide.DualLoopDivideSecondary;
								break;
							case 2:
								m_SpurData = YTOSynthesizer.GetNoControlSpurData(ref mlifMin, ref mlifMax);
								RefSelect = (int)RefDivide.DualLoopDividePrimary;
								break;
							case 3:
								RefSelect = (int)RefDivide.DualLoopDivideSecondary;
								break;
							default:
								{
									RefSelect = (int)RefDivide.SingleLoopDivide;
									string msg = string.Format("Dual-Loop Setup Error: No Viable FOS.  LO Start = {0:E9}, LO Stop = {1:E9}",
							  								   m_Start.LOFreq,
															   m_Stop.LOFreq);
									throw new Exception(msg);
								}
						}

						// Example: a base of 10 GHz with mlifMax 2 GHz scans k from 80 to 120.
						for (adjWithinLO = (int)Math.Floor((loFreqBase - mlifMax) / ReferenceInputFreq); adjWithinLO <= Math.Ceiling((loFreqBase + mlifMax) / ReferenceInputFreq); ++adjWithinLO)
						{
							// +MLIF to optimize %Error
							optimOffsetFreq = (decimal)ReferenceInputFreq * adjWithinLO - (decimal)RefFreq;
							mlif = Math.Abs(loFreqBase - (double)optimOffsetFreq);
							if (mlif - loFreqDelta >= mlifMin && mlif + loFreqDelta <= mlifMax)
							{
								break;
							}

							// -MLIF to optimize o/p phase error
							optimOffsetFreq = (decimal)ReferenceInputFreq * adjWithinLO + (decimal)RefFreq;
							mlif = Math.Abs(loFreqBase - (double)optimOffsetFreq);
							if (mlif - loFreqDelta >= mlifMin && mlif + loFreqDelta <= mlifMax)
							{
								break;
							}
							optimOffsetFreq = -1;
						}
					}
				}

				// Spur checking applies only to an acquisition segment with no spur data yet.
				if (SegmentType != SegmentType.Acquisition || m_SpurData != null)
				{
					break;
				}

				m_SpurData = YTOSynthesizer.MLIFinSpurRange(mlif, Math.Abs(LOFreqToUseInner - m_DataAcqStart.LOFreq) / 2,
						ref mlifMin, ref mlifMax);
				if (m_SpurData == null)
				{
					break;
				}
				// MLIFinSpurRange returned spur data and narrowed the limits, so one more search
				// runs. The non-null spur data then ends the loop.
				optimOffsetFreq = -1;
			}

			if ((SweepMode & LOSweepMode.ZeroSpan) != 0)
			{
				// Outside zero span the previous cardinal flag is left as it was.
				m_MLIFeffectivelyCardinal = YTOSynthesizer.MLIFCardinalTest(mlif);
			}
			return optimOffsetFreq;
		}

		private decimal MLIFfreq(LOFreqInfo freqInfo)
		{
			return Math.Abs((decimal)freqInfo.LOFreq - m_OffsetFreq);
		}

		/// <summary>
		/// One bucket interval, used only when swept with more than 100 buckets. Example: 0.1 s
		/// over 1001 buckets gives 1e-4 s.
		/// </summary>
		private double RetraceDelay
		{
			get
			{
				double delay = 0;
				// Estimated retrace delay if ( ZeroSpan )
				if ((m_SweepMode & LOSweepMode.ZeroSpan) == 0
					&& (NBuckets > (int)ConstValues.MinRetracePatchBkts))
				{
					delay = m_DataAcqSweepTime / (NBuckets - 1);
				}
				return delay;
			}
		}

		public static class RefDivide
		{
			public const int SingleLoopDivide = 2;
			public const int DualLoopDividePrimary = 3;
			public const int DualLoopDivideSecondary = 6;
		}

		#region Private data members

		public const double CombFreq = 1e8;
		private const double ReferenceInputFreq = 1e8;
		private const double OffsetFreqBreakPoint = 4.5e9;
		private const double SweepRateReductionFactor = 0.9;

		private decimal m_DualLoopNFStartFreq;
		private decimal m_DualLoopNFStopFreq;
		private decimal m_HiResNFIncrement;
		private decimal m_HiResNFCompensation;
		/// <summary>
		/// Quantized increment magnitude; CalcActualSweepTime treats zero as no sweep.
		/// </summary>
		private decimal m_AbsActualNFIncrement;
		/// <summary>
		/// Nonzero after an out-of-range compensation, which keeps Apply looping.
		/// </summary>
		private Int64 m_CompensationError;
		private decimal m_OffsetFreq;
		private double m_ApplyMaxSweepRate;
		private int m_CombHarmonic;
		private bool m_MLIFeffectivelyCardinal;
		private LOSpurCtrl m_SpurData;

		#endregion
	}
}
