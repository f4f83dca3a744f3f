/*
 * Exercises two singletons that persist across tests. The first is the hardware settling queue:
 * moving a switch fills it, and WaitForSettling sleeps it off and empties it. The second is the
 * status reporter, whose alignment calls each raise an update event.
 */
using System;
using System.Diagnostics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Settling and instrument status.</summary>
    public class SettlingTests
    {
        [Fact]
        public void SwitchSettlingIsQueuedAndTakenByWaitForSettling()
        {
            HardwareManager hwMgr = Rig.Start("settling");
            BasicSwitch inputSwitch = (BasicSwitch)hwMgr.GetHardware("InputSwitch");
            // Drains any settling left over from starting the rig, so the queued time read below
            // comes only from the switch move.
            HadsHardwareSettling.Instance.WaitForSettling(false, false);

            inputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            double queued = HadsHardwareSettling.Instance.CurrentSettlingTimeSec(false, false);
            Stopwatch watch = Stopwatch.StartNew();
            HadsHardwareSettling.Instance.WaitForSettling(false, false);

            Assert.InRange(queued, 0.1, 0.15);
            // The bound sits just under the 0.1 s lower edge of the queued range, so it shows the
            // call really slept for the queued time.
            Assert.True(watch.Elapsed.TotalSeconds >= 0.09, "waited " + watch.Elapsed.TotalSeconds);
            Assert.Equal(0.0, HadsHardwareSettling.Instance.CurrentSettlingTimeSec(false, false));
            Assert.Equal(1ul, hwMgr.GetLatch("InputSwitch_0").Value);
        }

        [Fact]
        public void ClearingAlignmentClearsItsNameAndReportsTheChange()
        {
            int updates = 0;
            EventHandler count = (s, e) => updates++;
            // The reporter is shared by every test, so the handler is removed in the finally
            // block; otherwise later tests would keep incrementing this counter.
            StatusReporter.Instance.OnStatusUpdate += count;
            try
            {
                StatusReporter.Instance.SetCurrentAlignment("IF flatness");
                StatusReporter.Instance.SetAligning();
                Assert.True(StatusReporter.Instance.GetAligning());

                StatusReporter.Instance.ClearAligning();

                Assert.False(StatusReporter.Instance.GetAligning());
                Assert.Equal("", StatusReporter.Instance.GetCurrentAlignment());
                // One update each from SetCurrentAlignment, SetAligning and ClearAligning.
                Assert.Equal(3, updates);
            }
            finally
            {
                StatusReporter.Instance.OnStatusUpdate -= count;
            }
        }
    }
}
