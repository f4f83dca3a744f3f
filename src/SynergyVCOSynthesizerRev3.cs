/*
 * Rev3 synergy VCO synthesizer that writes a lock-angle DAC value that row 1 of the
 * SynergyVCOLockAngleDac cal file can replace, and picks a loop gain from the VCO frequency. Bind
 * attaches the latch and subscribes to cal-file changes, and Init writes the current value. A cal
 * change made after Init reaches hardware only when Init runs again.
 */
using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SynergyVCOSynthesizerRev3 : SynergyVCOSynthesizer
    {
        /// <summary>
        /// Static, so every Rev3 instance shares it, and a cal-file change handled by any instance
        /// affects the next Init of all of them.
        /// </summary>
        private static int m_SynergyVCOLockAngleDacValue = (int)0x580;
        public ManagedLatch LockAngleDacLatch;

        public override void Init()
        {
            base.Init();

            VCOLiteBaseSynthesizer.LockAngleControl lockAngleReg = new VCOLiteBaseSynthesizer.LockAngleControl();
            lockAngleReg.DacValue = (ushort)m_SynergyVCOLockAngleDacValue;
            lockAngleReg.PowerDownMode = 0;
            LockAngleDacLatch.Set(lockAngleReg.LatchValue);
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            LockAngleDacLatch.Bind(hwMgr);
            // If the cal file is absent or is not a BasicCalFile, the as-cast yields null and the
            // DAC keeps its built-in value.
            BasicCalFile lughCalfile = AlignDataFactory.Instance.GetCalFile("SynergyVCOLockAngleDac") as BasicCalFile;
            if (lughCalfile != null)
            {
                lughCalfile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SynergyVCOLockAngleDacRowChanged);
            }
        }

        protected int LoopGain(LODataAcqSegment loSegment)
        {
            ushort ret = 0;
            SynergySynthLOFreqInfo loFreqInfo = new SynergySynthLOFreqInfo(loSegment);
            loFreqInfo.Freq = loSegment.DataAcqStart.Freq;
            double vcoFreq = loFreqInfo.VCOFreq;

            double f = vcoFreq;
            // Bands are half-open [low, high) in Hz; for example, a VCO at 2.3e9 lands in [2.25e9,
            // 2.34e9) and gets 101, while anything below 1.984e9 gets 103.
            if (f < 1.94e9)
            {
                ret = 103;
            }
            else if ((f >= 1.94e9) && (f < 1.984e9))
            {
                ret = 103;
            }
            else if ((f >= 1.984e9) && (f < 2.050e9))
            {
                ret = 100;
            }
            else if ((f >= 2.050e9) && (f < 2.120e9))
            {
                ret = 118;
            }
            else if ((f >= 2.120e9) && (f < 2.180e9))
            {
                ret = 70;
            }
            else if ((f >= 2.180e9) && (f < 2.250e9))
            {
                ret = 38;
            }
            else if ((f >= 2.250e9) && (f < 2.340e9))
            {
                ret = 101;
            }
            else if ((f >= 2.340e9) && (f < 2.420e9))
            {
                ret = 98;
            }
            else if ((f >= 2.420e9) && (f < 2.510e9))
            {
                ret = 111;
            }
            else if ((f >= 2.510e9) && (f < 2.600e9))
            {
                ret = 114;
            }
            else if ((f >= 2.600e9) && (f < 2.840e9))
            {
                ret = 36;
            }
            else if ((f >= 2.840e9) && (f < 3.300e9))
            {
                ret = 122;
            }
            else if ((f >= 3.300e9) && (f < 3.900e9))
            {
                ret = 94;
            }
            else
            {
                // VCO frequencies at or above 3.9e9 end here, and so does NaN, which fails every
                // comparison.
                throw new Exception(String.Format("LoopGain(): Invalid VCOFreq = {0}", f));
            }

            return ret;
        }

        private void SynergyVCOLockAngleDacRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;

            // The int cast truncates toward zero, so 1408.9 becomes 1408.
            if (row == 1)
                m_SynergyVCOLockAngleDacValue = (int)value;
        }
    }

}
