using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One segment of the Crusher VCO first LO. Its FracN runs from the 4.8 GHz clock divided by
    /// 48 plus a dither in sixteenths (100 MHz undithered); the dither moves the reference so
    /// that a data segment's FracN sweep crosses no integer of N. Transitions may ignore the
    /// cycle slip detector while the LO changes VCO band, and carry the loop gain the controller
    /// writes.
    /// </summary>
    public class CrusherVCOSynthLODataAcqSegment : VCOSynthLODataAcqSegment, ICloneable
    {
        /// <summary>Whether the reference dither is used at all (off: 100 MHz for every segment).</summary>
        public static bool UseRefFreqDither = false;

        /// <summary>Dither values tried: sixteenths added to the divide-by-48 of the reference.</summary>
        private const int MaxRefFreqDither = 15;
        private const int DefaultLoopGain = 60;

        private ulong m_RefFreqDither;

        public CrusherVCOSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
            : base(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode)
        {
            LoopGain = DefaultLoopGain;
        }

        /// <summary>1 while the cycle slip detector is ignored (and the PLL held short).</summary>
        public int IgnoreCycleSlip { get; set; }

        /// <summary>Loop gain the controller writes for the segment.</summary>
        public int LoopGain { get; set; }

        /// <summary>Whether Apply picks the dither or keeps the one set.</summary>
        public ConfigureRefDither ConfigureRefDither { get; set; }

        /// <summary>Sixteenths added to the divide-by-48 of the 4.8 GHz reference.</summary>
        public ulong RefFreqDither
        {
            get { return m_RefFreqDither; }
            set { m_RefFreqDither = value; }
        }

        public override double RefFreq
        {
            get
            {
                ulong dither = UseRefFreqDither ? m_RefFreqDither : 0;
                return Synthesizer.SecondLOFreq / (48.0 + dither / 16.0);
            }
        }

        public override void Apply()
        {
            if (UseRefFreqDither && ConfigureRefDither.Auto == ConfigureRefDither)
                m_RefFreqDither = ChooseRefFreqDither();
            base.Apply();
        }

        protected override bool Gated
        {
            get { return GateMethod.LoGating == GateMethod; }
        }

        /// <summary>
        /// The smallest dither for which the data span of N (VCO over reference) holds no integer;
        /// 0 when none does.
        /// </summary>
        private ulong ChooseRefFreqDither()
        {
            double low = Math.Min(m_DataAcqStart.FracNFreq, m_DataAcqStop.FracNFreq);
            double high = Math.Max(m_DataAcqStart.FracNFreq, m_DataAcqStop.FracNFreq);
            for (ulong dither = 0; dither <= MaxRefFreqDither; dither++)
            {
                double refFreq = Synthesizer.SecondLOFreq / (48.0 + dither / 16.0);
                if (Math.Floor(high / refFreq) < Math.Ceiling(low / refFreq))
                    return dither;
            }
            return 0;
        }
    }
}
