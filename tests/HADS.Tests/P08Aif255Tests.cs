using System;
using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J21: AIF-25.5 board bring-up: PSoC run states, NCO mixers, ADC power detector.</summary>
    public class P08Aif255Tests
    {
        [Fact]
        public void NcoSetFrequencyPhasesTheEightChannelsOfAHealthyBoard()
        {
            HardwareManager hwMgr = Rig.Start("j21");
            try
            {
                Aif255PSoCControl psoc = (Aif255PSoCControl)hwMgr.GetHardware("Aif255PSoCControl");
                Aif255NCOControl nco = (Aif255NCOControl)hwMgr.GetHardware("Aif255NCOControl");

                Assert.Equal(PSoCRunStateErrorCodes.Error_Okay, psoc.PSoCRunStateErrorStatus);
                Assert.Equal(0x0102, psoc.PSoCACodeRevision);

                Assert.True(nco.SetFrequency(150e6));

                // 150 MHz of 2.4 GHz is 1/16 turn per clock: 2^28 per channel step, 2^31 for eight.
                Assert.Equal(1ul << 31, hwMgr.GetLatch("NCOPhaseIncrement_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("NCOChannel0Offset_0").Value);
                Assert.Equal(1ul << 28, hwMgr.GetLatch("NCOChannel1Offset_0").Value);
                Assert.Equal(7ul << 28, hwMgr.GetLatch("NCOChannel7Offset_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("NCOLoad_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("NCOReset_0").Value);
                Assert.Equal(150e6, nco.CurrentFrequency);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void NcoWritesNothingBeforeInitAndSkipsARepeatedFrequency()
        {
            HardwareManager hwMgr = Rig.Build("j21");
            try
            {
                Aif255NCOControl nco = (Aif255NCOControl)hwMgr.GetHardware("Aif255NCOControl", "0");
                hwMgr.BindHardware();

                Assert.False(nco.SetFrequency(150e6));
                Assert.Equal(5ul, hwMgr.GetLatch("NCOChannel0Offset_0").Value);

                hwMgr.PreInitHardware();
                hwMgr.InitHardware();
                Assert.True(nco.SetFrequency(150e6));
                hwMgr.GetLatch("NCOReset_0").Set(0);

                Assert.True(nco.SetFrequency(150e6));
                Assert.Equal(0ul, hwMgr.GetLatch("NCOReset_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PSoCRunStateChangeStopsAtAPSoCErrorAndSkipsTheCurrentState()
        {
            HardwareManager hwMgr = Rig.Start("j21");
            try
            {
                Aif255PSoCControl psoc = (Aif255PSoCControl)hwMgr.GetHardware("Aif255PSoCControl");
                psoc.SimulatedHardware = false;
                HadsErrorBuilder.Instance.Clear();

                Assert.True(psoc.SetPSoCARunState(PSoCRunStates.All_PSoCs_Networked));
                Assert.Equal(0ul, hwMgr.GetLatch("PSoCATargetRunState_0").Value);

                hwMgr.GetLatch("PSoCARunStateErrorStatus_0").Set((byte)PSoCRunStateErrorCodes.Bias_Supply_Error);
                Assert.False(psoc.SetPSoCARunState(PSoCRunStates.ADC_Power_On));

                Assert.Equal((ulong)PSoCRunStates.ADC_Power_On, hwMgr.GetLatch("PSoCATargetRunState_0").Value);
                List<KeyValuePair<ReportEnumType, string>> reports = HadsErrorBuilder.Instance.Reports;
                Assert.Single(reports);
                Assert.Equal(ReportEnumType.MustRestartAnalyzer, reports[0].Key);
                Assert.Contains("4 - Bias_Supply_Error", reports[0].Value);
            }
            finally
            {
                HadsErrorBuilder.Instance.Clear();
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AdcPowerDetectorKeepsTheSizeOffsetAndSignExtendsItsResult()
        {
            HardwareManager hwMgr = Rig.Start("j21");
            try
            {
                Aif255AdcPowerDetector detector = (Aif255AdcPowerDetector)hwMgr.GetHardware("Aif255AdcPowerDetector");

                detector.SampleSizeExponent = 10;
                Assert.Equal(7ul, hwMgr.GetLatch("RmsMeanSize_0").Value);
                Assert.Equal(10, detector.SampleSizeExponent);
                Assert.Throws<Aif255AdcPowerDetectorException>(() => detector.SampleSizeExponent = 2);
                Assert.Equal(10, detector.SampleSizeExponent);

                hwMgr.GetLatch("RmsMeanResult_0").Set(0x3FFE0u);
                Assert.Equal(-2.0, detector.ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect.Slice3));
                Assert.Equal((ulong)Aif255AdcPowerDetectorMode.Mean, hwMgr.GetLatch("RmsMeanControlMode_0").Value);
                Assert.Equal(3ul, hwMgr.GetLatch("RmsMeanControlSelectSlice_0").Value);

                hwMgr.GetLatch("RmsMeanResult_0").Set(0x20u);
                Assert.Equal(2.0, detector.ReadRmsVoltage());
                Assert.Equal((ulong)Aif255AdcPowerDetectorSliceSelect.AllSlices, hwMgr.GetLatch("RmsMeanControlSelectSlice_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
