/*
 * Tests for the RF preselector hardware objects. Each test gets a HardwareManager from Rig, sets
 * properties or raw latches, then reads latch values back to see what the hardware code wrote.
 * Most tests start the "rfpresel" rig; the model-based ones use Rig.StartModel and shut the
 * hardware down in finally. StatusReporter.Instance is a single shared object, so tests that raise
 * overload or switch-error flags clear them in finally, and later tests start without those flags.
 * Sweep tests call PreviewFullSweep, then InitializeFullSweep, then SetupSweep, and check the
 * latches after each stage.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>RF preselector input control (overload thresholds and status), LISN control, the conducted filter bank and the radiated filter sweep (on the start's model).</summary>
    public class RFPreselectorTests
    {
        [Fact]
        public void OverloadThresholdIsWrittenAndOverloadIsReportedThenCleared()
        {
            HardwareManager hwMgr = Rig.Start("rfpresel");
            RFPreselInputControl input = (RFPreselInputControl)hwMgr.GetHardware("InputControl");
            ManagedLatch status = hwMgr.GetLatch("RFPreselInterruptsStatus_0");
            ManagedLatch clear = hwMgr.GetLatch("RFPreselInterruptsClear_0");
            try
            {
                // The clear latch is zeroed first, so the 0xFF checked below can only come from
                // the threshold write.
                clear.Set(0);
                input.ConductedOverloadThreshold = 200;
                Assert.Equal(200ul, hwMgr.GetLatch("ConductedOverloadDac_0").Value);
                // The status register is cleared before the threshold changes.
                Assert.Equal(0xFFul, clear.Value);

                // Only the radiated overload bit is raised; the query and report steps must turn
                // that into both the input control's flag and the reporter's flag.
                status.Set((uint)RFPreselInputControl.OverloadStatusBitsRegister.RadiatedOverloadINT);
                // The clear latch is zeroed again, so the next 0xFF shows that the query itself
                // acknowledged the pending interrupt.
                clear.Set(0);
                input.QueryRFPreselOverloadStatus();
                input.ReportRFPreselOverloadStatus();
                Assert.True(input.RFPreselectorOverloaded);
                Assert.True(StatusReporter.Instance.GetRFPreselOverload());
                Assert.Equal(0xFFul, clear.Value);

                // Dropping the status bit and repeating query then report must lower both flags,
                // so a report also clears flags and does not only set them.
                status.Set(0);
                input.QueryRFPreselOverloadStatus();
                input.ReportRFPreselOverloadStatus();
                Assert.False(input.RFPreselectorOverloaded);
                Assert.False(StatusReporter.Instance.GetRFPreselOverload());
            }
            finally
            {
                // The reporter is shared across tests, so the overload flag is cleared here even
                // if an assertion failed.
                StatusReporter.Instance.ClearRFPreselOverload();
            }
        }

        [Fact]
        public void SwitchErrorsAreReportedOnceAndClearedWhenGone()
        {
            HardwareManager hwMgr = Rig.Start("rfpresel");
            RFPreselInputControl input = (RFPreselInputControl)hwMgr.GetHardware("InputControl");
            ManagedLatch status = hwMgr.GetLatch("RFPreselInterruptsStatus_0");
            try
            {
                status.Set((uint)(RFPreselInputControl.OverloadStatusBitsRegister.BypassSWErrorINT |
                                  RFPreselInputControl.OverloadStatusBitsRegister.RF2SWErrorINT));
                input.QueryRFPreselOverloadStatus();
                input.ReportRFPreselOverloadStatus();
                Assert.True(StatusReporter.Instance.GetRFPreselBypassSwitchError());
                Assert.True(StatusReporter.Instance.GetRFPreselRF2SwitchError());
                Assert.False(input.RFPreselectorOverloaded);

                // An all-zero status must remove both error flags, so reported errors do not stay
                // latched in the reporter.
                status.Set(0);
                input.QueryRFPreselOverloadStatus();
                input.ReportRFPreselOverloadStatus();
                Assert.False(StatusReporter.Instance.GetRFPreselBypassSwitchError());
                Assert.False(StatusReporter.Instance.GetRFPreselRF2SwitchError());
            }
            finally
            {
                StatusReporter.Instance.ClearRFPreselBypassSwitchError();
                StatusReporter.Instance.ClearRFPreselRF2SwitchError();
            }
        }

        [Fact]
        public void LisnOutputFollowsLineEarthAndCustomSettings()
        {
            HardwareManager hwMgr = Rig.Start("rfpresel");
            RFPreselLISNControl lisn = (RFPreselLISNControl)hwMgr.GetHardware("RFPreselLISNControl");
            ManagedLatch output = hwMgr.GetLatch("IOBUserPortWrite_0");
            // Starting the rig leaves the user port output at 0x1F before any LISN setting is
            // processed.
            Assert.Equal(0x1Ful, output.Value);

            // A 3-phase network is earthed in conducted mode, a 1-phase one in radiated mode.
            lisn.LISNType = LISNType.Lisn_5uh_3ph;
            lisn.UserPortLine = UserPortLine.Pos;
            lisn.ProtectiveEarthMode = LISNPEarth.Conducted;
            lisn.ProcessOutput();
            // 0x0D and the 1-phase result 0x1D differ only in bit 0x10, so earthing the network is
            // what clears that bit.
            Assert.Equal(0x0Dul, output.Value);
            lisn.LISNType = LISNType.Lisn_50uh_1ph;
            lisn.ProcessOutput();
            Assert.Equal(0x1Dul, output.Value);
            lisn.UserPortLine = UserPortLine.PosAndNeg2;
            lisn.ProtectiveEarthMode = LISNPEarth.Radiated;
            lisn.ProcessOutput();
            // A 1-phase network under radiated earth is earthed, so bit 0x10 is clear again, and
            // the line setting changes the low bits to 0x07.
            Assert.Equal(0x07ul, output.Value);

            // Servicing ignores the earth; the high-pass filter clears bit 0x10.
            lisn.LISNType = LISNType.Servicing;
            lisn.UserPortLine = UserPortLine.Neg;
            lisn.HighPassFilterMode = true;
            lisn.ProcessOutput();
            // Neg with high-pass on gives 0x0E: bit 0x10 is cleared by the filter and not by any
            // earth setting.
            Assert.Equal(0x0Eul, output.Value);

            // A derived output forces both user ports to output (switch position Two).
            lisn.UserPort1Direction = LISNUserPortDirection.In;
            // Setting the direction writes the switch latch at once (0), and the next
            // ProcessOutput overrides it.
            Assert.Equal(0ul, hwMgr.GetLatch("IOBUserPort1DirectionSwitch_0").Value);
            lisn.ProcessOutput();
            Assert.Equal(LISNUserPortDirection.Out, lisn.UserPort1Direction);
            Assert.Equal(1ul, hwMgr.GetLatch("IOBUserPort1DirectionSwitch_0").Value);

            // With the custom port enabled, the output is exactly CustomOutput (0x42) and none of
            // the LISN-derived bits are merged in.
            lisn.CustomUserPortEnabled = true;
            lisn.CustomOutput = 0x42;
            lisn.ProcessOutput();
            Assert.Equal(0x42ul, output.Value);
        }

        /// <summary>
        /// Builds a one-segment sweep entry on RFBand0 starting at startFreq, with a single LO
        /// segment whose constructor arguments are passed as they stand.
        /// </summary>
        private static SweepSegmentInfo PreselSegment(double startFreq)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = startFreq;
            segment.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            segment.LOSegments.Add(new LODataAcqSegment(101, 322.5e6, 1, 1, default(LOMode)));
            return segment;
        }

        [Fact]
        public void StartModelLockedConductedOverloadDacIsInterpolatedFromTheShippedFiles()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                RFPreselector presel = (RFPreselector)hwMgr.GetHardware("RFPreselector");
                // An empty preview sweep is run before the band lock is set, so the preselector
                // has its state in place without any segments.
                presel.PreviewFullSweep(new SweepSegmentInfo[0]);
                presel.RFPreselBandLock = RFPresel_BandLockEnum.bandlock2LoConducted;
                // Worked example: 100 + (2 − 1) / (3 − 1) × (120 − 100) = 110, written to the
                // radiated overload DAC latch even though the band lock is conducted.
                presel.ConfigurePreselOverloadDACforTDS(2e6, 1e3);
                // config/AlignData/RFPreselOverload*: 2 MHz halfway between 1 MHz (100) and 3 MHz (120).
                Assert.Equal(110ul, hwMgr.GetLatch("RadiatedOverloadDac_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void LockedConductedSweepPreselectsWritesTheInterpolatedOverloadDacAndReportsOverload()
        {
            HardwareManager hwMgr = Rig.Start("rfpresel");
            RFPreselector presel = (RFPreselector)hwMgr.GetHardware("RFPreselector");
            RFPreselInputControl input = (RFPreselInputControl)hwMgr.GetHardware("InputControl");
            try
            {
                // Init: bypassed (input and coaxial switches open), through path.
                Assert.Equal(0ul, hwMgr.GetLatch("RFPreselCoaxialSwitch_0").Value);
                // Before any band lock, the coaxial switch is open (0) and the through path is
                // selected (1).
                Assert.Equal(1ul, hwMgr.GetLatch("RFPreselThruPathSwitch_0").Value);

                // Setting the conducted band lock changes the route by itself: the filter route
                // becomes Conducted, and the through-path and filter-path switches both drop to 0.
                presel.RFPreselBandLock = RFPresel_BandLockEnum.bandlock2LoConducted;
                Assert.Equal(RFPreselector.FilterPathEnum.Conducted, presel.FilterRoute);
                Assert.Equal(0ul, hwMgr.GetLatch("RFPreselThruPathSwitch_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("RFPreselFilterPathSwitch_0").Value);

                SweepSegmentInfo[] sweep = { PreselSegment(2e6) };
                presel.PreviewFullSweep(sweep);
                presel.InitializeFullSweep(sweep);
                // An overload is pending when the route switches; it is read after the settling.
                hwMgr.GetLatch("RFPreselInterruptsStatus_0").Set((uint)RFPreselInputControl.OverloadStatusBitsRegister.ConductedOverloadINT);
                presel.SetupSweep(sweep[0]);

                // 2 MHz lies halfway between the 1 MHz (100) and 3 MHz (120) points.
                Assert.Equal(110, presel.RFPreselectorSegments[0].RFPreselOverloadDac);
                Assert.Equal(110ul, hwMgr.GetLatch("ConductedOverloadDac_0").Value);
                // The unused radiated path gets the byte maximum 255, while the conducted path
                // gets the interpolated 110.
                Assert.Equal(255ul, hwMgr.GetLatch("RadiatedOverloadDac_0").Value);
                Assert.Equal(RFPreselector.RFPreselectorRouteSelectEnum.Preselected, presel.RFPreselectorRoute);
                // Preselecting closes both the coaxial and the input switch, the reverse of the
                // bypassed state checked at the start.
                Assert.Equal(1ul, hwMgr.GetLatch("RFPreselCoaxialSwitch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("RFPreselInputSwitch_0").Value);
                Assert.True(input.RFPreselectorOverloaded);
                Assert.True(StatusReporter.Instance.GetRFPreselOverload());
            }
            finally
            {
                StatusReporter.Instance.ClearRFPreselOverload();
            }
        }

        [Fact]
        public void StartModelAutoSweepTunesTheRadiatedFilterOverTheLOSpanAndLeavesOtherSegmentsInactive()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                RFPreselector presel = (RFPreselector)hwMgr.GetHardware("RFPreselector");
                // The LO sweeps from 90 MHz, acquires 100 to 140 MHz at 20 GHz/s, and band break
                // 11 puts the segment in the 70 to 150 MHz radiated band.
                SweepSegmentInfo segment = PreselSegment(90e6);
                segment.BandBreakIndex = 11;
                LODataAcqSegment lo = (LODataAcqSegment)segment.LOSegments[0];
                lo.SegmentType = SegmentType.DataAcq;
                lo.Start.Freq = 90e6;
                lo.DataAcqStart.Freq = 100e6;
                lo.DataAcqStop.Freq = 140e6;
                lo.SweepRate = 20e9;
                // A second LO segment of type Transition is added as the retrace; it must produce
                // a preselector segment that is marked inactive.
                LODataAcqSegment retrace = new LODataAcqSegment(101, 322.5e6, 1, 1, default(LOMode));
                retrace.SegmentType = SegmentType.Transition;
                segment.LOSegments.Add(retrace);
                SweepSegmentInfo[] sweep = { segment };

                presel.PreviewFullSweep(sweep);
                RFPreselectorSegment active = (RFPreselectorSegment)segment.RFPreselectorSegments[0];
                Assert.Equal(RFPresel_BandLockEnum.Radiated70MHz150MHz, active.Band);
                // 10 MHz from the LO start to the acquisition start at 20 GHz/s.
                Assert.Equal(0.5e-3, active.PreSweepTime, 12);
                Assert.False(((RFPreselectorSegment)segment.RFPreselectorSegments[1]).RFPreselectorActive);

                presel.InitializeFullSweep(sweep);
                // After InitializeFullSweep the preselector's own list holds a single segment,
                // although the sweep segment carried two preselector entries.
                Assert.Single(presel.RFPreselectorSegments);
                // A radiated band without overload rows takes the byte maximum.
                Assert.Equal(255, active.RFPreselOverloadDac);

                presel.SetupSweep(segment);
                // Widened back to the LO start: 90 MHz and 140 MHz as 16-bit fractions of 4 GHz.
                Assert.Equal(1475ul, hwMgr.GetLatch("RadStartFrequencyLatch_0").Value);
                Assert.Equal(2294ul, hwMgr.GetLatch("RadStopFrequencyLatch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("RadSweepEnableLatch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("RFPreselFilterPathSwitch_0").Value);
                // The retrace segment comes last and bypasses the filter.
                Assert.Equal(RFPreselector.RFPreselectorRouteSelectEnum.Bypassed, presel.RFPreselectorRoute);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadDacTakesTheEndPointsOutsideTheTableAndTheMaximumWithoutRows()
        {
            HardwareManager hwMgr = Rig.Start("rfpresel");
            RFPreselector presel = (RFPreselector)hwMgr.GetHardware("RFPreselector");
            ManagedLatch radiated = hwMgr.GetLatch("RadiatedOverloadDac_0");
            presel.PreviewFullSweep(new SweepSegmentInfo[0]);

            presel.RFPreselBandLock = RFPresel_BandLockEnum.bandlock2LoConducted;
            // 8 MHz lies above the last table point, so the last value (140) is used instead of
            // extrapolating; 0.5 MHz below the first point gives the first value (100).
            presel.ConfigurePreselOverloadDACforTDS(8e6, 1e3);
            Assert.Equal(140ul, radiated.Value);
            presel.ConfigurePreselOverloadDACforTDS(0.5e6, 1e3);
            Assert.Equal(100ul, radiated.Value);

            // The second input has no rows of its own yet, so nothing is found for it.
            presel.RfSignalInput2Selected = true;
            Assert.Equal(0ul, hwMgr.GetLatch("RFPreselFilter2ndInputSwitch_0").Value);
            presel.ConfigurePreselOverloadDACforTDS(2e6, 1e3);
            Assert.Equal(255ul, radiated.Value);
            presel.RfSignalInput2Selected = false;
            // The 2 to 5 MHz conducted band also has no rows in the tables, so it also falls back
            // to 255.
            presel.RFPreselBandLock = RFPresel_BandLockEnum.Conducted2MHz5MHz;
            presel.ConfigurePreselOverloadDACforTDS(2e6, 1e3);
            Assert.Equal(255ul, radiated.Value);
        }

        [Fact]
        public void Rev1SweepWritesTwelveBitThresholdsAndDisablesTheUnusedPathAt1023()
        {
            // The Rev1 rig uses 12-bit overload latches, so the unused path is parked at 1023
            // rather than 255.
            HardwareManager hwMgr = Rig.Start("rfpreselrev1");
            RFPreselectorRev1 presel = (RFPreselectorRev1)hwMgr.GetHardware("RFPreselector");
            ManagedLatch conducted = hwMgr.GetLatch("ConductedOverloadDacLatch12_0");
            ManagedLatch radiated = hwMgr.GetLatch("RadiatedOverloadDacLatch12_0");
            // Init bypasses the filter through the thru-path switch.
            Assert.Equal(1ul, hwMgr.GetLatch("RFPreselThruPathSwitch_0").Value);

            // No band lock, as Init leaves it: a sweeping low-route segment is tuned from the sweep.
            SweepSegmentInfo swept = PreselSegment(2e6);
            ((LODataAcqSegment)swept.LOSegments[0]).SegmentType = SegmentType.DataAcq;
            // The preview runs with no band lock set, so the band, activity and sweep rate of the
            // segment must come from the sweep itself.
            presel.PreviewFullSweep(new[] { swept });
            RFPreselectorSegment fromSweep = (RFPreselectorSegment)swept.RFPreselectorSegments[0];
            Assert.True(fromSweep.RFPreselectorActive);
            Assert.NotEqual(RFPresel_BandLockEnum.NotAssigned, fromSweep.Band);
            Assert.NotEqual(0.0, fromSweep.SweepRate);

            presel.RFPreselBandLock = RFPresel_BandLockEnum.bandlock2LoConducted;
            SweepSegmentInfo[] sweep = { PreselSegment(2e6) };
            presel.PreviewFullSweep(sweep);
            presel.InitializeFullSweep(sweep);
            presel.SetupSweep(sweep[0]);
            Assert.Equal(110ul, conducted.Value);
            // Conducted gets the same interpolated 110 as on the byte DAC, and the unused radiated
            // path gets the 12-bit maximum 1023.
            Assert.Equal(1023ul, radiated.Value);
            Assert.Equal(0ul, hwMgr.GetLatch("RFPreselThruPathSwitch_0").Value);

            // A conducted filter of the Rev1 bank without overload rows: its filter is selected and
            // its threshold is the 12-bit maximum, not the byte maximum.
            presel.RFPreselBandLock = RFPresel_BandLockEnum.Conducted2M;
            // Conducted2M selects path 4, and without overload rows its threshold is 1023.
            presel.PreviewFullSweep(sweep);
            presel.InitializeFullSweep(sweep);
            presel.SetupSweep(sweep[0]);
            Assert.Equal(4ul, hwMgr.GetLatch("CondPathSelect_0").Value);
            Assert.Equal(1023ul, conducted.Value);

            // A radiated band with no step attenuator entry (the model has no such cal file).
            presel.RFPreselBandLock = RFPresel_BandLockEnum.Radiated30M;
            // The band lock still reaches the radiated control's BandSelect, even though the model
            // has no step attenuator calibration for this band.
            Assert.Equal(RFPresel_BandLockEnum.Radiated30M, ((RadiatedFilterControlRev1)hwMgr.GetHardware("RadiatedControl")).BandSelect);
        }

        [Fact]
        public void ConductedFilterFollowsTheActiveConductedSegmentAndAttenuatesInHalfDecibels()
        {
            HardwareManager hwMgr = Rig.Start("rfpresel");
            ConductedFilterControlRev1 conducted = (ConductedFilterControlRev1)hwMgr.GetHardware("ConductedControl");
            ManagedLatch path = hwMgr.GetLatch("CondPathSelect_0");
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.RFPreselectorSegments.Add(new RFPreselectorSegment { RFPreselectorActive = true, Band = RFPresel_BandLockEnum.Radiated30M });
            segment.RFPreselectorSegments.Add(new RFPreselectorSegment { RFPreselectorActive = false, Band = RFPresel_BandLockEnum.Conducted5M });
            segment.RFPreselectorSegments.Add(new RFPreselectorSegment { RFPreselectorActive = true, Band = RFPresel_BandLockEnum.Conducted2M });

            // The active radiated entry and the inactive conducted entry are both skipped, so the
            // active Conducted2M entry sets path 4.
            conducted.SetupSweep(segment);
            Assert.Equal(4ul, path.Value);
            Assert.Equal(RFPresel_BandLockEnum.Conducted2M, conducted.BandSelect);
            // A band of the other filter bank is kept but not latched.
            conducted.BandSelect = RFPresel_BandLockEnum.Conducted1MHz3MHz;
            Assert.Equal(4ul, path.Value);

            // Worked example: 5.5 dB is written as 11 half-decibel steps; 20 dB is clamped to 31
            // steps, which reads back as 15.5 dB.
            conducted.ConductedVarStepAtt = 5.5;
            Assert.Equal(11ul, hwMgr.GetLatch("CondVarStepAtt_0").Value);
            conducted.ConductedVarStepAtt = 20.0;
            Assert.Equal(31ul, hwMgr.GetLatch("CondVarStepAtt_0").Value);
            Assert.Equal(15.5, conducted.ConductedVarStepAtt);
            // The half-decibel check comes before the clamp.
            Assert.Throws<ArgumentException>(() => conducted.ConductedVarStepAtt = 20.3);
        }
    }
}
