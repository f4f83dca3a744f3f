/*
 * Tests front-end signal-route hardware built by Rig.Start or Rig.StartModel. Each test drives it
 * through route property setters, SetupSweep or SetupFESignalRoute, then checks the values left in
 * named latches read through HardwareManager.GetLatch. Path delays, mixer bias and nulling tables
 * come from cal files held by the AlignDataFactory.Instance singleton, so an edit made in one test
 * is visible to later ones. Several tests therefore put edited rows back in finally blocks, and
 * the StartModel tests also call ShutdownHardware there. RouteSegment builds a one-LO-segment
 * sweep segment, and Latch reads one latch's value.
 */
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalMixing;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The millimetre-wave front end routes a band and reports its path delay; the low-cost route sets band, cal input, preamp and input attenuation; on the start's model the route sets the cal input, coupling, mechanical attenuator bypass and switched IF filter.</summary>
    public class FrontEndTests
    {
        /// <summary>
        /// Selects the band before editing the bias row, so the row-7 edit is made while UWBand6 is
        /// the active route. The delay checks compare GetSystemDelay with sums of RFPathDelays rows
        /// to 15 decimal places.
        /// </summary>
        [Fact]
        public void RoutesBand6AndReportsSystemDelayFromRFPathDelays()
        {
            HardwareManager hwMgr = Rig.Start("mmwavefe");
            mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("FrontEnd");
            // Both cal files are fetched from the shared factory, so rows edited here, such as
            // bias row 7, stay edited for later tests.
            BasicCalFile delays = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RFPathDelays");
            BasicCalFile bias = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias");
            // The alignment data arrives as row changes.
            delays.CopyFrom(delays.GetTable());

            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
            bias[7] = 150;

            // Band6 pattern with the attenuator bits at its maximum code (30 dB, shifted by 2).
            Assert.Equal(0x3A00ul | (30 << 2), hwMgr.GetLatch("FeSwitchControl_0").Value);
            // The bias edit came after the band was set, and the DAC still reads 150, so a changed
            // row of the live band reaches the latch without a new route write. The switch word
            // above works out to 0x3A00 | 120 = 0x3A78.
            Assert.Equal(150ul, hwMgr.GetLatch("MixerBiasDac_0").Value);
            // With ReadLatchValue turned on, the route getter is still expected to report UWBand6.
            fe.ReadLatchValue = true;
            Assert.Equal(MixFreqBandRouteSelectEnum.UWBand6, fe.MixFreqBandRoute);
            // RFBand0 through the attenuator and the preamp is expected to sum three delay rows
            // (1, 2 and 3), while UWBand1 sums only rows 4 and 5.
            Assert.Equal(delays[1] + delays[2] + delays[3], fe.GetSystemDelay(MixFreqBandRouteSelectEnum.RFBand0,
                FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, FESignalRoute.PreampRouteSelectEnum.Preamp), 15);
            Assert.Equal(delays[4] + delays[5], fe.GetSystemDelay(MixFreqBandRouteSelectEnum.UWBand1,
                FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, FESignalRoute.PreampRouteSelectEnum.Preamp), 15);
        }

        [Fact]
        public void InputSwitchAndMixerBiasFollowTheBand()
        {
            HardwareManager hwMgr = Rig.Start("mmwavefe");
            mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("FrontEnd");
            BasicCalFile bias = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias");
            // The latch object is kept and re-read after each route change, so every assert sees
            // its current value.
            ManagedLatch inputSwitch = hwMgr.GetLatch("mmWaveInputSwitch_0");

            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
            fe.PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
            // With Band6 selected, the preamp route alone picks between the preamp input and the
            // through input.
            Assert.Equal((ulong)mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp, inputSwitch.Value);
            fe.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            Assert.Equal((ulong)mmWaveInputSwitch.HiLowBandSwitchEnum.mmWaveThru, inputSwitch.Value);

            // A row of another band is only kept; row 0 is no band at all.
            bias[7] = 151;
            // Row 6 belongs to UWBand5. It is written while Band6 is live and is expected to wait
            // until that band is selected.
            bias[6] = 77;
            bias[0] = 99;
            // Neither the row-6 edit nor the row-0 edit moved the DAC away from Band6's 151.
            Assert.Equal(151ul, hwMgr.GetLatch("MixerBiasDac_0").Value);
            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
            Assert.Equal(77ul, hwMgr.GetLatch("MixerBiasDac_0").Value);
            // The attenuator bits keep their maximum code across the band change: 0x7A00 | (30 <<
            // 2) = 0x7A78.
            Assert.Equal(0x7A00ul | (30 << 2), hwMgr.GetLatch("FeSwitchControl_0").Value);

            // RFBand0 is expected to switch the input to RF even though the preamp was last left
            // bypassed.
            fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            Assert.Equal((ulong)mmWaveInputSwitch.HiLowBandSwitchEnum.RF, inputSwitch.Value);
        }

        /// <summary>
        /// Round-trips the mixer bias table through the front end's storage under
        /// CalFileUsage.MixerBias, then reads back an unknown file number to show it does not
        /// throw.
        /// </summary>
        [Fact]
        public void MixerBiasFileGoesToEepromAndBackUnderItsMmWaveNumber()
        {
            HardwareManager hwMgr = Rig.Start("mmwavefe");
            mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("FrontEnd");
            BasicCalFile bias = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias");
            // The table is snapshotted before any edit so that the finally block can restore every
            // row for later tests.
            Dictionary<int, double> saved = bias.GetTable();
            try
            {
                // Rows 1 to 7 get 101 to 107, values no other test uses, so the read-back below
                // proves they came from storage.
                for (int i = 1; i <= 7; i++)
                    bias.SetValue(i, 100 + i, false);
                fe.WriteCalFile((int)CalFileUsage.MixerBias, bias);
                // The rows are zeroed between write and read, so only ReadCalFile can bring back
                // 101 to 107.
                for (int i = 1; i <= 7; i++)
                    bias.SetValue(i, 0, false);

                fe.ReadCalFile((int)CalFileUsage.MixerBias, bias);

                for (int i = 1; i <= 7; i++)
                    Assert.Equal(100 + i, bias[i]);
                // A file number the front end does not know is only traced.
                fe.ReadCalFile(12345, bias);
            }
            finally
            {
                // Each saved row is written back with the same SetValue form the test used for its
                // edits.
                foreach (KeyValuePair<int, double> row in saved)
                    bias.SetValue(row.Key, row.Value, false);
            }
        }
        /// <summary>
        /// Fills the four fields the route tests vary and adds one LO data-acquisition segment with
        /// fixed arguments, so SetupSweep gets a segment with at least one LO segment.
        /// </summary>
        private static SweepSegmentInfo RouteSegment(int index, MixFreqBandRouteSelectEnum band, double stopFreq, PreAmpMode preamp)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.Index = index;
            segment.MixFreqBandRoute = band;
            segment.StopFreq = stopFreq;
            segment.PreAmpModeSetting = preamp;
            segment.LOSegments.Add(new LODataAcqSegment(101, 322.5e6, 1, 1, default(LOMode)));
            return segment;
        }

        /// <summary>
        /// A Band6 segment at index 3 is expected to be written into the hop RAM and the LO filter
        /// select. Launch then sets the hop RAM reset, and a low-band preamp segment reports its
        /// own path delay.
        /// </summary>
        [Fact]
        public void SweepSegmentRoutesBandPreampHopRamAndLOFilterAndReportsItsDelay()
        {
            HardwareManager hwMgr = Rig.Start("fecroute");
            SAFecSignalRoute route = (SAFecSignalRoute)hwMgr.GetHardware("FESignalRoute");
            BasicCalFile delays = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RFPathDelays");

            route.SetupSweep(RouteSegment(3, MixFreqBandRouteSelectEnum.UWBand6, 30e9, PreAmpMode.PreAmpBypass));
            Assert.Equal(MixFreqBandRouteSelectEnum.UWBand6, route.MixFreqBandRoute);
            // Hop RAM entry 3 holds the Band6 route word; 30 GHz lies above the 26.5 GHz break.
            Assert.Equal(3ul, hwMgr.GetLatch("FecHopRamAddress_0").Value);
            // The hop RAM data is the bare Band6 word 0x3A00, without the attenuator bits seen in
            // the mmwavefe switch latch.
            Assert.Equal(0x3A00ul, hwMgr.GetLatch("FecHopRamData_0").Value);
            // For segment index 3 the stop latch is expected at 4.
            Assert.Equal(4ul, hwMgr.GetLatch("FecHopRamStop_0").Value);
            Assert.Equal(2ul, hwMgr.GetLatch("LOFilterSelect_0").Value);
            // Masking with 0xFF00 keeps only the upper byte, so the attenuator bits in the low
            // byte do not affect this check.
            Assert.Equal(0x3A00ul, hwMgr.GetLatch("FeSwitchControl_0").Value & 0xFF00);

            // The reset is cleared first, so the 1 read after Launch can only have come from
            // Launch.
            hwMgr.GetLatch("FecHopRamReset_0").Set(0);
            route.Launch();
            Assert.Equal(1ul, hwMgr.GetLatch("FecHopRamReset_0").Value);

            // The low band with the low preamp mode: preamp route, low-band path delay with the preamp.
            route.SetupSweep(RouteSegment(0, MixFreqBandRouteSelectEnum.RFBand0, 3e9, PreAmpMode.PreAmpLow));
            Assert.Equal(FESignalRoute.PreampRouteSelectEnum.Preamp, route.PreampRoute);
            // A 3 GHz stop frequency is expected to select LO filter 0, where 30 GHz selected 2.
            Assert.Equal(0ul, hwMgr.GetLatch("LOFilterSelect_0").Value);
            // This path sums two delay rows, 1 and 3, compared to three rows for RFBand0 on the
            // mmwavefe front end.
            Assert.Equal(delays[1] + delays[3], route.SystemDelay, 15);
        }

        /// <summary>
        /// On the start's model, a calibrator, DC-coupled, bypassed config sets four switch
        /// latches, and a plain input config clears every one of them.
        /// </summary>
        [Fact]
        public void StartModelRouteWritesCalInputCouplingMechanicalBypassAndSwitchedIFFilter()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                SAFecSignalRoute route = (SAFecSignalRoute)hwMgr.GetHardware("SAFecSignalRoute");
                FESignalRouteConfig config = new FESignalRouteConfig { SignalInput = SignalInput.Intern, DCCoupled = true, MechanicalAttenBypass = true };
                // The IF path selection carries only a 750 MHz value and no other entries. With it
                // the switched IF filter select is expected at 1.
                config.IFPathSelection = new IFPathSelection(null, 750e6, new double[0]);
                // Both configs set ExternalMixerSetup, so SetupFESignalRoute is given a mixer
                // setup every time.
                config.ExternalMixerSetup = new MixerSetup();
                route.SetupFESignalRoute(config);
                // Calibrator in, DC coupled, mechanical attenuator bypassed (its switch is of
                // negative sense), the switched IF filter on its second IF path.
                Assert.Equal(new ulong[] { 1, 0, 1, 1 }, new[] { Latch(hwMgr, "RFCalInputSwitch_0"), Latch(hwMgr, "DCSwitch_0"),
                    Latch(hwMgr, "MechAttenBypassSwitch_0"), Latch(hwMgr, "SwIFFilterFilterSelect_0") });

                // A config with only the input and a mixer setup leaves the coupling, bypass and
                // IF path at their defaults, which flips all four latches.
                route.SetupFESignalRoute(new FESignalRouteConfig { SignalInput = SignalInput.Input, ExternalMixerSetup = new MixerSetup() });
                Assert.Equal(new ulong[] { 0, 1, 0, 0 }, new[] { Latch(hwMgr, "RFCalInputSwitch_0"), Latch(hwMgr, "DCSwitch_0"),
                    Latch(hwMgr, "MechAttenBypassSwitch_0"), Latch(hwMgr, "SwIFFilterFilterSelect_0") });
                Assert.True(((MechAttenBypassSwitch)hwMgr.GetHardware("MechanicalAttenuatorBypassSwitch")).MechAttenBypass);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// Checks that the switched IF filter picks its DAC rows by preamp state and IF type, and
        /// rewrites the IM RAM pattern after an LO alignment has overwritten it.
        /// </summary>
        [Fact]
        public void StartModelSwitchedIFFilterFollowsThePreampStateAndReloadsTheRamAfterAnLOAlignment()
        {
            HardwareManager hwMgr = Rig.StartModel();
            // Fetched before try so the finally block can put row 15 back after the test edits it.
            BasicCalFile lo = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("LONulling");
            try
            {
                SwitchedIFFilter filter = (SwitchedIFFilter)hwMgr.GetHardware("SwitchedIFFilter_0");
                BasicCalFile tdacOn = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("IMNullingTDacPreAmpOn");
                BasicCalFile window = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("IMNullingCalWindow");
                // IM nulling mode must be on before these SetupSweep calls for the pre-amp-on TDAC
                // table to be consulted.
                filter.IMNullingMode = true;
                SweepSegmentInfo segment = new SweepSegmentInfo { BandBreakIndex = 1, StartFreq = 1e9, StopFreq = 2e9, SweepTime = 0.01 };
                filter.SetupSweep(segment);
                // A changed pre-amp-on row, then a pre-amp-on segment: the pre-amp-on table's row 1.
                tdacOn[1] = 9;
                segment.PreAmpModeSetting = PreAmpMode.PreAmpLow;
                filter.SetupSweep(segment);
                // CompADac takes the 9 written to row 1 of the pre-amp-on table, the table picked
                // by PreAmpLow with BandBreakIndex 1.
                Assert.Equal(9u, filter.CompADac);

                // IM alignment, an LO alignment, IM alignment again: the IM pattern (last address
                // 4088) is written again over the LO pattern (its fast DAC minimum 100).
                window[6] = 1;
                filter.SetupSweep(segment);
                filter.set_LONullingAlign(100, 200, 300, 400, true, 0.01);
                // An empty segment after the LO alignment leaves the LO pattern in the RAM, whose
                // last write is that alignment's first argument, 100.
                filter.SetupSweep(new SweepSegmentInfo());
                Assert.Equal(100ul, Latch(hwMgr, "SwIFFilterRamIDacWrite_0"));
                filter.SetupSweep(segment);
                Assert.Equal(4088ul, Latch(hwMgr, "SwIFFilterRamIDacWrite_0"));

                // LO nulling on the 70 MHz IF with the pre-amp on takes the pre-amp row 15.
                lo[15] = 1500;
                // The config is assigned straight to the filter, so only the IF type differs from
                // the defaults here.
                filter.Config = new FESignalRouteConfig { IFType = IFTypes.IF70 };
                filter.SetupSweep(new SweepSegmentInfo { PreAmpModeSetting = PreAmpMode.PreAmpLow });
                Assert.Equal(1500u, filter.IDac);
            }
            finally
            {
                // Row 15 is set back to 2048 because the cal file is shared with later tests.
                lo[15] = 2048;
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// On the start's model the electronic attenuator route shows the preamp bit only while the
        /// preamp route is on.
        /// </summary>
        [Fact]
        public void StartModelFrontEndBypassesThePreampOnTheAttenuatorRoute()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                mmWaveSAFrontEnd fe = (mmWaveSAFrontEnd)hwMgr.GetHardware("mmWaveFrontEnd");
                fe.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                fe.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
                fe.PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
                // The 0xFF00 mask keeps the route pattern and hides the low byte.
                Assert.Equal(0x2500ul, Latch(hwMgr, "mmWaveFeSwitchControl_0") & 0xFF00);

                // Preamp off: the electronic attenuator pattern, without the preamp bit 8.
                fe.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                // 0x2500 − 0x2400 = 0x100, which is bit 8 alone, so bypassing the preamp changes
                // nothing else in the upper byte.
                Assert.Equal(0x2400ul, Latch(hwMgr, "mmWaveFeSwitchControl_0") & 0xFF00);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// Reads a latch's current value by name, which keeps the array initializers above on a few
        /// lines.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name).Value;
        }

        /// <summary>
        /// Walks SetupFESignalRoute through internal, calibrator, direct IF and plain input
        /// configs. Some settings persist from one config to the next, so the order of the four
        /// calls matters.
        /// </summary>
        [Fact]
        public void FrontEndConfigSetsInputCouplingAndAttenuationAndLeavesWhatItsRulesKeep()
        {
            HardwareManager hwMgr = Rig.Start("fecroute");
            SAFecSignalRoute route = (SAFecSignalRoute)hwMgr.GetHardware("FESignalRoute");
            ManagedLatch calSwitch = hwMgr.GetLatch("RFCalInputSwitch_0");
            ManagedLatch dcSwitch = hwMgr.GetLatch("DCSwitch_0");
            // Init: user input (cal switch open), AC coupling (DC switch closed).
            Assert.Equal(0ul, calSwitch.Value);
            Assert.Equal(1ul, dcSwitch.Value);

            // The internal input with DC coupling and a 10 dB attenuator setting is expected to
            // close the cal switch, open the DC switch and route through the attenuator.
            FESignalRouteConfig config = new FESignalRouteConfig { SignalInput = SignalInput.Intern, DCCoupled = true, EAtten = true, EAttenSetting = 10 };
            route.SetupFESignalRoute(config);
            Assert.Equal(FESignalRoute.InputRouteSelectEnum.Cal, route.InputRoute);
            Assert.Equal(1ul, calSwitch.Value);
            Assert.Equal(0ul, dcSwitch.Value);
            Assert.Equal(FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, route.ElecAttenRoute);
            Assert.Equal(10.0, route.ElecAttenValueInDB);

            // The calibrator selects ECal and keeps the cal input; the direct IF input only moves
            // the IF mux input; automatic gain leaves the attenuator as it was.
            route.SetupFESignalRoute(new FESignalRouteConfig { SignalInput = SignalInput.Calibrator, EAtten = true, EAttenSetting = 10 });
            Assert.Equal(FESignalRoute.ECalRouteSelectEnum.ECal, route.ECalRoute);
            Assert.Equal(FESignalRoute.InputRouteSelectEnum.Cal, route.InputRoute);
            // The config is kept in a variable because the IF mux input is checked on that same
            // object after the call.
            config = new FESignalRouteConfig { SignalInput = SignalInput.DirectIFInput250, AutoFEGainEnabled = true, EAtten = false };
            route.SetupFESignalRoute(config);
            Assert.Equal(IFMuxInput.AuxIF, config.IFMuxInput);
            Assert.Equal(FESignalRoute.ECalRouteSelectEnum.ECal, route.ECalRoute);
            // AutoFEGainEnabled with EAtten false still leaves the attenuator route from the
            // previous config.
            Assert.Equal(FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, route.ElecAttenRoute);

            // A config with only SignalInput.Input resets the switches and routes that the earlier
            // configs left set.
            route.SetupFESignalRoute(new FESignalRouteConfig { SignalInput = SignalInput.Input });
            Assert.Equal(0ul, calSwitch.Value);
            Assert.Equal(1ul, dcSwitch.Value);
            Assert.Equal(FESignalRoute.ECalRouteSelectEnum.FEInput, route.ECalRoute);
            Assert.Equal(FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass, route.ElecAttenRoute);
        }

        [Fact]
        public void EconomyRouteTakesZeroDecibelsAsBypassAndKeepsTheRouteForANegativeSetting()
        {
            HardwareManager hwMgr = Rig.Start("fecroute");
            SAFecSignalRoute route = (SAFecSignalRoute)hwMgr.GetHardware("EconomyFESignalRoute");

            route.SetupFESignalRoute(new FESignalRouteConfig { SignalInput = SignalInput.Input, EAttenSetting = 12 });
            // EAtten is left unset, yet a 12 dB setting selects the attenuator route on this route
            // object.
            Assert.Equal(FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, route.ElecAttenRoute);
            Assert.Equal(12.0, route.ElecAttenValueInDB);
            route.SetupFESignalRoute(new FESignalRouteConfig { SignalInput = SignalInput.Input, EAttenSetting = -3 });
            Assert.Equal(FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten, route.ElecAttenRoute);
            // A negative setting changes neither the route nor the 12 dB value from the previous
            // call.
            Assert.Equal(12.0, route.ElecAttenValueInDB);
            // The EAtten flag plays no part here.
            route.SetupFESignalRoute(new FESignalRouteConfig { SignalInput = SignalInput.Input, EAtten = true, EAttenSetting = 0 });
            Assert.Equal(FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass, route.ElecAttenRoute);
        }

        /// <summary>
        /// On the low-cost front end each route setter writes its own latch.
        /// </summary>
        [Fact]
        public void LowCostRouteWritesBandCalInputPreampAndInputAttenuation()
        {
            HardwareManager hwMgr = Rig.Start("lowcostfe");
            FESignalRoute route = (FESignalRoute)hwMgr.GetHardware("FESignalRoute");
            ManagedLatch band = hwMgr.GetLatch("LCFecRfBandControl_0");

            route.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
            Assert.Equal(2ul, band.Value);
            route.InputRoute = FESignalRoute.InputRouteSelectEnum.Cal;
            Assert.Equal(1ul, hwMgr.GetLatch("LCFecCalSwitch_0").Value);
            route.PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
            Assert.Equal(1ul, hwMgr.GetLatch("LCFecPreamp_0").Value);
            route.ElecAttenValueInDB = 20;
            // A 20 dB setting is expected as code 2 in the input attenuator latch, and the getter
            // gives back 20 dB.
            Assert.Equal(2ul, hwMgr.GetLatch("LCFeInputAtten_0").Value);
            Assert.Equal(20.0, route.ElecAttenValueInDB);

            // Any preamp route but Preamp bypasses it; a band the switch lacks writes the band 0 code.
            route.PreampRoute = FESignalRoute.PreampRouteSelectEnum.RFPreampOnly;
            Assert.Equal(0ul, hwMgr.GetLatch("LCFecPreamp_0").Value);
            // The getter reports PreampBypass rather than the RFPreampOnly that was set.
            Assert.Equal(FESignalRoute.PreampRouteSelectEnum.PreampBypass, route.PreampRoute);
            route.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
            // The band latch falls to 0 for UWBand6, while the getter still reports UWBand6.
            Assert.Equal(0ul, band.Value);
            Assert.Equal(MixFreqBandRouteSelectEnum.UWBand6, route.MixFreqBandRoute);
        }
    }
}
