using System;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J34: the swept digital IF's input filter taps and hardware overload masking.</summary>
    public class P13SweptTests
    {
        [Fact]
        public void InputFilterTapsFollowTheFpgaRevision()
        {
            HardwareManager hwMgr = Rig.Start("j34");
            try
            {
                FeldsparInputFilterTaps taps = (FeldsparInputFilterTaps)hwMgr.GetHardware("FeldsparInputFilterTaps");

                // Revision 0: the 128-tap table, delay 64, a symmetric filter.
                Assert.Equal(128, taps.Taps.Length);
                Assert.Equal(64, taps.FilterDelay);
                Assert.Equal(taps.Taps[0], taps.Taps[126]);

                // Any later revision takes the 512-tap table with delay 128, whose taps mirror
                // with opposite sign.
                hwMgr.GetLatch("FeldsparFpgaRevision_0").Set((UInt16)3);
                taps.Init();
                Assert.Equal(512, taps.Taps.Length);
                Assert.Equal(128, taps.FilterDelay);
                Assert.Equal(-taps.Taps[0], taps.Taps[510]);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadMaskDelaysGoToTheHardware()
        {
            HardwareManager hwMgr = Rig.Start("j34");
            try
            {
                OverloadDetector detector = (OverloadDetector)hwMgr.GetHardware("OverloadDetector");
                Assert.IsType<ToronadoOverloadDetector>(detector);

                detector.OverloadMaskDelay = 1250;
                detector.OverloadRemaskDelay = 5000000000ul;
                Assert.Equal(1250ul, hwMgr.GetLatch("OverloadMaskDelay_0").Value);
                Assert.Equal(5000000000ul, hwMgr.GetLatch("OverloadRemaskDelay_0").Value);
                Assert.Equal(1250, detector.OverloadMaskDelay);
                Assert.Equal(5000000000ul, detector.OverloadRemaskDelay);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
