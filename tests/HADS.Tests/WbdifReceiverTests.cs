/*
 * Exercises the wideband digital IF receiver through simulated rigs started per test, each shut
 * down in a finally block so a failed assertion still releases the hardware. I/Q tests call
 * PreviewSetupReceiver, then SetupReceiver, Start, GetData and Stop, checking the receiver API's
 * channel settings between steps. RTSA tests feed slice words straight into the board's bridge
 * with QueueSliceWords, run GetData, then read back with Command the command words the receiver
 * sent, in the order it sent them. The remaining tests cover trigger set-up, the capability paths
 * the DIF manager publishes, and the packing, display-bin and overload rules.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.RTSA;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.RealTimeSA;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The wideband DIF receiver: I/Q capture set-up and read-out, RTSA set-up and slice read-out.</summary>
    public class WbdifReceiverTests
    {
        /// <summary>
        /// Passed as the full-scale value to the RTSA GetData calls, so the dB values checked there
        /// are relative to 2^23 counts.
        /// </summary>
        private const double FullScale = 1 << 23;

        /// <summary>
        /// The cast throws if the rig binds a different type under this name, which fails the test
        /// at once rather than later.
        /// </summary>
        private static FeldsparWBDIFReceiver Receiver(HardwareManager hwMgr)
        {
            return (FeldsparWBDIFReceiver)hwMgr.GetHardware("FeldsparWBDIFReceiver");
        }

        /// <summary>The board's bridge, which the receiver API wrapper hooked to its port at Bind.</summary>
        private static ManagedNonTransparentBridgeDeviceInfo Board(FeldsparWBDIFReceiver rx)
        {
            // Only valid on rigs whose receiver port reaches a non-transparent bridge model; on
            // any other device info the cast throws InvalidCastException.
            return (ManagedNonTransparentBridgeDeviceInfo)rx.ReceiverApi.DevicePort.GetDeviceInfo();
        }

        /// <summary>Queues words on the board's data channel the receiver reads slices from.</summary>
        private static void QueueSliceWords(ManagedNonTransparentBridgeDeviceInfo board, int[] words)
        {
            // Four bytes per int, since the bridge takes raw signed bytes rather than words.
            sbyte[] bytes = new sbyte[words.Length * 4];
            // BlockCopy copies the ints' memory as is, so the byte order on the channel is the
            // host's: little-endian on the usual platforms, matching Command's decoding.
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            // A new "data2" channel is opened for each batch; the stale-slice test queues two
            // batches and expects the second to be read only when the receiver refetches.
            Assert.True(board.WriteToDevice(board.OpenNewChannel("data2"), bytes, bytes.Length, 0, IntPtr.Zero));
        }

        /// <summary>The command words sent to the board, as little-endian ints after the two header bytes.</summary>
        private static int[] Command(ManagedNonTransparentBridgeDeviceInfo board, int words)
        {
            // Two header bytes followed by four bytes per payload word; the caller must know how
            // many words the command carries, or the next read starts mid-command.
            sbyte[] bytes = new sbyte[2 + 4 * words];
            // Each call reads the next command on the board's current channel, so successive calls
            // return the receiver's commands in the order they were issued.
            Assert.True(board.ReadFromDevice(board.GetChannel(), bytes, bytes.Length, 0, IntPtr.Zero));
            // One slot more than the payload, because slot 0 carries the header.
            int[] command = new int[words + 1];
            // Only the first header byte is kept, sign-extended from sbyte; the second header byte
            // is skipped.
            command[0] = bytes[0];
            // The destination offset is in bytes, so 4 lands the payload in command[1] onward. For
            // example, {14, 5, 2} means header 14 followed by the words 5 and 2.
            Buffer.BlockCopy(bytes, 2, command, 4, 4 * words);
            return command;
        }

        [Fact]
        public void StartModelEnablesTheBroadbandInputOnTheBoardItsBridgeReaches()
        {
            // The default model rather than a named rig; this checks that the receiver binds and
            // captures without extra configuration.
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                FeldsparWBDIFReceiver rx = Receiver(hwMgr);
                Assert.True(rx.ValidHardware);
                Assert.IsType<ManagedNonTransparentBridgeDeviceInfo>(rx.ReceiverApi.DevicePort.GetDeviceInfo());
                ReceiverChannel broadband = rx.ReceiverApi.ReceiverApi.Channels[Channels.BroadBand];
                Assert.Equal(ReceiverChannel.DataSelection.Flash, broadband.InputDataSelect);
                Assert.Equal(ReceiverChannel.DataSelection.Disabled, rx.ReceiverApi.ReceiverApi.Channels[Channels.Fi].InputDataSelect);

                SacqIQConfig config = new SacqIQConfig();
                config.IfBw = 40e6;
                config.AcquisitionPoints = 1001;
                // SetupReceiver reports success as a bool, so a rejected configuration fails here
                // rather than at GetData.
                Assert.True(rx.SetupReceiver(config));
                rx.Start(true);
                SacqIQResult result = new SacqIQResult();
                result.Signal = new IQSignal(1002);
                // 1001 points are requested but 1002 are read, the same even rounding the next
                // test checks on the block size.
                Assert.True(rx.GetData(Channels.BroadBand, result, 2.0, new AbortHandler()));
                Assert.Equal(1002, result.AcquiredPoints);
                rx.Stop();
                // The whole bind, set-up, capture and stop sequence must leave no error reports
                // behind.
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void IqCaptureIsSetUpFromTheIfBandwidthAndReadOut()
        {
            HardwareManager hwMgr = Rig.Start("wbdif");
            try
            {
                FeldsparWBDIFReceiver rx = Receiver(hwMgr);
                SacqIQConfig config = new SacqIQConfig();
                config.IfBw = 40e6;
                config.AcquisitionPoints = 1001;

                SacqIQResult preview = new SacqIQResult();
                preview.ActualIFBW = config.IfBw;
                rx.PreviewSetupReceiver(config, preview);
                Assert.Equal(1 / 50e6, preview.ActualSamplePeriod);          // 40 MHz oversampled 1.25 times
                // The ratio 4 is the 400 MHz ADC rate, halved, over the 50 MHz sample rate.
                Assert.True(preview.BitPacking32Bits);                        // 12.2 + log4(4) = 13.2 bits fit 16

                Assert.True(rx.SetupReceiver(config));
                ReceiverChannel broadband = rx.ReceiverApi.ReceiverApi.Channels[Channels.BroadBand];
                Assert.Equal(50e6, broadband.SampleRate);
                Assert.Equal(ReceiverChannel.DataSizes.Int32, broadband.DataSampleSize);
                // 1001 requested points round up to 1002 because packing is on.
                Assert.Equal(1002, broadband.BlockSize);                     // packed captures are even
                Assert.Equal(821, broadband.DisplayedFrequencyBins);         // 820 bins needed, 50 of 871 off screen

                Assert.Equal(ReceiverChannel.DataSelection.Flash, broadband.InputDataSelect);  // the board init's ADC route
                rx.Start(true);
                SacqIQResult result = new SacqIQResult();
                result.Signal = new IQSignal(1002);
                Assert.True(rx.GetData(Channels.BroadBand, result, 2.0, new AbortHandler()));
                Assert.Equal(1002, result.AcquiredPoints);
                Assert.Equal(1 / 50e6, result.Signal.SamplePeriod);
                Assert.True(result.BitPacking32Bits);
                Assert.False(result.ADCOverRange);
                rx.Stop();

                // RAM accumulation with a count of 2 doubles the read: 2 × 1002 = 2004 points,
                // which is why the signal is resized before GetData.
                config.AccumulationMode = AccumulationModes.RAM;              // two blocks per capture, both read
                config.AccumulationCount = 2;
                Assert.True(rx.SetupReceiver(config));
                rx.Start(true);
                result.Signal = new IQSignal(2004);
                Assert.True(rx.GetData(Channels.BroadBand, result, 2.0, new AbortHandler()));
                Assert.Equal(2004, result.AcquiredPoints);
                rx.Stop();
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RtsaPvTSlicesAreReadConvertedToDbAndMarked()
        {
            HardwareManager hwMgr = Rig.Start("rtsareceiver");
            try
            {
                FeldsparWBDIFReceiver rx = Receiver(hwMgr);
                ManagedNonTransparentBridgeDeviceInfo board = Board(rx);
                SacqRealTimeSAConfig config = new SacqRealTimeSAConfig();
                config.IfBw = 40e6;
                config.ActiveResults = ActiveResults.PowerVsTime;
                config.FFTWindowLength = 1024;
                config.FFTOverlapEnabled = true;
                config.PowerDetectorMode = DetectorMode.Average;

                SacqRealTimeSAResult result = new SacqRealTimeSAResult();
                result.ActualIFBW = config.IfBw;
                rx.PreviewSetupReceiver(config, result);
                // One FFT bin is 50 MHz over a 1024-point window, 48828.125 Hz.
                double bin = 50e6 / 1024;
                Assert.Equal(821, result.DisplayFrequencyBins);
                Assert.Equal(25, result.EdgeFrequencyBinsOffset);
                // 821 × 48828.125 Hz = 40087890.625 Hz, slightly above the 40 MHz asked for.
                Assert.Equal(821 * bin, result.ActualIFBW);                  // snapped to the displayed bins
                Assert.Equal(819, config.FFTOverlapPoints);                  // 1024 * (250 - 50) / 250, floored
                // Window length plus the non-overlapped advance, less one sample, timed at 50 MHz;
                // compared to 15 decimal places.
                Assert.Equal((1024 + (1024.0 - result.PvTFFTOverlap) - 1) / 50e6, result.MinSignalDurationForFullPOI, 15);

                // The generator hands the PvT timing of the preview on in the config.
                config.PvTSamplesPerBin = result.PvTSamplesPerBin;
                // Without these copies SetupReceiver would not see the PvT timing that the preview
                // worked out.
                config.NumPvTSpectrogramFFTs = result.NumPvTSpectrogramFFTs;
                config.PvTFFTOverlap = result.PvTFFTOverlap;
                Assert.True(rx.SetupReceiver(config));
                RTSASettings rtsa = rx.ReceiverApi.ReceiverApi.RTSA;
                // PvT is set up as a RAM measurement, not a streamed one.
                Assert.Equal(MeasurementType.PowerVsTime | MeasurementType.Ram, rtsa.ActiveMeasurements);
                Assert.True(rtsa.AutoSwapping);
                // The overlap given to the hardware is the preview's PvTFFTOverlap truncated to an
                // int.
                Assert.Equal((int)result.PvTFFTOverlap, rtsa.OverlapPoints);
                Assert.False(rtsa.FFTBlockingEnabled);

                // Two slices of 1024 bins, two words a bin. Slice 0 starts a trace (bit 4 clear);
                // its bin 0 holds power 1 + 1 * 16 = 17, its bin 1 is zero and overloaded (bit 3).
                int[] words = new int[4096];
                // Words 0 and 1 are bin 0 of slice 0; together they make the power 17 that the
                // comment above describes.
                words[0] = 1 << 28;
                words[1] = 1;
                // Word 2 starts bin 1, whose only set bit is the overload flag; ADCOverRange must
                // then be true after the read.
                words[2] = 0x08;
                // Word 2048 begins slice 1 (1024 bins × 2 words); 0x10 sets bit 4 so it continues
                // the trace, and the top field gives power 2, read back at pvt[1024].
                words[2048] = 0x10 | (2 << 28);
                QueueSliceWords(board, words);
                result.RawPowerVsTimeSignal = new RawSignal(4096);
                result.PowerVsTimeSignal = new BucketSignal(2048, null);
                result.CurrentResult = ResultType.PowerVsTime;
                // Slice 5 and a count of 2 are what appear as payload in both commands checked at
                // the end.
                result.SliceInfo[(int)ResultType.PowerVsTime].CurrentSliceNumber = 5;
                result.SliceInfo[(int)ResultType.PowerVsTime].CurrentNumberOfSlices = 2;

                Assert.True(rx.GetData(0, 0, result, FullScale, new AbortHandler()));
                // Full scale is 2^23 + 10 dB; the average detector divides by the samples per bin,
                // one more for the first slice of a trace.
                double first = 10 + 20 * Math.Log10(1.0 / (result.PvTSamplesPerBin + 1));
                double later = 10 + 20 * Math.Log10(1.0 / result.PvTSamplesPerBin);
                DataBuffer<double> pvt = result.PowerVsTimeSignal.DefaultData;
                Assert.Equal(20 * Math.Log10(17) + first, pvt[0], 9);
                Assert.Equal(first, pvt[1], 9);
                // One output point per bin, so index 1024 is slice 1's bin 0, scaled with the
                // later-slice divisor.
                Assert.Equal(20 * Math.Log10(2) + later, pvt[1024], 9);
                Assert.True(result.ADCOverRange);
                Assert.Equal(1024, result.FFTWindowLength);

                // Read 2 slices from slice 5, then mark them read as PvT (type 1).
                Assert.Equal(new[] { 14, 5, 2 }, Command(board, 2));
                Assert.Equal(new[] { 12, 5, 2, 1 }, Command(board, 3));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StaleSpectrogramSliceIsFetchedAgainBeforeTheSlicesAreMarked()
        {
            HardwareManager hwMgr = Rig.Start("rtsareceiver");
            try
            {
                FeldsparWBDIFReceiver rx = Receiver(hwMgr);
                ManagedNonTransparentBridgeDeviceInfo board = Board(rx);
                int[] words = new int[4096];
                // Word 2048 is a marker for slice 1, so it can be seen to survive the refetch of
                // slice 0.
                words[0] = 0x02;                                              // bit 1: slice 0 stale
                words[2048] = 0x20;
                int[] fresh = new int[2048];
                fresh[0] = 0x10;
                QueueSliceWords(board, words);
                // The refetched slice 0 must come from this second batch; slices[0] ends as 0x10
                // rather than the stale 0x02.
                QueueSliceWords(board, fresh);

                SacqRealTimeSAResult result = new SacqRealTimeSAResult();
                result.SpectrogramSignal = new RawSignal(4096);
                result.CurrentResult = ResultType.Spectrogram;
                result.MarkSpectrogram = true;
                result.ActualSamplePeriod = 1 / 50e6;
                result.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].CurrentSliceNumber = 3;
                result.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].CurrentNumberOfSlices = 2;
                Assert.True(rx.GetData(0, 0, result, FullScale, new AbortHandler()));

                DataBuffer<int> slices = (DataBuffer<int>)result.SpectrogramSignal.Data;
                Assert.Equal(0x10, slices[0]);
                Assert.Equal(0x20, slices[2048]);
                // Spectrogram reads use header 10 where PvT used 14, and the mark command's last
                // word carries the result type, 0 here against 1 for PvT.
                Assert.Equal(new[] { 10, 3, 2 }, Command(board, 2));
                Assert.Equal(new[] { 10, 3, 1 }, Command(board, 2));         // slice 3 again, forcing a new trigger
                Assert.Equal(new[] { 12, 3, 2, 0 }, Command(board, 3));      // marked as spectrogram
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RtsaTriggerKeepsPostTriggerSlicesOnlyWhenSwappingAndFiresImmediateTriggers()
        {
            HardwareManager hwMgr = Rig.Start("rtsareceiver");
            try
            {
                FeldsparWBDIFReceiver rx = Receiver(hwMgr);
                FeldsparRealTimeSAReceiverTrigger trig = (FeldsparRealTimeSAReceiverTrigger)hwMgr.GetHardware("FeldsparRealTimeSAReceiverTrigger");
                Receiver api = rx.ReceiverApi.ReceiverApi;
                AbortHandler abort = new AbortHandler();
                SacqRealTimeSAConfig config = new SacqRealTimeSAConfig();
                config.IfBw = 40e6;
                // With a single spectrogram result nothing swaps, so PostTriggerSlices stays 0
                // despite seven updates per trigger.
                config.ActiveResults = ActiveResults.Spectrogram;             // single spectrogram: no swapping
                rx.SetupReceiver(config);
                SacqRealTimeSATriggerConfig pvt = new SacqRealTimeSATriggerConfig();
                pvt.TriggerType = TriggerSource.PvTMagnitude;
                pvt.UpdatesPerTrigger = 7;
                pvt.TriggerDelaySlices = 3;
                trig.SetupInternalTrigger(pvt, 0, abort);
                Assert.Equal(ReceiverChannel.TriggerSources.FMTMagnitudeTrigger, api.Channels[0].TriggerSource);
                Assert.True(api.RTSA.PvTMagnitudeTrigger);
                Assert.Equal(0, api.RTSA.PostTriggerSlices);
                Assert.Equal(3, api.RTSA.TriggerDelaySlices);

                config.ActiveResults = ActiveResults.PowerVsTime;             // PvT swaps
                rx.SetupReceiver(config);
                SacqRealTimeSATriggerConfig external = new SacqRealTimeSATriggerConfig();
                external.TriggerType = TriggerSource.External;
                external.TriggerDelaySec = 1e-3;
                external.UpdatesPerTrigger = 7;
                trig.SetupExternalTrigger(external, 0, abort);
                // SetupExternalTrigger zeroes the seconds delay in the caller's config.
                Assert.Equal(0, external.TriggerDelaySec);                    // the delay is given in slices
                Assert.False(api.RTSA.PvTMagnitudeTrigger);
                // PvT swaps, so UpdatesPerTrigger is now carried over as post-trigger slices.
                Assert.Equal(7, api.RTSA.PostTriggerSlices);

                // An immediate trigger is fired once the armed channel waits, and is then seen.
                config.ActiveResults = ActiveResults.Spectrogram;
                rx.SetupReceiver(config);
                SacqRealTimeSATriggerConfig immediate = new SacqRealTimeSATriggerConfig();
                immediate.TriggerType = TriggerSource.Immediate;
                // Turned off so Start arms the channel by itself, letting the trigger poll run
                // without an explicit arm.
                api.Channels[0].TriggerArmRequired = false;
                rx.Start(false);
                // Before VerifyTriggerArm no trigger has fired, so the poll sees nothing.
                Assert.False(api.PollRTSATrigger(null));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, trig.VerifyTriggerArm(immediate, abort, 0));
                Assert.True(api.PollRTSATrigger(null));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, trig.VerifyTrigger(abort, 0, 100));
                rx.Stop();
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CapabilitiesOfThe255RouteAreDoubledOnceAndLaterPathsComeOutDoubled()
        {
            // The capabilities rig binds the DIF manager and the container it publishes paths
            // into.
            HardwareManager hwMgr = Rig.Start("wbdifcaps");
            try
            {
                DifCapabilitiesManagerFeldsparWBDIF manager = (DifCapabilitiesManagerFeldsparWBDIF)hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF");
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hwMgr.GetHardware("HWCapabilitiesContainer");
                manager.AddSupportedRequest("WBDIF", IFTypes.Digital, DifCapabilitiesManager.BandwidthOptions.B160, "IQPairs");
                manager.AddSupportedRequest("WBDIF", IFTypes.Digital, DifCapabilitiesManager.BandwidthOptions.B160, "RealTimeSA");
                // Two requests for the same route merge into one path holding both acquisition
                // types.
                DifCapabilitiesContainer path = Assert.Single(capabilities.GetAllDifsByType(IFTypes.Digital));
                Assert.Equal(new[] { "IQPairs", "RealTimeSA" }, path.SupportedAcquisitionRequests);
                Assert.Equal(750e6, path.IFFreq);                              // the 255 route ignores B160
                Assert.Equal(255.176e6, path.MaxIFBw);
                Assert.Equal(400e6, path.MaxSampleRate);                       // the receiver's ADC rate
                Assert.True(path.HardwareDBFS);

                manager.SetDoubler();
                // The second call must be a no-op: the values double only once, 2 × 255.176 MHz =
                // 510.352 MHz and 2 × 400 MHz = 800 MHz.
                manager.SetDoubler();
                Assert.Equal(2 * 255.176e6, path.MaxIFBw);
                Assert.Equal(800e6, path.MaxSampleRate);
                manager.AddSupportedRequest("WBDIF2", IFTypes.Digital, DifCapabilitiesManager.BandwidthOptions.B40, "IQPairs");
                // Index 1 is the path added after doubling; it comes out doubled although
                // SetDoubler was never called for it.
                DifCapabilitiesContainer later = capabilities.GetAllDifsByType(IFTypes.Digital)[1];
                Assert.Equal(2 * 255.176e6, later.MaxIFBw);
                // The later path's IF list still starts with the first path's 750 MHz.
                Assert.Equal(877.1484375e6, later.IFFreq);
                Assert.Equal(new[] { 750e6, 877.1484375e6 }, later.IFFreqList);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PackingDisplayBinsAndGainOverflowFollowTheRateWindowAndChannelRules()
        {
            HardwareManager hwMgr = Rig.Start("wbdif");
            try
            {
                FeldsparWBDIFReceiver rx = Receiver(hwMgr);
                SacqIQConfig config = new SacqIQConfig();

                // Automatic packs while 12.2 bits + log4(400 MHz / 2 / rate) fit 16 bits; Enable
                // always packs; any other setting never does.
                config.IfBw = 40e6;
                Assert.True(rx.BitPacking32Bits(config));
                config.IfBw = 100e3;                                          // 12.2 + log4(1600) = 17.5 bits
                Assert.False(rx.BitPacking32Bits(config));
                config.BitPacking = CaptureBitPackingEnum.Enable;
                Assert.True(rx.BitPacking32Bits(config));
                config.IfBw = 40e6;
                config.BitPacking = CaptureBitPackingEnum.Bits32;
                Assert.False(rx.BitPacking32Bits(config));

                // Dual: a 32-point window takes 96 bins from each side of the centre, leaving 1547,
                // and a wide request is capped there; a single capture ends at 871 bins.
                int bins = 0, singleBins = 0, edge = 0, centre = 0;
                // One bin is 125 MHz over 1024 points, 122070.3125 Hz; the returned bandwidth is
                // the bin count times this width.
                double bin = 125e6 / 1024;
                Assert.Equal(1547 * bin, rx.GetDisplayFrequencyBins(200e6, 125e6, 32, true, ref bins, ref singleBins, ref edge, ref centre));
                Assert.Equal(new[] { 1547, 871, 0, 96 }, new[] { bins, singleBins, edge, centre });
                // In a single capture the centre gap is 0, so the width falls back to the 871-bin
                // single-capture limit.
                Assert.Equal(871 * bin, rx.GetDisplayFrequencyBins(200e6, 125e6, 32, false, ref bins, ref singleBins, ref edge, ref centre));
                Assert.Equal(new[] { 871, 871, 0, 0 }, new[] { bins, singleBins, edge, centre });

                // A gain overflow in status word 0 counts on channel 1 for even bits 8..22, on
                // channel 2 for the odd bits above them, and on channel 3 for either.
                ReceiverApiWrapper wrapper = rx.ReceiverApi;
                // The control registers are put in a finished latch list on the port so that
                // WriteRegister reaches the status word that CheckAndClearOverloads reads.
                ReceiverLatchList list = new ReceiverLatchList();
                list.Add(wrapper.FeldsparControlRegisters);
                list.Finish();
                wrapper.DevicePort.SetLatchList(list);
                // Bit 8 is even and within 8..22, so channels 1 and 3 report and channel 2 does
                // not.
                wrapper.DevicePort.WriteRegister(Port.BuildTarget(1, 0, 0x200), 1 << 8);
                Assert.Equal(new[] { true, false, true }, new[] { rx.CheckAndClearOverloads(1), rx.CheckAndClearOverloads(2), rx.CheckAndClearOverloads(3) });
                // Bit 23 is odd and above 22, so channels 2 and 3 report and channel 1 does not.
                wrapper.DevicePort.WriteRegister(Port.BuildTarget(1, 0, 0x200), 1 << 23);
                Assert.Equal(new[] { false, true, true }, new[] { rx.CheckAndClearOverloads(1), rx.CheckAndClearOverloads(2), rx.CheckAndClearOverloads(3) });
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
