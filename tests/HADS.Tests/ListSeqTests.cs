/*
 * Builds list-sequencer requests with small helpers and runs them through the T2 generator in the
 * order these tests use: SupportedAcquisition, EarlyConfigure, LateConfigure, SetupTrigger,
 * ArmTrigger, then VerifyTrigger or AutoRetrieval, and PostAcquire and DoneWithHw at the end. Step
 * and List make the request with stub callbacks. Generator stores one flatness set per step before
 * fetching the generator, and Latch reads a latch value by its name plus the _0 suffix. The weight
 * tests need no rig: they call GenerateChannelFilterWeights directly and read each bin back
 * through Weights. Every rig a test starts is shut down in a finally block.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.DSPSignal;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The list-sequencer (fast power) generator on the T2 receiver, from the request through
    /// the receiver set-up and trigger to the power of each step; the list trigger's mapping of the
    /// external sources onto the receiver's trigger inputs; and the channel-filter weights the list
    /// sequencer sums its FFT bins with.
    /// </summary>
    public class ListSeqTests
    {
        [Fact]
        public void BoxCarWeightsTheEdgeBinsByTheirShareOfTheChannel()
        {
            // The channel is 2 Hz wide and offset 0.3 Hz, so its edges are at -0.7 and 1.3 Hz.
            // With 1 Hz bins, bin -1 spans -1.5 to -0.5 and bin 1 spans 0.5 to 1.5. An average
            // therefore weights bin -1 by its 0.2 Hz overlap, bin 0 fully and bin 1 by 0.8.
            PowerChannelFilterWeights w = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(2.0, 0.3, PowerRequestFunction.Average, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 100.0, 3.0);
            Assert.Equal(3, w.NumBins);
            // Bin frequencies sit 1 Hz apart around the 100 passed in, one for each bin from -1 to
            // 1.
            Assert.Equal(new[] { 99.0, 100.0, 101.0 }, w.BinFrequencies);
            Assert.Equal(new[] { 7.0, 0.2, 0.0, 1.0, 1.0, 0.8 }, Weights(w, 3));      // bin -1 wraps to 7
            // The 3.0 argument comes back as a squared compensation of 10^(3.0/10).
            Assert.Equal(Math.Pow(10, 0.3), w.GetCompensationSquared(1), 12);

            // Both edges in one bin: the overlap of the two partial weights.
            PowerChannelFilterWeights narrow = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(0.4, 0.1, PowerRequestFunction.MaximumAverage, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 0.0, 0.0);
            // Edges at -0.1 and 0.3 Hz both lie in bin 0, whose weight is the 0.4 Hz the channel
            // covers.
            Assert.Equal(1, narrow.NumBins);
            Assert.Equal(0.4, Weights(narrow, 1)[1], 12);

            // A peak counts its edge bins fully; a channel past the FFT edge is refused.
            PowerChannelFilterWeights peak = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(2.0, 0.3, PowerRequestFunction.MaximumPeak, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 0.0, 0.0);
            // For a peak the same edge bins -1 and 1 get weight 1, not their overlap.
            Assert.Equal(new[] { 7.0, 1.0, 0.0, 1.0, 1.0, 1.0 }, Weights(peak, 3));
            // Offset 3.5 puts the channel at 2.5 to 4.5 Hz, beyond the highest bin an 8-point FFT
            // holds.
            Assert.Throws<ArgumentOutOfRangeException>(() => PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(2.0, 3.5, PowerRequestFunction.Average, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 0.0, 0.0));
        }

        [Fact]
        public void RootRaisedCosineWeightsAreTheRaisedCosineAndFlatnessScalesEachBin()
        {
            // Bandwidth 4 with alpha 0.5 reaches (1 + 0.5) * 4 / 2 = 3 Hz each side, which is why
            // bins -3 to 3 are listed.
            PowerChannelFilterWeights w = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(4.0, 0.0, PowerRequestFunction.Average, PowerChannelFilterType.RootRaisedCosine, 0.5), 8, 1.0, 0.0, 0.0);
            Assert.Equal(7, w.NumBins);                                     // bins -3..3 within (1+alpha)*bw
            double[] weights = Weights(w, 7);
            // Entries pair each bin's FFT index with its weight: slot 1 is bin -3's weight, slot 3
            // is bin -2's and slot 7 is bin 0's.
            Assert.Equal(5.0, weights[0]);                                  // bin -3 wraps to 5
            Assert.Equal(0.0, weights[1], 12);                              // at the upper breakpoint
            Assert.Equal(0.5, weights[3], 12);                              // 2 Hz off: cos^2(pi/4)
            Assert.Equal(1.0, weights[7], 12);                              // flat part

            // The segment skips the leading 9.0, so 10.0 becomes compensation 3. Values act as dB:
            // 10 gives a squared compensation of 10, and 0 gives 1.
            w.SetFlatnessCompensations(new ArraySegment<double>(new[] { 9.0, 0, 0, 0, 10.0, 0, 0, 0 }, 1, 7));
            Assert.Equal(10.0, w.GetCompensationSquared(3), 12);
            Assert.Equal(1.0, w.GetCompensationSquared(0), 12);
        }

        /// <summary>
        /// Sets only bandwidth, offset, function, filter type and alpha; every other field keeps
        /// the config's default.
        /// </summary>
        private static SacqPowerChannelConfig Channel(double bw, double offset, PowerRequestFunction function,
            PowerChannelFilterType type, double alpha)
        {
            SacqPowerChannelConfig c = new SacqPowerChannelConfig();
            c.Bandwidth_Hz = bw;
            c.OffsetFreq_Hz = offset;
            c.Function = function;
            c.FilterType = type;
            c.FilterAlpha = alpha;
            return c;
        }

        /// <summary>(fftIndex, weight² to 12 places) of each bin, flattened.</summary>
        private static double[] Weights(PowerChannelFilterWeights w, int count)
        {
            // Two slots per bin: even slots hold the FFT index as a double, odd slots the weight.
            double[] r = new double[count * 2];
            for (int i = 0; i < count; i++)
            {
                int fftIndex;
                double weight;
                // Rounding the weight to 12 places lets the whole array compare exactly against
                // decimal literals.
                w.GetWeightSquared(i, out fftIndex, out weight);
                r[2 * i] = fftIndex;
                r[2 * i + 1] = Math.Round(weight, 12);
            }
            return r;
        }

        /// <summary>
        /// The generator of the model, whose T2 receiver made its API at Init and whose paths the
        /// T2 DIF capabilities manager published at Init; the flatness set of each step is stored
        /// as the host stores it.
        /// </summary>
        private static SacqT2ExtListSeqGenerator Generator(HardwareManager hwMgr, int steps)
        {
            // One set is stored per step index, 0 to steps - 1, before the generator is fetched.
            // Callers pass the number of steps in the list they build, or 0 when no list is run.
            FeldsparFlatnessSetCompensator flatness = (FeldsparFlatnessSetCompensator)hwMgr.GetHardware("FeldsparT2FlatnessSetCompensator");
            for (int i = 0; i < steps; i++)
                flatness.StoreSet(i);
            return (SacqT2ExtListSeqGenerator)hwMgr.GetHardware("SacqListSeqGenerator");
        }

        /// <summary>One step: 100 I/Q points at the IF bandwidth, one power accumulation 100 us after the trigger.</summary>
        private static SacqListSeqAcqConfig Step(double ifbw, double powerIfbw)
        {
            SacqListSeqAcqConfig step = new SacqListSeqAcqConfig();
            step.AcquisitionPoints = 100;
            step.IFBW = ifbw;
            step.AcquisitionTime = 1e-3;
            step.AcquisitionRecovery = 1e-3;
            SacqListSeqPowerAccConfig power = new SacqListSeqPowerAccConfig();
            power.IFBW = powerIfbw;
            power.PwrAccDelay = 1e-4;
            power.PwrAccTime = 1e-4;
            step.PowerAccumulations = new[] { power };
            // The count is set apart from the array and kept equal to its length.
            step.NumPowerAccumulations = 1;
            return step;
        }

        private static SacqListSeqConfig List(params SacqListSeqAcqConfig[] steps)
        {
            SacqListSeqConfig list = new SacqListSeqConfig();
            list.IFType = IFTypes.DIF10Wide;
            list.Acquisitions = steps;
            // The count follows the array length here; one test raises it above the steps given.
            list.NumAcquisitions = steps.Length;
            // The stub data-available callback returns one more than the count it is passed.
            list.DataAvailableMethod = new DataAvailableDelegate((completed, available, result) => available + 1);
            // The completion and prepared stubs do nothing; the test that checks callback order
            // replaces all three.
            list.AcquisitionCompleteMethod = new AcquisitionCompleteDelegate((step, result) => { });
            list.SequencePreparedMethod = (sender, e) => { };
            return list;
        }

        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            // Latch names in the rig carry a _0 suffix, which this helper appends.
            return hwMgr.GetLatch(name + "_0").Value;
        }

        [Fact]
        public void StartModelListGoesThroughLateConfigureWithTheFlatnessSetOfEachStep()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                // The T2 capabilities manager publishes the DIF10/DIF25 paths the generator registered.
                SacqT2ExtListSeqGenerator gen = Generator(hwMgr, 2);
                Receiver api = ((T2Receiver)hwMgr.GetHardware("T2Receiver")).ReceiverApi.ReceiverApi;
                // Two identical steps with a 1 MHz acquisition bandwidth and a 2.5 MHz
                // power-accumulation bandwidth.
                SacqListSeqConfig list = List(Step(1e6, 2.5e6), Step(1e6, 2.5e6));
                SacqListSeqResult result = new SacqListSeqResult();
                result.Signal = new BucketSignal(2, null);
                AbortHandler abort = new AbortHandler();

                Assert.True(gen.SupportedAcquisition(list));
                // EarlyConfigure takes the list and the result it will fill; LateConfigure then
                // works on the hardware under the abort handler.
                Assert.True(gen.EarlyConfigure(list, result));
                Assert.True(gen.LateConfigure(abort));
                // After LateConfigure the receiver's current-step register holds 2, the number of
                // steps in the list.
                Assert.Equal(2, api.ReadUserRegister((int)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_STEP));
                Assert.True(gen.DoneWithHw());
                // The error builder must have collected no report across the whole sequence.
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ListRunsOnTheReceiverAndGivesThePowerOfEachStepResumingAfterTheStepsAlreadyRead()
        {
            HardwareManager hwMgr = Rig.Start("listseq");
            try
            {
                SacqT2ExtListSeqGenerator gen = Generator(hwMgr, 2);
                Receiver api = ((T2Receiver)hwMgr.GetHardware("T2Receiver")).ReceiverApi.ReceiverApi;
                SacqListSeqConfig list = List(Step(1e6, 2.5e6), Step(1e6, 2.5e6));
                List<string> calls = new List<string>();
                // Each callback records its call so the order of notifications can be checked
                // after the trigger steps.
                list.DataAvailableMethod = new DataAvailableDelegate((completed, available, r) => { calls.Add("available " + completed + " " + available); return available + 1; });
                list.AcquisitionCompleteMethod = new AcquisitionCompleteDelegate((step, r) => calls.Add("complete " + step));
                list.SequencePreparedMethod = (sender, e) => calls.Add("prepared");
                SacqListSeqResult result = new SacqListSeqResult();
                result.Signal = new BucketSignal(2, null);
                // Both buckets start as NaN so each assert can tell which steps have been written.
                result.Signal.DefaultData[0] = result.Signal.DefaultData[1] = double.NaN;
                AbortHandler abort = new AbortHandler();

                Assert.True(gen.SupportedAcquisition(list));
                Assert.True(gen.EarlyConfigure(list, result));
                Assert.True(gen.LateConfigure(abort));
                // DIF data from the preprocessing block of the low-band path; the receiver ran the
                // whole list (steps done, loop done) as it was set up.
                Assert.Equal(new ulong[] { 1, 0, 0 }, new[] { Latch(hwMgr, "ListSeqCaptureMemorySelect"), Latch(hwMgr, "ListSeqDifSourceSelect"), Latch(hwMgr, "ListSeqAdcSelect") });
                // As in the model test, the step register ends at 2 for two steps.
                Assert.Equal(2, api.ReadUserRegister((int)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_STEP));
                Assert.Equal(30, api.ReadUserRegister((int)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_DONE));

                // Trigger set-up, arming and verification each must report sacqReturnOK before any
                // data is checked.
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.VerifyTrigger(abort));
                // The first step is filled and handed out; the client's notification after the
                // last step completed ends the retrieval loop.
                Assert.Equal(new[] { "prepared", "complete 0", "available 1 0" }, calls);
                SacqListSeqAcqResult first = result.Acquisitions[0];
                Assert.Equal(1e6, first.ActualIFBW);                                // from the Gaussian table
                Assert.Equal(1.0 / 1.25e6, first.ActualSamplePeriod, 15);            // 1.25 x IFBW
                // No signal reaches the simulated ADC: the mean power is 0, -inf dB.
                Assert.Equal(double.NegativeInfinity, result.Signal.DefaultData[0]);
                // VerifyTrigger filled only the first bucket; the second stays NaN until
                // AutoRetrieval.
                Assert.True(double.IsNaN(result.Signal.DefaultData[1]));

                // Retrieval resumes after the step already read: step 0 is not read again.
                result.Signal.DefaultData[0] = double.NaN;
                Assert.True(gen.AutoRetrieval(abort));
                Assert.True(double.IsNaN(result.Signal.DefaultData[0]));
                Assert.Equal(double.NegativeInfinity, result.Signal.DefaultData[1]);
                SacqListSeqPwrAccResult power = result.Acquisitions[1].PwrAccResults[0];
                Assert.Equal(3e6, power.ActualIFBW);                                 // 2.5 MHz -> next table entry
                // The sample period is 1 / (1.25 × 3 MHz) = 1 / 3.75 MHz, the same 1.25 ratio as
                // the first step.
                Assert.Equal(1.0 / 3.75e6, power.ActualSamplePeriod, 15);
                Assert.Equal(IFTypes.DIF10Wide, result.ActualIFType);
                Assert.False(result.ADCOverRange);
                // Both steps ask for the same bandwidths, and the test expects the same gain
                // compensation for each.
                Assert.Equal(first.ActualGainCompensation, result.Acquisitions[1].ActualGainCompensation);

                Assert.True(gen.PostAcquire());
                Assert.True(gen.DoneWithHw());
                // After PostAcquire and DoneWithHw the receiver API is no longer running.
                Assert.False(api.Running);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ListCountingMoreStepsThanItGivesRetrievesTheStepsGiven()
        {
            HardwareManager hwMgr = Rig.Start("listseq");
            try
            {
                SacqT2ExtListSeqGenerator gen = Generator(hwMgr, 2);
                SacqListSeqConfig list = List(Step(1e6, 2.5e6), Step(1e6, 2.5e6));
                // Three steps are counted but only two are given; retrieval must still end with
                // two results.
                list.NumAcquisitions = 3;
                SacqListSeqResult result = new SacqListSeqResult();
                result.Signal = new BucketSignal(2, null);
                AbortHandler abort = new AbortHandler();

                Assert.True(gen.EarlyConfigure(list, result));
                Assert.True(gen.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));
                // No VerifyTrigger call here, so AutoRetrieval alone reads the steps and fills the
                // second bucket.
                Assert.True(gen.AutoRetrieval(abort));
                Assert.Equal(2, result.Acquisitions.Length);
                Assert.Equal(double.NegativeInfinity, result.Signal.DefaultData[1]);
                Assert.True(gen.DoneWithHw());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RequestRulesPickTheIfPathAndTheBandwidths()
        {
            // The B25 option lets the generator move a list to the DIF25 path, as asserted below.
            HardwareManager hwMgr = Rig.Start("listseq", "B25");
            try
            {
                // No flatness sets are stored, because these checks only preview requests.
                SacqT2ExtListSeqGenerator gen = Generator(hwMgr, 0);

                Assert.True(gen.SupportedAcquisition(List(Step(1e6, 1e6))));
                SacqListSeqConfig broadband = List(Step(1e6, 1e6));
                broadband.IFType = IFTypes.BROADBAND;
                // A broadband list and a config that is not a list request are both refused.
                Assert.False(gen.SupportedAcquisition(broadband));
                Assert.False(gen.SupportedAcquisition(new SacqBaseConfig()));

                // With B25 a step or power accumulation wider than 10 MHz moves DIF10Wide to DIF25;
                // 9 MHz is past the table and snaps to 10 MHz, 20 MHz to the path's maximum.
                SacqListSeqResult result = new SacqListSeqResult();
                Assert.True(gen.PreviewSetupData(List(Step(9e6, 1e6), Step(1e6, 20e6)), result));
                Assert.Equal(IFTypes.DIF25, result.ActualIFType);
                Assert.Equal(10e6, result.Acquisitions[0].ActualIFBW);
                Assert.Equal(25e6, result.Acquisitions[1].PwrAccResults[0].ActualIFBW);
                // 31.25 MHz is 1.25 × the 25 MHz bandwidth.
                Assert.Equal(1.0 / 31.25e6, result.Acquisitions[1].PwrAccResults[0].ActualSamplePeriod, 15);

                // Narrow steps stay on DIF10Wide; an arbitrary rate passes the bandwidth on, up to
                // the path's maximum (with B25 the generator registers DIF10Wide on the 25 MHz
                // path); without a bandwidth, the sample time gives it (rate / 1.25).
                SacqListSeqConfig narrow = List(Step(1e6, 1e6));
                // The same result object is reused, and this preview overwrites its IF type.
                Assert.True(gen.PreviewSetupData(narrow, result));
                Assert.Equal(IFTypes.DIF10Wide, result.ActualIFType);
                Assert.Equal(3.3e6, gen.PreviewIfBandwidth(3.3e6, 0, IfBwTypeSELECT.ifbwGAUSSIAN, false, IFTypes.DIF10Wide, true));
                // 40 MHz is above the 25 MHz the path allows and is held there.
                Assert.Equal(25e6, gen.PreviewIfBandwidth(40e6, 0, IfBwTypeSELECT.ifbwGAUSSIAN, false, IFTypes.DIF10Wide, true));
                // A 0.2 µs sample time is a 5 MHz rate, and 5 MHz / 1.25 gives the 4 MHz expected
                // to six places.
                Assert.Equal(4e6, gen.PreviewIfBandwidth(0, 2e-7, IfBwTypeSELECT.ifbwGAUSSIAN, false, IFTypes.DIF10Wide, false), 6);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void VerifyTriggerFailsOnAStepCountPastTheListAndStopsOnAbort()
        {
            HardwareManager hwMgr = Rig.Start("listseq");
            try
            {
                SacqT2ExtListSeqGenerator gen = Generator(hwMgr, 2);
                Receiver api = ((T2Receiver)hwMgr.GetHardware("T2Receiver")).ReceiverApi.ReceiverApi;
                SacqListSeqResult result = new SacqListSeqResult();
                result.Signal = new BucketSignal(2, null);
                AbortHandler abort = new AbortHandler();
                // Both steps here use 1 MHz for acquisition and for power accumulation.
                Assert.True(gen.EarlyConfigure(List(Step(1e6, 1e6), Step(1e6, 1e6)), result));
                Assert.True(gen.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, gen.ArmTrigger(abort));

                // A current step of 3 is past the two-step list, so verification fails.
                api.WriteUserRegister((int)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_STEP, 3);
                Assert.Equal(SacqReturnCODE.sacqReturnFAILURE, gen.VerifyTrigger(abort));

                api.WriteUserRegister((int)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_STEP, 2);
                bool aborted = false;
                // getAbortEvent hands out the abort event. Setting it makes VerifyTrigger return
                // ABORTED even though 2 is a valid step count.
                abort.getAbortEvent(ref aborted).Set();
                Assert.Equal(SacqReturnCODE.sacqReturnABORTED, gen.VerifyTrigger(abort));
                Assert.True(gen.DoneWithHw());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ListTriggerMapsUpToThreeExternalSourcesOntoTheReceiverTriggerInputs()
        {
            HardwareManager hwMgr = Rig.Start("listseq");
            try
            {
                Generator(hwMgr, 0);
                ListSeqTrigger trigger = (ListSeqTrigger)hwMgr.GetHardware("ListSeqTrigger");
                // Each receiver trigger select latch starts at 9, so the values read later must
                // have been written by the route set-up.
                foreach (string latch in new[] { "RxTrig1Sel_0", "RxTrig2Sel_0", "RxTrig3Sel_0" })
                    hwMgr.GetLatch(latch).Set(9);

                // Front panel first, RF burst second, front panel again (same line), rear panel
                // third; the internal trigger stays on the receiver.
                SacqListSeqConfig list = List(Step(1e6, 1e6), Step(1e6, 1e6), Step(1e6, 1e6), Step(1e6, 1e6), Step(1e6, 1e6));
                TriggerSource[] sources = { TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2, TriggerSource.TRIG_SOURCE_GATE_RF_BURST,
                    TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2, TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3, TriggerSource.TRIG_SOURCE_INTERNAL };
                for (int i = 0; i < sources.Length; i++)
                    list.Acquisitions[i].TriggerConfig.TriggerType = sources[i];
                // Distinct external sources take inputs in the order first seen, and a repeated
                // source keeps the input it already has.
                trigger.SetupRxExtTrigRoute(list);
                Assert.Equal(new ulong[] { 0, 1, 2 }, new[] { Latch(hwMgr, "RxTrig1Sel"), Latch(hwMgr, "RxTrig2Sel"), Latch(hwMgr, "RxTrig3Sel") });
                // Step 2 repeats step 0's source and is still routed to a receiver trigger, while
                // the internal step stays on the receiver.
                Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig, list.Acquisitions[2].TriggerConfig.TriggerControlRoute);
                Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver, list.Acquisitions[4].TriggerConfig.TriggerControlRoute);

                // Each source then takes the receiver line of its route.
                AbortHandler abort = new AbortHandler();
                ReceiverExternalTrigger[] lines = new ReceiverExternalTrigger[4];
                // Only the first four steps, all external, are set up; step 4 is internal and left
                // out.
                for (int i = 0; i < 4; i++)
                {
                    // Each call writes the chosen receiver line into the step's trigger config,
                    // which is read back on the next line.
                    trigger.SetupReceiverTrigger(list.Acquisitions[i].TriggerConfig, 1, abort);
                    lines[i] = list.Acquisitions[i].TriggerConfig.RxExtTrigSelect;
                }
                Assert.Equal(new[] { ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_1, ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_2,
                    ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_1, ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_3 }, lines);

                // A fourth distinct source finds no free input.
                list.Acquisitions[4].TriggerConfig.TriggerType = TriggerSource.TRIG_SOURCE_GATED_SGTrig;
                // With the internal step turned into a fourth distinct external source, the route
                // set-up throws.
                Exception e = Assert.Throws<Exception>(() => trigger.SetupRxExtTrigRoute(list));
                Assert.Contains("more than 3", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
