/*
 * Checks how HWCapabilitiesContainer and the signal-acquisition generators answer capability
 * questions on started rigs. The first two tests query the container directly: option strings
 * given to Rig.Start set the published limits, and digital-IF containers created through the
 * container are looked up by IF type and flatness. The last test has generators from
 * Rig.StartModel preview requests and checks the limits they take from the paths their managers
 * registered.
 */
using System;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The capability containers the host and the other objects query.</summary>
    public class CapabilitiesTests
    {
        [Fact]
        public void CapabilityRowAndOptionsReachTheContainer()
        {
            // Options 526, 540 and FP1 are passed to the rig; the asserts below read the resulting
            // container values.
            HardwareManager hwMgr = Rig.Start("capabilities", "526", "540", "FP1");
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
            HardwareManager hwMgr = Rig.Start("capabilities");
            HWCapabilitiesContainer caps = (HWCapabilitiesContainer)hwMgr.GetHardware("HWCapabilitiesContainer");
            // Containers made by the factory methods are the ones the lookups below find; extended
            // copies plain, then changes only its flatness flag and bandwidth.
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

            // Auto with default flatness picks plain; Analysis with extended flatness picks
            // extended.
            Assert.Same(plain, caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Auto)));
            Assert.Same(extended, caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Analysis, true)));
            // Changing extended after Copy left plain's 40 MHz as it was.
            Assert.Equal(40e6, plain.MaxIFBw);
            // Both containers come back in creation order, and the swept container is not among
            // them.
            Assert.Equal(new[] { plain, extended }, caps.GetAllDifsByType(IFTypes.Auto));
            Assert.Same(swept, caps.GetSweptDifCapabilityContainer());
            // GetDifCapabilities lists the containers in the same order, each as a name-keyed map,
            // so entry 1 is extended with its 60 MHz.
            Assert.Equal(60e6, caps.GetDifCapabilities()[1]["MaxIFBw"]);
            Assert.Equal("Match failure for DIF capability",
                Assert.Throws<Exception>(() => caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.DIF40))).Message);

            // A third Analysis container with default flatness matches alongside plain, so the
            // Analysis lookup now throws.
            caps.GetNewDifCapabilityContainer().IFType = IFTypes.Analysis.ToString();
            Assert.Equal("Ambiguous match for DIF capability",
                Assert.Throws<Exception>(() => caps.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Analysis))).Message);
        }

        [Fact]
        public void StartModelGeneratorsFindThePathsTheirManagersRegistered()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                // The wideband ADC request is held to the wideband path's 255.176 MHz.
                SacqGenerator adc = (SacqGenerator)hwMgr.GetHardware("FeldsparWBDIFAdcGenerator");
                SacqADCConfig adcRequest = new SacqADCConfig();
                adcRequest.IFType = IFTypes.ifABSOLUTE_FREQ;
                adcRequest.IfBw = 255.176e6;
                Assert.True(adc.SupportedAcquisition(adcRequest));
                adcRequest.IfBw = 255.2e6;
                // Going just 24 kHz over the limit is enough to refuse the request.
                Assert.False(adc.SupportedAcquisition(adcRequest));

                // The real-time request takes its RBW limit from the same path (10 MHz
                // without RT2 or FT2).
                SacqGenerator rtsa = (SacqGenerator)hwMgr.GetHardware("FeldsparWBDIFRealTimeSAGenerator");
                SacqRealTimeSAConfig rtsaRequest = new SacqRealTimeSAConfig();
                rtsaRequest.IFType = IFTypes.WBDIF;
                // The preview writes MaxRBWSetting into the request object itself.
                Assert.True(rtsa.PreviewSetupData(rtsaRequest, new SacqRealTimeSAResult()));
                Assert.Equal(10e6, rtsaRequest.MaxRBWSetting);

                // A list sequence on DIF10Wide takes the 10 MHz path the list generator
                // registered with the T2 manager: a 20 MHz step is held to it.
                SacqGenerator list = (SacqGenerator)hwMgr.GetHardware("SacqListSeqGenerator");
                SacqListSeqAcqConfig step = new SacqListSeqAcqConfig();
                step.AcquisitionPoints = 100;
                step.IFBW = 20e6;
                step.AcquisitionTime = 1e-3;
                SacqListSeqConfig listRequest = new SacqListSeqConfig();
                listRequest.IFType = IFTypes.DIF10Wide;
                listRequest.Acquisitions = new[] { step };
                listRequest.NumAcquisitions = 1;
                SacqListSeqResult listResult = new SacqListSeqResult();
                // The preview keeps DIF10Wide, cuts the 20 MHz step to 10 MHz and samples every 1
                // / 12.5 MHz = 80 ns.
                Assert.True(list.PreviewSetupData(listRequest, listResult));
                Assert.Equal(IFTypes.DIF10Wide, listResult.ActualIFType);
                Assert.Equal(10e6, listResult.Acquisitions[0].ActualIFBW);
                Assert.Equal(1.0 / 12.5e6, listResult.Acquisitions[0].ActualSamplePeriod, 15);
            }
            finally
            {
                // Shutdown runs in finally so the model is stopped even when an assertion fails.
                hwMgr.ShutdownHardware();
            }
        }
    }
}
