using System;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The LO segments of the double-VCO and Synergy first LOs, which work out the FracN
    /// sweep and the over-sweep around the data. Their synthesizers wait for the capabilities
    /// container, so these drive the segments themselves.
    /// </summary>
    public class SegmentTests
    {
        private const double IF = 322.5e6;
        private const decimal TwoTo48 = 281474976710656m;       // FracN LSBs per unit of N

        [Fact]
        public void DoubleVcoSegmentSweepsOnAQuantizedIncrementAndStepsPerBucketUnderATrackingGate()
        {
            // 1.0-1.1 GHz in 10 ms, LO = RF + IF, the VCO at half the LO on a 100 MHz reference.
            DoubleVCOLiteSynthLODataAcqSegment seg = new DoubleVCOLiteSynthLODataAcqSegment(101, IF, 1, 2, LOMode.Swept);
            seg.DataAcqStart.Freq = 1.0e9;
            seg.DataAcqStop.Freq = 1.1e9;
            seg.DataAcqSweepTime = 10e-3;
            seg.Apply();

            Assert.Equal(LOSweepMode.Swept, seg.SweepMode);
            Assert.Equal(1e10, seg.SweepRate);
            Assert.Equal(1.0e9 - 1e10 * 20e-6, seg.Start.Freq, 0);        // 20 us pre-sweep
            Assert.Equal(10.02e-3, seg.SweepTime, 12);
            Assert.Equal((1.0e9 - 2e5 + IF) / 2, seg.Start.FracNFreq, 0);
            // 50 MHz of VCO in 10 ms = 5e-7 of N per clock, 140737488.36 LSBs: 140737488 are
            // kept, so the sweep really takes a little longer.
            Assert.Equal(140737488m / TwoTo48, seg.NFIncrement);
            Assert.Equal(ResolutionStatus.OK, seg.ResolutionStatus);
            Assert.True(seg.ActualSweepTime > seg.SweepTime);
            Assert.Equal(seg.Start.Freq, seg.TGStart);
            Assert.Equal(10.02e-3, seg.TGSweepTime, 12);                   // the gate spans the whole sweep

            // A stepped gate with the tracking generator on steps once per bucket instead.
            DoubleVCOLiteSynthLODataAcqSegment gated = new DoubleVCOLiteSynthLODataAcqSegment(101, IF, 1, 2, LOMode.Swept);
            gated.DataAcqStart.Freq = 1.0e9;
            gated.DataAcqStop.Freq = 1.1e9;
            gated.DataAcqSweepTime = 10e-3;
            gated.GateMethod = GateMethod.Sweep;
            gated.GateType = GateType.Stepped;
            gated.GateLengthUISecs = 10e-6;
            gated.TGState = true;
            gated.Apply();
            Assert.Equal(1, gated.StepStrobeCount);
            Assert.Equal(0m, gated.NFIncrement);
            Assert.Equal(0.0, gated.NFStep);
            Assert.Equal(50e6 / (100 * 100e6), gated.GateBackupNFStep, 15);   // 50 MHz over 100 buckets
        }

        [Fact]
        public void TransitionTooSlowForTheFracNResolutionIsRefused()
        {
            DoubleVCOLiteSynthLODataAcqSegment seg = new DoubleVCOLiteSynthLODataAcqSegment(101, IF, 1, 2, LOMode.Swept);
            seg.SegmentType = SegmentType.Transition;
            seg.Start.Freq = 1.0e9;
            seg.Stop.Freq = 1.0e9 + 100;
            seg.SweepRate = 1.0;                        // 100 s for 50 Hz of VCO: under one LSB
            Exception e = Assert.Throws<Exception>(() => seg.Apply());
            Assert.Equal("Invalid Resolution", e.Message);

            // Fast enough, the transition copies its span as the data span and sweeps it.
            seg.SweepRate = 1e9;
            seg.Stop.Freq = 1.1e9;
            seg.Apply();
            Assert.Equal(LOSweepMode.Swept, seg.SweepMode);
            Assert.Equal(0.1, seg.SweepTime, 12);
            Assert.Equal(1.1e9, seg.DataAcqStop.Freq);
            Assert.NotSame(seg.Stop, seg.DataAcqStop);
        }

        [Fact]
        public void SynergySegmentClampsItsOversweepAndWaitsOutTheLeadInInstead()
        {
            // 1-2 GHz in 10 ms (1e11 Hz/s) with 2 ms before and after: 200 MHz each side.
            SynergySynthLODataAcqSegment seg = new SynergySynthLODataAcqSegment(1001, IF, 1, 2, LOMode.FAST);
            seg.DataAcqStart.Freq = 1e9;
            seg.DataAcqStop.Freq = 2e9;
            seg.DataAcqSweepTime = 10e-3;
            seg.PreSweepTime = 2e-3;
            seg.PostSweepTime = 2e-3;
            seg.Apply();

            // At most 80 MHz of lead-in and overrun; the 120 MHz cut from the lead-in becomes a
            // 1.2 ms sweep delay in 100 ns ticks.
            Assert.Equal(1e9 - 80e6, seg.Start.Freq, 0);
            Assert.Equal(2e9 + 80e6, seg.Stop.Freq, 0);
            Assert.Equal(12000u, seg.SweepDelay);
            Assert.Equal(11.6e-3, seg.SweepTime, 12);
            // The tracking generator follows the unclamped start and the clamped stop.
            Assert.Equal(0.8e9, seg.TGStart, 0);
            Assert.Equal(2.08e9, seg.TGStop, 0);
            Assert.Equal(12.8e-3, seg.TGSweepTime, 12);

            // Near 0 Hz the start may not go below -100 MHz.
            SynergySynthLODataAcqSegment low = new SynergySynthLODataAcqSegment(1001, IF, 1, 2, LOMode.FAST);
            low.DataAcqStart.Freq = 0;
            low.DataAcqStop.Freq = 100e6;
            low.DataAcqSweepTime = 1e-3;
            low.PreSweepTime = 2e-3;
            low.Apply();
            Assert.Equal(-100e6, low.Start.Freq);
            Assert.Equal(10000u, low.SweepDelay);
        }
    }
}
