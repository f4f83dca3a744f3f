using System.Diagnostics;
using System.Threading;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J29: the external USB preamp, its temperature corrections and its overload monitor.</summary>
    public class P11ExternalUsbPreampTests
    {
        private static bool WaitFor(bool state)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (StatusReporter.Instance.GetExternalUsbPreampOverload() != state && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(10);
            return StatusReporter.Instance.GetExternalUsbPreampOverload() == state;
        }

        [Fact]
        public void OverloadMonitorReportsPreampOverloadAndTemperatureCorrectionsFollowTheSensor()
        {
            HardwareManager hwMgr = Rig.Start("j29");
            try
            {
                ExternalUsbPreamp preamp = (ExternalUsbPreamp)hwMgr.GetHardware("ExternalUsbPreamp");
                Assert.Equal(10.0, preamp.OverloadLimit);
                preamp.SetOverloadDetector(-12);
                Assert.Equal(unchecked((uint)-12), (uint)hwMgr.GetLatch("ExtUsbPreampOverloadDetector").Value);

                Assert.Equal(0.0, preamp.GetFlatnessTempCorrection(1e9), 9);   // at the calibration temperature
                hwMgr.GetLatch("ExtUsbPreampTemperature").Set(350u);          // 35.0 C
                Assert.Equal(-0.2, preamp.GetFlatnessTempCorrection(1e9), 9);
                Assert.Equal(0.15, preamp.GetNFTempCorrection(1e9), 9);

                hwMgr.GetLatch("ExtUsbPreampOverloadEvent").Set(1u);
                Assert.True(WaitFor(true));
                Assert.Equal(1, preamp.OverloadState);
                hwMgr.GetLatch("ExtUsbPreampOverloadEvent").Set(0u);
                Assert.True(WaitFor(false));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
