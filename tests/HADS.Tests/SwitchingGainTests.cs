using System;
using System.Collections.Generic;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The RBW and IF-BW switching-gain alignments. The start's model measures through its
    /// own T2 bucket and I/Q generators; the rule tests on model switchinggain add stand-ins: a generator
    /// whose calibrator level depends on the bandwidth it is configured for, and a gain compensator
    /// with a fixed reference-path delta.
    /// </summary>
    public class SwitchingGainTests
    {
        /// <summary>Bucket acquisition that reads a fixed level (dB) per bandwidth.</summary>
        private sealed class LevelBucketGenerator : SacqBucketGenerator
        {
            /// <summary>
            /// Keyed by the exact IfBw of the active config; an IfBw with no entry makes
            /// FinalPostProcess throw KeyNotFoundException.
            /// </summary>
            public readonly Dictionary<double, double> LevelAtIfBw = new Dictionary<double, double>();
            /// <summary>
            /// Starts as the current config; the tests check that the alignment leaves
            /// CurrentConfig pointing at this same object.
            /// </summary>
            public readonly SacqBucketConfig UserConfig = new SacqBucketConfig();
            /// <summary>
            /// Counts FinalPostProcess calls; an unchanged count shows that a result came from the
            /// cache.
            /// </summary>
            public int Acquisitions;
            private SacqBucketConfig m_Config;
            private SacqBucketResult m_Result = new SacqBucketResult();

            /// <summary>
            /// Named like the rig's own bucket generator.
            /// </summary>
            public LevelBucketGenerator() { Name = "SacqBucketGenerator"; m_Config = UserConfig; }
            public override SacqBaseConfig CurrentConfig => m_Config;
            public override SacqBaseResult CurrentResult => m_Result;

            /// <summary>
            /// Only stores the alignment's config and result, so the IfBw the alignment chooses
            /// selects the level that is read.
            /// </summary>
            public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
            {
                m_Config = (SacqBucketConfig)config;
                m_Result = (SacqBucketResult)result;
                return true;
            }

            public override bool FinalPostProcess()
            {
                Acquisitions++;
                IDataBuffer data = m_Result.Signal.Data;
                // Writes the same level into every acquired point from the buffer offset, so any
                // average or peak of the trace equals that level.
                for (int i = 0; i < m_Config.AcquisitionPoints; i++)
                    ((double[])data.Buffer)[data.Offset + i] = LevelAtIfBw[m_Config.IfBw];
                return true;
            }
        }

        /// <summary>I/Q acquisition of a carrier whose amplitude depends on the bandwidth; the
        /// samples alternate SpreadInDB above and below it.</summary>
        private sealed class LevelIQGenerator : SacqIQGenerator
        {
            public readonly Dictionary<double, double> AmplitudeAtIfBw = new Dictionary<double, double>();
            public double SpreadInDB;
            public int Acquisitions;
            private SacqIQConfig m_Config;
            private SacqIQResult m_Result = new SacqIQResult();

            /// <summary>
            /// The given user config is current until the alignment reconfigures it.
            /// </summary>
            public LevelIQGenerator(SacqIQConfig user) { Name = "SacqIQGenerator"; m_Config = user; }
            public override SacqBaseConfig CurrentConfig => m_Config;
            public override SacqBaseResult CurrentResult => m_Result;

            public override double PreviewIfBandwidth(double requestedBw, double requestedSampleTime, IfBwTypeSELECT ifbwType, bool ifWideMax,
                                                      IFTypes ifPath, bool arbitrary)
            {
                // Returns the request unchanged, so the bandwidths the alignment configures match
                // the dictionary keys exactly.
                return requestedBw;
            }

            public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
            {
                m_Config = (SacqIQConfig)config;
                m_Result = (SacqIQResult)result;
                return true;
            }

            public override bool FinalPostProcess()
            {
                Acquisitions++;
                IDataBuffer data = m_Result.Signal.Data;
                double[] buffer = (double[])data.Buffer;
                for (int i = 0; i < m_Config.AcquisitionPoints; i++)
                {
                    // The factor alternates above and below 1; with SpreadInDB 0.2, even samples
                    // get 10^(0.01), about 1.0233, and odd samples get 10^(-0.01), about 0.9772.
                    // With 0 both factors are 1.
                    double swing = Math.Pow(10.0, ((i % 2 == 0) ? SpreadInDB : -SpreadInDB) / 20.0);
                    buffer[data.Offset + 2 * i] = 0.0;
                    buffer[data.Offset + 2 * i + 1] = AmplitudeAtIfBw[m_Config.IfBw] * swing;
                }
                return true;
            }
        }

        /// <summary>
        /// Every gain and attenuation reads zero except GetCurrentAifRefPathGainDelta, which
        /// returns RefPathDelta, and Bind is empty so the class needs no hardware.
        /// </summary>
        private sealed class FixedGainCompensator : GainCompensator
        {
            public double RefPathDelta;

            public FixedGainCompensator() { Name = "GainCompensator"; }
            public override void Bind(HardwareManager hardwareManager) { }
            public override double ReferenceMechAttenValueInDB => 0;
            public override double ReferenceElecAttenValueInDB => 0;
            public override double ReferenceAifAttenValueInDB => 0;
            public override double CurrentSystemGainInDB => 0;
            public override double CurrentFlatnessLossInDB => 0;
            public override double CurrentClippingHeadroomInDB => 0;
            public override double MeasuredAifStepGainValueInDB => 0;
            public override double MeasuredMechAttenACPathValueInDB => 0;
            public override double ExternalAttenInDB { get; set; }
            public override double CurrentDitherLevelFractionInDB => 0;
            public override void InitializeFullSweep(SweepSegmentInfo[] segments) { }
            public override void SetupSweep(SweepSegmentInfo NamelessParameter) { }
            public override double GetTotalPathGainInDB() => 0;
            public override double GetTotalPathGainInDB(SweepSegmentInfo segment) => 0;
            public override double GetTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand, double autoFEGain) => 0;
            public override double GetFEGainInDB() => 0;
            public override double GetIFGainInDB() => 0;
            public override void SetAIFReferenceState() { }
            public override double GetMeasuredMechAttenValueInDB(int attenValue) => 0;
            public override double GetMeasuredAutoGainValueInDB(double gainValue) => 0;
            public override double GetRFPreselMeasuredMechAttenValueInDB(int attenValue) => 0;
            public override double GetMeasuredElecAttenValueInDB(int attenValue) => 0;
            public override double GetRFPreselMeasuredElecAttenValueInDB(int attenValue) => 0;
            public override double GetMeasuredAifAttenValueInDB(int attenValue) => 0;
            public override double GetCalculatedAifAttenValueInDBPerPath(MixFreqBandRouteSelectEnum arg) => 0;
            public override double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand, bool preselector, bool preamp, bool eAtten, bool lowNoisePath, IFTypes ifType, bool isDualAcquisition) => 0;
            public override double GetRFPreselSystemGainInDBPerPath(bool preamp, bool eAtten, RFPresel_BandLockEnum rfpreselBand, IFTypes ifType) => 0;
            public override double GetNominalInputPortGainInDB() => 0;
            public override double GetNominalInputPortGainInDB(SignalInput signalInput) => 0;
            public override void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector, bool eAtten, int eAttenValue, bool lowBandSwitchOff, bool isDualAcquisition) { }
            public override double[] PreviewAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, IFTypes ifType, bool useRfPreselector, bool isDualAcquisition) => null;
            public override double[] GetCalculatedAifAttenForAllSegments() => null;
            public override double[] GetRFPreselCalculatedAifAttenForAllSegments() => null;
            public override double GetClippingHeadroomPerPathInDB(MixFreqBandRouteSelectEnum arg) => 0;
            public override double GetTemperatureOfSystemGain(MixFreqBandRouteSelectEnum signalPath, bool preamp, bool eatten, bool preselector, bool preselectorAbsent, bool lowNoisePath) => 0;
            public override double GetRFPreselTemperatureOfSystemGain(bool eAtten) => 0;
            public override double GetSystemGainTemperatureSlope(string hashIndex) => 0;
            public override double GetSystemGainTemperatureSlopePAA(string hashIndex) => 0;
            public override double GetRFPreselSystemGainTemperatureSlope(string hashIndex) => 0;
            public override double GetRFPreselBypassRf2SystemGainTemperatureSlope(string hashIndex) => 0;
            public override int GetAifStepGainState() => 0;
            public override double GetCurrentAifRefPathGainDelta() => RefPathDelta;
            public override double GetDitherLevelFractionInDB(Agilent.Physics.ADCDitherMode dither) => 0;
            public override double GetRFPreselTotalPathGainInDB() => 0;
            public override double GetRFPreselTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand) => 0;
            public override int LimitEAtten(int eAtten) => 0;
            public override int LimitMAtten(int mAtten) => 0;
        }

        /// <summary>Rig.Start with the stand-ins added before the binding.</summary>
        private static HardwareManager Start(params LogicalMeasHW[] standIns)
        {
            HardwareManager hwMgr = Rig.Build("switchinggain");
            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(standIns, errors);
            Assert.Equal("", errors.ToString());
            return Rig.Start(hwMgr);
        }

        [Fact]
        public void RbwGainErrorIsMeasuredAgainstTheReferenceOnceCachedAndWrittenToTheCalFile()
        {
            LevelBucketGenerator generator = new LevelBucketGenerator();
            // Reference -20 dB, 1 MHz -20.75 dB and 1 kHz -21 dB give RBW deltas of -0.75 dB and
            // -1 dB.
            generator.LevelAtIfBw[ToronadoDigitalIf.ReferenceIFBWInHz] = -20.0;
            generator.LevelAtIfBw[1e6] = -20.75;
            generator.LevelAtIfBw[1e3] = -21.0;
            generator.UserConfig.IfBw = 1e6;
            generator.UserConfig.VideoBandwidth = 1e6;
            // A 0.25 dB reference-path delta is added on top of the measured delta.
            FixedGainCompensator gain = new FixedGainCompensator { RefPathDelta = 0.25 };
            HardwareManager hwMgr = Start(generator, gain);
            try
            {
                ResBwSwitchingGain alignment = (ResBwSwitchingGain)hwMgr.GetHardware("ResBwSwitchingGain");
                SAAifSignalRoute route = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");

                // Reference and current bandwidth are each read once: -0.75 dB, plus the live
                // reference-path delta.
                Assert.Equal(-0.5, alignment.getGainError(null), 9);
                // Worked: -20.75 - (-20) = -0.75, plus 0.25 gives -0.5, from two acquisitions, one
                // for the reference and one for 1 MHz.
                Assert.Equal(2, generator.Acquisitions);
                // The cal file keeps the measured -0.75 without the live delta.
                Assert.Equal(-0.75, ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("RbwSwitchingGain")).GetValue(1), 9);

                // The calibrator routing is undone, the sweep runs again and the user's
                // acquisition is configured back.
                Assert.Equal(AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput, route.IFInputRoute);
                // The IntSwpEnable latch is back at 1 after the measurement.
                Assert.Equal(1u, (uint)hwMgr.GetLatch("IntSwpEnable_0").Value);
                Assert.Same(generator.UserConfig, generator.CurrentConfig);

                // Cached: no new acquisition, but the reference-path delta is read afresh.
                gain.RefPathDelta = 0.0;
                // -0.75 plus the new delta of 0.
                Assert.Equal(-0.75, alignment.getGainError(null), 9);
                Assert.Equal(2, generator.Acquisitions);

                // At 1 kHz and below the droop (slope 0.001 per Hz, offset 0.1 dB from Init) is added.
                generator.UserConfig.IfBw = 1e3;
                generator.UserConfig.VideoBandwidth = 1e3;
                // Worked: -21 - (-20) = -1, the droop adds 0.001 × 1000 = 1.0, and the offset adds
                // 0.1, giving 0.1.
                Assert.Equal(-1.0 + 1.0 + 0.1, alignment.getGainError(null), 9);
                // The new bandwidth is not cached, so two more acquisitions run.
                Assert.Equal(4, generator.Acquisitions);

                // Clear drops the cache, so the next request measures again.
                alignment.Clear();
                alignment.getGainError(null);
                // Two more acquisitions, so nothing cached survives Clear.
                Assert.Equal(6, generator.Acquisitions);
            }
            finally
            {
                // Runs in finally so the rig is shut down even when an assertion fails.
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void IfBwGainErrorIsTheLevelChangeAndAnUnsettledReadingFailsWithoutCaching()
        {
            SacqIQConfig user = new SacqIQConfig();
            user.IfBw = 10e6;
            LevelIQGenerator generator = new LevelIQGenerator(user);
            generator.AmplitudeAtIfBw[ToronadoDigitalIf.ReferenceIFBWInHz] = 1.0;
            // Amplitude 1 at the reference and 2 at 10 MHz.
            generator.AmplitudeAtIfBw[10e6] = 2.0;
            HardwareManager hwMgr = Start(generator, new FixedGainCompensator());
            try
            {
                IfBwSwitchingGain alignment = (IfBwSwitchingGain)hwMgr.GetHardware("IfBwSwitchingGain");
                SAAifSignalRoute route = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");

                // Twice the amplitude is 6.02 dB; each pass reads until two readings agree.
                Assert.Equal(20.0 * Math.Log10(2.0), alignment.getGainError(null), 9);
                // With no spread the first two readings of each pass agree: two readings for each
                // of two bandwidths, 4 in all.
                Assert.Equal(4, generator.Acquisitions);
                Assert.Equal(20.0 * Math.Log10(2.0), alignment.getGainError(null), 9);
                // The second request comes from the cache and adds no acquisition.
                Assert.Equal(4, generator.Acquisitions);

                // Readings spread by +-0.2 dB never settle: it gives up, the routing is put back,
                // and nothing is kept, so the next request measures again.
                alignment.Clear();
                generator.SpreadInDB = 0.2;
                // Any exception type is accepted; the test pins only that the request fails.
                Assert.ThrowsAny<Exception>(() => alignment.getGainError(null));
                Assert.Equal(AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput, route.IFInputRoute);
                Assert.Equal(1u, (uint)hwMgr.GetLatch("IntSwpEnable_0").Value);
                // The user's own config object is restored even after the failure.
                Assert.Same(user, generator.CurrentConfig);
                int tries = generator.Acquisitions;
                generator.SpreadInDB = 0.0;
                Assert.Equal(20.0 * Math.Log10(2.0), alignment.getGainError(null), 9);
                // New acquisitions show that the failed attempt left nothing in the cache.
                Assert.True(generator.Acquisitions > tries);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>A free-running, ungated sweep of eight buckets at the RBW; the digital IF's net
        /// gain (dB) it was set up with.</summary>
        private static double Sweep(HardwareManager hwMgr, SacqGenerator generator, double rbw, AbortHandler abort)
        {
            // Builds a Gaussian bucket request with one positive detector, where IfBw and
            // VideoBandwidth are both the requested RBW.
            SacqBucketConfig config = new SacqBucketConfig();
            config.IfBw = rbw;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            config.VideoBandwidth = rbw;
            config.DetectionMode = DetectorMode.Positive;
            config.NumDetectors = 1;
            config.AcquisitionPoints = 8;
            config.BucketLengthCount = 300;
            // SweepLength is 8 points × 300 counts per bucket = 2400.
            config.SweepLength = 2400;
            config.SweepRate = 1.0e9;
            // 2400 / 30e6 = 80e-6 s, which is also used as the segment sweep time.
            config.SweepTime = 2400 / 30.0e6;
            config.SegSweeptime = config.SweepTime;
            SacqBucketResult result = new SacqBucketResult();
            // A result buffer of 8 points, matching AcquisitionPoints.
            result.Signals[0] = new BucketSignal(8, null);
            // Runs the generator's full cycle in order, from support check and configuration to
            // trigger setup, arming, verification, retrieval and release, and asserts that each
            // step succeeds.
            Assert.True(generator.SupportedAcquisition(config));
            Assert.True(generator.EarlyConfigure(config, result));
            Assert.True(generator.LateConfigure(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
            Assert.True(generator.AutoRetrieval(abort));
            Assert.True(generator.DoneWithHw());
            // The net I/Q gain is read after the sweep, so it reflects the bandwidth that was just
            // configured.
            return ((ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf")).IQNetGainInDecibels;
        }

        [Fact]
        public void StartModelAlignmentsMeasureThroughItsBucketAndIQGenerators()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                AbortHandler abort = new AbortHandler();

                // The T2 bucket generator takes and runs swept requests; the RBW alignment
                // measures the reference and the user's 1 MHz RBW through it. The simulated path
                // carries no signal, so the delta is the digital IF's gain change between them.
                SacqGenerator buckets = (SacqGenerator)hwMgr.GetHardware("SacqBucketGenerator");
                // The bucket generator rejects an I/Q request.
                Assert.False(buckets.SupportedAcquisition(new SacqIQConfig()));
                double referenceGain = Sweep(hwMgr, buckets, ToronadoDigitalIf.ReferenceIFBWInHz, abort);
                double userGain = Sweep(hwMgr, buckets, 1e6, abort);
                // The two gains differ, so the RBW check below is not a trivial zero.
                Assert.NotEqual(referenceGain, userGain);
                ResBwSwitchingGain rbw = (ResBwSwitchingGain)hwMgr.GetHardware("ResBwSwitchingGain");
                // The alignment's result is the reference gain minus the 1 MHz gain.
                Assert.Equal(referenceGain - userGain, rbw.getGainError(abort), 9);

                // The IF-BW alignment measures through the T2 I/Q generator, which the Toronado
                // trigger triggers; both bandwidths read the noise floor, so the delta is 0 dB, and
                // the user's acquisition is configured back.
                SacqGenerator iq = (SacqGenerator)hwMgr.GetHardware("SacqIQGenerator");
                SacqIQConfig user = new SacqIQConfig();
                user.IFType = IFTypes.DIF10;
                user.IfBw = 1e6;
                user.AcquisitionPoints = 100;
                SacqIQResult userResult = new SacqIQResult();
                userResult.Signal = new IQSignal(100, null);
                // The user's acquisition is configured before the alignment runs, so the test can
                // check below that it is restored.
                Assert.True(iq.EarlyConfigure(user, userResult));
                IfBwSwitchingGain ifbw = (IfBwSwitchingGain)hwMgr.GetHardware("IfBwSwitchingGain");
                // Compared exactly, with no tolerance, because both bandwidths read the same noise
                // floor.
                Assert.Equal(0.0, ifbw.getGainError(abort));
                Assert.Same(user, iq.CurrentConfig);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
