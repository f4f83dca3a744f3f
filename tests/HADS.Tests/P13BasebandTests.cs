using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J33: baseband I/Q input gains and the B2 receiver's overload reporting.</summary>
    public class P13BasebandTests
    {
        [Fact]
        public void BasebandGainsStartAtUnityAndStepInPowersOfTwo()
        {
            HardwareManager hwMgr = Rig.Start("j33");
            try
            {
                BBIQGain gainI = (BBIQGain)hwMgr.GetHardware("BBIQGainI");
                BBIQGain gainQ = (BBIQGain)hwMgr.GetHardware("BBIQGainQ");

                // Init writes ratio 1 (code 0) over whatever the latches held.
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainI_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainQ_0").Value);

                gainI.CurrentValue = 4.0;
                Assert.Equal(2ul, hwMgr.GetLatch("BBIQGainI_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainQ_0").Value);

                gainI.CurrentValue = 16.0;                  // above the range: clamped to 8
                Assert.Equal(3ul, hwMgr.GetLatch("BBIQGainI_0").Value);
                Assert.Equal(8.0, gainI.CurrentValue);

                gainI.CurrentValue = 3.0;                   // no such ratio: the code stays
                Assert.Equal(3ul, hwMgr.GetLatch("BBIQGainI_0").Value);

                gainQ.CurrentValue = 0.25;                  // below the range: clamped to 1
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainQ_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ReceiverOverloadIsReportedOnlyWhenItChanges()
        {
            HardwareManager hwMgr = Rig.Start("j33");
            try
            {
                B2OverloadDetector detector = (B2OverloadDetector)hwMgr.GetHardware("B2OverloadDetector");
                StatusReporter.Instance.ClearAdcOverload();

                detector.ReportAdcOverloadStatus(true);
                Assert.True(detector.AdcOverload);
                Assert.True(StatusReporter.Instance.GetAdcOverload());

                // A lasting overload is not reported again.
                StatusReporter.Instance.ClearAdcOverload();
                detector.ReportAdcOverloadStatus(true);
                Assert.False(StatusReporter.Instance.GetAdcOverload());

                StatusReporter.Instance.SetAdcOverload();
                detector.ReportAdcOverloadStatus(false);
                Assert.False(detector.AdcOverload);
                Assert.False(StatusReporter.Instance.GetAdcOverload());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
