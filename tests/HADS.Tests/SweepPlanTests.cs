using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The sweep segments that the swept hardware shares, planned through the synthesizer.</summary>
    public class SweepPlanTests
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
        public void StartModelSweepPlanRunsThroughTheYtoLoAndThePreselector()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                YTOSynthesizer synth = (YTOSynthesizer)hwMgr.GetHardware("Synthesizer_0");
                Ytf ytf = (Ytf)hwMgr.GetHardware("Preselector_0");
                // 9 to 16 GHz in 1401 buckets (5 MHz apart) and 50 ms is cut at 13.6 GHz.
                SweepSegmentInfo[] segments = Plan(synth, 9e9, 16e9, 1401, 50e-3, LOMode.SingleLoopWide);
                ytf.UserStartFrequency = 9e9;
                ytf.UserStopFrequency = 16e9;
                ytf.UserCenterFrequencyInHz = 12.5e9;
                ytf.UserSpanInHz = 7e9;
                ytf.PreviewFullSweep(segments);
                synth.PostPreviewFullSweep(segments);
                synth.InitializeFullSweep(segments);
                ytf.InitializeFullSweep(segments);

                Assert.Equal(new double[] { 3.5e9, 8.4e9, 13.6e9, 17.1e9, 27.2e9 },
                    synth.CalculateCapability(LOMode.SingleLoopWide, PreAmpMode.Normal));
                Assert.Equal(new[] { 9e9, 13.6e9, 16e9 }, new[] { segments[0].StartFreq, segments[0].StopFreq, segments[1].StopFreq });
                Assert.Equal(new[] { 921, 481 }, new[] { segments[0].NBuckets, segments[1].NBuckets });
                Assert.Equal(50e-3 * 4.6 / 7, segments[0].SweepTime, 12);
                Assert.Equal(new[] { 1, 2 }, new[] { segments[0].BandBreakIndex, segments[1].BandBreakIndex });
                Assert.Equal(new[] { MixFreqBandRouteSelectEnum.UWBand1, MixFreqBandRouteSelectEnum.UWBand2 },
                    new[] { segments[0].MixFreqBandRoute, segments[1].MixFreqBandRoute });
                // Each data segment is followed by a transition to the next start, the last one
                // back to the first. The data sweeps on the 2nd harmonic at 140 GHz/s, started
                // the 140 us pre-sweep early, in the LO band the break names, limited to twice
                // the 2e12 Hz/s fundamental rate.
                LODataAcqSegment[] lo = synth.LOSegments;
                Assert.Equal(new[] { SegmentType.DataAcq, SegmentType.Transition, SegmentType.DataAcq, SegmentType.Transition },
                    Array.ConvertAll(lo, s => s.SegmentType));
                Assert.Equal(lo[2].Start.LOFreq, lo[1].Stop.LOFreq, 0);
                Assert.Equal(lo[0].Start.LOFreq, lo[3].Stop.LOFreq, 0);
                Assert.Equal((9e9 - 1.4e11 * 140e-6 + 322.5e6) / 2, lo[0].Start.LOFreq, 0);
                foreach (int i in new[] { 0, 2 })
                {
                    SweepSegmentInfo segment = segments[i / 2];
                    Assert.Equal(segment.StopFreq, lo[i].DataAcqStop.Freq);
                    Assert.Equal(segment.BandBreakIndex, lo[i].LOBand);
                    Assert.Equal((int)segment.MixFreqBandRoute, lo[i].RFBand);
                    Assert.Equal(4e12, lo[i].MaximumSweepRate);
                }

                // The FracN hop RAM holds five words a segment: start, data stop and over-swept
                // stop at the 50 MHz single-loop reference.
                ulong[] hop = new ulong[lo.Length * Presto.WordsPerSegment];
                hwMgr.GetLatch("PrestoHopRamLatch_0").Get(hop.Length, hop, 0);
                foreach (int i in new[] { 0, 2 })
                {
                    Assert.Equal(new NFFreqInfo(50e6) { Freq = lo[i].Start.FracNFreq }.Bits, hop[i * 5 + 1]);
                    Assert.Equal(new NFFreqInfo(50e6) { Freq = lo[i].DataAcqStop.FracNFreq }.Bits, hop[i * 5 + 3]);
                    Assert.Equal(new NFFreqInfo(50e6) { Freq = lo[i].Stop.FracNFreq }.Bits, hop[i * 5 + 4]);
                }
                // The first segment is loaded directly: the pretune DAC at 90 counts per 50 MHz
                // (YTOLOPretuneDACDefaults), the single-loop wide gain and cycle slip time (1 ms
                // in 100 ns counts) of EP3; the LO locked.
                Assert.Equal((ulong)(int)(lo[0].Start.LOFreq / 50e6 * 90 + 0.5), hwMgr.GetLatch("YTOPretuneOffset_0").Value);
                Assert.Equal(51ul, hwMgr.GetLatch("YTOMainLoopGainControl_0").Value);
                Assert.Equal(10000ul, hwMgr.GetLatch("YTOCycleSlipTimerCount_0").Value);
                Assert.False(StatusReporter.Instance.GetLOUnlock());

                // Each segment's setup sweeps the filter over it from its backed-up start.
                for (int i = 0; i < segments.Length; i++)
                {
                    synth.InitNewSweep(segments[i]);
                    ytf.SetupSweep(segments[i]);
                    PreselectorSegment presel = (PreselectorSegment)segments[i].PreselectorSegments[0];
                    Assert.Equal(1ul, hwMgr.GetLatch("YtfSweepEnable_0").Value);
                    Assert.Equal(YigFilterTests.Count(segments[i].StartFreq - ytf.BackupFreq(presel)), hwMgr.GetLatch("YtfStartFreq_0").Value);
                    Assert.Equal(YigFilterTests.Count(segments[i].StopFreq), hwMgr.GetLatch("YtfStopFreq_0").Value);
                }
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
