using System;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J19: frequency reference and clock distribution.</summary>
    public class P08ClockTests
    {
        [Fact]
        public void T2ClockDistributionLocksTheReferenceAndRoutesTenMHz()
        {
            HardwareManager hwMgr = Rig.Start("j19");
            try
            {
                T2ClockDistribution clocks = (T2ClockDistribution)hwMgr.GetHardware("T2ClockDistribution");
                // Start-up: distribution on, card-cage outputs re-enabled, diagnostics turned on.
                Assert.Equal(0ul, hwMgr.GetLatch("ClocksRefPowerDown_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("TenMHzCardCageDistribution_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("FecDiagEnable_0").Value);

                clocks.Initialize();
                clocks.Route10MHzToCardCage();

                Assert.True(clocks.Initialized);
                Assert.Equal(1ul, hwMgr.GetLatch("Ref100MHzSweptDIF_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TenMHzShape_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SoftReset_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("Clocks10MHzCardCage_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void T2ClockDistributionWithoutReferenceLockStaysUninitializedAndLeavesTheShapeOff()
        {
            HardwareManager hwMgr = Rig.Start("j19");
            try
            {
                T2ClockDistribution clocks = (T2ClockDistribution)hwMgr.GetHardware("T2ClockDistribution");
                hwMgr.GetLatch("Ref100Locked_0").Set(0);

                clocks.Initialize();

                Assert.False(clocks.Initialized);
                Assert.Equal(0ul, hwMgr.GetLatch("TenMHzShape_0").Value);
                // The soft reset is given whether or not the lock check passed.
                Assert.Equal(1ul, hwMgr.GetLatch("SoftReset_0").Value);
                Assert.False(clocks.Sync);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
