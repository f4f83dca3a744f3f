using Agilent.Physics;
using Agilent.SAPhysics.ExternalMixing;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>IF attenuation set through the Gain API reaches the attenuator latches; the lite IF route picks filters and gains.</summary>
    public class IFPathTests
    {
        [Fact]
        public void Dif40AttenuationIsSplitAcrossItsTwoStages()
        {
            HardwareManager hwMgr = Rig.Start("ifpath");
            Gain atten = (Gain)hwMgr.GetHardware("WideBandAifVarAttenuator");
            ManagedLatch a1 = hwMgr.GetLatch("Dif40StepAtten1_0");
            ManagedLatch a2 = hwMgr.GetLatch("Dif40StepAtten2_0");

            // Up to 10 dB the second stage stays at 2 dB (codes are half dB).
            atten.CurrentValueInDB = 8;
            Assert.Equal(12ul, a1.Value);
            Assert.Equal(4ul, a2.Value);

            atten.CurrentValueInDB = 20;
            Assert.Equal(26ul, a1.Value);
            Assert.Equal(14ul, a2.Value);

            // 10.5 dB: the first stage (8.25 dB) snaps to 8.5 dB.
            atten.CurrentValueInDB = 10.5;
            Assert.Equal(17ul, a1.Value);
            Assert.Equal(4ul, a2.Value);
            Assert.Equal(10.5, atten.CurrentValueInDB);
            Assert.Equal(4.0, atten.GetAttenuatorSettingFromIndex(1));
            Assert.Equal(-1.0, atten.GetAttenuatorSettingFromIndex(0));
        }

        [Fact]
        public void SoftwareLimitHoldsExceptWhenSetWithoutIt()
        {
            HardwareManager hwMgr = Rig.Start("ifpath");
            Dif40VarAttenuator atten = (Dif40VarAttenuator)hwMgr.GetHardware("WideBandAifVarAttenuator");

            atten.CurrentValueInDB = 50;
            Assert.Equal(40.0, atten.CurrentValueInDB);

            atten.SetLatchNoSWLimit(50);
            Assert.Equal(56ul, hwMgr.GetLatch("Dif40StepAtten1_0").Value);
            Assert.Equal(44ul, hwMgr.GetLatch("Dif40StepAtten2_0").Value);
            atten.SetLatchNoSWLimit(70);
            Assert.Equal(126, atten.GetLatchValue());
            atten.SetLatchNoSWLimit(1);
            Assert.Equal(8, atten.GetLatchValue());
        }

        [Fact]
        public void Lite2CodesRunOppositeToTheAttenuation()
        {
            HardwareManager hwMgr = Rig.Start("ifpath");
            Gain atten = (Gain)hwMgr.GetHardware("AifVarAttenuator");
            ManagedLatch latch = hwMgr.GetLatch("AifVarAtten_0");

            // Init sets the 6 dB reference: 15 - 6 = 9 (1001), reversed 1001.
            Assert.Equal(9ul, latch.Value);
            atten.CurrentValueInDB = 14;
            Assert.Equal(8ul, latch.Value);
            Assert.Equal(14.0, atten.CurrentValueInDB);
            atten.CurrentValueInDB = 0;
            Assert.Equal(15ul, latch.Value);
            Assert.Equal(0.0, atten.CurrentValueInDB);
            atten.CurrentValueInDB = 15;
            Assert.Equal(0ul, latch.Value);
            Assert.Equal(15.0, atten.CurrentValueInDB);
        }
        private static FESignalRouteConfig MuxConfig(IFTypes ifType, IFPathSelection path, AuxIFOutType auxOut, double arbFreq)
        {
            FESignalRouteConfig config = new FESignalRouteConfig();
            config.IFMuxInput = IFMuxInput.AuxIF;
            config.IFType = ifType;
            config.IFPathSelection = path;
            config.AuxIFOutType = auxOut;
            config.ArbIFOutFreq = arbFreq;
            config.ExternalMixerSetup = new MixerSetup();
            config.ExternalMixerSetup.MixerBias = 2.5;
            return config;
        }

        private static SweepSegmentInfo BandSegment(MixFreqBandRouteSelectEnum band)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.MixFreqBandRoute = band;
            return segment;
        }

        [Fact]
        public void IFMuxRouteSelectsPathsAndTheSweepSetsTheAuxAttenuatorWithItsError()
        {
            HardwareManager hwMgr = Rig.Start("ifmux");
            IFMuxSignalRoute mux = (IFMuxSignalRoute)hwMgr.GetHardware("IFMuxSignalRoute");
            ManagedLatch atten = hwMgr.GetLatch("IFMuxIFOutAtten_0");

            // Wide IF on the 750 MHz first IF: 18 output, log amp filter in, reference from row 4.
            mux.SetupIFMuxRoute(MuxConfig(IFTypes.IFWide, new IFPathSelection(null, 750e6, null), AuxIFOutType.ArbitraryIF, 100e6));
            Assert.Equal((ulong)IFMuxInput.AuxIF, hwMgr.GetLatch("IFMuxInputSel_0").Value);
            Assert.Equal((ulong)IFMuxOutput.If18OutPut, hwMgr.GetLatch("IFMuxOutputSel_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("IFMuxLogAmpFilterSel_0").Value);
            Assert.Equal((ulong)AuxIFOutType.ArbitraryIF, hwMgr.GetLatch("IFMuxAuxIFOutSel_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("IFMuxArbIFVcoBiasEn_0").Value);
            // 300 MHz combiner LO + 100 MHz in 500 kHz steps; +2.5 V of the +-10 V bias span.
            Assert.Equal(800ul, hwMgr.GetLatch("IFMuxArbIFVcoFreq_0").Value);
            Assert.Equal(100e6, mux.ArbAuxIFOutFreq);
            Assert.Equal(2559ul, hwMgr.GetLatch("IFMuxExtMixBiasDac_0").Value);

            // Without aux attenuation the sweep takes the reference: 14.6 dB is set as 14 dB.
            mux.SetupSweep(BandSegment(MixFreqBandRouteSelectEnum.RFBand0));
            Assert.Equal(14ul, atten.Value);
            Assert.Equal(0.6, mux.GetAuxIFOutAttenErr(), 12);
            // An external mixer band takes its own whole-dB value.
            mux.SetupSweep(BandSegment(MixFreqBandRouteSelectEnum.ExMxBandX1));
            Assert.Equal(7ul, atten.Value);
            Assert.Equal(0.0, mux.GetAuxIFOutAttenErr());
        }

        [Fact]
        public void IFMuxReferenceFallsBackToRowOneAndClampsWhatTheHardwareCannotSet()
        {
            HardwareManager hwMgr = Rig.Start("ifmux");
            IFMuxSignalRoute mux = (IFMuxSignalRoute)hwMgr.GetHardware("IFMuxSignalRoute");
            FreqRespCompensator flatness = (FreqRespCompensator)hwMgr.GetHardware("FrequencyResponseCompensator");
            ManagedLatch atten = hwMgr.GetLatch("IFMuxIFOutAtten_0");

            // No path selection, or another first IF: filter out, reference from row 1.
            mux.SetupIFMuxRoute(MuxConfig(IFTypes.IFNormal, new IFPathSelection(null, 750e6, null), AuxIFOutType.LogVideo, 0));
            Assert.Equal(1ul, hwMgr.GetLatch("IFMuxLogAmpFilterSel_0").Value);
            mux.SetupIFMuxRoute(MuxConfig(IFTypes.IFNormal, new IFPathSelection(null, 322.5e6, null), AuxIFOutType.LogVideo, 0));
            Assert.Equal(0ul, hwMgr.GetLatch("IFMuxLogAmpFilterSel_0").Value);
            Assert.Equal(10.25, mux.GetAuxIFOutAttenRefValue());
            mux.SetupIFMuxRoute(MuxConfig(IFTypes.IFNormal, null, AuxIFOutType.LogVideo, 0));
            Assert.Equal(10.25, mux.GetAuxIFOutAttenRefValue());
            Assert.Equal((ulong)IFMuxOutput.If07OutPut, hwMgr.GetLatch("IFMuxOutputSel_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("IFMuxArbIFVcoBiasEn_0").Value);

            // Without flatness corrections even an external mixer band takes the reference.
            flatness.ToggleFlatnessCorrections(false);
            mux.SetupSweep(BandSegment(MixFreqBandRouteSelectEnum.ExMxBandX1));
            Assert.Equal(10ul, atten.Value);
            Assert.Equal(0.25, mux.GetAuxIFOutAttenErr(), 12);

            // Below the attenuator's 0 dB the error is the value minus the minimum, negative.
            mux.AuxIFOutAtten = -2.5;
            Assert.Equal(0ul, atten.Value);
            Assert.Equal(-2.5, mux.GetAuxIFOutAttenErr(), 12);

            // 322.5 MHz + 200 MHz lies above the 450 MHz VCO: clamped to code 900.
            mux.ArbAuxIFOutFreq = 200e6;
            Assert.Equal(900ul, hwMgr.GetLatch("IFMuxArbIFVcoFreq_0").Value);
            Assert.Equal(127.5e6, mux.ArbAuxIFOutFreq);
        }

        private static AIFSignalRouteConfig LiteConfig(double ifbw, double ifGain)
        {
            AIFSignalRouteConfig config = new AIFSignalRouteConfig();
            config.IFBW = ifbw;
            config.IFGain = ifGain;
            config.IFWide = false;
            config.PeriodTrigSyncSource = PeriodTrigSyncSource.Immediate;
            return config;
        }

        [Fact]
        public void LiteRouteSetsFilterSwitchGainAndDitherForANarrowBandwidth()
        {
            HardwareManager hwMgr = Rig.Start("ifpath");
            SAAifSignalRouteEconUW route = (SAAifSignalRouteEconUW)hwMgr.GetHardware("AifSignalRoute");
            // Init: IF filter bypassed (mux 2) behind the wide anti-alias filter (switch closed).
            Assert.Equal(2ul, hwMgr.GetLatch("IFFilterMux_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("AntiAliasingFilterSwitch_0").Value);

            AIFSignalRouteConfig config = LiteConfig(10e3, 17);
            config.DitherMode = ADCDitherMode.Low;
            route.SetupIFSignalPath(null, config);

            Assert.Equal(1ul, hwMgr.GetLatch("AifStepGain_0").Value);
            Assert.Equal(7.0, route.IFGainAdjust);
            Assert.Equal(1ul, hwMgr.GetLatch("IFFilterMux_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("AntiAliasingFilterSwitch_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("AdcDitherMode_0").Value);
            Assert.Equal(10e3, route.CurrentIFBWInHz);
        }

        [Fact]
        public void LiteRouteFilterRulesAndResidualGain()
        {
            HardwareManager hwMgr = Rig.Start("ifpath");
            SAAifSignalRouteEconUW route = (SAAifSignalRouteEconUW)hwMgr.GetHardware("AifSignalRoute");
            ManagedLatch mux = hwMgr.GetLatch("IFFilterMux_0");
            ManagedLatch aaSwitch = hwMgr.GetLatch("AntiAliasingFilterSwitch_0");

            // An external trigger moves a bandwidth-chosen SAW to the moderate filter ...
            AIFSignalRouteConfig config = LiteConfig(30e3, 0);
            config.TriggerSourceSetting = TriggerSource.ExternalTTL;
            route.SetupIFSignalPath(null, config);
            Assert.Equal(0ul, mux.Value);
            // ... but not a SAW chosen for ACP.
            config.IFACPFilter = true;
            route.SetupIFSignalPath(null, config);
            Assert.Equal(1ul, mux.Value);

            // Wide IF beyond 8 MHz, or EMC time-domain mode, takes the bypass behind the wide filter.
            config = LiteConfig(8e6, 0);
            config.IFWide = true;
            route.SetupIFSignalPath(null, config);
            Assert.Equal(0ul, mux.Value);
            Assert.Equal(0ul, aaSwitch.Value);
            config.IFBW = 25e6;
            route.SetupIFSignalPath(null, config);
            Assert.Equal(2ul, mux.Value);
            Assert.Equal(1ul, aaSwitch.Value);
            config = LiteConfig(1e3, 0);
            config.EMCTimeDomainMode = true;
            route.SetupIFSignalPath(null, config);
            Assert.Equal(2ul, mux.Value);

            // A gain below the smallest step stays on the 0 dB step; the rest goes to the variable
            // gain DAC (code 98 is -5.003 dB).
            route.SetupIFSignalPath(null, LiteConfig(1e3, -5));
            Assert.Equal(0ul, hwMgr.GetLatch("AifStepGain_0").Value);
            Assert.Equal(-5.0, route.IFGainAdjust);
            Assert.Equal(98ul, hwMgr.GetLatch("AifVarGain_0").Value);
        }

        [Fact]
        public void StartModelPutsANewGainOnTheVarGainDacAndAlignsTheAuxIFOnTheLogVideoReading()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                // A new IF gain on the unchanged 1 MHz narrow path reaches the var-gain DAC (code
                // 36 is the gain nearest -10 dB).
                SAAifSignalRoute route = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
                route.SetupIFSignalPath(null, LiteConfig(1e6, -5));
                Assert.Equal(98ul, hwMgr.GetLatch("AifVarGain_0").Value);
                route.SetupIFSignalPath(null, LiteConfig(1e6, -10));
                Assert.Equal(-10.0, route.IFGainAdjust);
                Assert.Equal(36ul, hwMgr.GetLatch("AifVarGain_0").Value);

                // The aux IF alignment reads the log video detector through the front end's
                // diagnostic ADC (mux 39): 1.22 V stays above the 1.0 V reference at every
                // attenuation, so the search ends at the highest.
                hwMgr.GetLatch("FecDiagAdcChan7_0").Set((ushort)1000);
                IFMuxSignalRoute mux = (IFMuxSignalRoute)hwMgr.GetHardware("IFMuxSignalRoute");
                Assert.Equal(1000 * 0.00122073, ((SAFecDiagnostics)hwMgr.GetHardware("SAFecDiagnostics")).FecLogVideoVolts, 9);
                mux.IFMuxAuxIFOutAttenAlign();
                Assert.Equal(39ul, hwMgr.GetLatch("FecDiagMux_0").Value);
                Assert.Equal(31ul, hwMgr.GetLatch("IFMuxIFOutAtten_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
