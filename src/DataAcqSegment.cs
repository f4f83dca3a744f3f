using System;
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS
{   
    /// <summary>
    /// Computes sweep, trigger-gate and FracN stepping settings for one segment of a double-VCO LO
    /// with a fixed reference frequency.
    /// </summary>
    public class DoubleVCOLiteSynthLODataAcqSegment : LODataAcqSegment, ICloneable
    {
        #region public methods
        private const double DoubleVCORefFreq = 100.0e6;
        private const double MinStartFreq = -100.0e6;          // Min Freq can go below 0 in zero span
        private const double OverSweepLimit = 80.0e6;          // Max Freq that Stop Frequency can go above base VCO operating range

        protected bool m_IntTGState;

        public DoubleVCOLiteSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
            : base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
        {
            if (loMode == LOMode.Swept)
            {
                // The pre-sweep time depends on the mode; other modes keep the base value.
                PreSweepTime = 20.0e-6;
            }
            else if (loMode == LOMode.ZeroSpan)
            {
                PreSweepTime = 400.0e-6;
            }

            PLLMode = PLLMode.XOR;

            // Each frequency object is bound to this segment so it can read segment settings such
            // as the reference.
            m_DataAcqStart = new DoubleVCOLiteSynthLOFreqInfo(this);
            m_DataAcqStop = new DoubleVCOLiteSynthLOFreqInfo(this);
            m_Start = new DoubleVCOLiteSynthLOFreqInfo(this);
            m_Stop = new DoubleVCOLiteSynthLOFreqInfo(this);
        }

        /// <summary>
        /// overridden because this segment uses a non-standard Ref Freq
        /// </summary>
        public override double RefFreq
        {
            get
            {
                // Fixed at 100 MHz, which all FracN normalizations in this class divide by.
                return DoubleVCORefFreq;
            }
        }

        /// <summary>
        /// overriden because this LO does not support choosing the ref freq
        /// </summary>
        public override int RefSelect
        {
            // Ignores the value, so the reference cannot be changed.
            set
            {
            }
        }

        /// <summary>
        /// overiden because the SLO switch point is lower for this LO
        /// </summary>
        public override double ShortGateLengthSwitchPoint
        {
            get
            {
                return 0.1e-6;
            }
        }




        /// <summary>
        /// allows driver to get/set the state of the internal gate.  If internal gate is used,
        /// the external gate signal will be passed through an 'OR' with this internal gate so that
        /// the enternal gate signal can be overridden
        /// </summary>
        public bool IntTGState
        {
            get { return m_IntTGState; }
            set { m_IntTGState = value; }
        }

        public override void Apply()
        {
            // Recalculates every setting from the current start/stop, sweep time and gate state.
            CalcParameters();
        }

        #endregion

        #region internal or protected methods
        protected override void CalculateGateParameters()
        {
            // Calulate for stepper based gating method
            m_GateBackupNFStep = 0.0;
            // Only swept-method stepped gating gets a backup step; every other case leaves it at
            // zero.
            if (GateMethod.Sweep == GateMethod && GateType.Stepped == GateType)
            {
                // calculate an appropriate Backup NF Step Value for the frac N.  this is used by the driver
                //  at the end of every zero-span sweep when it backs up the fracN based on the gating mode.
                //  When stepper gating, whatever value we give it will be internally reduced by the number of
                //  integer N steps for that zero span sweep.  We're clearing the NFIncrements list before we apply this,
                //  so it should be the first entry in the NfIncrements List.        
                double sweepRate = (m_Start.FracNFreq - m_Stop.FracNFreq) / SweepTime;
                double gateBackupNFStepT = sweepRate * GatedBackupTime;
                gateBackupNFStepT = gateBackupNFStepT + ((m_Start.FracNFreq - m_Stop.FracNFreq) / SweepTime / RefFreq);
                m_GateBackupNFStep = gateBackupNFStepT / RefFreq;

                // calculate new StepStrobeCount based on the Gate Length
                StepStrobeCount = 1; // Always have to be sweeping in zero span to force the reset on the counter
                // The strobe count is always 1 so the counter resets in zero span.
                int totalSteps;
                if (TGState == false)
                {
                    // Worked example: a 1 ms sweep with a 10 us quantized gate gives 100 steps.
                    totalSteps = (int)Math.Round(m_DataAcqSweepTime / GateLengthQuantizedSecs);
                }
                else
                {
                    // With the trigger gate on, one step per bucket.
                    totalSteps = NBuckets;
                }

                // just like the NFIncrement resolution, this could cause errors if the total steps to be taken are not able to
                //  go evenly into the Frac N change over this sweep.  in that case, the strobe count will be wrong - we're attempting
                //  to cover this case but it'll be pretty unusual.
                if (totalSteps > 1)
                {
                    // this is calculating the Frac N increment size after the 2 ref divisor because the steps dont really
                    //  have to be the same size going through the divider.  just count the steps in the divider.
                    double nFreqStepSize = m_DataAcqStop.FracNFreq - m_DataAcqStart.FracNFreq;
                    // N steps span N-1 intervals; the "totalSteps > 1" guard keeps this divisor
                    // nonzero. For example, 100 steps give 99 intervals, each a fraction of the
                    // reference.
                    double fSet = nFreqStepSize / ((totalSteps - 1) * RefFreq);

                    if (TGState)
                    {
                        // Clearing the list first makes the backup step the first entry the driver
                        // sees.
                        ClearNFIncrements();
                        m_NFStep = 0;
                        // With the trigger gate on, the per-interval step replaces the rate-based
                        // backup step computed above.
                        m_GateBackupNFStep = fSet;
                    }
                }
            }
        }

        protected virtual void ClampOverSweep()
        {
        }

        protected virtual bool CalcRefSelect()
        {
            return true;
        }

        #endregion

        private void CalcParameters()
        {
            if (SegmentType == SegmentType.Retrace || SegmentType == SegmentType.Transition)
            {
                // Bracketed sweep
                m_DataAcqStart = (LOFreqInfo)m_Start.Clone();
                m_DataAcqStop = (LOFreqInfo)m_Stop.Clone();
                if (m_Stop.LOFreq != m_Start.LOFreq)
                {
                    // Calculate control parameters for swept mode
                    m_SweepMode = LOSweepMode.Swept;
                    // Bracketed segments reuse the rate from the last data-acquisition calculation
                    // instead of deriving a new one.
                    m_SweepTime = Math.Abs(m_Stop.LOFreq - m_Start.LOFreq) / m_SweepRate;
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    m_NFStep = 0;
                    if (m_NFIncrement == 0.0M)
                    {
                        throw new Exception("Invalid Resolution");
                    }
                }
                else
                {
                    // Calculate control parameters for zero span mode
                    m_SweepMode = LOSweepMode.ZeroSpan;
                    // Zero span keeps the sweep time already held by the segment.
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    m_NFStep = 0;
                }
            }

            else if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
            {
                // Calculate control parameters for swept mode
                m_SweepMode = LOSweepMode.Swept;

                CalcNFIncrement(m_DataAcqStart.FracNFreq, m_DataAcqStop.FracNFreq, m_DataAcqSweepTime);

                m_ResolutionStatus = ResolutionStatus.OK;
                // A zero increment marks the resolution as unavailable but still computes the
                // sweep.
                if (m_NFIncrement == 0.0M)
                {
                    m_ResolutionStatus = ResolutionStatus.NA;
                }


                if (m_SweepMode == LOSweepMode.Swept)
                {
                    m_SweepRate = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;

                    // calculate and offset the start and stop frequencies by the required amount
                    m_Start.Freq = m_DataAcqStart.Freq - m_SweepRate * PreSweepTime;
                    // Stop is extended the same way, so the full sweep covers pre-sweep,
                    // post-sweep and extend time at one rate.
                    m_Stop.Freq = m_DataAcqStop.Freq + m_SweepRate * (PostSweepTime + ExtendSweepTime);

                    // The gate is set up from the offset start/stop above, and the gate time uses
                    // the gate span at the same rate.
                    SetupTG(Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate, true);
                    m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
                    // Must run last: it reads the final Start/Stop FracN values and SweepTime set
                    // just above.
                    CalculateGateParameters();
                }
            }
            else
            {
                // Calculate control parameters for zero span mode
                m_SweepMode = LOSweepMode.ZeroSpan;
                m_Start.Freq = m_DataAcqStart.Freq;
                m_Stop.Freq = m_DataAcqStop.Freq;
                // With start equal to stop this rate gives a sweep time of zero; the huge value
                // only keeps the division below defined.
                m_SweepRate = 500.0e9;      // 500MHz/nSec
                m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
                CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                m_StepRateCount = 4;

                // DPRes with no offset takes this path and needs to retune.
                if (m_DataAcqSweepTime == 0.0)
                {
                    // Zero data-acquisition time means the LO must retune, so Tune is OR-ed onto
                    // the zero-span mode rather than replacing it.
                    m_SweepMode |= LOSweepMode.Tune;
                }

                SetupTG(m_SweepTime, false);
            }

            // Both steps run after every branch, so they see the final sweep time and mode.
            AdjustPostSweepDelay();
            CalcActualSweepTime();
        }

        protected virtual void SetupTG(double sweepTime, bool doClamping)
        {
            m_TGStart = m_Start.Freq;
            if (doClamping)
            {
                // Clamping runs after the gate start is captured and before the stop, so only the
                // gate stop can see a clamped value; here it does nothing.
                ClampOverSweep();
            }
            m_TGStop = m_Stop.Freq;
            m_TGSweepTime = sweepTime;
        }
    }

    public class DoubleVCOSynthLODataAcqSegment : DoubleVCOLiteSynthLODataAcqSegment, ICloneable
    {

        #region Protected data and properties
        protected bool m_LOFreqOffset;
        #endregion

        public DoubleVCOSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode, bool LoFreqOffset)
            : base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
        {
            LOFreqOffset = LoFreqOffset;
            PLLMode = PLLMode.XOR;

            // Replaces the objects made by the base constructor with this LO's own frequency type.
            m_DataAcqStart = new DoubleVCOSynthLOFreqInfo(this);
            m_DataAcqStop = new DoubleVCOSynthLOFreqInfo(this);
            m_Start = new DoubleVCOSynthLOFreqInfo(this);
            m_Stop = new DoubleVCOSynthLOFreqInfo(this);
        }

        public bool LOFreqOffset
        {
            get { return m_LOFreqOffset; }
            set { m_LOFreqOffset = value; }
        }

        /// <summary>
        /// Overridden to leave the trigger-gate start, stop and time unchanged, since stepped
        /// gating is used instead.
        /// </summary>
        protected override void SetupTG(double sweepTime, bool doClamping)
        {
            // Because we can't do a swept gate method in A4995 SA firmware, we must use stepped gating
            //  and don't need to do any clamping here 
        }
    }
}
