using System;
using System.Linq;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J03: the capability containers the host and the other objects query.</summary>
    public class CapabilitiesTests
    {
        [Fact]
        public void CapabilityRowAndOptionsReachTheContainer()
        {
            HardwareManager hwMgr = Rig.Start("j03cap", "526", "540", "FP1");
            HWCapabilitiesContainer caps = (HWCapabilitiesContainer)hwMgr.GetHardware("HWCapabilitiesContainer");

            // The row published after bind carries the 526 limit set by PathModelOptions.Init.
            Assert.Equal(26.5e9, caps.MaxFreq);
            Assert.False(caps.ACInputCoupling);               // option 540 has no AC coupling
            Assert.True(caps.FastPowerEnabled);
            Assert.False(caps.MechAttenPresent);              // no MechAttenuator object
        }

        [Fact]
        public void DigitalIFPathIsFoundByTypeAndFlatnessAndMustBeUnique()
        {
            HardwareManager hwMgr = Rig.Start("j03cap");
            HWCapabilitiesContainer caps = (HWCapabilitiesContainer)hwMgr.GetHardware("HWCapabilitiesContainer");
            DifCapabilitiesContainer plain = caps.GetNewDifCapabilityContainer();
            plain.Name = "DIF";
            plain.IFType = IFTypes.Analysis.ToString();
            plain.MaxIFBw = 40e6;
            DifCapabilitiesContainer extended = caps.GetNewDifCapabilityContainer();
            extended.Copy(plain);
            extended.ExtendIfFlatness = true;
            extended.MaxIFBw = 60e6;
            SweptDifCapabilitiesContainer swept = caps.GetNewSweptDifCapabilityContainer();
            swept.IFType = "NarrowBandIF";

            Assert.Same(plain, caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Auto)));
            Assert.Same(extended, caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Analysis, true)));
            Assert.Equal(40e6, plain.MaxIFBw);
            Assert.Equal(new[] { plain, extended }, caps.GetAllDifsByType(IFTypes.Auto));
            Assert.Same(swept, caps.GetSweptDifCapabilityContainer());
            Assert.Equal(60e6, caps.GetDifCapabilities()[1]["MaxIFBw"]);
            Assert.Equal("Match failure for DIF capability",
                Assert.Throws<Exception>(() => caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.DIF40))).Message);

            caps.GetNewDifCapabilityContainer().IFType = IFTypes.Analysis.ToString();
            Assert.Equal("Ambiguous match for DIF capability",
                Assert.Throws<Exception>(() => caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Analysis))).Message);
        }
    }
}
