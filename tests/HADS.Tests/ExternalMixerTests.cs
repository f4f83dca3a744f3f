using System;
using System.Linq;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The external-mixer LO (sweep RAM, registers, level search) and its IF correction; user amplitude corrections in the compensator chain of the start's model.</summary>
    public class ExternalMixerTests
    {
        private static SweepSegmentInfo X2Segment(LODataAcqSegment lo)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = 8.3e9;
            segment.StopFreq = 8.5e9;
            segment.MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX2;
            LODataAcqSegment transition = new LODataAcqSegment(1, 322.5e6, 2, 1, LOMode.Swept);
            transition.SegmentType = SegmentType.Transition;
            transition.Stop.LOFreq = 4.2e9;
            segment.LOSegments.Add(transition);
            segment.LOSegments.Add(lo);
            return segment;
        }

        [Fact]
        public void StartModelCompensatorChainAddsTheUserAmplitudeCorrectionsToTheFlatness()
        {
            HardwareManager hwMgr = Rig.StartModel();
            Guid owner = Guid.NewGuid();
            try
            {
                ExternalAmpCorManager.Instance.AddAmpCorData(owner, "Cable", "cable loss", new[] { 1e9, 2e9 }, new[] { 1.0, 3.0 });
                ExternalAmpCorManager.Instance.AddAmpCorData(owner, "Probe", "probe", new[] { 1e9 }, new[] { 0.5 });
                ExternalAmplitudeCorrectionCompensator comp = Assert.Single(
                    ((CompensatorList)hwMgr.GetHardware("CompensatorList")).Compensators.OfType<ExternalAmplitudeCorrectionCompensator>());

                // The magnitudes after the offset are the trace's; both tables are summed onto them.
                double[] freq = { 0, 1.5e9, 2e9 };
                double[] mag = { 9, 10, 20 };
                comp.GetExtAmpCorPoints(new[] { "Cable", "Probe" }, new ArraySegment<double>(freq, 1, 2), new ArraySegment<double>(mag, 1, 2));
                Assert.Equal(new[] { 9, 12.5, 23.5 }, mag);
                Assert.Throws<Exception>(() => comp.GetExtAmpCorPoints(new[] { "None" }, new ArraySegment<double>(freq, 1, 2), new ArraySegment<double>(mag, 1, 2)));
            }
            finally
            {
                ExternalAmpCorManager.Instance.RemoveAmpCorData(owner, "Cable");
                ExternalAmpCorManager.Instance.RemoveAmpCorData(owner, "Probe");
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SweptX2SegmentLoadsTemperatureScaledRamAndProgramsTheDoubledLo()
        {
            HardwareManager hwMgr = Rig.Start("extmixer");
            try
            {
                ExternalMixLo lo = (ExternalMixLo)hwMgr.GetHardware("ExternalMixLo");
                LODataAcqSegment swept = new LODataAcqSegment(401, 322.5e6, 2, 1, LOMode.Swept);
                swept.SegmentType = SegmentType.DataAcq;
                swept.Start.LOFreq = 4.0e9;
                swept.Stop.LOFreq = 4.1e9;
                swept.SweepRate = 1e9;
                lo.SetupSweep(X2Segment(swept));

                Assert.Equal(1u, (uint)hwMgr.GetLatch("ExtLOSweepEnable_0").Value);      // RAM drives the DAC
                // Last RAM word: X2 entry 256 (3000) at 511, scaled for 10 C above its calibration
                // by 1 + 0.01 * 10.
                Assert.Equal(511u, (uint)hwMgr.GetLatch("ExtLORamAddress_0").Value);
                Assert.Equal(3300u, (uint)hwMgr.GetLatch("ExtLORamWrite_0").Value);
                // X2 registers hold twice the LO above 7.75 GHz in 25 MHz / 4096 steps, flagged by bit 20;
                // the transition segment is skipped, and the next start wraps to the first segment.
                Assert.Equal(1048576u + 10u * 4096u, (uint)hwMgr.GetLatch("ExtLOStartFreq_0").Value);
                Assert.Equal(1048576u + 18u * 4096u, (uint)hwMgr.GetLatch("ExtLOStopFreq_0").Value);
                Assert.Equal(8.0e9, lo.StartFreq, 3);
                Assert.Equal(8.4e9, lo.NextStartFreq, 3);
                // The rate per LO harmonic is doubled again for the doubled path.
                Assert.Equal(549756u, (uint)hwMgr.GetLatch("ExtLOSweepRate_0").Value);
                Assert.Equal(1u, (uint)hwMgr.GetLatch("ExtLOResetSweepStrobe_0").Value);

                // Leaving external mixing stops the RAM sweep.
                SweepSegmentInfo internalBand = new SweepSegmentInfo();
                internalBand.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                lo.SetupSweep(internalBand);
                Assert.Equal(0u, (uint)hwMgr.GetLatch("ExtLOSweepEnable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void LevelSearchMovesTheDacTowardTheTargetDetectorVoltage()
        {
            HardwareManager hwMgr = Rig.Start("extmixer");
            ExternalMixerUSB mixer = ExternalMixerUSB.Instance;
            try
            {
                ExternalMixLo lo = (ExternalMixLo)hwMgr.GetHardware("ExternalMixLo");
                lo.LODacReadSettlingTimeSec = 0;

                // A detector above the target asks for more DAC, below it for less, on it stops at once.
                mixer.DetectorVoltage = 1.0;
                Assert.Equal(4095, lo.ExtMixLoLevelAlign(0.5));
                Assert.Equal(4095u, (uint)hwMgr.GetLatch("LO2SweptPowerControlDac_0").Value);
                Assert.Equal(0, lo.ExtMixLoLevelAlign(2.0));
                Assert.Equal(2048, lo.ExtMixLoLevelAlign(1.0));

                // The attenuator search leaves its result in the module.
                Assert.Equal(4095, lo.ExtMixLoAttenAlign(0.5, 100));
                Assert.Equal(4095, mixer.Attenuator);
                Assert.Equal(100u, (uint)hwMgr.GetLatch("LO2SweptPowerControlDac_0").Value);

                // No change between the mid and zero DAC readings: no LO at the mixer.
                Assert.False(lo.ckLOAtMixer());
            }
            finally
            {
                mixer.DetectorVoltage = 0;
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void IfCorrectionInterpolatesFromTheCentreTowardTheSideOfTheIf()
        {
            HardwareManager hwMgr = Rig.Start("extmixer");
            try
            {
                ExternalMixCompensator comp = (ExternalMixCompensator)hwMgr.GetHardware("ExternalMixCompensator");
                comp.Harmonic = 2;
                comp.LOFreq = 4e9;
                comp.CableIFLossFp = 0.2;

                // IF 311.25 MHz: halfway from the 300 MHz point (0.5 dB) to the centre (1 dB).
                Assert.Equal(0.95, comp.GetRFFlatnessCorrection(IFTypes.IF_3_2_GHZ, 0, 8.31125e9), 9);
                Assert.Equal(2.2, comp.GetRFFlatnessCorrection(IFTypes.IF_3_2_GHZ, 0, 8.345e9), 9);

                // Reversed: the corrections below and above the centre change places.
                comp.ReverseCorrection = true;
                Assert.Equal(1.7, comp.GetRFFlatnessCorrection(IFTypes.IF_3_2_GHZ, 0, 8.31125e9), 9);
                Assert.Equal(0.7, comp.GetRFFlatnessCorrection(IFTypes.IF_3_2_GHZ, 0, 8.345e9), 9);

                // The band form takes the centre correction and the cable loss alone.
                Assert.Equal(1.2, comp.GetRFFlatnessCorrection(IFTypes.IF_3_2_GHZ, 8.3e9), 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
