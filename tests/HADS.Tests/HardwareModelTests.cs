using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The hardware model built from a device file and a hardware file.</summary>
    public class HardwareModelTests
    {
        [Fact]
        public void BuildsModelAndGathersBindFailuresAfterTheRestBound()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Build("modelbuild");

            Assert.Equal(6u, hwMgr.Latches.Count);
            Assert.IsType<BasicSwitch>(hwMgr.GetHardware("RFSwitch", "1010"));
            Assert.Equal("RFSwitch_2", hwMgr.GetHardware("RFSwitch_2").Name);

            Exception e = Assert.Throws<Exception>(() => hwMgr.BindHardware());
            // Both failures come in the one exception, and the objects after them were still bound.
            Assert.Contains("BiasDac_1021: ManagedLatch.Bind() - Failed to bind to latch: NoSuchLatch,", e.Message);
            Assert.Contains("Partial_0: ", e.Message);
            Assert.True(((BasicSwitch)hwMgr.GetHardware("RFSwitch", "1010")).SwitchLatch.Bound);
            Assert.True(((BasicSwitch)hwMgr.GetHardware("RFSwitch", "2")).SwitchLatch.Bound);
        }

        [Fact]
        public void ReportsUnknownTypeAndStopsAnObjectAtItsFirstUnknownMember()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Build("modelbuild");

            List<string> reports = HadsErrorBuilder.Instance.ConstructionReports.Select(r => r.Value).ToList();
            Assert.Contains("Unable to create hardware object: NoSuchType - Can't find type", reports);
            Assert.Contains("Problem building BasicSwitch - Can't access member: NoSuchMember", reports);
            Assert.Null(hwMgr.GetHardware("Ghost"));
            // The member after the unknown one was never set.
            Assert.Null(((BasicSwitch)hwMgr.GetHardware("Partial_0")).SwitchLatch);
        }

        [Fact]
        public void FindsObjectsBySuffixAndSortsArraysByBusAddress()
        {
            HardwareManager hwMgr = Rig.Build("modelbuild");

            // A 4-digit suffix sorts by bus, slot and subchannel; a 1-digit suffix is a bus alone.
            Assert.Equal(new[] { "RFSwitch_1010", "RFSwitch_1021", "RFSwitch_2" },
                hwMgr.GetHardwareArray("RFSwitch").Select(o => o.Name).ToArray());
            Assert.Null(hwMgr.GetHardwareArray("Nothing"));
            Assert.Null(hwMgr.GetHardwareList<BasicSwitch>("Nothing"));
            Assert.Empty(hwMgr.GetHardwareList<Dac8Bit>("RFSwitch"));
            // Without a suffix the smallest one is taken.
            Assert.Equal("RFSwitch_1010", hwMgr.GetHardware("RFSwitch").Name);
            // The bus controller is the ILB whose suffix is the first digit.
            Assert.Equal("ILBControl_1", hwMgr.GetIlbController("1021").Name);
            Assert.Null(hwMgr.GetIlbController("2"));
        }

        [Fact]
        public void AddHardwareSkipsDuplicateNames()
        {
            HardwareManager hwMgr = Rig.Build("modelbuild");
            LogicalMeasHW first = hwMgr.GetHardware("RFSwitch", "2");
            BasicSwitch twin = new BasicSwitch();
            twin.Name = "RFSwitch_2";

            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(new LogicalMeasHW[] { twin }, errors);

            Assert.Contains("Duplicate logical hardware object found: RFSwitch_2", errors.ToString());
            Assert.Same(first, hwMgr.GetHardware("RFSwitch", "2"));
        }
    }
}
