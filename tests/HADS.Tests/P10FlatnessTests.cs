using System.Collections;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J25: RF flatness corrections read from the RFFlatness cal file.</summary>
    public class P10FlatnessTests
    {
        [Fact]
        public void FlatnessDataIsTheDefaultPathCorrectionInDB()
        {
            HardwareManager hwMgr = Rig.Start("j25");
            try
            {
                CompensatorHw paa = (CompensatorHw)hwMgr.GetHardware("EconomyPAACompensator");
                // Mechanical attenuator at 0 dB, preselector on, band 0: every entry by its index.
                Assert.Equal(new double[] { 10e6, 0.12, 1e9, -0.08, 3.6e9, 0.31, -9999, -9999 }, paa.FlatnessData);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void GetFlatnessDataDropsTheFillAndRefusesAnUnpairedRow()
        {
            HardwareManager hwMgr = Rig.Start("j25");
            try
            {
                // The -9999 fill is cut off the end.
                Assert.Equal(new ArrayList { 10e6, 0.12, 1e9, -0.08, 3.6e9, 0.31 },
                    CompensatorHw.GetFlatnessData("mech", true, false, false, false, false, 0, 0, false, false));
                // The electronic attenuator's row is keyed by its own value.
                Assert.Equal(new ArrayList { 10e6, 0.2, 3.6e9, 0.45 },
                    CompensatorHw.GetFlatnessData("elec", true, false, false, false, false, 0, 6, false, false));
                // A frequency without its correction leaves nothing; so does a row of fill only,
                // and a path the file does not hold.
                Assert.Empty(CompensatorHw.GetFlatnessData("mech", true, false, false, false, false, 2, 10, false, false));
                Assert.Empty(CompensatorHw.GetFlatnessData("mech", false, false, false, false, false, 3, 0, false, false));
                Assert.Empty(CompensatorHw.GetFlatnessData("mech", true, true, false, false, false, 0, 0, false, false));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
