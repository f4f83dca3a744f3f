using System;
using System.Collections;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The list of compensators and their on/off state, the temperature corrections and
    /// the system gain compensator (AIF attenuation per band, path gains).</summary>
    public class CompensatorTests
    {
        private static SweepSegmentInfo Segment(MixFreqBandRouteSelectEnum band, double minFlatnessLoss, double flatnessTempComp)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.MixFreqBandRoute = band;
            segment.PreAmpModeSetting = PreAmpMode.PreAmpBypass;
            segment.MinFlatnessLoss = minFlatnessLoss;
            segment.FlatnessTempComp = flatnessTempComp;
            return segment;
        }

        private static ulong LatchValue(HardwareManager hwMgr, string name)
        {
            ManagedLatch latch = new ManagedLatch(name);
            latch.Bind(hwMgr);
            return latch.Value;
        }

        [Fact]
        public void StartModelBandZeroSegmentTakesTheMeasuredElectronicAttenuation()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                GainCompensator gain = (GainCompensator)hwMgr.GetHardware("GainCompensator");
                SweepSegmentInfo[] low = { Segment(MixFreqBandRouteSelectEnum.RFBand0, 0.4, 0.1) };
                // config/AlignData: electronic attenuator path gain 5, clipping headroom 2, the
                // 4 dB step measured at 4.2 dB, system gain offset -0.5 on that path.
                gain.ComputeAifAttenForAllSegments(low, true, true, 4, false, false);
                Assert.Equal(5 + 2 + (4 - 4.2) - 0.5 - 0.5, gain.GetCalculatedAifAttenForAllSegments()[0], 12);
                // Nominal path 6.5 with its offset 0.25; the mechanical attenuator's measured 10 dB.
                gain.ComputeAifAttenForAllSegments(low, true, false, 0, false, false);
                Assert.Equal(6.5 + 2 - 0.5 + 0.25, gain.GetCalculatedAifAttenForAllSegments()[0], 12);
                Assert.Equal(10.3, gain.GetMeasuredMechAttenValueInDB(10));
                // The 40 MHz IF attenuator's table keys row n to the setting 4 + (n - 1) * 0.5 dB.
                Assert.Equal(10.5, gain.GetMeasuredDif40AifAttenValueInDB(10.5));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SystemGainSetsTheAifAttenuatorPerBandAndGivesTheTotalPathGain()
        {
            HardwareManager hwMgr = Rig.Start("systemgain");
            try
            {
                GainCompensator gain = (GainCompensator)hwMgr.GetHardware("GainCompensator");
                FESignalRoute fe = (FESignalRoute)hwMgr.GetHardware("FESignalRoute");
                Gain aifAtten = (Gain)hwMgr.GetHardware("AifVarAttenuator");
                SweepSegmentInfo low = Segment(MixFreqBandRouteSelectEnum.RFBand0, 0.4, 0.1);
                SweepSegmentInfo high = Segment(MixFreqBandRouteSelectEnum.UWBand1, 0.2, 0);
                gain.ComputeAifAttenForAllSegments(new[] { low, high }, true, false, 0, false, false);
                // System gain + clipping headroom - flatness loss + system gain offset, per band.
                double[] perBand = gain.GetCalculatedAifAttenForAllSegments();
                Assert.Equal(6.5 + 2 - 0.5 + 0.25, perBand[0], 12);
                Assert.Equal(8 + 1.5 - 0.2, perBand[1], 12);

                // Each segment sets the AIF attenuator to its band's value rounded up; the path
                // gain is the front end (measured mech atten 0 dB, AC path loss 10.4 against the
                // 10 dB reference) plus the IF (system gain less the measured AIF attenuation).
                gain.SetupSweep(low);
                Assert.Equal(9, aifAtten.CurrentValueInDB);
                Assert.Equal(6UL, LatchValue(hwMgr, "AifVarAtten_0"));
                Assert.Equal((10 - 10.4) + (6.5 - 9.0), gain.GetTotalPathGainInDB(), 12);

                fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
                gain.SetupSweep(high);
                Assert.Equal(10, aifAtten.CurrentValueInDB);
                Assert.Equal(10UL, LatchValue(hwMgr, "AifVarAtten_0"));
                Assert.Equal((10 - 10.4) + (8 - 10.1), gain.GetTotalPathGainInDB(), 12);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AifAttenuationTakesTheMeasuredElectronicAttenuatorStepIsClampedAndFallsBackToTheReference()
        {
            HardwareManager hwMgr = Rig.Start("systemgain");
            try
            {
                GainCompensator gain = (GainCompensator)hwMgr.GetHardware("GainCompensator");
                SweepSegmentInfo[] low = { Segment(MixFreqBandRouteSelectEnum.RFBand0, 0.4, 0.1) };

                // The electronic attenuator path (4 dB steps) adds nominal less measured attenuation
                // of the step set and its own system gain offset; 8 dB is a step like any other.
                gain.ComputeAifAttenForAllSegments(low, true, true, 4, false, false);
                Assert.Equal(5 + 2 + (4 - 4.2) - 0.5 - 0.5, gain.GetCalculatedAifAttenForAllSegments()[0], 12);
                gain.ComputeAifAttenForAllSegments(low, true, true, 8, false, false);
                Assert.Equal(5 + 2 + (8 - 8.1) - 0.5 - 0.5, gain.GetCalculatedAifAttenForAllSegments()[0], 12);
                Assert.Equal(5 + 2 + (4 - 4.2) - 0.5 - 0.5,
                    gain.PreviewAifAttenForAllSegments(low, true, true, 4, false, IFTypes.Normal, false, false)[0], 12);

                // A preamp path far below the IF attenuator's range is held at its minimum.
                low[0].PreAmpModeSetting = PreAmpMode.Normal;
                gain.ComputeAifAttenForAllSegments(low, true, false, 0, false, false);
                Assert.Equal(0, gain.GetCalculatedAifAttenForAllSegments()[0]);

                // Switched off, the IF attenuator goes back to the compensator's reference (4 dB
                // until ThirdConvAlignTools names another) and so does every band the sweep uses.
                gain.CompensationState = false;
                Assert.Equal(4, ((Gain)hwMgr.GetHardware("AifVarAttenuator")).CurrentValueInDB);
                gain.ComputeAifAttenForAllSegments(low, true, false, 0, false, false);
                Assert.Equal(4, gain.GetCalculatedAifAttenForAllSegments()[0]);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CompensatorListSwitchesItsCompensatorsAndRecallsTheSavedState()
        {
            HardwareManager hwMgr = Rig.Start("compensators");
            try
            {
                CompensatorList list = (CompensatorList)hwMgr.GetHardware("CompensatorList");
                Compensator paa = (Compensator)hwMgr.GetHardware("EconomyPAACompensator");

                // Bind gathered the compensators only, not the option map or the list itself.
                Assert.Equal(new Compensator[] { paa }, list.Compensators);

                // The PAA compensator carries no type: switching a kind leaves it on but caches the kind.
                list.SetState(CompensatorListTypes.GainCompensation, false);
                Assert.True(paa.CompensationState);
                Assert.False(list.GetState(CompensatorListTypes.GainCompensation));
                Hashtable saved = list.SaveState();
                Assert.True((bool)saved["EconomyPAACompensator"]);

                // All switches every compensator but caches nothing.
                list.SetState(CompensatorListTypes.AllCompensation, false);
                Assert.False(paa.CompensationState);
                Assert.True(list.GetState(CompensatorListTypes.RFCompensation));
                Assert.False(list.GetState(CompensatorListTypes.AllCompensation));

                // An implementation the compensator does not declare matches nothing.
                list.SetState(CompensatorListTypes.AllCompensation, CompensatorListImplementationTypes.SoftwareCompensation, true);
                Assert.False(paa.CompensationState);

                list.SetState(CompensatorListTypes.GainCompensation, true);
                list.RecallState(saved);
                Assert.True(paa.CompensationState);
                Assert.False(list.GetState(CompensatorListTypes.GainCompensation));

                // Saving twice into one table and recalling a state that is not a bool both throw.
                Assert.Throws<ArgumentException>(() => list.SaveState(saved));
                Hashtable wrong = new Hashtable();
                wrong["EconomyPAACompensator"] = "off";
                Assert.Throws<InvalidCastException>(() => list.RecallState(wrong));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void TemperatureCompensationFollowsTheBandAlignmentAndThePaaOption()
        {
            HardwareManager hwMgr = Rig.Start("compensators");
            try
            {
                TemperatureCompensation tc = new TemperatureCompensation(0.01, 25, 0.02, 30, 0.015, 28, 24,
                    MixFreqBandRouteSelectEnum.UWBand2, true, false, false, 0.05, 0.004);
                tc.HighBandCalibrator = true;                 // as the flatness compensator sets it

                // Outside band 0 the reference slope term gets the differential slope term added,
                // and without the high band calibrator only the latter is left.
                Assert.Equal(7 * 0.015 + 10 * 0.005, tc.CalculateTemperatureOffsetCompensation(35), 12);
                tc.HighBandCalibrator = false;
                Assert.Equal(10 * 0.005, tc.CalculateTemperatureOffsetCompensation(35), 12);
                // Aligned on high band, a preselected path without preamp uses the band slope alone.
                tc.AlignedHighBand = true;
                Assert.Equal(10 * 0.02, tc.CalculateTemperatureOffsetCompensation(35), 12);

                // The slope is per GHz from the 4.8 GHz reference outside band 0, 50 MHz in it.
                Assert.Equal(10 * 2 * 0.01, tc.CalculateTemperatureSlopeCompensation(35, 6.8e9), 12);
                TemperatureCompensation band0 = new TemperatureCompensation(0.01, 25, 0.02, 30, 0.015, 28, 24,
                    MixFreqBandRouteSelectEnum.RFBand0, true, false, false, 0.05, 0.004);
                Assert.Equal(10 * 0.95 * 0.01, band0.CalculateTemperatureSlopeCompensation(35, 1e9), 12);

                // Without the PAA option the PAA terms are 0.
                Assert.Equal(0.0, tc.CalculateTemperatureOffsetCompensationPAA(35));
                Assert.Equal(0.0, tc.CalculateTemperatureSlopeCompensationPAA(35, 6.8e9));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }

            hwMgr = Rig.Start("compensators", "PAA");
            try
            {
                TemperatureCompensation tc = new TemperatureCompensation(0.01, 25, 0.02, 30, 0.015, 28, 24,
                    MixFreqBandRouteSelectEnum.UWBand2, true, false, false, 0.05, 0.004);
                Assert.Equal(10 * 0.05 + 7 * 0.02, tc.CalculateTemperatureOffsetCompensationPAA(35), 12);
                Assert.Equal(10 * 2 * 0.004 + 7 * 2 * 0.01, tc.CalculateTemperatureSlopeCompensationPAA(35, 6.8e9), 12);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
