using System.Collections;
using System.Collections.Generic;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>RF flatness corrections read from the RFFlatness cal file, the flatness pieces of
    /// the paths, the PAA deltas and the auto front-end gain schedule.</summary>
    public class FlatnessTests
    {
        /// <summary>
        /// Starts the flatness model with an empty table of flatness pieces, as a new process has it: the
        /// table is static, and pieces another test loaded would otherwise stand in it twice.
        /// </summary>
        private static HardwareManager StartWithFreshPieces()
        {
            FlatnessPieces.getFlatnessPiecesHT().Clear();
            return Rig.Start("flatness");
        }

        [Fact]
        public void RFFlatnessCorrectionJoinsTheFlatnessDataAndTheSystemGainTemperatures()
        {
            HardwareManager hwMgr = StartWithFreshPieces();
            try
            {
                FreqRespCompensator frc = (FreqRespCompensator)hwMgr.GetHardware("FrequencyResponseCompensator");

                // Preselected band 0, mechanical attenuator at 0 dB, RF input.
                frc.GetRFFlatnessCorrection(true, false, 0, 0, false, false, false, MixFreqBandRouteSelectEnum.RFBand0,
                    false, SignalInput.RF_INPUT_NoNec, false);
                CorrectionVector flatness = frc.Flatness;
                Assert.True(frc.ValidCorrection());
                Assert.Equal(new ArrayList { 10e6, 1e9, 3.6e9 }, flatness.FrequencyList);
                Assert.Equal(new ArrayList { 0.12, -0.08, 0.31 }, flatness.AmplitudeList);

                // Temperature terms at 35 degC: the flatness slope (-0.002 dB/degC, aligned at
                // 24.5 degC) over 1 GHz less the 50 MHz reference, and the gain compensator's
                // system gain slope (-0.01 dB/degC) from its alignment at 27 degC.
                Assert.Equal(10.5 * 0.95 * -0.002, flatness.GetTemperatureSlopeCompensation(35, 1e9, MixFreqBandRouteSelectEnum.RFBand0, false), 12);
                Assert.Equal(8 * -0.01, flatness.GetTemperatureOffsetCompensation(35, MixFreqBandRouteSelectEnum.RFBand0, false), 12);

                // The same request is served from the cache; a band whose path has no pieces here
                // gives no valid correction.
                frc.GetRFFlatnessCorrection(true, false, 0, 0, false, false, false, MixFreqBandRouteSelectEnum.RFBand0,
                    false, SignalInput.RF_INPUT_NoNec, false);
                Assert.Same(flatness, frc.Flatness);
                frc.GetRFFlatnessCorrection(true, false, 0, 10, false, false, false, MixFreqBandRouteSelectEnum.UWBand2,
                    false, SignalInput.RF_INPUT_NoNec, false);
                Assert.False(frc.ValidCorrection());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// The first LO for the PAA switching gain's Init alone, which reads its band breaks: the
        /// real double-VCO LO would build the process-wide LO spur tables of its kind, which the
        /// other LO tests of this process build for theirs.
        /// </summary>
        private sealed class BandBreaksLO : DoubleVCOSynthesizer
        {
            public BandBreaksLO() { Name = "Synthesizer_0"; }
            public override void Bind(HardwareManager hwMgr) { }
            public override void Init() { }
            public override double[] CalculateCapability(LOMode mode, PreAmpMode preamp) { return new[] { -80e6, 3.6e9, 8.4e9 }; }
        }

        /// <summary>Rig.Start of the paaflatness model with the LO added before the binding.</summary>
        private static HardwareManager StartPaa(params string[] options)
        {
            FlatnessPieces.getFlatnessPiecesHT().Clear();
            HardwareManager hwMgr = Rig.Build("paaflatness", options);
            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(new LogicalMeasHW[] { new BandBreaksLO() }, errors);
            Assert.Equal("", errors.ToString());
            return Rig.Start(hwMgr);
        }

        private static CorrectionVector BandZeroFlatness(FreqRespCompensator frc, bool preamp)
        {
            frc.GetRFFlatnessCorrection(true, preamp, 0, 0, false, false, false, MixFreqBandRouteSelectEnum.RFBand0,
                false, SignalInput.RF_INPUT_NoNec, false);
            return frc.Flatness;
        }

        [Fact]
        public void PaaDeltaTakesTheBandsAlignmentPointsAndFollowsANewAlignment()
        {
            // Without the PAA option the band's delta points are there but count nothing.
            HardwareManager hwMgr = StartPaa();
            try
            {
                CorrectionVector flatness = BandZeroFlatness((FreqRespCompensator)hwMgr.GetHardware("FrequencyResponseCompensator"), false);
                Assert.Equal(2, flatness.DeltaPAACompensation.Count);
                Assert.Equal(0, flatness.GetDeltPAACompensation(2e9, MixFreqBandRouteSelectEnum.RFBand0));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }

            hwMgr = StartPaa("PAA");
            BasicCalFile alignment = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("PAAAlignmentData");
            try
            {
                FreqRespCompensator frc = (FreqRespCompensator)hwMgr.GetHardware("FrequencyResponseCompensator");
                PAASwitchingGain paa = (PAASwitchingGain)hwMgr.GetHardware("PAASwitchingGain");
                paa.PAAAlignmentFinished = true;

                // Preamp off: the 10 dB deltas of the band 0 points (the 50 MHz reference 0, 2 GHz
                // 0.25 dB), interpolated between them and held beyond; the band 1 point is left out.
                CorrectionVector flatness = BandZeroFlatness(frc, false);
                Assert.Equal(2, flatness.DeltaPAACompensation.Count);
                Assert.Equal(0.25 * (1e9 - 50e6) / (2e9 - 50e6), flatness.GetDeltPAACompensation(1e9, MixFreqBandRouteSelectEnum.RFBand0), 12);
                Assert.Equal(0.25, flatness.GetDeltPAACompensation(3e9, MixFreqBandRouteSelectEnum.RFBand0));
                // Taking the delta ends the switching gain's finished alignment.
                Assert.False(paa.PAAAlignmentFinished);

                // A new alignment reaches the cached vector: its delta is built again, not added to.
                paa.PAAAlignmentFinished = true;
                alignment.SetValue(49, 0.4, true);
                Assert.Same(flatness, BandZeroFlatness(frc, false));
                Assert.Equal(2, flatness.DeltaPAACompensation.Count);
                Assert.Equal(0.4, flatness.GetDeltPAACompensation(2e9, MixFreqBandRouteSelectEnum.RFBand0));
                Assert.False(paa.PAAAlignmentFinished);

                // With the preamp on, the 30 dB column counts.
                Assert.Equal(0.5, BandZeroFlatness(frc, true).GetDeltPAACompensation(2e9, MixFreqBandRouteSelectEnum.RFBand0));
            }
            finally
            {
                alignment.SetValue(49, 0.25, true);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void FlatnessDataIsTheDefaultPathCorrectionInDB()
        {
            HardwareManager hwMgr = Rig.Start("flatness");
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
            HardwareManager hwMgr = Rig.Start("flatness");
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

        private static ulong LatchValue(HardwareManager hwMgr, string name)
        {
            ManagedLatch latch = new ManagedLatch(name);
            latch.Bind(hwMgr);
            return latch.Value;
        }

        [Fact]
        public void GainSchedulerSetsTheFrontEndForEachSystemGain()
        {
            HardwareManager hwMgr = Rig.Start("flatness");
            try
            {
                GainScheduler scheduler = (GainScheduler)hwMgr.GetHardware("GainScheduler");
                Gain atten = (Gain)hwMgr.GetHardware("ElecAttenuator");
                BasicSwitch bypass = (BasicSwitch)hwMgr.GetHardware("PreampBypassSwitch");

                // Init published the schedule's range as the auto front-end gain capability.
                FECapabilitiesContainer fe = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
                Assert.True(fe.AutoFeGainPresent);
                Assert.Equal(new double[] { 0, 20, 10 }, new double[] { fe.AutoFeGainMin, fe.AutoFeGainMax, fe.AutoFeGainStepInDB });

                scheduler.Schedule(10);
                Assert.Equal(4, atten.CurrentValueInDB);
                Assert.Equal(1UL, LatchValue(hwMgr, "ElecAtten_0"));
                Assert.Equal(BasicSwitch.PositionEnum.Opened, bypass.SwitchPosition);
                scheduler.Schedule(20);
                Assert.Equal(0, atten.CurrentValueInDB);
                Assert.Equal(BasicSwitch.PositionEnum.Closed, bypass.SwitchPosition);

                // Hop RAM takes the attenuator's code and the switch bit in its negative logic;
                // the hardware itself is left as it is.
                scheduler.ProgramHopRam(0);
                Assert.Equal(3UL, LatchValue(hwMgr, "ElecAttenHopRam_0"));
                Assert.Equal(1UL, LatchValue(hwMgr, "PreampHopRam_0"));
                Assert.Equal(0, atten.CurrentValueInDB);

                // The band path picks the flatness tables; it is no setting of its own.
                Assert.Equal(3, scheduler.GetBandPathIndex(20));
                Dictionary<string, object> settings = scheduler.GetSettings(10);
                Assert.Equal(new[] { "ElecAttenuator", "PreampBypassSwitch" }, settings.Keys);
                Assert.Equal(4.0, settings["ElecAttenuator"]);
                Assert.Equal(false, settings["PreampBypassSwitch"]);

                // A gain between the scheduled steps has no entry.
                Assert.Throws<KeyNotFoundException>(() => scheduler.Schedule(5));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void FlatnessPiecesOfTheValidPathsFeedTheReferenceCorrection()
        {
            HardwareManager hwMgr = StartWithFreshPieces();
            try
            {
                Assert.NotNull(hwMgr.GetHardware("FrequencyResponseCompensator"));
                Hashtable pieces = FlatnessPieces.getFlatnessPiecesHT();
                FlatnessParameters key = new FlatnessParameters();
                key.Preselector = true;

                // "0~20:10" gives a reference piece at 0, 10 and 20 dB for each band of the path,
                // and the couplings one piece each at 10 dB.
                foreach (int band in new[] { 0, 1 })
                {
                    key.Band = band;
                    foreach (int atten in new[] { 0, 10, 20 })
                    {
                        key.MAttenValue = atten;
                        Assert.True(pieces.ContainsKey(key) || pieces.ContainsKey(Cached(key)));
                    }
                }
                // A range without a step ("5~5") gives its start alone.
                FlatnessParameters stepless = new FlatnessParameters(key);
                new FlatnessPieces { Relatives = "5~5" }.BuildFlatnessPieces(stepless);
                stepless.FlatnessType = 1;
                stepless.MAttenValue = 5;
                Assert.True(pieces.ContainsKey(stepless));
                FlatnessParameters coupling = new FlatnessParameters(key);
                coupling.Band = 0;
                coupling.FlatnessType = 3;
                coupling.MAttenValue = 10;
                Assert.True(pieces.ContainsKey(coupling));
                coupling.ACCoupling = true;
                Assert.True(pieces.ContainsKey(coupling));

                // A piece or path whose required hardware is missing, or whose excluded hardware is
                // there, is left out; the electronic attenuator path (scheduler there, RF
                // preselector not) is in.
                key.Band = 2;
                key.MAttenValue = 10;
                Assert.False(pieces.ContainsKey(key));
                FlatnessParameters preamp = new FlatnessParameters();
                preamp.Preamp = true;
                Assert.False(pieces.ContainsKey(preamp));
                FlatnessParameters elec = new FlatnessParameters();
                elec.Preselector = true;
                elec.EAtten = true;
                elec.EAttenValue = 6;
                Assert.True(pieces.ContainsKey(elec) || pieces.ContainsKey(Cached(elec)));

                // The path at 0 dB, band 0 takes its reference from the RFFlatness cal file, the
                // fill cut off; a second request is served from the cache.
                for (int i = 0; i < 2; i++)
                {
                    FlatnessParameters request = new FlatnessParameters();
                    request.Preselector = true;
                    CorrectionVector vector = new CorrectionVector();
                    ArrayList reference = new ArrayList(), relative = new ArrayList(), couplings = new ArrayList(), ports = new ArrayList();
                    FreqRespBand band0 = new FreqRespBand(MixFreqBandRouteSelectEnum.RFBand0, 10e6, 3.6e9);
                    FlatnessPieces.ConfigureRFFlatnessCompensaton(request, vector, band0, band0, reference, relative, couplings, ports);
                    Assert.Equal(new ArrayList { 10e6, 0.12, 1e9, -0.08, 3.6e9, 0.31 }, reference);
                    Assert.Empty(relative);
                }
                FlatnessParameters loaded = new FlatnessParameters();
                loaded.Preselector = true;
                Assert.True(pieces.ContainsKey(Cached(loaded)));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        private static FlatnessParameters Cached(FlatnessParameters key)
        {
            FlatnessParameters cached = new FlatnessParameters(key);
            cached.Cache = true;
            return cached;
        }
    }
}
