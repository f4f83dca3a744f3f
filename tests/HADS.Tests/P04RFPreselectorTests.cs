using System;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J13: RF preselector input control (overload thresholds and status), LISN control and the conducted filter bank.</summary>
    public class P04RFPreselectorTests
    {
        [Fact]
        public void OverloadThresholdIsWrittenAndOverloadIsReportedThenCleared()
        {
            HardwareManager hwMgr = Rig.Start("j13");
            RFPreselInputControl input = (RFPreselInputControl)hwMgr.GetHardware("InputControl");
            ManagedLatch status = hwMgr.GetLatch("RFPreselInterruptsStatus_0");
            ManagedLatch clear = hwMgr.GetLatch("RFPreselInterruptsClear_0");
            try
            {
                clear.Set(0);
                input.ConductedOverloadThreshold = 200;
                Assert.Equal(200ul, hwMgr.GetLatch("ConductedOverloadDac_0").Value);
                // The status register is cleared before the threshold changes.
                Assert.Equal(0xFFul, clear.Value);

                status.Set((uint)RFPreselInputControl.OverloadStatusBitsRegister.RadiatedOverloadINT);
                clear.Set(0);
                input.QueryRFPreselOverloadStatus();
                input.ReportRFPreselOverloadStatus();
                Assert.True(input.RFPreselectorOverloaded);
                Assert.True(StatusReporter.Instance.GetRFPreselOverload());
                Assert.Equal(0xFFul, clear.Value);

                status.Set(0);
                input.QueryRFPreselOverloadStatus();
                input.ReportRFPreselOverloadStatus();
                Assert.False(input.RFPreselectorOverloaded);
                Assert.False(StatusReporter.Instance.GetRFPreselOverload());
            }
            finally
            {
                StatusReporter.Instance.ClearRFPreselOverload();
            }
        }

        [Fact]
        public void SwitchErrorsAreReportedOnceAndClearedWhenGone()
        {
            HardwareManager hwMgr = Rig.Start("j13");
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
            HardwareManager hwMgr = Rig.Start("j13");
            RFPreselLISNControl lisn = (RFPreselLISNControl)hwMgr.GetHardware("RFPreselLISNControl");
            ManagedLatch output = hwMgr.GetLatch("IOBUserPortWrite_0");
            Assert.Equal(0x1Ful, output.Value);

            // A 3-phase network is earthed in conducted mode, a 1-phase one in radiated mode.
            lisn.LISNType = LISNType.Lisn_5uh_3ph;
            lisn.UserPortLine = UserPortLine.Pos;
            lisn.ProtectiveEarthMode = LISNPEarth.Conducted;
            lisn.ProcessOutput();
            Assert.Equal(0x0Dul, output.Value);
            lisn.LISNType = LISNType.Lisn_50uh_1ph;
            lisn.ProcessOutput();
            Assert.Equal(0x1Dul, output.Value);
            lisn.UserPortLine = UserPortLine.PosAndNeg2;
            lisn.ProtectiveEarthMode = LISNPEarth.Radiated;
            lisn.ProcessOutput();
            Assert.Equal(0x07ul, output.Value);

            // Servicing ignores the earth; the high-pass filter clears bit 0x10.
            lisn.LISNType = LISNType.Servicing;
            lisn.UserPortLine = UserPortLine.Neg;
            lisn.HighPassFilterMode = true;
            lisn.ProcessOutput();
            Assert.Equal(0x0Eul, output.Value);

            // A derived output forces both user ports to output (switch position Two).
            lisn.UserPort1Direction = LISNUserPortDirection.In;
            Assert.Equal(0ul, hwMgr.GetLatch("IOBUserPort1DirectionSwitch_0").Value);
            lisn.ProcessOutput();
            Assert.Equal(LISNUserPortDirection.Out, lisn.UserPort1Direction);
            Assert.Equal(1ul, hwMgr.GetLatch("IOBUserPort1DirectionSwitch_0").Value);

            lisn.CustomUserPortEnabled = true;
            lisn.CustomOutput = 0x42;
            lisn.ProcessOutput();
            Assert.Equal(0x42ul, output.Value);
        }
        [Fact]
        public void ConductedFilterFollowsTheActiveConductedSegmentAndAttenuatesInHalfDecibels()
        {
            HardwareManager hwMgr = Rig.Start("j13");
            ConductedFilterControlRev1 conducted = (ConductedFilterControlRev1)hwMgr.GetHardware("ConductedControl");
            ManagedLatch path = hwMgr.GetLatch("CondPathSelect_0");
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.RFPreselectorSegments.Add(new RFPreselectorSegment { RFPreselectorActive = true, Band = RFPresel_BandLockEnum.Radiated30M });
            segment.RFPreselectorSegments.Add(new RFPreselectorSegment { RFPreselectorActive = false, Band = RFPresel_BandLockEnum.Conducted5M });
            segment.RFPreselectorSegments.Add(new RFPreselectorSegment { RFPreselectorActive = true, Band = RFPresel_BandLockEnum.Conducted2M });

            conducted.SetupSweep(segment);
            Assert.Equal(4ul, path.Value);
            Assert.Equal(RFPresel_BandLockEnum.Conducted2M, conducted.BandSelect);
            // A band of the other filter bank is kept but not latched.
            conducted.BandSelect = RFPresel_BandLockEnum.Conducted1MHz3MHz;
            Assert.Equal(4ul, path.Value);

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
