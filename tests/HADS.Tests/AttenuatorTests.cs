/*
 * These tests start a simulated rig with Rig.Start, fetch attenuators and gains from the
 * HardwareManager by name, and write values in dB. They then check the raw latch values, the dB
 * value read back, counters in HardwareStatistics and the settling time queued on the
 * HadsHardwareSettling singleton. That singleton keeps pending settling between calls, so tests
 * call WaitForSettling before they measure a new settling time and again at the end. Locking a
 * latch shows that a write is dropped while the latch is locked.
 */
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Input attenuation, mechanical, electronic and their variants.</summary>
    public class AttenuatorTests
    {
        [Fact]
        public void MechAttenuatorWritesSectionPatternCountsSectionsAndQueuesSettling()
        {
            HardwareManager hwMgr = Rig.Start("atten");
            Gain atten = (Gain)hwMgr.GetHardware("MechAttenuator");
            HardwareStatistics stats = (HardwareStatistics)hwMgr.GetHardware("HardwareStatistics");
            Assert.Equal(63ul, hwMgr.GetLatch("MechAtten_0").Value);      // Init: 70 dB, every section in
            // The section counters are read before the change, so the later assertion checks only
            // what this write adds and not what init already counted.
            int a2 = stats.AttenA2dB, b2 = stats.AttenB2dB, a6 = stats.Atten6dB, a10 = stats.Atten10dB, a20 = stats.Atten20dB, a30 = stats.Atten30dB;
            // Clears the settling queued by init, so CurrentSettlingTimeSec below reflects only
            // the 26 dB write.
            HadsHardwareSettling.Instance.WaitForSettling(false, false);

            atten.SetCurrentValueInDB(26, false);

            Assert.Equal(24ul, hwMgr.GetLatch("MechAtten_0").Value);      // 6 dB (8) + 20 dB (16)
            Assert.Equal(26.0, atten.GetCurrentValueInDB());
            // Going from all sections in (63) to 6 + 20 dB, four sections leave the path: both 2
            // dB, 10 dB and 30 dB. Only their counters rise; the 6 and 20 dB sections stay in and
            // are not counted.
            Assert.Equal(new[] { a2 + 1, b2 + 1, a6, a10 + 1, a20, a30 + 1 },
                new[] { stats.AttenA2dB, stats.AttenB2dB, stats.Atten6dB, stats.Atten10dB, stats.Atten20dB, stats.Atten30dB });
            // The upper bound sits just above 100 ms to allow for timing slack in the queued
            // settling.
            Assert.InRange(HadsHardwareSettling.Instance.CurrentSettlingTimeSec(false, false), 0.05, 0.101);

            // 95 dB is clamped to the 70 dB maximum, so every section goes back in and the latch
            // returns to its init pattern.
            atten.SetCurrentValueInDB(95, false);                          // above the maximum: 70 dB
            Assert.Equal(63ul, hwMgr.GetLatch("MechAtten_0").Value);
            Assert.Equal(70.0, atten.GetCurrentValueInDB());
            HadsHardwareSettling.Instance.WaitForSettling(false, false);
        }

        [Fact]
        public void MmWaveAttenuatorCountsItsTwentyDBCardAndKeepsTheDetectorBitOutOfTheValue()
        {
            HardwareManager hwMgr = Rig.Start("atten");
            Gain atten = (Gain)hwMgr.GetHardware("mmWaveMechAttenuator");
            HardwareStatistics stats = (HardwareStatistics)hwMgr.GetHardware("HardwareStatistics");
            // Starting from 0 dB means the next write changes only the 20 dB card, so exactly one
            // counter should move.
            atten.SetCurrentValueInDB(0, false);
            int a20 = stats.Atten20dB, a2 = stats.AttenA2dB;

            atten.SetCurrentValueInDB(20, false);

            Assert.Equal(0x04ul, hwMgr.GetLatch("mmWaveMechAtten_0").Value);
            Assert.Equal(a20 + 1, stats.Atten20dB);
            // The 2 dB counter stays flat because that section did not switch.
            Assert.Equal(a2, stats.AttenA2dB);

            ((BasicSwitch)hwMgr.GetHardware("RFCalInputSwitch")).SwitchPosition = BasicSwitch.PositionEnum.Closed;
            atten.SetCurrentValueInDB(22, false);
            // Beyond the 20 dB card's 0x04, the remaining 0x50 holds the 2 dB A section and the
            // detector bit set by closing RFCalInputSwitch. The read-back of 22 dB shows that the
            // detector bit is not counted in the dB value.
            Assert.Equal(0x54ul, hwMgr.GetLatch("mmWaveMechAtten_0").Value);  // 20 dB + 2 dB A + detector bit
            Assert.Equal(22.0, atten.GetCurrentValueInDB());
        }

        [Fact]
        public void EconomyElectronicAttenuatorSplitsItsCodeWritesTheCalPatternAndSettlesOnTheSlowestBit()
        {
            HardwareManager hwMgr = Rig.Start("atten");
            Gain atten = (Gain)hwMgr.GetHardware("EconElecAttenuator");
            HadsHardwareSettling.Instance.WaitForSettling(false, false);
            Assert.Equal(0.0, atten.CurrentValueInDB);                    // Init: 0 dB, both latches 0

            // The low latch holds the 2 and 4 dB bits, so 8 dB is written as 6, and the 16 dB
            // latch stays 0.
            atten.CurrentValueInDB = 9;                                    // rounds down to 8 dB: the 2 and 4 dB bits

            Assert.Equal(6ul, hwMgr.GetLatch("EconElecAttLow_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("EconElecAtt16_0").Value);
            // The cal latch gets its own pattern for this setting, written together with the
            // attenuation bits.
            Assert.Equal(0x0Dul, hwMgr.GetLatch("EattCal_0").Value);
            Assert.Equal(8.0, atten.CurrentValueInDB);
            Assert.InRange(HadsHardwareSettling.Instance.CurrentSettlingTimeSec(false, false), 0.02, 0.041);
            HadsHardwareSettling.Instance.WaitForSettling(false, false);

            atten.CurrentValueInDB = 16;
            Assert.Equal(0ul, hwMgr.GetLatch("EconElecAttLow_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("EconElecAtt16_0").Value);
            Assert.Equal(16.0, atten.CurrentValueInDB);
            // Switching the 16 dB bit queues a longer settling time (50 to 71 ms) than the low
            // bits did (20 to 41 ms), so the slowest bit that changed sets the settling time.
            Assert.InRange(HadsHardwareSettling.Instance.CurrentSettlingTimeSec(false, false), 0.05, 0.071);
            HadsHardwareSettling.Instance.WaitForSettling(false, false);

            hwMgr.GetLatch("EconElecAttLow_0").Lock = true;                 // a locked latch leaves the setting alone
            atten.CurrentValueInDB = 4;
            hwMgr.GetLatch("EconElecAttLow_0").Lock = false;
            // The read-back is still 16 dB, so the write of 4 dB was dropped while the low latch
            // was locked.
            Assert.Equal(16.0, atten.CurrentValueInDB);

            atten.CurrentValueInDB = 12;                                   // 12 dB has no key: rounds down to 8 dB
            Assert.Equal(6ul, hwMgr.GetLatch("EconElecAttLow_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("EconElecAtt16_0").Value);
            Assert.Equal(8.0, atten.CurrentValueInDB);
            atten.CurrentValueInDB = 1;                                    // rounds down to 0 dB
            Assert.Equal(0ul, hwMgr.GetLatch("EconElecAttLow_0").Value);
            Assert.Equal(0.0, atten.CurrentValueInDB);
            HadsHardwareSettling.Instance.WaitForSettling(false, false);
        }

        [Fact]
        public void EconomyElectronicAttenuatorRev1ReadsZeroAfterInitAndRoundsOneDecibelDownToZero()
        {
            HardwareManager hwMgr = Rig.Start("atten");
            Gain atten = (Gain)hwMgr.GetHardware("EconElecAttenuatorRev1");
            Assert.Equal(0.0, atten.CurrentValueInDB);                    // Init: 0 dB, latch 0

            atten.CurrentValueInDB = 6;
            // This revision uses a single latch; the test checks the value it writes for 6 dB.
            Assert.Equal(4ul, hwMgr.GetLatch("EconElecAttRev1_0").Value);
            atten.CurrentValueInDB = 1;
            Assert.Equal(0ul, hwMgr.GetLatch("EconElecAttRev1_0").Value);
            Assert.Equal(0.0, atten.CurrentValueInDB);
        }

        [Fact]
        public void GainWithBypassClosesTheBypassAtItsMinimumAndALockedBypassLocksTheGain()
        {
            HardwareManager hwMgr = Rig.Start("atten");
            Gain gain = (Gain)hwMgr.GetHardware("BypassedGain");

            gain.SetCurrentValueInDB(10, false);
            Assert.Equal(0ul, hwMgr.GetLatch("GainBypassSwitch_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("BypassedGain_0").Value);
            Assert.Equal(10.0, gain.GetCurrentValueInDB());

            // -5 dB is below the minimum, so the bypass closes (1), the gain latch clears and the
            // read-back is 0 dB.
            gain.SetCurrentValueInDB(-5, false);
            Assert.Equal(1ul, hwMgr.GetLatch("GainBypassSwitch_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("BypassedGain_0").Value);
            Assert.Equal(0.0, gain.GetCurrentValueInDB());

            hwMgr.GetLatch("GainBypassSwitch_0").Lock = true;
            // Locking the bypass latch alone is enough to report the whole gain as locked.
            Assert.True(gain.Locked);
            gain.SetCurrentValueInDB(20, false);
            hwMgr.GetLatch("GainBypassSwitch_0").Lock = false;
            // Both latches keep their -5 dB state, so the 20 dB write had no effect.
            Assert.Equal(0ul, hwMgr.GetLatch("BypassedGain_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("GainBypassSwitch_0").Value);
        }

        [Fact]
        public void LiteAttenuatorsSplitTheEvenTotalOverThePadsAndPickTheSixteenDBSettling()
        {
            HardwareManager hwMgr = Rig.Start("attenlite");
            Gain mech = (Gain)hwMgr.GetHardware("MechAttenuator");
            Gain elec = (Gain)hwMgr.GetHardware("ElecAttenuator");
            Gain pad16 = (Gain)hwMgr.GetHardware("MechAttenuator16");
            HardwareStatistics stats = (HardwareStatistics)hwMgr.GetHardware("HardwareStatistics");
            int fixedAtten = stats.FixedAtten;

            mech.CurrentValueInDB = 30;
            // The odd total is rounded down to an even 32 dB, which is then spread over the 20, 8
            // and 4 dB pads; the 16 and 2 dB pads stay out.
            elec.CurrentValueInDB = 3;                                     // total 33 goes out as 32: 20 + 8 + 4

            Assert.Equal(new ulong[] { 1, 0, 1, 1, 0 }, new[] {
                hwMgr.GetLatch("MechAtten20_0").Value, hwMgr.GetLatch("MechAtten16_0").Value,
                hwMgr.GetLatch("MechAtten8_0").Value, hwMgr.GetLatch("MechAtten4_0").Value,
                hwMgr.GetLatch("MechAtten2_0").Value });
            // Each device still reads back the value it was given, not its share of the split.
            Assert.Equal(30.0, mech.CurrentValueInDB);
            Assert.Equal(3.0, elec.CurrentValueInDB);
            // The fixed attenuation counter rises by one for this change.
            Assert.Equal(fixedAtten + 1, stats.FixedAtten);

            elec.CurrentValueInDB = 0;
            mech.CurrentValueInDB = 16;                                    // the 8 dB pad switches too: short settling
            // Going from 30 to 16 dB moves both the 16 and 8 dB pads, and the 16 dB pad gets the
            // short 30 ms settling.
            Assert.Equal(30.0, pad16.SettlingInMilliSecs);
            mech.CurrentValueInDB = 24;
            mech.CurrentValueInDB = 8;                                     // the 16 dB pad switches alone
            // From 24 (16 + 8) down to 8 dB only the 16 dB pad changes, so it gets the long 500 ms
            // settling.
            Assert.Equal(500.0, pad16.SettlingInMilliSecs);
            Assert.Equal(0ul, hwMgr.GetLatch("MechAtten16_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("MechAtten8_0").Value);

            mech.CurrentValueInDB = 20;
            elec.CurrentValueInDB = 45;                                    // 40 dB at most, and 50 dB in all
            // 45 dB is first clamped to 40 dB. With the mechanical part at 20 dB the total of 60
            // dB is over the 50 dB limit, so the electronic part is cut to 30 dB.
            Assert.Equal(30.0, elec.CurrentValueInDB);
            // Drains the queued settling so it does not carry into the next test.
            HadsHardwareSettling.Instance.WaitForSettling(false, false);
        }
    }
}
