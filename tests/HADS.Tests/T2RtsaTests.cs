/*
 * Tests the T2 real-time spectrum-analysis generator on a started "t2rtsa" rig. The first test
 * takes one acquisition through configure, align, trigger, retrieval and release, and checks the
 * receiver API settings and the histogram results. The second test checks which requests the
 * generator accepts. Config builds the real-time request both tests share. The first test calls
 * the stages in a fixed order: EarlyConfigure, LateConfigure, PreAlign, SetupTrigger, ArmTrigger,
 * then VerifyNextTrigger before each AutoRetrieval.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Real-time spectrum analysis by the T2 real-time SA generator.</summary>
    public class T2RtsaTests
    {
        /// <summary>
        /// The histogram sizes set here, 8 frequency bins by 16 magnitude bins, are what the first
        /// test sizes its result buffers from and reads back from the receiver API.
        /// </summary>
        private static SacqRealTimeSAConfig Config(IFTypes ifType)
        {
            SacqRealTimeSAConfig config = new SacqRealTimeSAConfig();
            config.IFType = ifType;
            config.IfBw = 25e6;
            config.AcquisitionPoints = 1024;
            config.HistogramFrequencySize = 8;
            config.HistogramMagnitudeSize = 16;
            // The receiver's IF trigger, free running.
            config.TriggerConfig.TriggerType = TriggerSource.CARD_IF;
            config.TriggerConfig.InternalFreeRun = true;
            config.TriggerConfig.IsFirstAcquisition = false;
            return config;
        }

        [Fact]
        public void RealTimeGeneratorGathersHistogramsOfTheFftsOfEachSwap()
        {
            HardwareManager hwMgr = Rig.Start("t2rtsa");
            try
            {
                T2Receiver rx = T2ReceiverTests.Receiver(hwMgr);
                SacqT2RealTimeSAGenerator gen = (SacqT2RealTimeSAGenerator)hwMgr.GetHardware("SacqT2RealTimeSAGenerator");
                AbortHandler abort = new AbortHandler();
                SacqRealTimeSAConfig config = Config(IFTypes.W1);
                SacqRealTimeSAResult result = new SacqRealTimeSAResult();
                // The display histogram has one count per frequency-magnitude cell, 8 x 16 = 128
                // entries, and the overflow histogram one per frequency bin, 8 entries.
                result.HistogramSignal = new HistogramSignal(8 * 16);
                result.OverflowHistogramSignal = new HistogramSignal(8);

                Assert.True(gen.SupportedAcquisition(config));
                Assert.True(gen.EarlyConfigure(config, result));
                Assert.True(gen.LateConfigure(abort));
                Receiver api = rx.ReceiverApi.ReceiverApi;
                Assert.Equal(Agilent.CommonBaseband.HWControl.RTSA.MeasurementType.Histogram, api.RTSA.ActiveMeasurements);
                Assert.Equal(8, api.RTSA.FrequencyBins);
                Assert.Equal(16, api.RTSA.AmplitudeBins);
                // This is the same figure the first swap reports as its FFT count below.
                Assert.Equal(25600, api.Channels[0].BlocksPerCapture);
                Assert.Equal(MuxConnections.DebugAdc0Port0Converted, api.AuxiliaryMuxConnections);

                Assert.True(gen.PreAlign(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyNextTrigger(abort, 0));

                // One swap hands over a pass of 25600 FFTs. The simulated ADC sees no signal, so
                // every frequency bin of every FFT lies below the display: all of them are counted
                // in the overflow histogram, none in the display histogram.
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(25600, result.HistogramFFTCounts);
                // Each of the 8 frequency bins gains one overflow count per FFT, so every entry
                // equals the 25600 FFTs of the pass.
                Assert.Equal(new int[] { 25600, 25600, 25600, 25600, 25600, 25600, 25600, 25600 },
                    (int[])result.OverflowHistogramSignal.Data.Buffer);
                Assert.All((int[])result.HistogramSignal.Data.Buffer, count => Assert.Equal(0, count));
                Assert.False(result.FFTFifoOverflow);
                Assert.Equal(IFTypes.W1, result.ActualIFType);
                // The compared value is checked to 12 decimal places.
                Assert.Equal(0.1, result.ReceiverGainCompensation, 12);

                // The next loop stops the receiver, waits for its task to end and rearms.
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyNextTrigger(abort, 1));
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(25600, result.HistogramFFTCounts);

                // Releasing the hardware leaves the receiver stopped, as the next assertion
                // checks.
                Assert.True(gen.DoneWithHw());
                Assert.False(api.Running);
            }
            finally
            {
                // Shutdown sits in finally so the rig is released even when an assertion throws.
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RealTimeGeneratorTakesOnlyRealTimeRequestsOnTheW1AndW2Paths()
        {
            HardwareManager hwMgr = Rig.Start("t2rtsa");
            try
            {
                SacqT2RealTimeSAGenerator gen = (SacqT2RealTimeSAGenerator)hwMgr.GetHardware("SacqT2RealTimeSAGenerator");
                Assert.True(gen.SupportedAcquisition(Config(IFTypes.W2)));
                // A real-time request is still refused when its IF path is neither W1 nor W2.
                Assert.False(gen.SupportedAcquisition(Config(IFTypes.DIF40)));
                SacqIQConfig iq = new SacqIQConfig();
                iq.IFType = IFTypes.W1;
                // An IQ request on W1 is refused, because the generator takes only the real-time
                // request type.
                Assert.False(gen.SupportedAcquisition(iq));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
