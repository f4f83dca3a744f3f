using HADS;
using HADS.TrackingGeneratorEnums;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J30: the tracking generator's output attenuator and bridge switches.</summary>
    public class P12TrackingGeneratorTests
    {
        [Fact]
        public void SetsAttenuatorPadsAndBridgeSwitches()
        {
            HardwareManager hwMgr = Rig.Start("j30");
            try
            {
                TrackingGeneratorAmplitude amplitude = (TrackingGeneratorAmplitude)hwMgr.GetHardware("TrackingGeneratorAmplitude");
                TrackingGeneratorBridge bridge = (TrackingGeneratorBridge)hwMgr.GetHardware("TrackingGeneratorBridge");

                amplitude.AttValue = 13;                    // pads 8, 4 and 1
                bridge.BridgeChannel = BridgeChannelEnum.ReflectedToRFBoard;

                Assert.Equal(0xA8ul, hwMgr.GetLatch("TgAttControlAll_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgBridgeSwitchLatch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgBridgeASwitchLatch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgBridgeRSwitchLatch_0").Value);

                bridge.BridgeChannel = BridgeChannelEnum.OutputToRFBoard;
                Assert.Equal(0ul, hwMgr.GetLatch("TgBridgeRSwitchLatch_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AttenuationAboveThirtyIsHeldAtThirtyOneWithoutWritingIt()
        {
            HardwareManager hwMgr = Rig.Start("j30");
            try
            {
                TrackingGeneratorAmplitude amplitude = (TrackingGeneratorAmplitude)hwMgr.GetHardware("TrackingGeneratorAmplitude");

                amplitude.AttValue = 31;                    // the starting value: nothing is written
                Assert.Equal(0ul, hwMgr.GetLatch("TgAttControlAll_0").Value);

                amplitude.AttValue = 30;
                Assert.Equal(0x78ul, hwMgr.GetLatch("TgAttControlAll_0").Value);

                amplitude.AttValue = 45;                    // clamped to 31, which is not written
                Assert.Equal(31u, amplitude.AttValue);
                Assert.Equal(0x78ul, hwMgr.GetLatch("TgAttControlAll_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
