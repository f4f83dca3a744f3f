/*
 * Programs a two-channel receiver to run a list of acquisitions in sequence: channel B captures
 * each acquisition's samples, and channel A becomes a power-accumulation channel whenever an
 * acquisition lists power accumulations. SetupReceiver sets the fixed receiver state once, then
 * walks the acquisitions, setting filters, triggers and holdoffs, and repeats an acquisition while
 * CheckRecoveryTime asks for it. For power work it calls SetPowerTimes first, which rewrites the
 * accumulation configs with sample counts, gaps, holdoffs and grouping. SetPowerMeasRegisters and
 * SetupPowerAcc then read those fields back, so they depend on SetPowerTimes having run. The
 * m_sampleSelect buffer is shared scratch space that SetupReceiver allocates before any register
 * setup uses it.
 */
using System;
using System.Collections;
using System.Text;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.BBIQ;
using RTSA = Agilent.CommonBaseband.HWControl.RTSA;

namespace HADS.SigAcq
{
    /// <summary>
    /// Extends T2Receiver with list-sequence setup in which consecutive power accumulations that
    /// share a sample rate and channel filter are merged into one hardware capture, split by a
    /// sample-select table.
    /// </summary>
    public class T2ReceiverExt : T2Receiver
    {
        /// <summary>
        /// Sample-select table buffer of 1024 entries, created on the first SetupReceiver call and
        /// reused afterwards; SetPowerMeasRegisters fills it from index 0 on each call, so all
        /// entries for one combined group must fit in it.
        /// </summary>
        protected int[] m_sampleSelect;

