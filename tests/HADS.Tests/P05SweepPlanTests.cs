using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// J15: the sweep segments that the swept hardware shares. The synthesizer that fills them
    /// waits for its clock distribution, so these drive the segments themselves.
    /// </summary>
    public class P05SweepPlanTests
    {
        private static SweepSegmentInfo Segment(double start, double stop)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            return segment;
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
