/*
 * Runs the WBDIF real-time SA generators on simulated rigs through a power-versus-time
 * acquisition. A request is built and the generator configured and armed; PvT slices are then
 * written onto each simulated board's data channel, and retrieval and playback are checked against
 * the queued levels. QueueSlices supplies the data the hardware would deliver, and each test calls
 * it after the acquisition wait and before the AutoRetrieval or ReadData call that consumes it.
 * Both tests share PvTRequest and ConfigureAndArm, and each shuts its hardware manager down in
 * finally.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.CapturePlayback;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.RealTimeSA;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Real-time spectrum analysis by the WBDIF real-time SA generator.</summary>
    public class WbdifRtsaTests
    {
        /// <summary>Queues PvT slices on the board's data channel, one holding a power in bin 5.</summary>
        private static void QueueSlices(ManagedNonTransparentBridgeDeviceInfo board, int slices, int slice, int power)
        {
            // Each slice is 2048 32-bit words, read as 1024 two-word bins, so words 10 and 11 of a
            // slice form bin 5; all other words stay zero.
            int[] words = new int[slices * 2048];
            // The power is split across the pair: its low 4 bits go to the top of word 10 and the
            // rest to word 11. Read as one little-endian 64-bit value, that is power shifted left
            // by 28; for 17 (0x11), word 10 holds 0x10000000 and word 11 holds 1.
            words[slice * 2048 + 10] = (power & 0xF) << 28;
            words[slice * 2048 + 11] = power >> 4;
            sbyte[] bytes = new sbyte[words.Length * 4];
            // BlockCopy keeps the machine byte order, which gives the two-word layout above; the
            // sbyte buffer is the type WriteToDevice takes.
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            Assert.True(board.WriteToDevice(board.OpenNewChannel("data2"), bytes, bytes.Length, 0, IntPtr.Zero));
        }

        /// <summary>A request for PvT results of 4 slices per immediate trigger, capturing slicesToCapture slices.</summary>
        private static SacqRealTimeSAConfig PvTRequest(IFTypes ifType, uint slicesToCapture)
        {
            SacqRealTimeSAConfig config = new SacqRealTimeSAConfig();
            config.IFType = ifType;
            // The 4 slices a trigger match NumPowerVsTimeSlicesToReturn below, so each trigger's
            // slices fill one returned result.
            config.IfBw = 40e6;
            config.FFTWindowLength = 1024;
            config.ActiveResults = ActiveResults.PowerVsTime;
            config.ActiveEvents = ActiveResults.PowerVsTime;
            config.PowerDetectorMode = DetectorMode.Average;
            config.NumberOfSpectrogramSlicesToCapture = slicesToCapture;
            config.NumPowerVsTimeSlicesToReturn = 4;
            SacqRealTimeSATriggerConfig trigger = (SacqRealTimeSATriggerConfig)config.TriggerConfig;
            trigger.TriggerType = TriggerSource.Immediate;
            // Both the user and the effective update counts are set, so neither is left at a
            // different value from the other.
            trigger.UserUpdatesPerTrigger = trigger.UpdatesPerTrigger = 4;
            return config;
        }

        /// <summary>Takes the generator from the request through the first loop's configuration to its armed and verified trigger.</summary>
        private static void ConfigureAndArm(SacqIQGenerator gen, SacqRealTimeSAConfig config, SacqRealTimeSAResult result, AbortHandler abort)
        {
            Assert.True(gen.SupportedAcquisition(config));
            // Preview computes the PvT bin and FFT parameters into the result; the next three
            // lines copy them back into the config before EarlyConfigure and NextConfigure read
            // it.
            Assert.True(gen.PreviewSetupData(config, result));
            config.PvTSamplesPerBin = result.PvTSamplesPerBin;
            config.NumPvTSpectrogramFFTs = result.NumPvTSpectrogramFFTs;
            config.PvTFFTOverlap = result.PvTFFTOverlap;
            Assert.True(gen.EarlyConfigure(config, result));
            // Loop index 0 is the first loop; the arm, verify and wait calls for this loop use the
            // same index.
            Assert.True(gen.NextConfigure(config, result, 0));
            Assert.True(gen.LateConfigure(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmNextTrigger(abort, 0));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyNextTrigger(abort, 0));
        }

        [Fact]
        public void PvTSlicesOfEachTriggerAreCountedOnRetrievedAndPlayedBack()
        {
            HardwareManager hwMgr = Rig.Start("rtsagen");
            try
            {
                FeldsparWBDIFRealTimeSAGenerator gen = (FeldsparWBDIFRealTimeSAGenerator)hwMgr.GetHardware("FeldsparWBDIFRealTimeSAGenerator");
                FeldsparWBDIFReceiver rx = (FeldsparWBDIFReceiver)hwMgr.GetHardware("FeldsparWBDIFReceiver");
                // The receiver's device port is the simulated board whose data channel QueueSlices
                // writes to.
                ManagedNonTransparentBridgeDeviceInfo board = (ManagedNonTransparentBridgeDeviceInfo)rx.ReceiverApi.DevicePort.GetDeviceInfo();
                AbortHandler abort = new AbortHandler();

                SacqRealTimeSAConfig config = PvTRequest(IFTypes.WBDIF, 8);
                SacqRealTimeSAResult result = new SacqRealTimeSAResult();
                // Sized for one trigger's 4 slices: 4 × 2048 raw words and 4 × 1024 bins.
                result.RawPowerVsTimeSignal = new RawSignal(4 * 2048);
                result.PowerVsTimeSignal = new BucketSignal(4 * 1024, null);

                ConfigureAndArm(gen, config, result, abort);
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.WaitForAcquisitionComplete(abort, 0));
                // A capture of 8 slices, 4 a trigger: the first trigger captured its 4 post-trigger
                // slices; the board holds them, slice 2 with power 17 in bin 5.
                QueueSlices(board, 4, 2, 17);
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(ResultType.PowerVsTime, result.CurrentResult);
                Assert.Equal(4u, result.SliceInfo[(int)ResultType.PowerVsTime].CurrentNumberOfSlices);
                // After the first trigger, slices 0 to 3 are available.
                Assert.Equal(3, result.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable);
                double[] pvt = (double[])result.PowerVsTimeSignal.Data.Buffer;
                // Bin 5 is compared with the empty bin 4 of the same slice, so any offset common
                // to both bins cancels and only the queued level is checked.
                Assert.Equal(20 * Math.Log10(17), pvt[2 * 1024 + 5] - pvt[2 * 1024 + 4], 9);

                // The next loop rearms once the post-trigger slices are in; the slices of the new
                // trigger are numbered on from the earlier ones.
                config.PowerVsTimeSliceNumber = 4;
                // PowerVsTimeSliceNumber is set to 4 before this call, so the second loop numbers
                // its slices from 4.
                Assert.True(gen.NextConfigure(config, result, 1));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmNextTrigger(abort, 1));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyNextTrigger(abort, 1));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.WaitForAcquisitionComplete(abort, 1));
                QueueSlices(board, 4, 1, 17);
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(4L, result.SliceInfo[(int)ResultType.PowerVsTime].CurrentSliceNumber);
                // Slices 4 to 7 now make up all 8 slices requested for the capture.
                Assert.Equal(7, result.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable);
                // The second batch is read into the same 4-slice buffer, so its slice 1 lands at
                // offset 1024.
                Assert.Equal(20 * Math.Log10(17), pvt[1024 + 5] - pvt[1024 + 4], 9);
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.StopLastAcquisition(abort, 1));
                // Stopping the last acquisition leaves the slice count unchanged.
                Assert.Equal(7, result.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable);
                Assert.True(gen.DoneWithHw());

                // Playback of PvT slices 1 and 2 of the capture, at full-scale gain (10 dB offset).
                RtsaCaptureInfo info = new RtsaCaptureInfo { FirstPvTSlice = 0, NumPvTSlices = 8, PvTGainCompensation = 1 << 23 };
                info.BufferMode = RtsaCaptureInfo.CaptureBufferMode.PvT;
                // A single range covering all 8 captured PvT slices, with compensation applied,
                // drives the playback.
                SortedList<RtsaCaptureRange, RtsaCaptureInfo> ranges = new SortedList<RtsaCaptureRange, RtsaCaptureInfo>();
                ranges.Add(new RtsaCaptureRange(info, false), info);
                double[] played = new double[2 * 1024];
                CapturePlaybackSettings settings = new CapturePlaybackSettings(1, 1, 2, CapturePlaybackDataSourceEnum.LinearMemory,
                    1.0, played, ranges, null, null, null, gen, abort);
                CapturePlaybackResults read = new CapturePlaybackResults();
                // Playback reads again from the board's data channel, so two fresh slices are
                // queued, with the level in slice 1.
                QueueSlices(board, 2, 1, 17);
                gen.ReadData(settings, read);
                // Two slices of 2048 words were read.
                Assert.Equal(2 * 2048, read.SamplesRead);
                Assert.Equal(20 * Math.Log10(17) + 10, played[1024 + 5], 9);
                // Slice 0 holds no power, so its bin reads only the 10 dB offset.
                Assert.Equal(10, played[5], 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DualGeneratorRetrievesPvTSlicesOfBothReceivers()
        {
            // The error builder is cleared first so any construction report checked below can only
            // come from this rig's start.
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("dualrtsa");
            try
            {
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
                FeldsparWBDIFDualRealTimeSAGenerator gen = (FeldsparWBDIFDualRealTimeSAGenerator)hwMgr.GetHardware("WBDIFDualRealTimeSAGenerator");
                ManagedNonTransparentBridgeDeviceInfo[] boards = new ManagedNonTransparentBridgeDeviceInfo[2];
                FeldsparWBDIFReceiver[] rxs = new FeldsparWBDIFReceiver[2];
                foreach (int i in new[] { 0, 1 })
                {
                    // The receivers are taken by their instance names 0 and 1, and each one's
                    // device port gives the board that its data is queued on.
                    rxs[i] = (FeldsparWBDIFReceiver)hwMgr.GetHardware("FeldsparWBDIFReceiver", i.ToString());
                    boards[i] = (ManagedNonTransparentBridgeDeviceInfo)rxs[i].ReceiverApi.DevicePort.GetDeviceInfo();
                }
                Assert.True(gen.ValidHardware);
                AbortHandler abort = new AbortHandler();

                // A DIF request capturing 4 slices: one trigger completes the capture.
                SacqRealTimeSAConfig config = PvTRequest(IFTypes.DIF, 4);
                config.AmplitudeOffset = 20;
                config.InputImpedance = 50;
                SacqRealTimeSAResult result = new SacqRealTimeSAResult();
                // The second argument gives each receiver its own 4-slice sub-buffer in the raw
                // and bucket signals.
                result.RawPowerVsTimeSignal = new RawSignal(4 * 2048, 2);
                result.PowerVsTimeSignal = new BucketSignal(4 * 1024, 2);

                ConfigureAndArm(gen, config, result, abort);
                // Only the first board's receiver has a receiver trigger, which fires the software
                // trigger; the second board's receiver is triggered by hand (the simulated boards
                // share no trigger).
                rxs[1].ReceiverApi.ReceiverApi.Trigger();
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.WaitForAcquisitionComplete(abort, 0));
                QueueSlices(boards[0], 4, 2, 17);
                // Board 0 gets its level in slice 2 and board 1 in slice 1, so the slice shows
                // which sub-buffer each board's data went to.
                QueueSlices(boards[1], 4, 1, 17);
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(ResultType.PowerVsTime, result.CurrentResult);
                Assert.Equal(4u, result.SliceInfo[(int)ResultType.PowerVsTime].CurrentNumberOfSlices);
                Assert.Equal(3, result.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable);
                Assert.Equal(4L, gen.GetPvTSwapNumber(0));
                // Each receiver counts the same 4 slices.
                Assert.Equal(4L, gen.GetPvTSwapNumber(1));
                // Each receiver reads its slices into its own sub-buffer; the generator takes the
                // second board as its first (low band) receiver.
                double[] pvt = (double[])result.PowerVsTimeSignal.Data.Buffer;
                // Slice 1 of the first sub-buffer holds board 1's level, and slice 2 of the first
                // sub-buffer is empty.
                Assert.Equal(20 * Math.Log10(17), pvt[1024 + 5] - pvt[1024 + 4], 9);
                Assert.Equal(0, pvt[2 * 1024 + 5] - pvt[2 * 1024 + 4], 9);
                // The second sub-buffer starts 4 × 1024 bins in; its slice 2 holds board 0's
                // level.
                Assert.Equal(20 * Math.Log10(17), pvt[4096 + 2 * 1024 + 5] - pvt[4096 + 2 * 1024 + 4], 9);
                // Each receiver's start level (20 dB offset at 50 ohm: 10 dBFS) goes into its
                // prescaler in 23 steps of 100/225 dB; receiver 0's is the result's video shift.
                Assert.True(result.IsDualAcquisition);
                // 23 steps of 100/225 dB give 2300/225, about 10.22 dB, for each receiver.
                Assert.Equal(2300 / 225.0, result.DualVideoShift[0], 9);
                Assert.Equal(2300 / 225.0, result.DualVideoShift[1], 9);
                Assert.Equal(result.DualVideoShift[0], result.VideoShift);
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.StopLastAcquisition(abort, 0));
                // Stopping leaves slices 0 to 3 available.
                Assert.Equal(3, result.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable);
                Assert.True(gen.DoneWithHw());
            }
            finally
            {
                // Shutdown runs even when an assertion fails, so the next test can start its own
                // rig.
                hwMgr.ShutdownHardware();
            }
        }
    }
}
