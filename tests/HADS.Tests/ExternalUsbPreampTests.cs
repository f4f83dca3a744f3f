using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics;
using System.Threading;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The external USB preamp, its temperature corrections and its overload monitor.</summary>
    public class ExternalUsbPreampTests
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
            HardwareManager hwMgr = Rig.Start("extmixer");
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
            [Fact]
        public void OverloadThresholdTakesTheLowestLimitOfTheBandsInUseAboveTheDetectorFloor()
        {
            HardwareManager hwMgr = Rig.Start("noisefloor");
            try
            {
                ExternalUsbPreampCompensator comp = (ExternalUsbPreampCompensator)hwMgr.GetHardware("ExternalUsbPreampCompensator");
                ArrayList low = new ArrayList { new FreqRespBand(MixFreqBandRouteSelectEnum.RFBand0, 1e6, 3.6e9) };
                ArrayList both = new ArrayList { low[0], new FreqRespBand(MixFreqBandRouteSelectEnum.UWBand1, 3.6e9, 8.4e9) };
                ArrayList high = new ArrayList { both[1] };

                // Low band with 24 dB electronic attenuation: 5 + 24 capped at 20, then the
                // preamp's own 10 dBm limit.
                Assert.True(comp.SetupOverloadThreshold(low, new List<bool> { false }, 0, 24, false, false));
                Assert.Equal(10u, (uint)hwMgr.GetLatch("ExtUsbPreampOverloadDetector").Value);
                // Both bands, a preamp and the low noise path: the lowest (high band preamp -25)
                // plus 6 dB mechanical attenuation.
                comp.SetupOverloadThreshold(both, new List<bool> { false, true }, 6, -1, true, false);
                Assert.Equal(unchecked((uint)-19), (uint)hwMgr.GetLatch("ExtUsbPreampOverloadDetector").Value);
                // High band preamp with the preselector bypassed: -25 is below the -22 dBm
                // detector sensitivity.
                comp.SetupOverloadThreshold(high, new List<bool> { true }, 0, -1, false, true);
                Assert.Equal(unchecked((uint)-22), (uint)hwMgr.GetLatch("ExtUsbPreampOverloadDetector").Value);
                // High band alone, nothing else in the path: the high band nominal 0 plus 6 dB
                // mechanical attenuation.
                comp.SetupOverloadThreshold(high, new List<bool> { false }, 6, -1, false, false);
                Assert.Equal(6u, (uint)hwMgr.GetLatch("ExtUsbPreampOverloadDetector").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
