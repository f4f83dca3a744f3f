/*
 * Checks that licensed options named when the rig starts change the HWCapabilities row and the
 * option lookup, and that a licence-dependent object left without its licence is reported. Each
 * test starts a rig through Rig.Start or Rig.StartModel and then reads the capability row again
 * through Capabilities().
 */
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Installed options, licences and capabilities.</summary>
    public class OptionsTests
    {
        /// <summary>
        /// Looks the HWCapabilities file up on every call instead of caching the row, so each
        /// assert reads the row the current rig start produced.
        /// </summary>
        private static HwCapabilitiesCalFile.HwCapabilitiesRow Capabilities()
        {
            return ((HwCapabilitiesCalFile)AlignDataFactory.Instance.GetCalFile("HWCapabilities")).GetRow();
        }

        [Fact]
        public void OptionNamedAtStartRaisesTheCapabilityRow()
        {
            // Options 513 and 526 are started with the licenses model, and the maximum frequency
            // is expected to come out at 26.5 GHz.
            HardwareManager hwMgr = Rig.Start("licenses", "513", "526");

            Assert.Equal(26.5e9, Capabilities().MaxFreq);
            Assert.True(PathModelOptions.Instance.IsOption("526"));
            Assert.False(PathModelOptions.Instance.IsOption("B25"));
            // A null option name is expected to answer false rather than throw.
            Assert.False(PathModelOptions.Instance.IsOption(null));
        }

        [Fact]
        public void StartModelOption540RaisesMaxFreqToItsOptionMapValue()
        {
            HardwareManager hwMgr = Rig.StartModel("540");
            // The finally block shuts the hardware down even when the assert fails.
            try
            {
                Assert.Equal(40e9, Capabilities().MaxFreq);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BasebandOptionAlsoLiftsTheIFBandwidthToTheB25Limit()
        {
            HardwareManager hwMgr = Rig.Start("licenses", "S40");

            Assert.Equal(40e6, Capabilities().MaxBBIQ1ChBW);
            Assert.Equal(25e6, Capabilities().MaxIFBW);
        }

        [Fact]
        public void MissingLicenceDependentObjectIsReportedAtEveryInit()
        {
            // The error builder is a singleton, so reports left by earlier tests are cleared
            // before this start.
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("licenses");
            // With no licence given, one HADS_10043 report naming the source board is expected.
            KeyValuePair<ReportEnumType, string> report = new KeyValuePair<ReportEnumType, string>(ReportEnumType.HADS_10043, "Source board");
            Assert.Equal(new[] { report }, HadsErrorBuilder.Instance.ConstructionReports);

            // ReBind always succeeds, so the next init runs ReInit and reports again.
            hwMgr.ReBindHardware();
            hwMgr.InitHardware();
            // Reports are appended, not replaced, so the second init leaves two equal entries.
            Assert.Equal(new[] { report, report }, HadsErrorBuilder.Instance.ConstructionReports);
        }
    }
}
