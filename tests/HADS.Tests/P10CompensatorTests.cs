using System;
using System.Collections;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J24: the list of compensators and their on/off state, and the temperature corrections.</summary>
    public class P10CompensatorTests
    {
        [Fact]
        public void CompensatorListSwitchesItsCompensatorsAndRecallsTheSavedState()
        {
            HardwareManager hwMgr = Rig.Start("j24");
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
            HardwareManager hwMgr = Rig.Start("j24");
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

            hwMgr = Rig.Start("j24", "PAA");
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
