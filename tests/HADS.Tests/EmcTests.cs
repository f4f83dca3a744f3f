using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.EMC;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// EMC time-domain scans and monitor spectrum on the T2 receiver's DIF40 path, driven
    /// through the generator steps as the host drives an acquisition. The simulated ADC sees no
    /// signal, so every detector reads the thermal noise floor of the RBW.
    /// </summary>
    public class EmcTests
    {
        /// <summary>The receiver API the T2 receiver made at Init.</summary>
        private static Receiver ReceiverApi(HardwareManager hwMgr)
        {
            return ((T2Receiver)hwMgr.GetHardware("T2Receiver")).ReceiverApi.ReceiverApi;
        }

        private static T Config<T>(T config, double rbw, params EMIDetector[] detectors) where T : SacqEMCTimeDomainConfig
        {
            config.IFType = IFTypes.DIF40;
            config.FFTSize = 16;
            config.RBW = rbw;
            config.NumberOfBinsPerRBW = 2;
            config.NumDetectors = detectors.Length;
            detectors.CopyTo(config.DetectionModes, 0);
            config.TriggerConfig.TriggerType = TriggerSource.CARD_IF;
            config.TriggerConfig.InternalFreeRun = true;
            config.TriggerConfig.IsFirstAcquisition = false;
            return config;
        }

        private static double NoiseFloor(double rbw)
        {
            return -174.0 + 10.0 * Math.Log10(rbw);
        }

        [Fact]
        public void TimeDomainScanGivesDetectorTracesInDbOnTheNoiseFloorWithRfCompensationAndPeakInterpolation()
        {
            HardwareManager hwMgr = Rig.Start("emc");
            try
            {
                Receiver api = ReceiverApi(hwMgr);
                SacqT2EMCTimeDomainGenerator gen = (SacqT2EMCTimeDomainGenerator)hwMgr.GetHardware("SacqT2EMCTimeDomainGenerator");
                AbortHandler abort = new AbortHandler();
                SacqEMCTimeDomainConfig config = Config(new SacqEMCTimeDomainConfig(), 120e3, EMIDetector.PeakMax, EMIDetector.Average);
                // RF compensation per plotted sample: a lopsided peak at 5..6 and a dip at 10.
                double[] comp = new double[16];
                comp[5] = 3.0;
                comp[6] = 6.0;
                comp[10] = -5.0;
                config.RFCompensationGetter = (rfToIf, ifResp) => comp;
                SacqEMCTimeDomainResult result = new SacqEMCTimeDomainResult(16);

                Assert.True(gen.SupportedAcquisition(config));
                Assert.True(gen.EarlyConfigure(config, result));
                Assert.True(gen.LateConfigure(abort));
                Assert.Equal(MeasurementType.EMITime, api.EMC.ActiveMeasurement);
                Assert.True(gen.PreAlign(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyTrigger(abort));
                Assert.True(gen.AutoRetrieval(abort));

                // No signal: every sample sits on kT of the RBW plus its compensation, and nothing
                // stays below kT. On the two detectors in use the parabola through 5..7 lifts
                // sample 6 by 0.85 * 0.125 dB, the one through 6..8 pulls 7 below the floor, and
                // the one through 10..12 lifts 11 by 0.85 * 0.625 dB; the unused slots are not
                // interpolated.
                double kT = NoiseFloor(120e3);
                double[] plain = new double[16];
                for (int i = 0; i < 16; i++)
                    plain[i] = kT;
                plain[5] = kT + 3.0;
                plain[6] = kT + 6.0;
                double[] interpolated = (double[])plain.Clone();
                interpolated[6] = kT + 6.0 + 0.85 * 0.125;
                interpolated[11] = kT + 0.85 * 0.625;
                for (int d = 0; d < result.Signals.Length; d++)
                {
                    double[] expected = (d < 2) ? interpolated : plain;
                    for (int i = 0; i < 16; i++)
                        Assert.Equal(expected[i], result.Signals[d].DefaultData[i], 9);
                }
                Assert.Equal(16, result.AcquiredPoints);
                Assert.Equal(IFTypes.DIF40, result.ActualIFType);
                Assert.Equal(1.0 / (16 * 120e3 / 2), result.ActualSamplePeriod, 15);
                Assert.False(result.ADCOverRange);

                Assert.True(gen.DoneWithHw());
                Assert.Equal(EMCState.TDG_IDLE, api.EMC.EMCCurrentState);

                // One detector at a 4096-point FFT: the receiver still sends every detector slot
                // of each sample, and the whole trace is read.
                config = Config(new SacqEMCTimeDomainConfig(), 9e3, EMIDetector.Average);
                config.FFTSize = 4096;
                config.RFCompensationGetter = (rfToIf, ifResp) => new double[4096];
                result = new SacqEMCTimeDomainResult(4096);
                Assert.True(gen.EarlyConfigure(config, result));
                Assert.True(gen.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyTrigger(abort));
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(4096, result.AcquiredPoints);
                Assert.Equal(NoiseFloor(9e3), result.Signals[0].DefaultData[4095], 9);
                Assert.True(gen.DoneWithHw());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void MonitorSpectrumReadsTheDetectorsAveragesTheVoltAverageOverLoopsAndBlanksUnusedSlots()
        {
            HardwareManager hwMgr = Rig.Start("emc");
            try
            {
                Receiver api = ReceiverApi(hwMgr);
                SacqT2EMCMonitorSpectrumGenerator gen = (SacqT2EMCMonitorSpectrumGenerator)hwMgr.GetHardware("SacqT2EMCMonitorSpectrumGenerator");
                AbortHandler abort = new AbortHandler();
                SacqEMCMonitorSpectrumConfig config = Config(new SacqEMCMonitorSpectrumConfig(), 9e3,
                    EMIDetector.CISPR_PK, EMIDetector.CISPR_QP, EMIDetector.VoltAvgDet);
                config.AcquisitionPoints = 64;
                SacqEMCMonitorSpectrumResult result = new SacqEMCMonitorSpectrumResult();
                result.Signal = new IQSignal(64);

                Assert.True(gen.SupportedAcquisition(config));
                Assert.True(gen.EarlyConfigure(config, result));
                Assert.True(gen.LateConfigure(abort));
                Assert.Equal(MeasurementType.EMISpectrum, api.EMC.ActiveMeasurement);
                // 9 kHz RBW at 2 bins per RBW: one detector output per 4-sample FFT step at
                // 72 kHz, far above 160 per second, so the volt average runs over 16 readings.
                Assert.Equal(16, result.MaxAvgCount);
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyNextTrigger(abort, 0));
                Assert.True(gen.AutoRetrieval(abort));
                double floor9k = NoiseFloor(9e3);
                Assert.Equal(new[] { floor9k, floor9k, floor9k, result.MinValue }, result.MeterReadings);
                Assert.Equal(new[] { floor9k, floor9k, floor9k, result.MinValue }, result.BarReadings);

                // The next loop pauses the engine for the signal path, takes the config again (now
                // at 120 kHz, hardware left as it is) and triggers anew: the meter follows the new
                // RBW while the volt-average bar is the mean of the two loops' readings.
                Assert.True(gen.NextConfigureBeforeSignalPathSetup(config, 1));
                Assert.Equal(EMCState.SWPSetup, api.EMC.EMCCurrentState);
                Assert.True(api.EMC.STFFTEnginePaused);
                config.RBW = 120e3;
                Assert.True(gen.NextConfigure(config, result, 1));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyNextTrigger(abort, 1));
                Assert.True(gen.AutoRetrieval(abort));
                double floor120k = NoiseFloor(120e3);
                Assert.Equal(floor120k, result.MeterReadings[2], 9);
                Assert.Equal(floor120k, result.BarReadings[1], 9);
                Assert.Equal((floor9k + floor120k) / 2, result.BarReadings[2], 9);
                Assert.Equal(result.MinValue, result.BarReadings[3]);

                Assert.True(gen.DoneWithHw());
                Assert.Equal(EMCState.Idle, api.EMC.EMCCurrentState);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void EmcGeneratorsTakeTheirOwnRequestsAndClampTheRateFromFftSizeAndRbw()
        {
            HardwareManager hwMgr = Rig.Start("emc");
            try
            {
                ReceiverApi(hwMgr);
                SacqT2EMCTimeDomainGenerator td = (SacqT2EMCTimeDomainGenerator)hwMgr.GetHardware("SacqT2EMCTimeDomainGenerator");
                SacqT2EMCMonitorSpectrumGenerator ms = (SacqT2EMCMonitorSpectrumGenerator)hwMgr.GetHardware("SacqT2EMCMonitorSpectrumGenerator");
                SacqEMCTimeDomainConfig scan = Config(new SacqEMCTimeDomainConfig(), 120e3, EMIDetector.QuasiPeak);
                SacqEMCMonitorSpectrumConfig monitor = Config(new SacqEMCMonitorSpectrumConfig(), 120e3, EMIDetector.QuasiPeak);

                // Time-domain scans on any path but DIF25; monitor spectrum on any path but EX1;
                // neither takes the other's request nor a plain I/Q one.
                Assert.True(td.SupportedAcquisition(scan));
                scan.IFType = IFTypes.DIF25;
                Assert.False(td.SupportedAcquisition(scan));
                Assert.False(td.SupportedAcquisition(monitor));
                Assert.True(ms.SupportedAcquisition(monitor));
                monitor.IFType = IFTypes.EX1;
                Assert.False(ms.SupportedAcquisition(monitor));
                Assert.False(ms.SupportedAcquisition(scan));
                SacqIQConfig iq = new SacqIQConfig();
                iq.IFType = IFTypes.DIF40;
                Assert.False(td.SupportedAcquisition(iq));
                Assert.False(ms.SupportedAcquisition(iq));

                // FFT size * RBW / bins per RBW, up to the 50 MHz of the DIF40 path:
                // 1024 * 1 MHz / 2 is clamped; 16 * 9 kHz / 2 is taken as it is.
                scan.IFType = IFTypes.DIF40;
                scan.FFTSize = 1024;
                scan.RBW = 1e6;
                SacqEMCTimeDomainResult preview = new SacqEMCTimeDomainResult(16);
                Assert.True(td.PreviewSetupData(scan, preview));
                Assert.Equal(50e6, 1.0 / preview.ActualSamplePeriod, 6);
                scan.FFTSize = 16;
                scan.RBW = 9e3;
                Assert.True(td.PreviewSetupData(scan, preview));
                Assert.Equal(72e3, 1.0 / preview.ActualSamplePeriod, 6);
                Assert.Equal(IFTypes.DIF40, preview.ActualIFType);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
