using System;
using Agilent.Physics.Logging;
using System.Threading;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    /// <summary>
    /// Rev1 of VCO.
    /// </summary>
    public class VCOSynthesizerRev1 : VCOSynthesizer
    {
        /// <summary>
        /// Vtune target; depend on correction and pretune
        /// </summary>
        public override double VtuneTarget
        {
            get
            {
                // Combines the pretune offset, scaled 20 per 16384 counts, with VtuneOffset,
                // scaled 9.784 per 256 counts. For example, a pretune offset of 8192 and a
                // VtuneOffset of 128 give 10.0 + 4.892 = 14.892.
                return (20.0 * m_iPretuneOffset / 16384.0 + 9.784 * VtuneOffset.Value / 256.0);
            }
        }

        /// <summary>
        /// Fast lock control.
        /// </summary>
        protected override int ControlFastLock
        {
            set
            {
                // Only the value 1 is written; setting any other value leaves the latch unchanged.
                if (value == 1)
                    ControlFastLockLatch.Set(value);
            }
        }

        /// <summary>
        /// Initialize the VCO synthesizer.
        /// </summary>
        public override void Init()
        {
            // The cal file is used without a null check, so Init needs VCOPretuneCal to exist as a
            // BasicCalFile.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("VCOPretuneCal") as BasicCalFile;
            double[] calFileData = 
            { 
                9159, -11793, 9152, -11796, 8671, -10673,       // pretunCal[0][0] pretunCal[0][1] pretunCal[0][2] pretunCal[0][3] pretunCal[0][4] pretunCal[0][5],
                9159, -11793, 9152, -11796, 8671, -10673        // pretunCal[1][0] pretunCal[1][1] pretunCal[1][2] pretunCal[1][3] pretunCal[1][4] pretunCal[1][5],
            };

            for (int i = 0; i < calFileData.Length; i++)
            {
                // Cal file rows start at 1, so array element i goes to row i + 1, filling rows 1
                // to 12.
                calFile.SetValue(i + 1, calFileData[i], true);
            }
            /// Need to get YTO into a safe state for sometime to be able to warm up the 
            /// Amp with proper bias currents on DLN. Needed to do it here because the 
            /// safe state latch bind is done in the base class and since a rev2. 
            /// implementation does not inherit from rev1. So no other way other 
            /// than to do it here.  
            SafeStateLatch.Set(0);
            // The safe state has to be set before base.Init, and the fast lock after it.
            base.Init();

            /// Enable SCL Phase Detector for Massil Mountain increased freq. stability. 
            ControlFastLock = 1;

            /// Verify the Code Version is correct.
            ushort RequiredCodeVersion = 0x228;
            // The version is checked after hardware init, so the latches are already programmed
            // when an old FPGA version throws.
            if (ControlCodeVersion < RequiredCodeVersion)
                throw new Exception(string.Format(
                    "Incorrect LO FPGA version, required version = 0x{0,4:X} current version = 0x{1,4:X}",
                    RequiredCodeVersion, ControlCodeVersion));

        }


        /// <summary>
        /// Link to cal file.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The handler is added before base.Bind, so row changes made during base binding are
            // also delivered. A missing cal file is skipped without error.
            BasicCalFile lughCalfile = AlignDataFactory.Instance.GetCalFile("VCOPretuneCal") as BasicCalFile;
            if (lughCalfile != null)
            {
                lughCalfile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCOPretuneCalRowChanged);
            }
            base.Bind(hwMgr);
        }

        /// <summary>
        /// Direct DAC setting need to wait because the DAC is in the sweeper domain.
        /// </summary>
        protected override void DirectSetPretuneDACWait()
        {
            Thread.Sleep(5);
        }

        /// <summary>
        /// Loop Control bandwidth.
        /// </summary>
        /// <param name="band">
        /// band 1
        /// band 2
        /// band 3
        /// </param>
        protected virtual int LoopControlBand(int band)
        {
            // Maps band 0 to 3 to fixed control codes; any other band throws.
            UInt16 val = 0;

            switch (band)
            {
                case 0:
                    val = 3;
                    break;
                case 1:
                    val = 6;
                    break;
                case 2:
                    val = 5;
                    break;
                case 3:
                    val = 7;
                    break;
                default:
                    throw new Exception("Invalid loop control bandwidth");
            }
            return val;
        }

        /// <summary>
        /// Loop gain for single loop synthesizer.
        /// </summary>
        protected override int LoopGain(LODataAcqSegment loSegment)
        {
            return 60;
        }

        /// <summary>
        /// Loop control bandwidth.
        /// </summary>
        protected override int LoopControlBandWidth(LODataAcqSegment loSegment)
        {
            /// No support in HW.
            return 0;
        }

        /// <summary>
        /// For sped up phase transition.
        /// </summary>
        protected override int VtuneOffsetValue()
        {
            return 50;
        }

        /// <summary>
        /// Delay Comp.
        /// </summary>
        protected override int ComputeDelayCompensation(double slope, LODataAcqSegment loSegment)
        {
            double SweepRate;
            double Delay;
            double DelayVoltage;
            FracNSweepInfo Stop;

            // A stop sweep info is built for the segment, and half of each FreqBus endpoint is
            // used as the pretune value.
            Stop = new WallabyLOFracNSweepInfo(loSegment.RefFreq);
            ProgramFracNSweepInfo(Stop, loSegment);

            // The names are swapped on purpose: PretuneStop comes from Start and PretuneStart from
            // Stop, so PretuneStart minus PretuneStop is the stop minus start span.
            int PretuneStop = Stop.Start.FreqBus / 2;
            int PretuneStart = Stop.Stop.FreqBus / 2;

            /// Delay Comp V isn't critical to nail down.
            /// Actual sweep rate may depend on other things such as VCO.
            /// Voltage in FreqBus domain.
            int slopeX = (int)(slope * (PretuneStart - PretuneStop) / 2048.0);

            // Converts FreqBus counts to volts at 20.13 V per 16384 counts. This first sweep rate
            // only appears in the trace; SweepRate is recomputed from the VCO frequencies below.
            DelayVoltage = 20.130000000000003 * slopeX / Math.Pow(2, 14);
            SweepRate = DelayVoltage / loSegment.SweepTime;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate (freq buss) = %3.2e v/sec", SweepRate));

            int iBand;
            // LOBand 0 uses the band 3 sensitivity entry.
            if (loSegment.LOBand == 0)
                iBand = 3;
            else
                iBand = loSegment.LOBand;

            double kVCO = m_vcoSens[iBand];
            // A zero kVCO or zero SweepTime produces infinity or NaN. An infinite result is caught
            // by the magnitude check below, but NaN passes through it.
            SweepRate = (loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq) / (kVCO * loSegment.SweepTime);
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate (VCO) = %3.2e v/sec", SweepRate));

            // Both branches use the same delay, so the sign of the sweep rate only sets the sign
            // of DelayVoltage.
            if (SweepRate < 0)
                Delay = 0.0001034;
            else
                Delay = 0.0001034;
            DelayVoltage = SweepRate * Delay;


            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Pretune Sweep Rate = %3.2e v/sec, Delay = %3.2e sec\n Delay Voltage = %3.2e v",
                SweepRate, Delay, DelayVoltage));

            /// Convert to FreqBus volt -> /0.314.
            DelayVoltage = DelayVoltage / 0.314;

            // More than 5 V of correction is beyond the DAC range, so the midscale code 2048 is
            // returned to turn compensation off.
            if (Math.Abs(DelayVoltage) > 5)
                return 2048;    // Comp off no meaning

            // Maps plus or minus 5 V to plus or minus 2048 counts, rounding by adding 0.5 before
            // truncating. For example, 1.0 V gives 410.1, truncated to 410, and a returned code of
            // 1638.
            double dTemp = (DelayVoltage * 2048 / 5) + .5;
            int iTemp = (int)dTemp;
            int retVal = 2048 - iTemp;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume,
                string.Format("Delay DAC = %d (%4.2fV)", retVal, 10.0 * retVal / 4096.0));

            return retVal;
        }
    }
}
