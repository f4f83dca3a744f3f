/*
 * Tests the T2 receiver on the "t2receiver" rig and on the full model: setting up its channels,
 * reading IQ captures, deep capture, APD histograms and list sequences. IqConfig builds a request
 * with channel 0 as a single-ended IQ channel and channel 1 switched off. The tests follow
 * PreSetupReceiver, SetupReceiver, Start and GetData, and stop a started receiver before setting
 * it up again. Most asserts read the settings back from the Receiver API object that the receiver
 * holds. RunList sizes the list-sequence result arrays and flatness sets to the config before
 * handing them to SetupReceiver.
 */
using System;
using System.Collections;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.DSPSignal;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The T2 receiver's set-up of its channels and the read-out of their data.</summary>
    public class T2ReceiverTests
    {
        /// <summary>
        /// The gain compensation of 0.5 set here later shows up as the capture info's
        /// ReceiverGainCompensation.
        /// </summary>
        private static SacqReceiverConfig IqConfig(IFTypes ifType, double sampleRate, int points, CaptureBitPackingEnum packing)
        {
            SacqReceiverConfig config = new SacqReceiverConfig();
            config.IFType = ifType;
            config.RequestType = SacqReqTypes.IQAcq;
            SacqReceiverChannelConfig iq = config.ReceiverChannelConfigArray[0];
            iq.ChannelDataInput = InputModeEnum.SingleEnded;
            iq.SampleRate = sampleRate;
            iq.BlockSize = points;
            iq.BitPacking = packing;
            iq.ChannelFilterShape = ChannelFilterShapeEnum.gaussian;
            iq.ChannelFilterTapCount = 64;
            iq.ChannelFilterAlpha = 0.2;
            iq.ChannelFilterBandwidth = 0.8;
            iq.GainCompensation = 0.5;
            // Switching channel 1 off shows up on the API as DataSelection.Disabled.
            config.ReceiverChannelConfigArray[1].ChannelDataInput = InputModeEnum.Off;
            return config;
        }

        /// <summary>The T2 receiver of the model; on the hardware path its Init made its receiver API.</summary>
        internal static T2Receiver Receiver(HardwareManager hwMgr)
        {
            // Each call looks the receiver up again by name in the hardware manager, so callers
            // get the instance that belongs to that rig.
            return (T2Receiver)hwMgr.GetHardware("T2Receiver");
        }

        [Fact]
        public void StartModelMakesTheReceiverAndSourceApisAtInitAndTheT2ReadsACapture()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                T2Receiver rx = (T2Receiver)hwMgr.GetHardware("T2Receiver");
                Assert.True(rx.ReceiverApi.ValidHardware);
                Receiver api = rx.ReceiverApi.ReceiverApi;
                Assert.NotNull(api);
                // The T2 receiver offers two channels. The baseband receiver's count is checked
                // against the length of its API channel array.
                Assert.Equal(2, rx.AvailableChannels);
                // The T2 channel takes ADC capture data, while the baseband receiver's channel 0
                // below takes Combined data.
                Assert.Equal(ReceiverChannel.DataSelection.ADCCapture, api.Channels[0].InputDataSelect);

                B2Receiver baseband = (B2Receiver)hwMgr.GetHardware("B2Receiver");
                Receiver basebandApi = ((ReceiverApiWrapper)hwMgr.GetHardware("BBIQReceiverApiWrapper")).ReceiverApi;
                Assert.NotNull(basebandApi);
                Assert.Equal(basebandApi.Channels.Length, baseband.AvailableChannels);
                Assert.Equal(ReceiverChannel.DataSelection.Combined, basebandApi.Channels[0].InputDataSelect);

                SourceApiWrapper source = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
                Assert.True(source.ValidHardware);
                Assert.NotNull(source.SourceApi);

                rx.PreSetupReceiver();
                // 1001 points are asked for, but the packed capture returns an even 1002. That is
                // why the signal is sized to 1002.
                Assert.True(rx.SetupReceiver(IqConfig(IFTypes.Narrowband, 2e7, 1001, CaptureBitPackingEnum.FillWithHighQualityData)));
                rx.Start(true);
                SacqReceiverChannelResult result = new SacqReceiverChannelResult();
                result.ReceiverSignal = new IQSignal(1002);
                Assert.True(rx.GetData(0, result, new AbortHandler()));
                Assert.Equal(1002, result.AcquiredPoints);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void T2ReceiverSetsUpTheIqChannelAndReadsItsCaptureIntoTheResult()
        {
            HardwareManager hwMgr = Rig.Start("t2receiver");
            try
            {
                T2Receiver rx = Receiver(hwMgr);
                Receiver api = rx.ReceiverApi.ReceiverApi;

                // 20 MHz from the 100 MHz narrowband ADC keeps 14 + log4(100/40) < 16 bits: packed
                // in 32 bits, so the odd 1001 points become an even 1002.
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(IqConfig(IFTypes.Narrowband, 2e7, 1001, CaptureBitPackingEnum.FillWithHighQualityData)));
                Assert.Equal(ReceiverChannel.DataSelection.ADCCapture, api.Channels[0].InputDataSelect);
                Assert.Equal(ReceiverChannel.DataSelection.Disabled, api.Channels[1].InputDataSelect);
                Assert.Equal(2e7, api.Channels[0].SampleRate);
                // The input rate is the 100 MHz of the narrowband ADC. Decimating by 5 gives the
                // 20 MHz channel rate.
                Assert.Equal(1e8, api.Channels[0].InputSampleRate);
                Assert.Equal(1002, api.Channels[0].BlockSize);
                // The rate qualifies for packing, so samples are 32 bits wide and the block is
                // rounded up to the even 1002.
                Assert.Equal(ReceiverChannel.DataSizes.ThirtyTwoBit, api.Channels[0].DataSampleSize);

                rx.Start(true);
                SacqReceiverChannelResult result = new SacqReceiverChannelResult();
                result.ReceiverSignal = new IQSignal(1002);
                Assert.True(rx.GetData(0, result, new AbortHandler()));
                Assert.Equal(1002, result.AcquiredPoints);
                Assert.Equal(2e7, result.SampleRate);
                // 1 / 2e7 s = 5e-8 s per sample.
                Assert.Equal(5e-8, result.ReceiverSignal.SamplePeriod);
                Assert.False(result.OverLoadDetected);
                // Index 1001 is the point added to make the count even, and the test expects 0.0
                // there.
                Assert.Equal(0.0, result.ReceiverSignal.DefaultData[1001]);

                // A capture of two blocks reads both.
                SacqReceiverConfig twoBlocks = IqConfig(IFTypes.Narrowband, 2e7, 500, CaptureBitPackingEnum.FillWithHighQualityData);
                // Two blocks of 500 give the 1000 points checked below.
                twoBlocks.ReceiverChannelConfigArray[0].BlocksPerCapture = 2;
                // Stopped before the second set-up so that the new block layout can be applied.
                rx.Stop();
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(twoBlocks));
                rx.Start(true);
                Assert.True(rx.GetData(0, result, new AbortHandler()));
                Assert.Equal(1000, result.AcquiredPoints);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DeepCaptureIsReadOnlyOnceTheChannelHasTriggered()
        {
            HardwareManager hwMgr = Rig.Start("t2receiver");
            try
            {
                T2Receiver rx = Receiver(hwMgr);
                SacqReceiverConfig config = IqConfig(IFTypes.Narrowband, 1e6, 500, CaptureBitPackingEnum.Use16BitIQ);
                config.ReceiverChannelConfigArray[0].DeepCapture = true;
                SacqReceiverChannelResult result = new SacqReceiverChannelResult();
                result.ReceiverSignal = new IQSignal(500);

                // Without a trigger the capture never completes: no data, no rate.
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(config));
                rx.Start(true);
                // Without a trigger the read fails and leaves the result unset: no points,
                // double.MinValue as the rate, and no capture info.
                Assert.False(rx.GetData(0, result, new AbortHandler()));
                Assert.Equal(0, result.AcquiredPoints);
                Assert.Equal(double.MinValue, result.SampleRate);
                Assert.Null(rx.CurrentCaptureInfo);

                // A free-running trigger completes it: the capture stays in memory with its size and gain.
                SacqTriggerConfig trig = new SacqTriggerConfig();
                trig.InternalFreeRun = true;
                // Marks this as a repeat acquisition, and the free-running internal trigger is set
                // up before Start.
                trig.IsFirstAcquisition = false;
                rx.Stop();
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(config));
                ((FeldsparReceiverTrigger)hwMgr.GetHardware("T2FeldsparReceiverTrigger")).SetupInternalTrigger(trig, 0, new AbortHandler());
                rx.Start(true);
                Assert.True(rx.GetData(0, result, new AbortHandler()));
                Assert.Equal(500, result.AcquiredPoints);
                // After a triggered read, the capture stays described in CurrentCaptureInfo with
                // its size and gain.
                Assert.Equal(500, rx.CurrentCaptureInfo.CaptureSize[0]);
                Assert.Equal(0.5, rx.CurrentCaptureInfo.ReceiverGainCompensation);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PackingAndRateFollowThePathTheRequestAndAdcDirect()
        {
            HardwareManager hwMgr = Rig.Start("t2receiver");
            try
            {
                T2Receiver rx = Receiver(hwMgr);
                Receiver api = rx.ReceiverApi.ReceiverApi;

                // Packing keeps the samples that have at most 16 effective bits after decimation:
                // 14-bit narrowband ADC at 100 MHz from 3.125 MHz on, 12-bit wideband at 200 MHz from 390.625 kHz.
                Assert.True(rx.BitPacking32Bits(CaptureBitPackingEnum.FillWithHighQualityData, IFTypes.Narrowband, 3.125e6, false));
                Assert.False(rx.BitPacking32Bits(CaptureBitPackingEnum.FillWithHighQualityData, IFTypes.Narrowband, 3.0e6, false));
                Assert.True(rx.BitPacking32Bits(CaptureBitPackingEnum.FillWithHighQualityData, IFTypes.Wideband, 390625, false));
                Assert.False(rx.BitPacking32Bits(CaptureBitPackingEnum.FillWithHighQualityData, IFTypes.Wideband, 3.9e5, false));
                // Use32BitIQ packs at any rate, but the fourth argument set to true turns packing
                // off.
                Assert.True(rx.BitPacking32Bits(CaptureBitPackingEnum.Use32BitIQ, IFTypes.Narrowband, 10, false));
                Assert.False(rx.BitPacking32Bits(CaptureBitPackingEnum.Use32BitIQ, IFTypes.Narrowband, 10, true));

                // ADC-direct runs at the path's maximum rate, unpacked, with the option set.
                SacqReceiverConfig direct = IqConfig(IFTypes.Narrowband, 1e6, 1001, CaptureBitPackingEnum.Use32BitIQ);
                // ADC-direct ignores the requested 1 MHz and runs at the full 100 MHz. The data
                // stays unpacked, so the odd 1001 points are kept.
                direct.AdcDirect = true;
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(direct));
                Assert.Equal(1e8, api.Channels[0].SampleRate);
                Assert.Equal(1001, api.Channels[0].BlockSize);
                Assert.Equal(ReceiverChannel.DataSizes.SixteenBit, api.Channels[0].DataSampleSize);
                Assert.Equal(ReceiverOptions.AdcDirectCapture, api.Options);

                // The wideband path caps the rate at 100 MHz and takes the 250 MHz IF; no points become 2.
                SacqReceiverConfig wide = IqConfig(IFTypes.Wideband, 3e8, 0, CaptureBitPackingEnum.Use16BitIQ);
                // WideBandwidthIfFrequency is 250 MHz, and the 3e8 requested rate is capped at
                // 1e8.
                wide.ReceiverChannelConfigArray[0].CenterFrequency = rx.WideBandwidthIfFrequency;
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(wide));
                Assert.Equal(1e8, api.Channels[0].SampleRate);
                Assert.Equal(2.5e8, api.Channels[0].CenterFrequency);
                // A block size of 0 is raised to 2 points.
                Assert.Equal(2, api.Channels[0].BlockSize);
                Assert.Equal(ReceiverOptions.None, api.Options);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
        [Fact]
        public void ApdMeasurementSplitsItsTimeIntoBlocksAndReadsTheMagnitudeHistogram()
        {
            HardwareManager hwMgr = Rig.Start("t2receiver");
            try
            {
                T2Receiver rx = Receiver(hwMgr);
                Receiver api = rx.ReceiverApi.ReceiverApi;
                SacqApdConfig apd = new SacqApdConfig();
                apd.MeasTime = 30.0;
                apd.Offset = 12;
                apd.Shift = 3;

                // 30 s at 50 MHz is 1.5e9 samples: more than 1e9, so two blocks of 7.5e8.
                rx.PreSetupReceiver();
                Assert.True(rx.SetupReceiver(IqConfig(IFTypes.Narrowband, 5e7, 100, CaptureBitPackingEnum.Use16BitIQ), apd));
                // 5e7 × 30 s = 1.5e9 samples. That is over 1e9, so the capture is split into 2
                // blocks of 7.5e8.
                Assert.Equal(750000000, api.Channels[0].BlockSize);
                Assert.Equal(2, api.Channels[0].BlocksPerCapture);
                Assert.Equal(AccumulationModes.Histogram, api.Channels[0].Accumulation.Mode);
                Assert.Equal(19, api.RxFpga.Meas0.IShift);
                Assert.Equal(12, api.Feldspar.OffsetOutA.I);

                // 2^10 bins; the simulated ADC sees no signal, so every sample is counted in bin 0.
                rx.Start(true);
                SacqApdResult result = new SacqApdResult();
                result.HistogramSignal = new HistogramSignal(1024);
                Assert.True(rx.GetData(0, 4, result, false, 1.0, new AbortHandler()));
                int[] bins = (int[])result.HistogramSignal.Data.Buffer;
                // All 2 × 7.5e8 = 1.5e9 samples fall into bin 0, and the top bin, 1023, stays
                // empty.
                Assert.Equal(1500000000, bins[0]);
                Assert.Equal(0, bins[1023]);
                Assert.False(result.ADCOverRange);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
        /// <summary>
        /// One power accumulation is added per delay given. Each lasts 100 µs, which is 100 samples
        /// at 1 MHz.
        /// </summary>
        private static SacqListSeqAcqConfig ListAcquisition(double recovery, params double[] powerDelays)
        {
            SacqListSeqAcqConfig acq = new SacqListSeqAcqConfig();
            acq.SampleRate = 1e6;
            acq.AcquisitionPoints = 1001;
            acq.AcquisitionTime = 1e-3;
            acq.AcquisitionRecovery = recovery;
            acq.FeGainPoint = 20.0;
            acq.CaptureType = CaptureType.Synchronous;
            acq.ChannelFilterShape = ChannelFilterShapeEnum.gaussian;
            acq.ChannelFilterTapCount = 64;
            acq.TriggerConfig.TriggerType = TriggerSource.TRIG_SOURCE_INTERNAL;
            acq.PowerAccumulations = new SacqListSeqPowerAccConfig[powerDelays.Length];
            // The count is kept equal to the array length, because RunList sizes the result arrays
            // from the count.
            acq.NumPowerAccumulations = powerDelays.Length;
            for (int i = 0; i < powerDelays.Length; i++)
            {
                SacqListSeqPowerAccConfig power = new SacqListSeqPowerAccConfig();
                power.SampleRate = 1e6;
                power.PwrAccDelay = powerDelays[i];
                power.PwrAccTime = 1e-4;
                power.ChannelFilterShape = ChannelFilterShapeEnum.gaussian;
                power.ChannelFilterTapCount = 64;
                acq.PowerAccumulations[i] = power;
            }
            return acq;
        }

        private static bool RunList(T2Receiver rx, SacqListSeqConfig list, SacqListSeqResult result, double[] gains)
        {
            // SetupReceiver fills in these results, so each acquisition needs a result with one
            // PwrAccResult per accumulation and its own flatness set.
            result.Acquisitions = new SacqListSeqAcqResult[list.NumAcquisitions];
            ArrayList flatness = new ArrayList();
            for (int i = 0; i < list.NumAcquisitions; i++)
            {
                result.Acquisitions[i] = new SacqListSeqAcqResult();
                result.Acquisitions[i].PwrAccResults = new SacqListSeqPwrAccResult[list.Acquisitions[i].NumPowerAccumulations];
                for (int j = 0; j < result.Acquisitions[i].PwrAccResults.Length; j++)
                    result.Acquisitions[i].PwrAccResults[j] = new SacqListSeqPwrAccResult();
                flatness.Add(new ReceiverFlatnessSet());
            }
            SacqReceiverConfig config = IqConfig(IFTypes.Narrowband, 1e6, 1001, CaptureBitPackingEnum.ToFS16);
            // ToFS16 packing and a 0.0 argument are passed for every run of the list.
            return rx.SetupReceiver(config, list, result, gains, 0.0, flatness, new AbortHandler());
        }

        [Fact]
        public void ListSequenceCombinesPowerAccumulationsAndRetriesShortRecoveryWithTheShortFilter()
        {
            HardwareManager hwMgr = Rig.Start("t2receiver");
            try
            {
                T2Receiver rx = Receiver(hwMgr);
                Receiver api = rx.ReceiverApi.ReceiverApi;
                SacqListSeqConfig list = new SacqListSeqConfig();
                list.IFType = IFTypes.Narrowband;
                list.NumAcquisitions = 2;
                // The first acquisition's two accumulations share rate and filter, 30 us apart:
                // one run of 100 + 30 + 100 samples giving two output samples. Its 300 us recovery
                // is too short for the 1024-tap Feldspar filter's warm-up, so the second
                // acquisition is set up again with 128 taps.
                list.Acquisitions = new SacqListSeqAcqConfig[] { ListAcquisition(3e-4, 0.0, 1.3e-4), ListAcquisition(1e-3, 0.0) };
                SacqListSeqResult result = new SacqListSeqResult();
                double[] gains = new double[2];

                // The 130 µs delay minus the first accumulation's 100 µs leaves a 30 µs gap, which
                // is 30 samples. That gives 100 + 30 + 100 = 230 input samples in one combined
                // run.
                Assert.True(RunList(rx, list, result, gains));
                SacqListSeqPowerAccConfig first = list.Acquisitions[0].PowerAccumulations[0];
                SacqListSeqPowerAccConfig second = list.Acquisitions[0].PowerAccumulations[1];
                Assert.True(second.Combine);
                Assert.Equal(30, second.GapCount);
                Assert.Equal(230, first.CombinedInSampleCount);
                Assert.Equal(2, first.CombinedOutSampleCount);
                Assert.Equal(1.3e-4, result.Acquisitions[0].PwrAccResults[1].ActualDelay, 12);
                Assert.Equal(0.0, result.Acquisitions[0].PwrAccResults[0].MinRecovery);
                // After the retry, the Feldspar tap count shared by the Receiver class stays at
                // 128.
                Assert.Equal(128, Agilent.CommonBaseband.HWControl.Receiver.FeldsparTapCount);
                // 20 dB of front-end gain: 0.1 * 10^(-20/20).
                Assert.Equal(0.01, gains[1], 12);
                Assert.Equal(0.0, result.Acquisitions[1].TriggerDelayRemainderInSecs);
                Assert.Equal(97, api.RxFpga.Meas0.BlockFill);
                Assert.Equal(0, api.RxFpga.Meas0.SampleSelectEnable);

                // Without power accumulations there is no shorter filter to fall back on: too
                // short a recovery is refused.
                list.Acquisitions = new SacqListSeqAcqConfig[] { ListAcquisition(1e-4), ListAcquisition(1e-3) };
                // Stopped before the second list set-up, which is expected to throw an exception
                // naming the acquisition whose recovery is too short.
                rx.Stop();
                Exception e = Assert.Throws<Exception>(() => RunList(rx, list, new SacqListSeqResult(), gains));
                Assert.Contains("recovery time at acquisition #1", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
