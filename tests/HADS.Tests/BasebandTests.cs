/*
 * Exercises the baseband I/Q path of a rig started from the "baseband" set. It covers input
 * routing and its relay latches, per-input gain codes, and the B2 receiver's setup, sizing and
 * capture. It also covers the frequency-response compensator that hands correction filters to the
 * receiver API's calibration, probes whose calibration replaces a cable-path correction, and
 * overload reporting. Results are read back from latches through the Latch helper, from the
 * BbiqCalibration behind BBIQReceiverApiWrapper, and from StatusReporter. Every test starts its
 * own hardware manager and shuts it down in finally.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.CapturePlayback;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.BBIQSignalRouteEnums;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Baseband I/Q input routing, gains, and the B2 receiver's setup, capture and
    /// overload reporting.</summary>
    public class BasebandTests
    {
        private static readonly InputImpedanceEnum[] sm_Fifty = { InputImpedanceEnum.Fifty, InputImpedanceEnum.Fifty };

        /// <summary>
        /// Latch names carry the instance suffix "_0". This helper adds it and returns the raw
        /// value.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name + "_0").Value;
        }

        [Fact]
        public void LeavingNoInputsPowersTheReceiverAndItsCaptureCompletes()
        {
            HardwareManager hwMgr = Rig.Start("baseband");
            try
            {
                BBIQSignalRouteRev1 route = (BBIQSignalRouteRev1)hwMgr.GetHardware("BBIQSignalRoute");
                B2Receiver receiver = (B2Receiver)hwMgr.GetHardware("B2Receiver");
                InputConfigEnum[] differential = { InputConfigEnum.Differential, InputConfigEnum.Differential };
                InputConfigEnum[] singleEnded = { InputConfigEnum.SingleEnded, InputConfigEnum.SingleEnded };

                // Init routes both inputs, 50 ohm differential: I relays 34, Q relays 264.
                Assert.Equal(298ul, Latch(hwMgr, "BBIQRelayControl"));
                Assert.Equal(170ul, Latch(hwMgr, "BBIQSpiRelayControl"));
                Assert.Equal(1ul, Latch(hwMgr, "BBIQQBarOnLed"));

                // No inputs: the relays keep their state and the receiver is shut down.
                Assert.True(route.SetupInputSignalRoute(BBIQInputRouteEnum.NoInputs, differential, sm_Fifty));
                // Still 298: a NoInputs route writes no relays. The shutdown shows only as the I
                // LED going to 0.
                Assert.Equal(298ul, Latch(hwMgr, "BBIQRelayControl"));
                Assert.Equal(0ul, Latch(hwMgr, "BBIQIOnLed"));

                // Input 1 single-ended brings the receiver back up with both channels.
                Assert.True(route.SetupInputSignalRoute(BBIQInputRouteEnum.Input1, singleEnded, sm_Fifty));
                // Single-ended on input 1 leaves bits 32 and 8, giving 40.
                Assert.Equal(32ul | 8ul, Latch(hwMgr, "BBIQRelayControl"));
                Assert.Equal(1ul, Latch(hwMgr, "BBIQIOnLed"));
                Assert.Equal(0ul, Latch(hwMgr, "BBIQIBarOnLed"));
                // Both channels are available again once the receiver is powered back up.
                Assert.Equal(2, receiver.AvailableChannels);

                // 1000 complex points at 25 MHz on channel 0; channel 1 is off.
                SacqBBIQConfig config = new SacqBBIQConfig();
                config.ReceiverChannelConfigArray[0].SampleRate = 25.0e6;
                config.ReceiverChannelConfigArray[0].BlockSize = 1000;
                // With channel 1 disabled, SetupReceiver enables only channel 0, as
                // EnabledChannels shows.
                config.ReceiverChannelConfigArray[1].ChannelDataInput = InputModeEnum.Disabled;
                Assert.True(receiver.SetupReceiver(config));
                Assert.Equal(new bool[] { true, false }, receiver.EnabledChannels);
                // ApplySetup takes the same config after SetupReceiver, and Start comes after
                // both.
                Assert.True(receiver.ApplySetup(config));
                receiver.Start();

                AbortHandler abortHandler = new AbortHandler();
                Assert.True(receiver.VerifyCaptureComplete(0, abortHandler));
                // Channel 1 was disabled, so it never reports a finished capture.
                Assert.False(receiver.VerifyCaptureComplete(1, abortHandler));
                SacqReceiverChannelResult result = new SacqReceiverChannelResult();
                // The result buffer holds the 1000 points asked for.
                result.ReceiverSignal = new IQSignal(1000);
                result.SampleRate = 25.0e6;
                Assert.True(receiver.GetData(0, result, abortHandler));
                // 1 / 25 MHz = 40 ns, checked to 15 digits.
                Assert.Equal(40.0e-9, result.ReceiverSignal.SamplePeriod, 15);
                Assert.False(result.OverLoadDetected);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void EachAlignedPathLoadsItsOwnCorrectionFilter()
        {
            HardwareManager hwMgr = Rig.Start("baseband");
            try
            {
                ReceiverApiWrapper api = (ReceiverApiWrapper)hwMgr.GetHardware("BBIQReceiverApiWrapper");
                // The correction filters end up in this calibration object, and the asserts read
                // them back per input.
                BbiqCalibration calibration = (BbiqCalibration)api.ReceiverApi.Calibration;
                BBIQFreqRespCompensator compensator = (BBIQFreqRespCompensator)hwMgr.GetHardware("BBIQFreqRespCompensator");
                BBIQGain gainI = (BBIQGain)hwMgr.GetHardware("BBIQGainI");
                compensator.CompensationState = true;

                // I at gain 1 is aligned; Q is given its taps from outside.
                StepCalResult result = compensator.AlignCurrentPath(BBIQInputEnum.I_Input, false, new AbortHandler());
                // The aligned result is the identity correction: 1.0 at the tap its Delay names.
                Assert.Equal(1.0, result.Coefficients[(int)result.Delay]);
                double[] qTaps = { 0.1, 0.8, 0.1 };
                // Three taps peaking in the middle. The delay read back for Q below is 1, the
                // middle index.
                compensator.InitializeFilterCoefficientsTableEntry(BBIQInputEnum.Q_Input, InputImpedanceEnum.Fifty, 1.0, qTaps, 0.9, 1.0);
                // A second entry for the same input, impedance and gain is rejected with
                // ArgumentException.
                Assert.Throws<ArgumentException>(() =>
                    compensator.InitializeFilterCoefficientsTableEntry(BBIQInputEnum.Q_Input, InputImpedanceEnum.Fifty, 1.0, qTaps, 0.9, 1.0));

                compensator.CompensateCurrentPaths();
                Assert.Equal(result.Coefficients, calibration.CorrectionFilter(BbiqInput.I));
                Assert.Equal(128, calibration.CorrectionDelay(BbiqInput.I));
                Assert.Equal(qTaps, calibration.CorrectionFilter(BbiqInput.Q));
                Assert.Equal(1, calibration.CorrectionDelay(BbiqInput.Q));
                Assert.Null(calibration.CorrectionFilter(BbiqInput.IBar));           // never aligned
                // I's input configuration reaches the calibration as Differential, the setting
                // that Init routed.
                Assert.Equal(InputConfig.Differential, calibration.InputConfigI);

                // At gain 2 the I path is another path, not aligned yet.
                gainI.CurrentValue = 2.0;
                compensator.CompensateCurrentPaths();
                Assert.Null(calibration.CorrectionFilter(BbiqInput.I));
                Assert.Equal(128, calibration.CorrectionDelay(BbiqInput.I));

                // The identity correction is flat.
                Assert.All(compensator.GetFilterFreqResponse(result.Coefficients), db => Assert.Equal(0.0, db, 9));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ACalibratedProbeReplacesTheCablePathCorrection()
        {
            HardwareManager hwMgr = Rig.Start("baseband");
            // Fetched before try, so finally refreshes it even when an assert fails.
            ProbeCalFile probes = (ProbeCalFile)AlignDataFactory.Instance.GetCalFile("Probes");
            try
            {
                ReceiverApiWrapper api = (ReceiverApiWrapper)hwMgr.GetHardware("BBIQReceiverApiWrapper");
                BbiqCalibration calibration = (BbiqCalibration)api.ReceiverApi.Calibration;
                BBIQFreqRespCompensator compensator = (BBIQFreqRespCompensator)hwMgr.GetHardware("BBIQFreqRespCompensator");
                BBIQSignalRouteRev1 route = (BBIQSignalRouteRev1)hwMgr.GetHardware("BBIQSignalRoute");
                ProbeManager probeManager = (ProbeManager)hwMgr.GetHardware("ProbeManager");
                compensator.CompensationState = true;
                AbortHandler abortHandler = new AbortHandler();

                // The cable path of I is aligned first: its step magnitude (1) is kept.
                compensator.AlignCurrentPath(BBIQInputEnum.I_Input, false, abortHandler);
                // No probe is on port 0 yet, so that alignment belongs to the cable path.
                Assert.Null(probeManager.ConnectedProbesPerInputPort[0]);

                // A probe the hardware cannot identify, taken from its cal file record.
                probeManager.AddUnidentifiedProbe(0);
                // The probe appears at index 0 of the per-port array, the port passed to
                // AddUnidentifiedProbe.
                Probe probe = probeManager.ConnectedProbesPerInputPort[0];
                Assert.Equal(10.0, probe.Attenuation);
                // Calibrated stays 0 until calibration data is stored.
                Assert.Equal(0.0, probe.Calibrated);

                // With the probe on the port, an alignment is not stored for the cable path.
                StepCalResult probeResult = compensator.AlignCurrentPath(BBIQInputEnum.I_Input, false, abortHandler);
                // The probe result is edited after alignment. Tap 0 and a step magnitude of 0.5
                // set it apart from the cable result, whose step is 1.
                probeResult.Coefficients[0] = 0.5;                        // the probe's own response
                probeResult.StepMagnitude = 0.5;
                // Storing on port 0 also sets the probe's Calibrated value to the number passed
                // in.
                probeManager.StoreCalibrationData(0, 50.0, 1.0, probeResult, 0, 20240101.0, 0.0);
                Assert.Equal(20240101.0, probe.Calibrated);

                compensator.CompensateCurrentPaths();
                Assert.Equal(probeResult.Coefficients, calibration.CorrectionFilter(BbiqInput.I));

                // Attenuation 10, cable step 1 over probe step 0.5, less the nominal 2.
                int key = route.GenerateHashKey(BBIQInputEnum.I_Input, InputImpedanceEnum.Fifty, 1.0);
                // The key is built from the same input, impedance and gain as the first alignment,
                // so it names the cable path aligned there.
                Assert.Equal(10.0, probeManager.GetProbeGainCompensation(0, 50.0, 1.0, key), 9);

                // Clearing the calibration of an unidentified probe drops it.
                probeManager.ClearCalibrationData(0);
                // Port 0 is empty again after clearing.
                Assert.Null(probeManager.ConnectedProbesPerInputPort[0]);
            }
            finally
            {
                probes.Refresh();
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OnlyFastOrRequestedDeepCapturesPackTwoSamplesPerWord()
        {
            HardwareManager hwMgr = Rig.Start("baseband");
            try
            {
                B2Receiver receiver = (B2Receiver)hwMgr.GetHardware("B2Receiver");
                SacqReceiverChannelConfig channel = new SacqReceiverChannelConfig();
                // 1001 is odd, so a packed read has to round it.
                channel.BlockSize = 1001;

                Assert.False(receiver.BitPacking32Bits(channel, 60.0e6));          // not deep
                // Unpacked, the odd count is kept as it is.
                Assert.Equal(1001, receiver.LimitAcquiredPoints(channel, 60.0e6));
                channel.DeepCapture = true;
                Assert.True(receiver.BitPacking32Bits(channel, 60.0e6));           // above 50 MHz
                Assert.False(receiver.BitPacking32Bits(channel, 40.0e6));
                Assert.Equal(1002, receiver.LimitAcquiredPoints(channel, 60.0e6)); // packed: even
                Assert.Equal(1001, receiver.LimitAcquiredPoints(channel, 40.0e6));
                channel.BitPacking = CaptureBitPackingEnum.Bits32;
                // Asking for 32-bit packing turns it on even at 40 MHz, below the 50 MHz a deep
                // capture needs.
                Assert.True(receiver.BitPacking32Bits(channel, 40.0e6));
                channel.BlockSize = 0;
                // Packed, a zero block size still gives 2 points, one word of two samples.
                Assert.Equal(2, receiver.LimitAcquiredPoints(channel, 40.0e6));

                // ADC direct always runs at the 100 MHz clock, and nothing runs faster.
                Assert.Equal(100.0e6, receiver.LimitSampleRate(1.0e6, true));
                Assert.Equal(100.0e6, receiver.LimitSampleRate(200.0e6, false));
                // A zero rate is passed through, not raised.
                Assert.Equal(0.0, receiver.LimitSampleRate(0.0, false));

                // A deep capture at 60 MHz reads an odd length with one sample more.
                SacqBBIQConfig config = new SacqBBIQConfig();
                config.ReceiverChannelConfigArray[0].SampleRate = 60.0e6;
                config.ReceiverChannelConfigArray[0].BlockSize = 1001;
                config.ReceiverChannelConfigArray[0].DeepCapture = true;
                Assert.True(receiver.SetupReceiver(config));
                receiver.Start();
                // The data buffer has 2002 doubles, twice the 1001 points requested.
                CapturePlaybackSettings settings = new CapturePlaybackSettings(0, 0, 1001,
                    CapturePlaybackDataSourceEnum.LinearMemory, 1.0, new double[2002], null, null, null, null, null,
                    new AbortHandler());
                CapturePlaybackResults results = new CapturePlaybackResults();
                receiver.ReadData(settings, results);
                // 1002 read for 1001 asked: packing at 60 MHz reads whole words.
                Assert.Equal(1002, results.SamplesRead);
                Assert.False(results.OverRange);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BasebandGainsStartAtUnityAndStepInPowersOfTwo()
        {
            HardwareManager hwMgr = Rig.Start("baseband");
            try
            {
                BBIQGain gainI = (BBIQGain)hwMgr.GetHardware("BBIQGainI");
                BBIQGain gainQ = (BBIQGain)hwMgr.GetHardware("BBIQGainQ");

                // Init writes ratio 1 (code 0) over whatever the latches held.
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainI_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainQ_0").Value);

                gainI.CurrentValue = 4.0;
                // Ratio 4 is code 2 (2^2), and the Q latch is untouched.
                Assert.Equal(2ul, hwMgr.GetLatch("BBIQGainI_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainQ_0").Value);

                gainI.CurrentValue = 16.0;                  // above the range: clamped to 8
                // Clamped to 8, code 3, and CurrentValue reads back the clamped 8.
                Assert.Equal(3ul, hwMgr.GetLatch("BBIQGainI_0").Value);
                Assert.Equal(8.0, gainI.CurrentValue);

                gainI.CurrentValue = 3.0;                   // no such ratio: the code stays
                // 3 is not a power of two, so the latch keeps the 3 from the clamp before.
                Assert.Equal(3ul, hwMgr.GetLatch("BBIQGainI_0").Value);

                gainQ.CurrentValue = 0.25;                  // below the range: clamped to 1
                // 0.25 clamps to ratio 1, code 0.
                Assert.Equal(0ul, hwMgr.GetLatch("BBIQGainQ_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ReceiverOverloadIsReportedOnlyWhenItChanges()
        {
            HardwareManager hwMgr = Rig.Start("baseband");
            try
            {
                B2OverloadDetector detector = (B2OverloadDetector)hwMgr.GetHardware("B2OverloadDetector");
                // Cleared so that only ReportAdcOverloadStatus can set the flag below.
                StatusReporter.Instance.ClearAdcOverload();

                detector.ReportAdcOverloadStatus(true);
                Assert.True(detector.AdcOverload);
                Assert.True(StatusReporter.Instance.GetAdcOverload());

                // A lasting overload is not reported again.
                StatusReporter.Instance.ClearAdcOverload();
                // The same true as before is no change, so the cleared flag stays cleared.
                detector.ReportAdcOverloadStatus(true);
                Assert.False(StatusReporter.Instance.GetAdcOverload());

                StatusReporter.Instance.SetAdcOverload();
                detector.ReportAdcOverloadStatus(false);
                // The change to false clears AdcOverload. It also clears the status flag set by
                // hand just above.
                Assert.False(detector.AdcOverload);
                Assert.False(StatusReporter.Instance.GetAdcOverload());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