        /// <summary>
        /// Returns false without touching hardware when the receiver API or its inner receiver is
        /// null; otherwise it sets up every acquisition and returns true, and throws when a power
        /// accumulation delay is below its minimum. rxGainCompensation, flatnessSet and
        /// listResult.Acquisitions are indexed by acquisition, so each needs at least as many
        /// entries as the acquisitions that run.
        /// </summary>
        public override bool SetupReceiver(SacqReceiverConfig config, SacqListSeqConfig listConfig, SacqListSeqResult listResult, double[] rxGainCompensation, double ampErrorsIfbwGain, ArrayList flatnessSet, AbortHandler abortHandler)
        {
            bool succeeded = false;
            if (this.m_ReceiverApi != null && this.m_ReceiverApi.ReceiverApi != null)
            {
                Receiver receiver = this.m_ReceiverApi.ReceiverApi;
                Receiver.FeldsparTapCount = 1024;
                if (this.m_sampleSelect == null)
                {
                    // Allocated only once; later calls keep the same buffer and whatever it
                    // already holds.
                    this.m_sampleSelect = new int[1024];
                }
                ReceiverChannel channelA = receiver.Channels[0];
                ReceiverChannel channelB = receiver.Channels[1];
                this.SetCurrentConfig(config);
                receiver.Stop();
                this.m_MyInputFilter.SetShape(0u, Filter.FilterShapes.Flat);
                this.m_MyInputFilter.SetShape(1u, Filter.FilterShapes.Flat);
                this.m_TriggerOutManager.SetupTrigger1Out(this.m_TriggerOutManager.CurrentTrigger1OutConfig);
                this.m_TriggerOutManager.SetupTrigger2Out(this.m_TriggerOutManager.CurrentTrigger2OutConfig);
                this.m_ListSeqTrig.SetupT2InternalTrigOutput(listConfig.InternalTriggerOutput);
                Dif40Calibration dif = receiver.Calibration as Dif40Calibration;
                dif.ReverseFrequency = true;
                this.m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = RTSA.MeasurementType.None;
                // A wideband IF selects the wideband IF frequency and calibration path for both
                // channels; every other IF type uses the low-band pair.
                if (listConfig.IFType == IFTypes.IFWideband)
                {
                    channelA.CenterFrequency = WideBandwidthIfFrequency;
                    channelB.CenterFrequency = WideBandwidthIfFrequency;
                    dif.Path = Dif40Calibration.Paths.Wideband;
                }
                else
                {
                    channelA.CenterFrequency = LowBandwidthIfFrequency;
                    channelB.CenterFrequency = LowBandwidthIfFrequency;
                    dif.Path = Dif40Calibration.Paths.LowBand;
                }
                // Channel A gets a fixed external-trigger, single 2048-sample, 16-bit FIFO setup
                // here; the per-acquisition code later either makes it the power channel or
                // disconnects its input.
                channelA.TriggerMode = ReceiverChannel.TriggerModes.External;
                channelA.TriggerHoldoff = 0u;
                channelA.AutoDataOutput = true;
                channelA.BlockSize = 2048;
                channelA.BlocksPerCapture = 1;
                channelA.OutputDataType = ReceiverChannel.DataTypes.Int16;
                channelA.DataSampleSize = ReceiverChannel.DataSizes.Bits16;
                channelA.Accumulation.Mode = AccumulationModes.Off;
                channelA.FifoMode = true;
                // The 2048-sample FastCap segment matches the 2048 block size set just above.
                channelA.CaptureSegment = receiver.MemoryManager.Allocate(2048u, CaptureMemoryType.FastCap);
                receiver.SyncScope = SyncScopes.Receiver;
                channelB.SyncFreeRun = true;
                receiver.MultiCaptureMode = true;
                receiver.Stop();
                // These events are cleared before the loop so the waits that follow start from a
                // cleared state.
                ReceiverEvents eventMask = ReceiverEvents.TriggerA | ReceiverEvents.CaptureStartB | ReceiverEvents.CaptureEndA | ReceiverEvents.CaptureEndB | ReceiverEvents.CaptureEndF | ReceiverEvents.CaptureStartF | ReceiverEvents.Count2 | ReceiverEvents.ControlStreamError | ReceiverEvents.ControlStreamReady;
                receiver.ClearEvents(eventMask);
                receiver.Configuration = Receiver.Configurations.INormalQnormal;
                receiver.DigitalInput = Receiver.DigitalInputs.Rx2500MhzHighRate;
                this.SetupReceiverInput(InputModeEnum.RfOrIq, 0);
                this.SetupReceiverInput(InputModeEnum.RfOrIq, 1);
                channelA.InputSampleRate = this.GetInputSampleRate();
                channelB.InputSampleRate = this.GetInputSampleRate();
                receiver.AuxiliaryMuxConnections = MuxConnections.None;
                receiver.Options = ReceiverOptions.None;
                Dif40Calibration dif2 = receiver.Calibration as Dif40Calibration;
                if (dif2 != null)
                {
                    dif2.ReverseFrequency = true;
                }
                // Zeroes user registers 0 to 3; the loop later uses register 1 as a step marker
                // and register 0 as the count of finished acquisitions.
                for (int i = 0; i < 4; i++)
                {
                    receiver.WriteUserRegister(i, 0);
                }
                // Taking the smaller of the requested count and the array length keeps acqIndex
                // inside Acquisitions; e.g. NumAcquisitions 10 with 6 entries runs 6.
                int numAcquisitions = Math.Min(listConfig.NumAcquisitions, listConfig.Acquisitions.Length);
                // These carry the previous acquisition's settings and timing into the next
                // iteration, where they feed the trigger holdoff and CheckRecoveryTime; on the
                // first acquisition the holdoff ignores them.
                SacqListSeqAcqConfig prevAcqConfig = new SacqListSeqAcqConfig();
                double transitDelayA = 0.0;
                double transitDelayB = 0.0;
                double prevTransitDelayA = 0.0;
                double prevTransitDelayB = 0.0;
                double prevSampleRate = 0.0;
                // lastTriggerTime is the time reference from which the next acquisition's holdoff
                // is measured; savedLastTriggerTime keeps its value from before the current
                // attempt so a retry can restore it.
                double lastTriggerTime = 0.0;
                double savedLastTriggerTime = 0.0;
                for (int acqIndex = 0; acqIndex < numAcquisitions; acqIndex++)
                {
                    SacqListSeqAcqConfig acquisition = listConfig.Acquisitions[acqIndex];
                    Receiver.FeldsparTapCount = 1024;
                    // Control-stream entry count before this acquisition, kept so a retry can roll
                    // back to it.
                    int numReceiverSettings = receiver.ControlStream.Count;
                    bool reApply = false;
                    do
                    {
                        // On a retry the control stream count is rolled back to where this
                        // acquisition started and lastTriggerTime is restored, so a rejected
                        // attempt's settings and timing do not pile up; on the first attempt the
                        // current time is saved for that purpose.
                        if (reApply)
                        {
                            receiver.ControlStream.Count = numReceiverSettings;
                            lastTriggerTime = savedLastTriggerTime;
                        }
                        else
                        {
                            savedLastTriggerTime = lastTriggerTime;
                        }
                        // flatnessSet is indexed per acquisition and cast with as, so an entry of
                        // another type becomes null.
                        this.m_ReceiverApi.CurrentReceiverFlatnessSet = (flatnessSet[acqIndex] as ReceiverFlatnessSet);
                        this.m_ReceiverApi.ApplyFlatness(0, false);
                        this.m_ReceiverApi.ApplyFlatness(1, false);
                        // Spectrum settings are flagged for reapplication on the first acquisition
                        // and whenever the tap count differs from the one the previous acquisition
                        // used.
                        if (Receiver.FeldsparTapCount != this.m_PrevFeldsparTapCount || acqIndex == 0)
                        {
                            dif2.NeedApply = CalApplyMask.SpectrumSettings | dif.NeedApply;
                        }
                        this.m_ReceiverApi.SetupInputFilter(0);
                        this.m_ReceiverApi.SetupInputFilter(1);
                        channelB.SampleRate = acquisition.SampleRate;
                        // Whether channel B stores 32-bit packed samples depends on IF type and
                        // sample rate; the choice is recorded in the result for whoever reads the
                        // capture.
                        bool packed32Bits = this.BitPacking32Bits(CaptureBitPackingEnum.ToFS16, listConfig.IFType, acquisition.SampleRate, false);
                        channelB.DataSampleSize = (packed32Bits ? ReceiverChannel.DataSizes.Bits32 : ReceiverChannel.DataSizes.Bits16);
                        listResult.Acquisitions[acqIndex].BitPacking32Bits = packed32Bits;
                        channelB.BlockSize = acquisition.AcquisitionPoints;
                        // With 32-bit packing the block size is rounded up to an even count, e.g.
                        // 1001 points become 1002 while 1000 stays 1000.
                        if (packed32Bits)
                        {
                            channelB.BlockSize += (acquisition.AcquisitionPoints & 1);
                        }
                        channelB.CaptureSegment = acquisition.CaptureSegment;
                        double channelFilterDelay;
                        // Custom filters supply their own delay; other shapes use half the tap
                        // count with integer division, e.g. 63 taps give a delay of 31.
                        if (acquisition.ChannelFilterShape == ChannelFilterShapeEnum.Custom)
                        {
                            channelFilterDelay = (double)acquisition.ChannelFilterDelay;
                        }
                        else
                        {
                            channelFilterDelay = (double)(acquisition.ChannelFilterTapCount / 2);
                        }
                        this.m_ReceiverApi.ChannelFilters(1).SetChannelSettings(acquisition.ChannelFilterAlpha, acquisition.ChannelFilterBandwidth, acquisition.ChannelFilterShape, acquisition.ChannelFilterTapCount, Filter.FilterModes.FIR, channelFilterDelay, acquisition.ChannelFilterTaps);
                        channelB.TriggerDelay = 0;
                        channelA.TriggerDelay = 0;
                        channelB.TriggerHoldoff = 0u;
                        channelA.TriggerHoldoff = 0u;
                        channelB.TriggerSource = ReceiverChannel.TriggerSources.SystemTrigger;
                        channelA.TriggerSource = ReceiverChannel.TriggerSources.SystemTrigger;
                        this.m_ReceiverApi.ApplyChannelFilter(1);
                        // Gain compensation is computed from the front-end gain point minus the
                        // flatness video shift plus the IF bandwidth amplitude error, and the same
                        // value goes to both channels' trigger level compensation.
                        rxGainCompensation[acqIndex] = this.ComputeGainCompensation(acquisition.FeGainPoint - this.m_ReceiverApi.FlatnessVideoShift + ampErrorsIfbwGain);
                        acquisition.TriggerConfig.ReceiverALevelCompensation = rxGainCompensation[acqIndex];
                        acquisition.TriggerConfig.ReceiverBLevelCompensation = rxGainCompensation[acqIndex];
                        this.SetTriggerOut(receiver, acquisition);
                        SacqListSeqPowerAccConfig pwrConfig = new SacqListSeqPowerAccConfig();
                        int numPwrAcc = acquisition.PowerAccumulations.Length;
                        // With power accumulations, channel A reads channel B and D data and is
                        // set up from the first accumulation; without them its input is
                        // disconnected and its channel filter set to NoFilter.
                        if (numPwrAcc > 0)
                        {
                            pwrConfig = acquisition.PowerAccumulations[0];
                            channelA.InputDataSelect = ReceiverChannel.DataSelection.ChannelBAndChannelD;
                            channelA.TriggerHoldoff = 0u;
                            this.SetupPowerChannel(channelA, pwrConfig);
                        }
                        else
                        {
                            channelA.InputDataSelect = ReceiverChannel.DataSelection.None;
                            this.m_ReceiverApi.ChannelFilters(0).SetChannelSettings(0.0, 0.0, ChannelFilterShapeEnum.NoFilter, 0, Filter.FilterModes.FIR, 0.0, null);
                            this.m_ReceiverApi.ApplyChannelFilter(0);
                        }
                        SacqTriggerConfig tconfigB = acquisition.TriggerConfig;
                        // The first acquisition has no holdoff; later ones wait for the previous
                        // acquisition time minus lastTriggerTime plus the previous recovery, e.g.
                        // 100 µs, 10 µs and 5 µs give 95 µs.
                        tconfigB.TriggerHoldoff = ((acqIndex == 0) ? 0.0 : (prevAcqConfig.AcquisitionTime - lastTriggerTime + prevAcqConfig.AcquisitionRecovery));
                        // Channel A starts as a copy of channel B's trigger config and is then
                        // delayed further by the first power accumulation's delay.
                        SacqTriggerConfig tconfigA = new SacqTriggerConfig();
                        tconfigA.copyFrom(tconfigB);
                        if (acquisition.PowerAccumulations.Length > 0)
                        {
                            tconfigA.TriggerDelaySec += pwrConfig.PwrAccDelay;
                        }
                        // Trigger types are split between the channels: Video gives channel A
                        // Deglitched and leaves B on Video; PowerVideo puts A on Video and B on
                        // Deglitched; SAVideo and SAVideoNeg put B on Deglitched and leave A with
                        // the original type.
                        if (acquisition.TriggerConfig.TriggerType == TriggerSource.Video)
                        {
                            tconfigA.TriggerType = TriggerSource.Deglitched;
                        }
                        else if (acquisition.TriggerConfig.TriggerType == TriggerSource.PowerVideo)
                        {
                            tconfigA.TriggerType = TriggerSource.Video;
                            tconfigB.TriggerType = TriggerSource.Deglitched;
                        }
                        if (acquisition.TriggerConfig.TriggerType == TriggerSource.SAVideo)
                        {
                            tconfigB.TriggerType = TriggerSource.Deglitched;
                        }
                        if (acquisition.TriggerConfig.TriggerType == TriggerSource.SAVideoNeg)
                        {
                            tconfigB.TriggerType = TriggerSource.Deglitched;
                        }
                        this.SetupReceiverTriggerForList(tconfigA, 0, abortHandler);
                        this.SetupReceiverTriggerForList(tconfigB, 1, abortHandler);
                        // Channel B's trigger delay in samples is read back after trigger setup;
                        // with 32-bit packing it is rounded toward zero to an even count, e.g. 7
                        // becomes 6 and -7 becomes -6.
                        int ChannelTriggerDelay = channelB.TriggerDelay;
                        if (packed32Bits)
                        {
                            ChannelTriggerDelay = Math.Abs(ChannelTriggerDelay) / 2 * 2 * Math.Sign(ChannelTriggerDelay);
                        }
                        // The part of the requested delay not covered by whole samples is kept in
                        // the result; e.g. 6 samples at 1 MHz is 6 µs, so a requested 6.5 µs
                        // leaves 0.5 µs.
                        double triggerDelayInSecs = (double)ChannelTriggerDelay / channelB.SampleRate;
                        listResult.Acquisitions[acqIndex].TriggerDelayRemainderInSecs = tconfigB.TriggerDelaySec - triggerDelayInSecs;
                        this.m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.Receiver;
                        channelA.TriggerArmRequired = false;
                        receiver.Apply(reApply);
                        listResult.Acquisitions[acqIndex].CaptureSettings = receiver.GetCaptureSettings();
                        // Transit delay comes back in samples and is turned into seconds with that
                        // channel's own sample rate.
                        transitDelayB = (double)receiver.EstimateTransitDelay(1);
                        double transitTimeB = transitDelayB / channelB.SampleRate;
                        double transitTimeA = 0.0;
                        // lastTriggerTime starts at minus the applied trigger delay and, when a
                        // channel triggers on Video, moves later by that channel's transit time;
                        // channel A's transit delay is only estimated in that case.
                        lastTriggerTime = -triggerDelayInSecs;
                        if (tconfigB.TriggerType == TriggerSource.Video)
                        {
                            lastTriggerTime += transitTimeB;
                        }
                        else if (tconfigA.TriggerType == TriggerSource.Video)
                        {
                            transitDelayA = (double)receiver.EstimateTransitDelay(0);
                            transitTimeA = transitDelayA / channelA.SampleRate;
                            lastTriggerTime += transitTimeA;
                        }
                        if (numPwrAcc > 0)
                        {
                            // Minimum allowed delay for the first power accumulation: the video
                            // channel's transit time, less 1021 power-channel samples, less
                            // channel B's trigger delay. It stays 0 when neither channel triggers
                            // on Video, so then only a negative delay fails.
                            double minPwrAccDelay = 0.0;
                            if (tconfigB.TriggerType == TriggerSource.Video)
                            {
                                minPwrAccDelay = transitTimeB - 1021.0 / pwrConfig.SampleRate - tconfigB.TriggerDelaySec;
                            }
                            else if (tconfigA.TriggerType == TriggerSource.Video)
                            {
                                minPwrAccDelay = transitTimeA - 1021.0 / pwrConfig.SampleRate - tconfigB.TriggerDelaySec;
                            }
                            if (pwrConfig.PwrAccDelay < minPwrAccDelay)
                            {
                                StringBuilder stringBuilder = new StringBuilder();
                                stringBuilder.Append(string.Format("At Acquisition {0}, ", (acqIndex + 1).ToString()));
                                stringBuilder.Append(string.Format("the Power accumulation delay time ({0:e}s) at #1 is less than the minimum delay time {1:e}s", pwrConfig.PwrAccDelay, minPwrAccDelay));
                                // Stops the whole setup with a message that gives the 1-based
                                // acquisition number, e.g. "At Acquisition 3, ...".
                                throw new Exception(stringBuilder.ToString());
                            }
                            // SetPowerTimes fills in the sample counts, gaps, holdoffs and
                            // grouping that SetPowerMeasRegisters reads next, and moves
                            // lastTriggerTime to the start of the last separately triggered power
                            // group, which in turn sets the next acquisition's holdoff.
                            this.SetPowerTimes(acquisition, listResult.Acquisitions[acqIndex], channelA.InputSampleRate, ref lastTriggerTime);
                            this.SetPowerMeasRegisters(receiver, acquisition, 0);
                        }
                        // The control stream is enabled, emptied and connected only on the first
                        // acquisition, and setup blocks until it reports ready; later acquisitions
                        // add to it.
                        if (acqIndex == 0)
                        {
                            receiver.ControlStream.Enabled = true;
                            receiver.ControlStream.Count = 0;
                            receiver.ControlStream.Connect();
                            receiver.WaitForEvent(ReceiverEvents.ControlStreamReady);
                        }
                        // Register 1 receives step markers 1, 2, 3 and onward through the
                        // sequence, with 30 at the end.
                        receiver.WriteUserRegister(1, 1);
                        receiver.ArmFeldsparChannelSynchronization();
                        receiver.Start();
                        int channelIndex = 1;
                        // Arms only channel B: the mask 1 << 1 is 2, the channel B bit.
                        receiver.TriggerArm(1 << channelIndex);
                        receiver.WriteUserRegister(1, 2);
                        if (acquisition.PowerAccumulations.Length > 0)
                        {
                            // From the second acquisition on, with tail compensation on, both
                            // channels are scaled by a factor from TailCompensationData for the
                            // previous acquisition's recovery time, or scaling is turned off when
                            // it reports no compensation.
                            if (acqIndex > 0 && m_TurnOnTailCompensation)
                            {
                                double recoveryTime = (double)prevAcqConfig.AcquisitionRecovery;
                                double tailLevel;
                                bool tailOn = this.TailCompensationData(acquisition, prevAcqConfig, recoveryTime, out tailLevel);
                                if (tailOn)
                                {
                                    channelB.ScalingFactorOn = true;
                                    channelA.ScalingFactorOn = true;
                                    // tailLevel is treated as decibels and turned into an
                                    // amplitude factor, e.g. -6 gives about 0.501.
                                    double scalingFactor = Math.Pow(10.0, tailLevel / 20.0);
                                    channelB.ScalingFactor = scalingFactor;
                                    channelA.ScalingFactor = scalingFactor;
                                    receiver.Apply();
                                }
                                else
                                {
                                    channelB.ScalingFactorOn = false;
                                    channelA.ScalingFactorOn = false;
                                    receiver.Apply();
                                }
                            }
                            // Waits for the first power capture to end before stepping through the
                            // tail compensation.
                            receiver.WaitForEvent(ReceiverEvents.CaptureEndF);
                            if ((acqIndex > 0) && m_TurnOnTailCompensation)
                            {
                                double actTcSpacingInMicroSecs = 10.0;
                                // The power accumulation time is cut into 10 µs steps, rounded
                                // down; e.g. 5000 samples at 10 MHz is 500 µs, giving 50 steps.
                                int numSteps = (int)Math.Floor((double)pwrConfig.PwrAccSamples / pwrConfig.SampleRate / (actTcSpacingInMicroSecs * 1e-6));
                                for (int step = 0; step < numSteps; ++step)
                                {
                                    // Each step evaluates the compensation at the accumulation
                                    // delay plus the previous recovery plus the step offset; the
                                    // loop ends early at the first step that needs none, leaving
                                    // scaling off.
                                    double now = pwrConfig.PwrAccDelay + prevAcqConfig.AcquisitionRecovery + step * actTcSpacingInMicroSecs * 1e-6;
                                    double level;
                                    bool on = TailCompensationData(acquisition, prevAcqConfig, now, out level);
                                    if (on)
                                    {
                                        double scalingFactor = Math.Pow(10.0, level / 20.0);
                                        channelB.ScalingFactorOn = true;
                                        channelA.ScalingFactorOn = true;
                                        channelB.ScalingFactor = scalingFactor;
                                        channelA.ScalingFactor = scalingFactor;
                                        receiver.Apply();
                                        // Converts the 10 µs spacing to timer ticks at 10,000,000
                                        // per second, giving 100 ticks; waiting for the timer
                                        // event holds each factor for one spacing before the next
                                        // Apply.
                                        uint timeInTicks = (uint)(10000000 * actTcSpacingInMicroSecs / 1e6);
                                        receiver.ClearEvents(ReceiverEvents.Count1);
                                        receiver.SetTimer(timeInTicks);
                                        receiver.WaitForEvent(ReceiverEvents.Count1);
                                        receiver.Apply();
                                    }
                                    else
                                    {
                                        channelB.ScalingFactorOn = false;
                                        channelA.ScalingFactorOn = false;
                                        receiver.Apply();
                                        break;
                                    }
                                }
                            }
                            // no trigger for channel B, SA Video as the trigger source for channel A
                            channelB.TriggerSource = ReceiverChannel.TriggerSources.None;
                            channelA.TriggerSource = ReceiverChannel.TriggerSources.SAVideo;
                        }
                        receiver.WriteUserRegister(1, 3);
                        // SetupPowerAcc sets up this acquisition's power groups after the first,
                        // which was handled above.
                        this.SetupPowerAcc(receiver, acquisition, listResult.Acquisitions[acqIndex], acqIndex);
                        // Channel A's transit delay is estimated again after power setup; with
                        // channel B's it is compared against the previous acquisition's values.
                        transitDelayA = (double)Receiver.EstimateTransitDelay(receiver, 0, 0);
                        // From the second acquisition on, CheckRecoveryTime decides whether the
                        // acquisition must be applied again; the first acquisition is never
                        // repeated.
                        if (acqIndex > 0)
                        {
                            reApply = this.CheckRecoveryTime(receiver, acquisition, prevAcqConfig, transitDelayA, transitDelayB, prevTransitDelayA, prevTransitDelayB, channelA.SampleRate, channelB.SampleRate, prevSampleRate, this.m_PrevFeldsparTapCount, acqIndex, tconfigB.TriggerHoldoff);
                        }
                    }
                    while (reApply);
                    // After an accepted attempt the setup waits, in order, for Count2 when power
                    // accumulations exist, then trigger A, then channel B's capture end, marking
                    // each stage in register 1.
                    receiver.WriteUserRegister(1, 4);
                    if (acquisition.PowerAccumulations.Length > 0)
                    {
                        receiver.WaitForEvent(ReceiverEvents.Count2);
                    }
                    receiver.WriteUserRegister(1, 5);
                    receiver.WaitForEvent(ReceiverEvents.TriggerA);
                    receiver.WriteUserRegister(1, 6);
                    receiver.SaveTriggerState(1);
                    receiver.WaitForEvent(ReceiverEvents.CaptureEndB);
                    receiver.WriteUserRegister(1, 7);
                    // Register 0 counts finished acquisitions, e.g. 3 after the third.
                    receiver.WriteUserRegister(0, acqIndex + 1);
                    receiver.SetMarkEvent();
                    // The finished acquisition becomes the reference for the next iteration's
                    // holdoff and recovery check; prevSampleRate is taken from channel A.
                    prevAcqConfig.copyFrom(acquisition);
                    this.m_PrevFeldsparTapCount = Receiver.FeldsparTapCount;
                    prevTransitDelayA = transitDelayA;
                    prevTransitDelayB = transitDelayB;
                    prevSampleRate = channelA.SampleRate;
                }
                // Marker 30 and a last mark event close the sequence after the final acquisition.
                receiver.WriteUserRegister(1, 30);
                receiver.SetMarkEvent();
                succeeded = true;
            }
            return succeeded;
        }
        /// <summary>
        /// Two power filters match when their shapes agree and then: NoFilter always matches;
        /// otherwise tap counts must agree; Custom filters also need the same delay and identical
        /// taps; other shapes need exactly equal alpha and bandwidth. SetPowerTimes uses this, with
        /// equal sample rates, to decide whether accumulations combine.
        /// </summary>
        protected override bool PowerChannelFilterEquals(SacqListSeqPowerAccConfig pwrConfig1, SacqListSeqPowerAccConfig pwrConfig2)
        {
            if (pwrConfig1.ChannelFilterShape != pwrConfig2.ChannelFilterShape)
            {
                return false;
            }
            if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.NoFilter)
            {
                return true;
            }
            if (pwrConfig1.ChannelFilterTapCount != pwrConfig2.ChannelFilterTapCount)
            {
                return false;
            }
            if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.Custom)
            {
                if (pwrConfig1.ChannelFilterDelay != pwrConfig2.ChannelFilterDelay)
                {
                    return false;
                }
                // Taps are compared only up to the tap count, so array entries past it have no
                // effect.
                for (int tapIdx = 0; tapIdx < pwrConfig1.ChannelFilterTapCount; ++tapIdx)
                {
                    if (pwrConfig1.ChannelFilterTaps[tapIdx] != pwrConfig2.ChannelFilterTaps[tapIdx])
                    {
                        return false;
                    }
                }
                return true;
            }
            return
                pwrConfig1.ChannelFilterAlpha == pwrConfig2.ChannelFilterAlpha &&
                pwrConfig1.ChannelFilterBandwidth == pwrConfig2.ChannelFilterBandwidth;
        }

        /// <summary>
        /// Writes the Meas0 registers for the power group that starts at powerIndex, which must be
        /// a group's first accumulation, since only those carry CombinedInSampleCount and
        /// CombinedOutSampleCount. When the group yields more than one output sample it builds the
        /// sample-select table in m_sampleSelect and loads it; otherwise sample select is disabled.
        /// </summary>
        protected void SetPowerMeasRegisters(Receiver receiver, SacqListSeqAcqConfig acqConfig, int powerIndex)
        {
            SacqListSeqPowerAccConfig pwrConfig = acqConfig.PowerAccumulations[powerIndex];
            int numPowerAccs = acqConfig.NumPowerAccumulations;
            receiver.RxFpga.Meas0.IShift = 0;
            receiver.RxFpga.Meas0.QShift = 0;
            // Block fill is the group's combined input sample count less 3.
            receiver.RxFpga.Meas0.BlockFill = pwrConfig.CombinedInSampleCount - 3;
            receiver.RxFpga.Meas0.Sum = 1;
            receiver.RxFpga.FastCap.Mode = 0x01;
            if (pwrConfig.CombinedOutSampleCount > 1)
            {
                receiver.RxFpga.Meas0.SampleSelectEnable = 1;
                int segmentIdx = 0;
                // Each pass emits the entries for one accumulation and then moves to the next; it
                // stops at the last accumulation or at one not combined with its predecessor, so
                // one call covers exactly one combined group.
                for (; ; )
                {
                    int pwrAccSamples = pwrConfig.PwrAccSamples;
                    // Splits the accumulation into OutSampleCount segments of rounded-up length,
                    // the last taking what is left, each entry holding its length minus 5. E.g.
                    // 300001 samples over 3 outputs gives 100001, 100001 and 99999.
                    int segmentLength = (pwrAccSamples + pwrConfig.OutSampleCount - 1) / pwrConfig.OutSampleCount;
                    for (int outSampleIdx = 0; outSampleIdx < pwrConfig.OutSampleCount - 1; ++outSampleIdx)
                    {
                        m_sampleSelect[segmentIdx++] = new SampleSelect(1, 1, segmentLength - 5).ToInt32();
                        pwrAccSamples -= segmentLength;
                    }
                    m_sampleSelect[segmentIdx++] = new SampleSelect(1, 1, pwrAccSamples - 5).ToInt32();
                    ++powerIndex;
                    if (powerIndex == numPowerAccs)
                    {
                        break;
                    }
                    pwrConfig = acqConfig.PowerAccumulations[powerIndex];
                    if (!pwrConfig.Combine)
                    {
                        break;
                    }
                    // A gap entry is written only for gaps of at least 5 samples; SetPowerTimes
                    // makes combined gaps either 0 or at least 5, so a zero gap adds no entry.
                    if (pwrConfig.GapCount >= 5)
                    {
                        m_sampleSelect[segmentIdx++] = new SampleSelect(
                            0, 0, pwrConfig.GapCount - 5).ToInt32();
                    }
                }
                // Only the segmentIdx entries filled by this call are passed; the segment count
                // register is one less than the number written.
                receiver.RxFpga.SetSampleSelect(receiver.ActivePort, 0, new ArraySegment<int>(this.m_sampleSelect, 0, segmentIdx), 0);
                receiver.RxFpga.Meas0.SegmentCount = segmentIdx - 1;
            }
            else
            {
                receiver.RxFpga.Meas0.SampleSelectEnable = 0;
            }
            receiver.RxFpga.Apply(receiver.ActivePort, false);
        }

        /// <summary>
        /// Turns requested power accumulation times into hardware sample counts and groups. Each
        /// accumulation first gets its sample and output counts; then consecutive ones with equal
        /// sample rate and matching filter are combined, with gaps and trimmed lengths in samples,
        /// while an uncombined one starts a new group with a holdoff counted from lastTriggerTime.
        /// Group totals go on each group's first accumulation. At least one accumulation is
        /// required.
        /// </summary>
        protected void SetPowerTimes(SacqListSeqAcqConfig acqConfig, SacqListSeqAcqResult acqResult, double inputSampleRate, ref double lastTriggerTime)
        {
            int n = acqConfig.NumPowerAccumulations;
            for (int i = 0; i < n; ++i)
            {
                SacqListSeqPowerAccConfig pwrConfig = acqConfig.PowerAccumulations[i];
                SacqListSeqPwrAccResult pwrResult = acqResult.PwrAccResults[i];
                // Sample count is time times rate, rounded, at least 5; e.g. 12.3 µs at 1 MHz
                // gives 12, and 2 µs gives 5.
                int pwrAccSamples = Math.Max(5, (int)Math.Round(pwrConfig.PwrAccTime * pwrConfig.SampleRate));
                pwrConfig.PwrAccSamples = pwrAccSamples;
                // One output sample per started block of 131072 (2^17) input samples: 131072 gives
                // 1, 131073 gives 2.
                pwrConfig.OutSampleCount = ((pwrAccSamples - 1) >> 17) + 1;
            }
            // The first accumulation opens the first group with no gap or holdoff, and its
            // requested delay is taken as its actual delay.
            SacqListSeqPowerAccConfig pwrConfig1 = acqConfig.PowerAccumulations[0];
            SacqListSeqPwrAccResult pwrResult1 = acqResult.PwrAccResults[0];
            int prevCombinedIndex = 0;
            pwrConfig1.GapCount = 0;
            pwrConfig1.HoldoffCount = 0;
            pwrResult1.ActualDelay = pwrConfig1.PwrAccDelay;
            int combinedInSampleCount = pwrConfig1.PwrAccSamples;
            int combinedOutSampleCount = pwrConfig1.OutSampleCount;
            for (int i = 0; i < n - 1; ++i)
            {
                pwrConfig1 = acqConfig.PowerAccumulations[i];
                SacqListSeqPowerAccConfig pwrConfig2 = acqConfig.PowerAccumulations[i + 1];
                pwrResult1 = acqResult.PwrAccResults[i];
                SacqListSeqPwrAccResult pwrResult2 = acqResult.PwrAccResults[i + 1];

                double pwrConfig1SampleRate = pwrConfig1.SampleRate;
                double pwrAccTimeInSecs = (double)pwrConfig1.PwrAccSamples / pwrConfig1SampleRate;
                // Sample rates are compared exactly, so any difference starts a new group.
                bool combine = 
                    pwrConfig1SampleRate == pwrConfig2.SampleRate && 
                    PowerChannelFilterEquals(pwrConfig1, pwrConfig2);
                pwrConfig2.Combine = combine;
                int nextPwrAccSamples = pwrConfig2.PwrAccSamples;
                if (combine)
                {
                    // Gap between this accumulation's actual end and the next one's requested
                    // start, turned into samples; e.g. at 1 MHz, start 0, 100 samples and a next
                    // delay of 120 µs give 20.
                    double currGapInSecs = pwrConfig2.PwrAccDelay - pwrResult1.ActualDelay - 
                        pwrAccTimeInSecs;
                    int currGapCount = (int)Math.Round(currGapInSecs * pwrConfig1SampleRate);
                    if (currGapCount < 5)
                    {
                        // Gaps below 5 samples snap: 3 or 4 become 5, and anything smaller,
                        // including a negative overlap, becomes 0.
                        currGapCount = (currGapCount >= 2.5) ? 5 : 0;
                    }
                    pwrConfig2.GapCount = currGapCount;
                    pwrConfig2.HoldoffCount = 0;
                    pwrConfig2.CombinedInSampleCount = 0;
                    pwrConfig2.CombinedOutSampleCount = 0;

                    double currGapInSecs2 = (double)currGapCount / pwrConfig1SampleRate;
                    // The next accumulation's actual start is built from the rounded gap, so
                    // rounding errors do not build up across the group.
                    pwrResult2.ActualDelay = pwrResult1.ActualDelay + pwrAccTimeInSecs + currGapInSecs2;
                    double endTime1 = pwrResult2.ActualDelay + nextPwrAccSamples /
                        pwrConfig1SampleRate;
                    double endTime2 = pwrConfig2.PwrAccDelay + pwrConfig2.PwrAccTime;
                    {
                        // If the actual end falls after the requested end, the sample count is cut
                        // by the overrun, never extended, and never below 5; e.g. a 2-sample
                        // overrun turns 100 into 98.
                        double holdoffInSecs = endTime2 - endTime1;
                        int currHoldoff = (int)Math.Round(holdoffInSecs * pwrConfig1SampleRate);
                        currHoldoff = Math.Min(0, currHoldoff);
                        nextPwrAccSamples = Math.Max(5, nextPwrAccSamples + currHoldoff);
                        pwrConfig2.PwrAccSamples = nextPwrAccSamples;
                    }

                    combinedInSampleCount += currGapCount + nextPwrAccSamples;
                    combinedOutSampleCount += pwrConfig2.OutSampleCount;
                }
                else
                {
                    // An uncombined accumulation starts a new trigger: its holdoff is counted from
                    // lastTriggerTime at the input sample rate, and lastTriggerTime moves to its
                    // actual start for the one after it.
                    double currGapInSecs = pwrConfig2.PwrAccDelay - lastTriggerTime;
                    int currGapCount = (int)Math.Round(currGapInSecs * inputSampleRate);
                    pwrConfig2.HoldoffCount = currGapCount;
                    pwrConfig2.GapCount = 0;
                    double currGapInSecs2 = (double)currGapCount / inputSampleRate;
                    pwrResult2.ActualDelay = lastTriggerTime + currGapInSecs2;
                    lastTriggerTime = pwrResult2.ActualDelay;
                    // The finished group's totals are stored on its first accumulation, and
                    // counting restarts from this accumulation.
                    acqConfig.PowerAccumulations[prevCombinedIndex].CombinedInSampleCount = 
                        combinedInSampleCount;
                    combinedInSampleCount = nextPwrAccSamples;
                    acqConfig.PowerAccumulations[prevCombinedIndex].CombinedOutSampleCount =
                        combinedOutSampleCount;
                    combinedOutSampleCount = pwrConfig2.OutSampleCount;
                    prevCombinedIndex = i + 1;
                }
            }
            // The last open group is closed here, after the loop.
            acqConfig.PowerAccumulations[prevCombinedIndex].CombinedInSampleCount = 
                combinedInSampleCount;
            acqConfig.PowerAccumulations[prevCombinedIndex].CombinedOutSampleCount =
                combinedOutSampleCount;
        }

        /// <summary>
        /// Sets the power channel's sample rate and loads channel filter 0 from the accumulation,
        /// using the same delay rule as channel B: Custom uses its own delay, other shapes half the
        /// tap count.
        /// </summary>
        protected override void SetupPowerChannel(ReceiverChannel powerChannel, SacqListSeqPowerAccConfig power)
        {
            powerChannel.SampleRate = power.SampleRate;
            double channelFilterDelay =
                (power.ChannelFilterShape == ChannelFilterShapeEnum.Custom) ?
                power.ChannelFilterDelay : (double)(power.ChannelFilterTapCount / 2);
            this.m_ReceiverApi.ChannelFilters(0).SetChannelSettings(
                power.ChannelFilterAlpha,
                power.ChannelFilterBandwidth,
                power.ChannelFilterShape,
                power.ChannelFilterTapCount,
                Filter.FilterModes.FIR,
                channelFilterDelay,
                power.ChannelFilterTaps);
            this.m_ReceiverApi.ApplyChannelFilter(0);
        }

        /// <summary>
        /// Sets up the power groups after the first, in order. A combined accumulation needs no
        /// hardware change: its minimum recovery is 0 and its delay is checked against the previous
        /// end. Each uncombined one waits for Count2, sets the holdoff from SetPowerTimes, reloads
        /// the filter, turns scaling off on both channels, loads its sample-select registers and
        /// restarts, then waits for CaptureEndF.
        /// </summary>
        protected void SetupPowerAcc(Receiver receiver, SacqListSeqAcqConfig acquisition, SacqListSeqAcqResult acqResult, int acqIndex)
        {
            ReceiverChannel powerChannel = receiver.Channels[0];
            for (int powerGroup = 1; powerGroup < acquisition.NumPowerAccumulations; ++powerGroup)
            {
                SacqListSeqPowerAccConfig power = acquisition.PowerAccumulations[powerGroup];
                SacqListSeqPowerAccConfig prevPower = acquisition.PowerAccumulations[powerGroup - 1];
                if (power.Combine)
                {
                    acqResult.PwrAccResults[powerGroup - 1].MinRecovery = 0.0;
                    double combinedPrevEndTime = prevPower.PwrAccDelay + prevPower.PwrAccTime;
                    CheckPowerAccDelay(power.PwrAccDelay, combinedPrevEndTime, acqIndex, powerGroup);
                    continue;
                }
                receiver.WaitForEvent(ReceiverEvents.Count2);
                powerChannel.TriggerDelay = 0;
                powerChannel.TriggerHoldoff = (uint)power.HoldoffCount;
                receiver.Apply();
                SetupPowerChannel(powerChannel, power);
                receiver.Channels[1].ScalingFactorOn = false;
                powerChannel.ScalingFactorOn = false;
                receiver.Apply();
                // Minimum recovery is twice the transit delay plus 6 samples, truncated, at the
                // power sample rate; e.g. a transit delay of 100 gives 212 samples, which is 212
                // µs at 1 MHz.
                int numFeldsparTaps = (int)(6.0 + Receiver.EstimateTransitDelay(receiver, 0, 0));
                double minRecovery = (double)(2 * numFeldsparTaps) / (double)power.SampleRate;
                acqResult.PwrAccResults[powerGroup - 1].MinRecovery = minRecovery;

                // Pretend we have the minimal gap time.
                double prevEndTime = prevPower.PwrAccDelay + prevPower.PwrAccTime + 
                    minRecovery;
                CheckPowerAccDelay(power.PwrAccDelay, prevEndTime, acqIndex, powerGroup);
                SetPowerMeasRegisters(receiver, acquisition, powerGroup);
                receiver.Start();
                receiver.WaitForEvent(ReceiverEvents.CaptureEndF);
            }
        }
        /// <summary>
        /// Does no setup; m_sampleSelect stays null until SetupReceiver runs.
        /// </summary>
        public T2ReceiverExt()
        {

        }
    }
}
