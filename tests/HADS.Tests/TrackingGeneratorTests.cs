using System;
using Agilent.Physics;
using Agilent.SAPhysics.ExternalSourceDriver;
using HADS;
using HADS.TrackingGeneratorEnums;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The tracking generator's sweep (pieces calibrated from the amplitude-limit tables and
    /// loaded into its controller), output attenuator and bridge switches, and the source finder.
    /// </summary>
    public class TrackingGeneratorTests
    {
        /// <summary>An LO segment as a synthesizer hands it on: the span and time the generator follows.</summary>
        private class TrackedLOSegment : LODataAcqSegment
        {
            private readonly double m_SpanStart, m_SpanStop, m_SpanTime;

            public TrackedLOSegment(int nBuckets, double tgStart, double tgStop, double tgSweepTime)
                : base(nBuckets, 0.0, 1, 1, default(LOMode))
            {
                m_SpanStart = tgStart;
                m_SpanStop = tgStop;
                m_SpanTime = tgSweepTime;
            }

            public override void Apply()
            {
                m_TGStart = m_SpanStart;
                m_TGStop = m_SpanStop;
                m_TGSweepTime = m_SpanTime;
            }
        }

        private static SweepSegmentInfo Segment(double sweepTime, TrackedLOSegment lo)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.SweepTime = sweepTime;
            segment.InternalTGState = true;
            segment.InternalTGRFOn = true;
            segment.LOSegments.Add(lo);
            return segment;
        }

        private static void Sweep(TrackingGeneratorLite tg, double startFreq, double stopFreq, double startAmpl, double stopAmpl, params SweepSegmentInfo[] segments)
        {
            tg.UserStartCenterFreq = startFreq;
            tg.UserStopCenterFreq = stopFreq;
            tg.UserStartCenterAmpl = startAmpl;
            tg.UserStopCenterAmpl = stopAmpl;
            tg.PreviewFullSweep(segments);
            tg.InitializeFullSweep(segments);
        }

        /// <summary>
        /// Starts model trackinggen. The tracking generator takes its cal tables' notices once per
        /// process, on the first instance bound, into tables it keeps statically; a start of
        /// another model (the start's own) in this process may have bound it and filled them
        /// first, so the link is cleared and the tables emptied before this start binds.
        /// </summary>
        private static HardwareManager Start()
        {
            System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(TrackingGeneratorLite).GetField("sm_DataTableEventsConnecter", statics).SetValue(null, null);
            foreach (System.Reflection.FieldInfo field in typeof(TrackingGeneratorLite).GetFields(statics))
            {
                CalibrationDataInfo table = field.GetValue(null) as CalibrationDataInfo;
                if (table != null)
                    field.SetValue(null, new CalibrationDataInfo(table.NodeID, table.IsUpperLimit));
            }
            return Rig.Start("trackinggen");
        }

        private static ulong[] Elements(HardwareManager hwMgr, string latch, int count)
        {
            ulong[] values = new ulong[count];
            Assert.True(hwMgr.GetLatch(latch).Get(count, values, 0));
            return values;
        }

        [Fact]
        public void SweepIsSplitAtCalibrationPointsAndLoadedIntoTheController()
        {
            HardwareManager hwMgr = Start();
            try
            {
                TrackingGeneratorLite tg = (TrackingGeneratorLite)hwMgr.GetHardware("TrackingGenerator");

                // 1 to 2 GHz at -30 dBm (attenuator band 1, code 20) in 10 ms: split at the 1.5 GHz point.
                Sweep(tg, 1e9, 2e9, -30, -30, Segment(0.01, new TrackedLOSegment(1001, 1e9, 2e9, 0.01)));

                Assert.Equal(new ulong[] { 23317, 26000, 0 }, Elements(hwMgr, "TgAlcStart_0", 3));
                Assert.Equal(new ulong[] { 50000, 50000, 0 }, Elements(hwMgr, "TgClockTotal_0", 3));
                Assert.Equal(new ulong[] { 0, 2 }, Elements(hwMgr, "TgSegmentCounter_0", 2));
                Assert.Equal(new ulong[] { 0, 100000 }, Elements(hwMgr, "TgSegmentClockTotal_0", 2));
                Assert.Equal((ulong)Math.Round((26000 - 23317) * 65536.0 / 50000), Elements(hwMgr, "TgAlcStep_0", 1)[0]);
                Assert.Equal(1ul, hwMgr.GetLatch("TgSweepEnable_0").Value);
                Assert.Equal(23317ul, hwMgr.GetLatch("TgAlcLevel_0").Value);
                Assert.Equal(0x30ul, hwMgr.GetLatch("TgAttControlAll_0").Value);   // code 20: pads 16 and 4
                Assert.Equal(20, tg.AttenuatorValue);
                Assert.Equal(0ul, hwMgr.GetLatch("TgSafeState_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PowerSweepIsSplitAtAttenuatorBreaksAndShortPiecesAreFolded()
        {
            HardwareManager hwMgr = Start();
            try
            {
                TrackingGeneratorLite tg = (TrackingGeneratorLite)hwMgr.GetHardware("TrackingGenerator");

                // -10 to -40 dBm at 1 GHz crosses the -20 dBm break: segment 0 gets -10..-20 in
                // attenuator band 0, segment 1 gets -20..-40 in band 1, each its own table.
                Sweep(tg, 1e9, 1e9, -10, -40,
                    Segment(0.005, new TrackedLOSegment(500, 1e9, 1e9, 0.002)),
                    Segment(0.005, new TrackedLOSegment(500, 1e9, 1e9, 0.003)));
                Assert.Equal(new ulong[] { 23317, 43150 }, Elements(hwMgr, "TgAlcStart_0", 2));
                Assert.Equal(new ulong[] { 1, 1 }, Elements(hwMgr, "TgSegmentCounter_0", 2));
                Assert.Equal(new ulong[] { 20000, 30000 }, Elements(hwMgr, "TgClockTotal_0", 2));
                Assert.Equal(0, tg.AttenuatorValue);

                // A last piece under 50 clocks is folded into the piece before it.
                Sweep(tg, 1e9, 1.5e9 + 100, -30, -30, Segment(0.01, new TrackedLOSegment(1001, 1e9, 1.5e9 + 100, 0.01)));
                Assert.Equal(new ulong[] { 0, 99999 }, Elements(hwMgr, "TgClockTotal_0", 2));
                Assert.Equal(new ulong[] { 0, 1 }, Elements(hwMgr, "TgSegmentCounter_0", 2));
                Assert.Equal(new ulong[] { 23317, 23317 }, Elements(hwMgr, "TgAlcStart_0", 2));

                // A short piece that is not last is folded into the next one, whose count drops.
                Sweep(tg, 1.5e9 - 100, 2e9, -30, -30, Segment(0.01, new TrackedLOSegment(1001, 1.5e9 - 100, 2e9, 0.01)));
                Assert.Equal(new ulong[] { 0, 99999 }, Elements(hwMgr, "TgClockTotal_0", 2));
                Assert.Equal(new ulong[] { 0, 1 }, Elements(hwMgr, "TgSegmentCounter_0", 2));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void TemperatureRangeShiftsTheAlcAndBadLimitsLoadNothing()
        {
            HardwareManager hwMgr = Start();
            try
            {
                TrackingGeneratorLite tg = (TrackingGeneratorLite)hwMgr.GetHardware("TrackingGenerator");
                tg.InternalTGTemperatureGainSwitch = true;
                ManagedLatch sensor = hwMgr.GetLatch("TgTemperatureSensor_0");

                sensor.Set((UInt16)70);     // high range: +100..+300 over 0.5..2.5 GHz, +150 at 1 GHz
                Sweep(tg, 1e9, 1e9, -30, -30, Segment(0.01, new TrackedLOSegment(1001, 1e9, 1e9, 0.01)));
                Assert.Equal(23317ul + 150, Elements(hwMgr, "TgAlcStart_0", 1)[0]);

                sensor.Set((UInt16)20);     // at the low limit: -100
                Sweep(tg, 1e9, 1e9, -30, -30, Segment(0.01, new TrackedLOSegment(1001, 1e9, 1e9, 0.01)));
                Assert.Equal(23317ul - 100, Elements(hwMgr, "TgAlcStart_0", 1)[0]);

                sensor.Set((UInt16)40);     // normal range: no change
                Sweep(tg, 1e9, 1e9, -30, -30, Segment(0.01, new TrackedLOSegment(1001, 1e9, 1e9, 0.01)));
                Assert.Equal(23317ul, Elements(hwMgr, "TgAlcStart_0", 1)[0]);

                // Attenuator band 2's limits differ in length: the sweep fails and the controller
                // keeps its disabled, earlier table.
                hwMgr.GetLatch("TgSweepEnable_0").Set((byte)0);
                Exception e = Assert.Throws<Exception>(() => Sweep(tg, 1e9, 2e9, -60, -60, Segment(0.01, new TrackedLOSegment(1001, 1e9, 2e9, 0.01))));
                Assert.Contains("different length", e.Message);
                Assert.Equal(0ul, hwMgr.GetLatch("TgSweepEnable_0").Value);
                Assert.Equal(new ulong[] { 23317, 0 }, Elements(hwMgr, "TgAlcStart_0", 2));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PllInterruptsArmTheOppositeEdge()
        {
            HardwareManager hwMgr = Start();
            try
            {
                // The device reports PLL lock (status bit 4) at start, so only unlock is armed.
                Assert.Equal(6ul, hwMgr.GetLatch("TgInterruptsClear_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgPllUnlockEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("TgPllLockEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgSrqEnable_0").Value);

                // An unlock request is cleared and lock is armed in its place.
                TrackingGeneratorLite tg = (TrackingGeneratorLite)hwMgr.GetHardware("TrackingGenerator");
                hwMgr.GetLatch("TgSrqStatus_0").Set((UInt16)1);
                hwMgr.GetLatch("TgInterruptsStatus_0").Set((UInt16)3);
                tg.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(1ul, hwMgr.GetLatch("TgPllLockEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("TgPllUnlockEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgSrqEnable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void FindsTheInternalGeneratorAndTheNamedExternalSources()
        {
            HardwareManager hwMgr = Start();
            try
            {
                SourceCheck sources = (SourceCheck)hwMgr.GetHardware("SourceCheck");

                CompatibleSource[] internals = sources.ScanCompatibleSources(true);
                Assert.Single(internals);
                Assert.Equal("N900066402", internals[0].Model);
                Assert.Equal("ILB::TG1", internals[0].VisaAddress);
                Assert.Equal(internals[0], sources.CheckCompatibleSource("ILB::TG1"));
                Assert.Null(sources.CheckCompatibleSource("ILB::TG2"));

                CompatibleSource[] all = sources.ScanCompatibleSources();
                Assert.Equal(new[] { "ILB::TG1", "GPIB0::28::INSTR", "USB0::0x0957::0x1F01::SG1::INSTR" }, Array.ConvertAll(all, s => s.VisaAddress));
                Assert.Single(sources.ScanCompatibleGpibSources());
                Assert.Empty(sources.ScanCompatibleLanSources());

                // A named instrument gets a driver, kept for the next open; the internal generator
                // and an address nothing answers at (in simulation) get a capability but no driver.
                BaseSourceDriver driver = sources.OpenSource(all[1]);
                Assert.IsType<RSSMRDriver>(driver);
                Assert.Same(driver, sources.OpenSource(all[1]));
                Assert.Null(sources.OpenSource(internals[0]));
                Assert.NotNull(sources.SourceCapability);
                CompatibleSource absent = new CompatibleSource("Agilent", "SRC-3", "Source", new VisaInterfaceType[0], "GPIB0::5::INSTR", "SRC-3");
                Assert.Null(sources.OpenSource(absent));
                Assert.NotNull(sources.SourceCapability);
                sources.CloseSource();
                Assert.NotSame(driver, sources.OpenSource(all[1]));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SetsAttenuatorPadsAndBridgeSwitches()
        {
            HardwareManager hwMgr = Start();
            try
            {
                TrackingGeneratorAmplitude amplitude = (TrackingGeneratorAmplitude)hwMgr.GetHardware("TrackingGeneratorAmplitude");
                TrackingGeneratorBridge bridge = (TrackingGeneratorBridge)hwMgr.GetHardware("TrackingGeneratorBridge");

                amplitude.AttValue = 13;                    // pads 8, 4 and 1
                bridge.BridgeChannel = BridgeChannelEnum.ReflectedToRFBoard;

                Assert.Equal(0xA8ul, hwMgr.GetLatch("TgAttControlAll_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgBridgeSwitchLatch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgBridgeASwitchLatch_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TgBridgeRSwitchLatch_0").Value);

                bridge.BridgeChannel = BridgeChannelEnum.OutputToRFBoard;
                Assert.Equal(0ul, hwMgr.GetLatch("TgBridgeRSwitchLatch_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AttenuationAboveThirtyIsHeldAtThirtyOneWithAllPadsOn()
        {
            HardwareManager hwMgr = Start();
            try
            {
                TrackingGeneratorAmplitude amplitude = (TrackingGeneratorAmplitude)hwMgr.GetHardware("TrackingGeneratorAmplitude");

                amplitude.AttValue = 31;                    // the starting value: nothing is written
                Assert.Equal(0ul, hwMgr.GetLatch("TgAttControlAll_0").Value);

                amplitude.AttValue = 30;
                Assert.Equal(0x78ul, hwMgr.GetLatch("TgAttControlAll_0").Value);

                amplitude.AttValue = 45;                    // clamped to 31, all pads on
                Assert.Equal(31u, amplitude.AttValue);
                Assert.Equal(0xF8ul, hwMgr.GetLatch("TgAttControlAll_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
