using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Second LO (reference board pots and PLL gain, PLL controller and its lock).</summary>
    public class SecondLOTests
    {
        private const int PotsAdjustFile = 622;

        /// <summary>Starts like Rig.Start, with a step between bind and init (to fill an EEPROM).</summary>
        private static HardwareManager StartWith(string model, Action<HardwareManager> beforeInit)
        {
            HardwareManager hwMgr = Rig.Build(model);
            PathModelOptions.Instance.Bind(hwMgr);
            PathModelOptions.Instance.Init();
            hwMgr.BindHardware();
            beforeInit(hwMgr);
            foreach (string calFile in AlignDataFactory.Instance.GetCalFileNames())
                AlignDataFactory.Instance.GetCalFile(calFile).DoNotify();
            hwMgr.PreInitHardware();
            hwMgr.InitHardware();
            return hwMgr;
        }

        /// <summary>Date row and the six pots (300 MHz mult, 2.4 GHz ref, 600 MHz saw, 7.2 GHz mod, 4.8 GHz LO, 2.4 GHz LO).</summary>
        private static BasicCalFile Pots(params double[] pots)
        {
            BasicCalFile file = new BasicCalFile();
            file.SetValue(0, 0, false);
            for (int i = 0; i < pots.Length; i++)
                file.SetValue(i + 1, pots[i], false);
            return file;
        }

        [Fact]
        public void SecondLOLoadsItsPotsFromEepromAtInitAndSetsThePllGainFromTheTuningCurve()
        {
            HardwareManager hwMgr = StartWith("secondlo", m =>
                ((SecondLOPlus)m.GetHardware("SecondLO")).WriteCalFile(PotsAdjustFile, Pots(11, 22, 33, 44, 55, 66)));
            try
            {
                SecondLOPlus secondLO = (SecondLOPlus)hwMgr.GetHardware("SecondLO");
                Assert.Equal(11ul, hwMgr.GetLatch("RefDb300MHzMultAlcLevel_0").Value);
                Assert.Equal(22ul, hwMgr.GetLatch("SecondLOREFALCDac_0").Value);
                Assert.Equal(33ul, hwMgr.GetLatch("RefDb600MHzSawTune_0").Value);
                Assert.Equal(44ul, hwMgr.GetLatch("RefDb7200MHzModTune_0").Value);
                Assert.Equal(55ul, hwMgr.GetLatch("SecondLODROALCDac_0").Value);
                Assert.Equal(66ul, hwMgr.GetLatch("RefDb2400MVcoLevel_0").Value);
                Assert.True(secondLO.Saw600MHzAligned);
                Assert.Equal(1ul, hwMgr.GetLatch("Ref4800MHzToLO_0").Value);
                Assert.True(secondLO.TuningCurveCoefficientsValid);

                // A new tune voltage recomputes the gain: slope 5e7 + 2 * 1e6 * 5 V = 6e7 Hz/V at
                // 0.0025 V/rad gives 150000 / 150000 / 7.85232 = -17.9 dB, nearest range -18 dB
                // (setting 4).
                BasicCalFile loopBandwidth = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth");
                loopBandwidth[1] = 5.0;
                Assert.Equal(4ul, hwMgr.GetLatch("SecondLOPLLGainLevel_0").Value);
                // Without a tune voltage the slope falls back to 120000 Hz/V: 500 / 7.85232 gives
                // 36.1 dB, beyond the top range (15 dB, setting 15).
                loopBandwidth[1] = 0.0;
                Assert.Equal(15ul, hwMgr.GetLatch("SecondLOPLLGainLevel_0").Value);

                secondLO.SelectRefFreqToLO(1);
                Assert.Equal(1ul, hwMgr.GetLatch("Ref4800MHz7200MHzSwitch_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PotsEepromRecordRoundTripsAndAChecksumFailureLeavesTheFileAlone()
        {
            HardwareManager hwMgr = Rig.Start("secondlo");
            try
            {
                SecondLOPlus secondLO = (SecondLOPlus)hwMgr.GetHardware("SecondLO");
                secondLO.WriteCalFile(PotsAdjustFile, Pots(1, 2, 3, 4, 5, 250));

                BasicCalFile read = Pots(0, 0, 0, 0, 0, 0);
                secondLO.ReadCalFile(PotsAdjustFile, read);
                Assert.Equal(new double[] { 1, 2, 3, 4, 5, 250 },
                    new double[] { read[1], read[2], read[3], read[4], read[5], read[6] });

                // One flipped pot byte no longer matches the checksum in bytes 0-1.
                byte[] pot = new byte[1];
                secondLO.REFDB_PotsAdjustLatch.Get(1, pot, 14);
                pot[0] ^= 0x01;
                secondLO.REFDB_PotsAdjustLatch.Set(1, pot, 14);
                BasicCalFile reread = Pots(7, 7, 7, 7, 7, 7);
                Exception e = Assert.Throws<Exception>(() => secondLO.ReadCalFile(PotsAdjustFile, reread));
                Assert.Contains("Checksum failure", e.Message);
                Assert.Equal(7, reread[5]);

                // The record has exactly the date and six pots.
                e = Assert.Throws<Exception>(() => secondLO.WriteCalFile(PotsAdjustFile, Pots(1, 2, 3)));
                Assert.Contains("count error", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PllControllerProgramsFourGigahertzAndReportsTheLock()
        {
            HardwareManager hwMgr = Rig.Start("secondlo");
            try
            {
                SecondLOPLLControllerP3 pll = (SecondLOPLLControllerP3)hwMgr.GetHardware("SecondLOPLLController");
                Assert.Equal(4e9, pll.SecondLOFreqInHz);
                // The last of the 17 command words.
                Assert.Equal(0x260024B2ul, hwMgr.GetLatch("SecondLOPLLCommand_0").Value);
                Assert.Equal(FrequencyReferenceLockStatus.Locked, StatusReporter.Instance.Get4800MHzSecondLOLockStatus());
                // Locked: the unlock interrupt is armed, the relock one is not.
                Assert.Equal(1ul, hwMgr.GetLatch("SecondLOPLLUnlockEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("SecondLOPLLRelockEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SecondLOPLLSrqEnable_0").Value);

                // The same frequency again sends nothing; a frequency without a command list is
                // ignored.
                ManagedLatch command = hwMgr.GetLatch("SecondLOPLLCommand_0");
                command.Set(0u);
                pll.SetupSecondLOFreq(4e9);
                pll.SetupSecondLOFreq(5e9);
                Assert.Equal(0ul, command.Value);
                Assert.Equal(4e9, pll.SecondLOFreqInHz);

                // The filter-margin flag turns the next request into 3.995 GHz, once.
                pll.FilterMarginFlag = true;
                pll.SetupSecondLOFreq(4e9);
                Assert.Equal(3.995e9, pll.SecondLOFreqInHz);
                Assert.Equal(0x260024B2ul, command.Value);
                Assert.False(pll.FilterMarginFlag);
                pll.SetupSecondLOFreq(4e9);
                Assert.Equal(4e9, pll.SecondLOFreqInHz);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PllControllerReportsAnUnlockAndTheRelockInterruptClearsIt()
        {
            HardwareManager hwMgr = Rig.Start("secondlo");
            try
            {
                SecondLOPLLControllerP3 pll = (SecondLOPLLControllerP3)hwMgr.GetHardware("SecondLOPLLController");
                hwMgr.GetLatch("SecondLOPLLStatus_0").Set(1);
                pll.Init2LOAndSetupInterruptRegisters();
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, StatusReporter.Instance.Get4800MHzSecondLOLockStatus());
                Assert.Equal(0ul, hwMgr.GetLatch("SecondLOPLLUnlockEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SecondLOPLLRelockEnable_0").Value);

                // An interrupt without SRQ is not the second LO's.
                hwMgr.GetLatch("SecondLOPLLInterruptsStatus_0").Set(0x04);
                pll.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, StatusReporter.Instance.Get4800MHzSecondLOLockStatus());

                // Relock: reported, cleared, and the unlock interrupt armed in its place.
                hwMgr.GetLatch("SecondLOPLLSrqStatus_0").Set(1);
                pll.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceLockStatus.Locked, StatusReporter.Instance.Get4800MHzSecondLOLockStatus());
                Assert.Equal(0x04ul, hwMgr.GetLatch("SecondLOPLLInterruptsClear_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SecondLOPLLUnlockEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("SecondLOPLLRelockEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SecondLOPLLSrqEnable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
