using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One segment of the VCO first LO: a single-loop VCO locked by the FracN to one of two
    /// references, swept, tuned or stepped under the gate. Apply works out the over-sweep around
    /// the data, the FracN increment and, under a stepped gate, the step per gate or bucket; an
    /// automatic reference and prescaler modulus follow the segment's frequency and LO band.
    /// </summary>
    public class VCOSynthLODataAcqSegment : LODataAcqSegment, ICloneable
    {
        /// <summary>References the FracN can run from: 50 MHz, or the 4.8 GHz clock divided by 100.</summary>
        public const double RefFreq0 = 50.0e6;
        public const double RefFreq1 = Synthesizer.SecondLOFreq / 100.0;

        private const double VCOPreSweepTime = 20.0e-6;
        private const double VCOLoadTime = 20.0e-6;

        protected int m_ModulusSelect;

        public VCOSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
            : base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
        {
            PreSweepTime = VCOPreSweepTime;
            LoadTimer = VCOLoadTime;
            Sync = HADS.Sync.IntSweep;
            PLLMode = PLLMode.XOR;
        }

        /// <summary>Prescaler modulus the FracN divides the VCO with.</summary>
        public int ModulusSelect
        {
            get { return m_ModulusSelect; }
            set { m_ModulusSelect = value; }
        }

        /// <summary>Whether Apply picks the modulus from the LO band or keeps the one set.</summary>
        public ConfigureModulusSelect ConfigureModulusSelect { get; set; }

        public override double RefFreq
        {
            get { return (1 == m_RefSelect) ? RefFreq1 : RefFreq0; }
        }

        public override int RefSelect
        {
            set { m_RefSelect = (1 == value) ? 1 : 0; }
        }

        public override void Apply()
        {
            // VCO bands 1 and 2 run through the higher modulus; the others and the divided-down
            // band 0 through the lower.
            if (ConfigureModulusSelect.Auto == ConfigureModulusSelect)
                m_ModulusSelect = (1 == LOBand || 2 == LOBand) ? 1 : 0;

            if (SegmentType == SegmentType.Retrace || SegmentType == SegmentType.Transition)
            {
                m_DataAcqStart = (LOFreqInfo)m_Start.Clone();
                m_DataAcqStop = (LOFreqInfo)m_Stop.Clone();
                if (m_Stop.Freq != m_Start.Freq)
                {
                    m_SweepMode = LOSweepMode.Swept;
                    m_SweepTime = Math.Abs(m_Stop.LOFreq - m_Start.LOFreq) / m_SweepRate;
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                    if (m_NFIncrement == 0.0M)
                        throw new Exception("Invalid Resolution");
                }
                else
                {
                    m_SweepMode = LOSweepMode.ZeroSpan;
                    CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                }
                m_NFStep = 0;
                m_GateBackupNFStep = 0;
            }
            else if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
            {
                if (ConfigureRefSelect.Auto == ConfigureRefSelect)
                    m_RefSelect = 0;

                m_SweepMode = LOSweepMode.Swept;
                m_SweepRate = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;
                double direction = Math.Sign(m_DataAcqStop.Freq - m_DataAcqStart.Freq);
                m_Start.Freq = m_DataAcqStart.Freq - direction * m_SweepRate * PreSweepTime;
                m_Stop.Freq = m_DataAcqStop.Freq + direction * m_SweepRate * (PostSweepTime + ExtendSweepTime);
                m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;

                CalcNFIncrement(m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime);
                m_ResolutionStatus = (m_NFIncrement == 0.0M) ? ResolutionStatus.NA : ResolutionStatus.OK;
                m_NFStep = 0;

                m_TGStart = m_Start.Freq;
                m_TGStop = m_Stop.Freq;
                m_TGSweepTime = m_SweepTime;

                CalculateGateParameters();
            }
            else
            {
                // A tuned LO picks the reference whose integer-N grid lies farther from the VCO,
                // which keeps the integer-boundary spur away from it.
                if (ConfigureRefSelect.Auto == ConfigureRefSelect)
                {
                    double vco = m_DataAcqStart.FracNFreq;
                    m_RefSelect = (GridDistance(vco, RefFreq1) > GridDistance(vco, RefFreq0)) ? 1 : 0;
                }

                m_SweepMode = LOSweepMode.ZeroSpan;
                m_ResolutionStatus = ResolutionStatus.NA;
                m_Start.Freq = m_DataAcqStart.Freq;
                m_Stop.Freq = m_DataAcqStop.Freq;
                m_SweepTime = m_DataAcqSweepTime;
                ClearNFIncrements();
                m_NFStep = 0;
                m_GateBackupNFStep = 0;
                m_StepRateCount = 4;

                // No time on the frequency: the LO only has to get there.
                if (m_DataAcqSweepTime == 0.0)
                    m_SweepMode |= LOSweepMode.Tune;

                m_TGStart = m_Start.Freq;
                m_TGStop = m_Stop.Freq;
                m_TGSweepTime = m_SweepTime;
            }

            AdjustPostSweepDelay();
            CalcActualSweepTime();
        }

        /// <summary>
        /// Gated sweeps: a gate the LO sweeps through backs the FracN up by the gated backup time
        /// at the sweep rate; with the tracking generator, preselector stepping or a gate too short
        /// to sweep through, the LO holds and steps once per bucket (or per gate) instead.
        /// </summary>
        protected override void CalculateGateParameters()
        {
            m_GateBackupNFStep = 0.0;
            if (!Gated)
                return;

            StepStrobeCount = 1;
            if (TGState || RFPreselStepMode || GateLengthUISecs < ShortGateLengthSwitchPoint)
            {
                int steps = (TGState || RFPreselStepMode) ? NBuckets : (int)Math.Round(m_DataAcqSweepTime / GateLengthQuantizedSecs);
                if (steps > 1)
                {
                    ClearNFIncrements();
                    m_NFStep = 0;
                    m_GateBackupNFStep = (m_DataAcqStop.FracNFreq - m_DataAcqStart.FracNFreq) / ((steps - 1) * RefFreq);
                }
            }
            else
            {
                double fracNRate = (m_Start.FracNFreq - m_Stop.FracNFreq) / m_SweepTime;
                m_GateBackupNFStep = fracNRate * GatedBackupTime / RefFreq;
            }
        }

        /// <summary>Whether the segment runs under the LO gate.</summary>
        protected virtual bool Gated
        {
            get { return GateMethod.Gated == GateMethod; }
        }

        private static double GridDistance(double freq, double refFreq)
        {
            double n = freq / refFreq;
            return Math.Abs(n - Math.Round(n)) * refFreq;
        }
    }
}
