/*
 * Tests how the capture-section iterator splits a window of real-time slices into runs, each taken
 * from one capture, with a one-slice null section for each slice that no capture holds. The
 * captures are keyed in a sorted list by RtsaCaptureRange, so the order comes from the key, not
 * from the order they were added. Spectrogram and PvT captures have separate ranges, chosen by the
 * iterator's last argument.
 */
using System.Collections.Generic;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The capture-section bookkeeping that maps real-time slices onto captures.</summary>
    public class RtsaTests
    {
        /// <summary>
        /// Drains the iterator with MoveNext from its current position; it does not call Reset
        /// first.
        /// </summary>
        private static List<RtsaCaptureSection> Sections(RtsaCaptureSectionIterator it)
        {
            List<RtsaCaptureSection> sections = new List<RtsaCaptureSection>();
            while (it.MoveNext())
                sections.Add(it.Current);
            return sections;
        }

        [Fact]
        public void SectionsFollowTheCaptureRangesAndPadTheSlicesNoCaptureHolds()
        {
            RtsaCaptureInfo a = new RtsaCaptureInfo { FirstSpectrogramSlice = 90, NumSpectrogramSlices = 30 };
            RtsaCaptureInfo c = new RtsaCaptureInfo { FirstSpectrogramSlice = 110, NumSpectrogramSlices = 21 };
            RtsaCaptureInfo b = new RtsaCaptureInfo { FirstSpectrogramSlice = 125, NumSpectrogramSlices = 16 };
            // A capture with no slices yields no section; slice 142 falls into the padding.
            RtsaCaptureInfo empty = new RtsaCaptureInfo { FirstSpectrogramSlice = 142, NumSpectrogramSlices = 0 };
            RtsaCaptureInfo pvt = new RtsaCaptureInfo { FirstPvTSlice = 100, NumPvTSlices = 50 };
            SortedList<RtsaCaptureRange, RtsaCaptureInfo> ranges = new SortedList<RtsaCaptureRange, RtsaCaptureInfo>();
            foreach (RtsaCaptureInfo info in new[] { b, pvt, c, empty, a })
                ranges.Add(new RtsaCaptureRange(info, info != pvt), info);

            // Window of slices 100..149: a holds 100..119, the overlapping c takes over at 120 (the
            // earlier key wins while both hold a slice), b goes on at 131, and 141..149 are padding.
            RtsaCaptureSectionIterator it = new RtsaCaptureSectionIterator(100, 50, ranges, true);
            List<RtsaCaptureSection> sections = Sections(it);

            // Three capture sections, then nine one-slice pads for 141..149.
            Assert.Equal(3 + 9, sections.Count);
            Assert.Equal(new long[] { 0, 20, 100 }, new[] { sections[0].Start, sections[0].End, sections[0].Slice });
            Assert.Same(a, sections[0].Info);
            // c covers 110..130, so its section ends at relative slice 31; b (125..140) then runs
            // to 41.
            Assert.Equal(new long[] { 20, 31, 120 }, new[] { sections[1].Start, sections[1].End, sections[1].Slice });
            Assert.Same(c, sections[1].Info);
            Assert.Equal(new long[] { 31, 41, 131 }, new[] { sections[2].Start, sections[2].End, sections[2].Slice });
            Assert.Same(b, sections[2].Info);
            for (int i = 3; i < sections.Count; i++)
            {
                Assert.True(sections[i].IsNull);
                // The pads start at 41 (i = 3) and end at 49 (i = 11), one slice each.
                Assert.Equal(38 + i, sections[i].Start);
                Assert.Equal(sections[i].Start + 1, sections[i].End);
            }

            // The PvT buffer has its own range; a reset iterator walks the window again.
            RtsaCaptureSectionIterator pvtIt = new RtsaCaptureSectionIterator(100, 50, ranges, false);
            List<RtsaCaptureSection> pvtSections = Sections(pvtIt);
            Assert.Single(pvtSections);
            Assert.Equal(new long[] { 0, 50, 100 }, new[] { pvtSections[0].Start, pvtSections[0].End, pvtSections[0].Slice });
            pvtIt.Reset();
            Assert.Single(Sections(pvtIt));
            // A window of zero slices yields no sections at all.
            Assert.Empty(Sections(new RtsaCaptureSectionIterator(100, 0, ranges, false)));
        }
    }
}
