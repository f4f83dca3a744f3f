using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J15: the sweep segments that the swept hardware shares, planned through the synthesizer.</summary>
    public class P05SweepPlanTests
    {
        /// <summary>
        /// Plans a sweep as the host does: cuts the span at the synthesizer's band breaks, gives each
        /// piece its share of the buckets and sweep time, the band-break index and mixer band the
        /// synthesizer names for it, and has the synthesizer add its LO segments.
        /// </summary>
        internal static SweepSegmentInfo[] Plan(Synthesizer synth, double start, double stop, int nBuckets, double sweepTime, LOMode mode)
        {
            synth.UserStartCenterFreq = start;
            synth.UserStopCenterFreq = stop;
            double[] breaks = synth.CalculateCapability(mode, PreAmpMode.Normal);
            double step = (stop - start) / (nBuckets - 1);
            ArrayList segments = new ArrayList();
            for (int i = 0; i < breaks.Length - 1; i++)
            {
                double low = Math.Max(start, breaks[i]);
                double high = Math.Min(stop, breaks[i + 1]);
                if (low >= high)
                    continue;
                SweepSegmentInfo segment = Segment(low, high);
                segment.Index = segments.Count;
                segment.NBuckets = (int)Math.Round((high - low) / step) + 1;
                segment.SweepTime = sweepTime * (high - low) / (stop - start);
                segment.LOMode = mode;
                segment.BandBreakIndex = synth.GetBandBreakIndex(segment, i);
                segment.MixFreqBandRoute = synth.GetMixFreqBandRoute(synth.MapLOBandToHarmonicBand(segment.BandBreakIndex));
                segments.Add(segment);
            }
            synth.PreviewFullSweep(segments);
            return (SweepSegmentInfo[])segments.ToArray(typeof(SweepSegmentInfo));
        }

        private static SweepSegmentInfo Segment(double start, double stop)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            return segment;
        }

        [Fact]
        public void SynthesizerBandBreaksCutASweepIntoSegmentsThatItPlansTheLOFor()
        {
            HardwareManager hwMgr = Rig.Start("j14");
            try
            {
                Synthesizer synth = (Synthesizer)hwMgr.GetHardware("Synthesizer");
                // 10 to 15 GHz in 1251 buckets (4 MHz apart) and 25 ms crosses the 13.6 GHz break.
                SweepSegmentInfo[] segments = Plan(synth, 10e9, 15e9, 1251, 25e-3, LOMode.SingleLoopWide);
                Assert.Equal(new double[] { 3.5e9, 8.4e9, 13.6e9, 17.1e9, 27.2e9 },
                    synth.CalculateCapability(LOMode.SingleLoopWide, PreAmpMode.Normal));

                Assert.Equal(2, segments.Length);
                Assert.Equal(new[] { 10e9, 13.6e9 }, new[] { segments[0].StartFreq, segments[0].StopFreq });
                Assert.Equal(new[] { 13.6e9, 15e9 }, new[] { segments[1].StartFreq, segments[1].StopFreq });
                Assert.Equal(new[] { 901, 351 }, new[] { segments[0].NBuckets, segments[1].NBuckets });
                Assert.Equal(18e-3, segments[0].SweepTime, 12);
                Assert.Equal(7e-3, segments[1].SweepTime, 12);
                Assert.Equal(new[] { 1, 2 }, new[] { segments[0].BandBreakIndex, segments[1].BandBreakIndex });
                Assert.Equal(MixFreqBandRouteSelectEnum.UWBand1, segments[0].MixFreqBandRoute);
                Assert.Equal(MixFreqBandRouteSelectEnum.UWBand2, segments[1].MixFreqBandRoute);

                // One LO segment each, on the segment's data span and time, in the LO band the
                // break names, swept on the 2nd harmonic (twice the 2e12 Hz/s fundamental rate).
                foreach (SweepSegmentInfo segment in segments)
                {
                    LODataAcqSegment lo = (LODataAcqSegment)Assert.Single(segment.LOSegments);
                    Assert.Equal(segment.StartFreq, lo.DataAcqStart.Freq);
                    Assert.Equal(segment.StopFreq, lo.DataAcqStop.Freq);
                    Assert.Equal(segment.SweepTime, lo.DataAcqSweepTime);
                    Assert.Equal(segment.BandBreakIndex, lo.LOBand);
                    Assert.Equal((int)segment.MixFreqBandRoute, lo.RFBand);
                    Assert.Equal(LOSweepMode.Swept, lo.SweepMode);
                    Assert.Equal(4e12, lo.MaximumSweepRate);
                    Assert.Equal(140e-6, segment.CalcLOYtfPreSweepTime());
                }
                Assert.Equal(4e12, synth.MaximumSweepRate(segments));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PreSweepWaitIsTheLongerOfLoAndPreselectorPreSweep()
        {
            SweepSegmentInfo segment = Segment(5e9, 6e9);
            LODataAcqSegment lo = new LODataAcqSegment(401, 322.5e6, 1, 1, LOMode.Swept);
            lo.PreSweepTime = 2e-3;
            segment.LOSegments.Add(lo);
            PreselectorSegment presel = new PreselectorSegment();
            presel.PreselectorActive = true;
            presel.DataAcqStartFreq = 5e9;
            presel.DataAcqStopFreq = 6e9;
            presel.DataAcqSweepTime = 0.1;              // 1e10 Hz/s
            presel.StartFreq = 5e9 - 3e7;               // backed up 30 MHz: 3 ms
            segment.PreselectorSegments.Add(presel);

            Assert.Equal(3e-3, segment.CalcLOYtfPreSweepTime(), 12);
            Assert.Equal(1e-3, segment.CalcLOYtfSweepDelay(), 12);

            // An inactive preselector leaves the LO time alone; a parked one has no pre-sweep.
            presel.PreselectorActive = false;
            Assert.Equal(2e-3, segment.CalcLOYtfPreSweepTime());
            Assert.Equal(0.0, segment.CalcLOYtfSweepDelay());
            presel.PreselectorActive = true;
            presel.DataAcqStopFreq = presel.DataAcqStartFreq;
            Assert.Equal(2e-3, segment.CalcLOYtfPreSweepTime());
            Assert.Equal(0.0, segment.CalcLOYtfSweepDelay());
        }

        [Fact]
        public void SegmentAtFrequencyIsTheOneFarthestFromItsEdges()
        {
            SweepSegmentInfo low = Segment(1e9, 2e9);
            SweepSegmentInfo high = Segment(2e9, 3e9);
            List<SweepSegmentInfo> segments = new List<SweepSegmentInfo> { low, null, high };

            Assert.Same(high, SweepSegmentInfo.GetSegmentAtFrequency(segments, 2.1e9));
            Assert.Same(low, SweepSegmentInfo.GetSegmentAtFrequency(segments, 2e9));      // tie: the earlier
            Assert.Same(high, SweepSegmentInfo.GetSegmentAtFrequency(segments, 3.5e9));   // outside: the nearest edge
            Assert.Null(SweepSegmentInfo.GetSegmentAtFrequency(new SweepSegmentInfo[] { null }, 2e9));

            Assert.False(low.IsLOStepMode());
            LODataAcqSegment stepped = new LODataAcqSegment(401, 322.5e6, 1, 1, LOMode.Swept);
            low.LOSegments.Add(new LODataAcqSegment(401, 322.5e6, 1, 1, LOMode.Swept));
            low.LOSegments.Add(stepped);
            stepped.SweepMode = LOSweepMode.Stepped;
            Assert.True(low.IsLOStepMode());
        }
    }
}
