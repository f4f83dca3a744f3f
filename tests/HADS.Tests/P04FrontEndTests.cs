using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J11: the millimetre-wave front end routes a band and reports its path delay; the low-cost route sets band, cal input, preamp and input attenuation.</summary>
    public class P04FrontEndTests
    {
        [Fact]
        public void RoutesBand6AndReportsSystemDelayFromRFPathDelays()
        {
            HardwareManager hwMgr = Rig.Start("j11");
            mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("FrontEnd");
            BasicCalFile delays = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RFPathDelays");
            BasicCalFile bias = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias");
            // The alignment data arrives as row changes.
            delays.CopyFrom(delays.GetTable());

            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
            bias[7] = 150;

            // Band6 pattern with the attenuator bits at its maximum code (30 dB, shifted by 2).
            Assert.Equal(0x3A00ul | (30 << 2), hwMgr.GetLatch("FeSwitchControl_0").Value);
            Assert.Equal(150ul, hwMgr.GetLatch("MixerBiasDac_0").Value);
            fe.ReadLatchValue = true;
            Assert.Equal(MixFreqBandRouteSelectEnum.UWBand6, fe.MixFreqBandRoute);
            Assert.Equal(delays[1] + delays[2] + delays[3], fe.GetSystemDelay(MixFreqBandRouteSelectEnum.RFBand0,
                FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, FESignalRoute.PreampRouteSelectEnum.Preamp), 15);
            Assert.Equal(delays[4] + delays[5], fe.GetSystemDelay(MixFreqBandRouteSelectEnum.UWBand1,
                FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, FESignalRoute.PreampRouteSelectEnum.Preamp), 15);
        }

        [Fact]
        public void InputSwitchAndMixerBiasFollowTheBand()
        {
            HardwareManager hwMgr = Rig.Start("j11");
            mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("FrontEnd");
            BasicCalFile bias = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias");
            ManagedLatch inputSwitch = hwMgr.GetLatch("mmWaveInputSwitch_0");

            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
            fe.PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
            Assert.Equal((ulong)mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp, inputSwitch.Value);
            fe.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            Assert.Equal((ulong)mmWaveInputSwitch.HiLowBandSwitchEnum.mmWaveThru, inputSwitch.Value);

            // A row of another band is only kept; row 0 is no band at all.
            bias[7] = 151;
            bias[6] = 77;
            bias[0] = 99;
            Assert.Equal(151ul, hwMgr.GetLatch("MixerBiasDac_0").Value);
            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
            Assert.Equal(77ul, hwMgr.GetLatch("MixerBiasDac_0").Value);
            Assert.Equal(0x7A00ul | (30 << 2), hwMgr.GetLatch("FeSwitchControl_0").Value);

            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            Assert.Equal((ulong)mmWaveInputSwitch.HiLowBandSwitchEnum.RF, inputSwitch.Value);
        }

        [Fact]
        public void MixerBiasFileGoesToEepromAndBackUnderItsMmWaveNumber()
        {
            HardwareManager hwMgr = Rig.Start("j11");
            mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("FrontEnd");
            BasicCalFile bias = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias");
            Dictionary<int, double> saved = bias.GetTable();
            try
            {
                for (int i = 1; i <= 7; i++)
                    bias.SetValue(i, 100 + i, false);
                fe.WriteCalFile((int)CalFileUsage.MixerBias, bias);
                for (int i = 1; i <= 7; i++)
                    bias.SetValue(i, 0, false);

                fe.ReadCalFile((int)CalFileUsage.MixerBias, bias);

                for (int i = 1; i <= 7; i++)
                    Assert.Equal(100 + i, bias[i]);
                // A file number the front end does not know is only traced.
                fe.ReadCalFile(12345, bias);
            }
            finally
            {
                foreach (KeyValuePair<int, double> row in saved)
                    bias.SetValue(row.Key, row.Value, false);
            }
        }
        [Fact]
        public void LowCostRouteWritesBandCalInputPreampAndInputAttenuation()
        {
            HardwareManager hwMgr = Rig.Start("j11lc");
            FESignalRoute route = (FESignalRoute)hwMgr.GetHardware("FESignalRoute");
            ManagedLatch band = hwMgr.GetLatch("LCFecRfBandControl_0");

            route.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
            Assert.Equal(2ul, band.Value);
            route.InputRoute = FESignalRoute.InputRouteSelectEnum.Cal;
            Assert.Equal(1ul, hwMgr.GetLatch("LCFecCalSwitch_0").Value);
            route.PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
            Assert.Equal(1ul, hwMgr.GetLatch("LCFecPreamp_0").Value);
            route.ElecAttenValueInDB = 20;
            Assert.Equal(2ul, hwMgr.GetLatch("LCFeInputAtten_0").Value);
            Assert.Equal(20.0, route.ElecAttenValueInDB);

            // Any preamp route but Preamp bypasses it; a band the switch lacks writes the band 0 code.
            route.PreampRoute = FESignalRoute.PreampRouteSelectEnum.RFPreampOnly;
            Assert.Equal(0ul, hwMgr.GetLatch("LCFecPreamp_0").Value);
            Assert.Equal(FESignalRoute.PreampRouteSelectEnum.PreampBypass, route.PreampRoute);
            route.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
            Assert.Equal(0ul, band.Value);
            Assert.Equal(MixFreqBandRouteSelectEnum.UWBand6, route.MixFreqBandRoute);
        }
    }
}
