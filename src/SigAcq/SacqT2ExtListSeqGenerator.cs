/*
 * Runs a list-sequence acquisition on the T2 receiver extension, reading power-accumulation data
 * back from the receiver and turning it into dB readings. ArmTrigger starts the control stream,
 * raises the sequence-prepared delegate, arms the trigger, and then resets m_nextResultAcqIndex
 * and the overall over-range flag. FillAcqResult can fill results one acquisition at a time,
 * moving m_nextResultAcqIndex forward. AutoRetrieval then fills every remaining acquisition from
 * that index, reads their power data in one batch through GetPowerAccResult, and polls user
 * register 1 until it reads 0x1E. SetupReceiver rewrites sample rates and IF bandwidths in the
 * passed config before handing it to the extension, and DoneWithHw puts the receiver back and
 * shuts the trigger down.
 */
using System;
using System.Threading;
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class SacqT2ExtListSeqGenerator: SacqT2ListSeqGenerator
    {
        /// <summary>
        /// Refers to the same "T2Receiver" hardware object as the base receiver, taken through an
        /// as-cast in Bind, so it is null when that object is not a T2ReceiverExt; SetupReceiver
        /// calls through it.
        /// </summary>
        protected T2ReceiverExt m_T2ReceiverExt;
        /// <summary>
        /// Index of the first acquisition whose results are not filled yet. ArmTrigger sets it to
        /// zero, FillAcqResult sets it to acqIndex + 1, and AutoRetrieval starts from it so no
        /// acquisition's power data is read twice.
        /// </summary>
        protected int m_nextResultAcqIndex;

        #region Overried Methods

        /// <summary>
        /// Returns true, in line with FillAcqResult, which can deliver one acquisition's power
        /// results at a time before AutoRetrieval collects the rest.
        /// </summary>
        public override bool IsIncrementalPowerUpdatesSupported
        {
            get { return true; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_T2ReceiverExt = hwMgr.GetHardware("T2Receiver") as T2ReceiverExt;
        }

        /// <summary>
        /// Each abort check returns sacqReturnABORTED before the next step runs, and a failed
        /// trigger arm returns sacqReturnFAILURE, so the resets at the end happen only after every
        /// step has succeeded.
        /// </summary>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            m_ControlStreamDma.WaitForCompletion = false;
            // start control stream
            m_T2Receiver.StartControlStream(abortHandler, m_ControlStreamDma);
            if (abortHandler.abortRequested())
            {
                return SacqReturnCODE.sacqReturnABORTED;
            }
            // handle sequence prepared event
            m_SequencePreparedDelegate(null, null);
            if (abortHandler.abortRequested())
            {
                return SacqReturnCODE.sacqReturnABORTED;
            }

            if (!m_ListSeqTrigger.ArmTrigger(m_Config.TriggerConfig, 1, abortHandler))
            {
                return SacqReturnCODE.sacqReturnFAILURE;
            }

            m_nextResultAcqIndex = 0;
            // GetPowerAccResult only ORs over-range bits into this flag, so it must be cleared
            // here or a set flag would remain across sequences that reuse the same result.
            m_Result.ADCOverRange = false;

            return SacqReturnCODE.sacqReturnOK;
        }

        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            // Preset all acquisition results
            m_Result.ActualIFType = ComputeIFType(m_Config);
            // Clamping to the array length keeps a count larger than the configured array from
            // indexing past it; for example, NumAcquisitions 5 with 3 entries gives 3.
            int numAcquisitions = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
            // Starts at m_nextResultAcqIndex so acquisitions already filled by FillAcqResult keep
            // their results.
            for (int iAcq = m_nextResultAcqIndex; iAcq < numAcquisitions; ++iAcq)
            {
                m_Result.Acquisitions[iAcq].PreviewOnly = false;
                m_Result.Acquisitions[iAcq].AcquiredPoints = m_Config.Acquisitions[iAcq].AcquisitionPoints;
                // IFBW is previewed from the requested sample period, while the reported sample
                // period comes from ComputeSampleRate for the actual IF type.
                m_Result.Acquisitions[iAcq].ActualIFBW = PreviewIfBandwidth(m_Config.Acquisitions[iAcq].IFBW, 1.0 / m_Config.Acquisitions[iAcq].SampleRate, m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
                double realSampleRate = ComputeSampleRate(m_Config.Acquisitions[iAcq].IFBW, m_Config.Acquisitions[iAcq].SampleRate, m_Result.ActualIFType);
                m_Result.Acquisitions[iAcq].ActualSamplePeriod = 1.0 / realSampleRate;
                m_Result.Acquisitions[iAcq].ActualGainCompensation = m_RxGainCompensation[iAcq];

                for (int iPwr = 0; iPwr < m_Config.Acquisitions[iAcq].NumPowerAccumulations; ++iPwr)
                {
                    m_Result.Acquisitions[iAcq].PwrAccResults[iPwr].ActualIFBW = PreviewIfBandwidth(m_Config.Acquisitions[iAcq].PowerAccumulations[iPwr].IFBW, 1.0 / m_Config.Acquisitions[iAcq].PowerAccumulations[iPwr].SampleRate, m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
                    double powerRealSampleRate = ComputeSampleRate(m_Config.Acquisitions[iAcq].PowerAccumulations[iPwr].IFBW, m_Config.Acquisitions[iAcq].PowerAccumulations[iPwr].SampleRate, m_Result.ActualIFType);
                    m_Result.Acquisitions[iAcq].PwrAccResults[iPwr].ActualSamplePeriod = 1.0 / powerRealSampleRate;
                }
            }

            // get power accumulation part first
            if (!GetPowerAccResult(m_nextResultAcqIndex, numAcquisitions - 1, abortHandler))
            {
                // An abort during the batch read returns false before the completion wait. When
                // every acquisition was already filled, the index range is empty, the sample total
                // is zero, and GetPowerAccResult returns true without reading.
                return false;
            }

            // Polls user register 1 until it reads 0x1E, the same value DoneWithHw tests. Between
            // reads it blocks on the RegistersWritten event or the abort event with no timeout,
            // and the loop also ends once an abort is requested.
            while (!abortHandler.abortRequested() && m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister(1) != 0x1E)
            {
                // handle done signal via Receiver Event
                bool eventDone = false;
                // Any exception from the wait is ignored so the loop just reads the register
                // again; the finally pairs every getAbortEvent call with a release.
                try
                {
                    m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(
                        ReceiverEvents.RegistersWritten,    // just random pick event
                        Timeout.Infinite,                   // block without aborting
                        abortHandler.getAbortEvent(ref eventDone));
                }
                catch (Exception)
                {
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return true;
        }

        /// <summary>
        /// Always returns true, and each part is skipped when its hardware object is null. The
        /// receiver reset runs inside a DriverPortContext created without an abort handler.
        /// </summary>
        public override bool DoneWithHw()
        {
            bool result = true;
            if (m_T2Receiver != null)
            {
                using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, null /*abortHandler*/, m_ControlStreamDma, DriverPortContext.OverlapType.writeOverlap))
                {
                    m_T2Receiver.ReceiverApi.DevicePort.PostAcqCleanup();

                    m_T2Receiver.Stop();

                    Receiver.FeldsparTapCount = 1024;
                    m_T2Receiver.ReceiverApi.ReceiverApi.Channels[0].FifoMode = false;

                    RxFpga fpga = m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga;
                    fpga.Meas0.Sum = 0;
                    fpga.Meas0.SampleSelectEnable = 0;
                    fpga.FastCap.Mode = 0;
                    // If register 1 has not yet reached 0x1E, the value AutoRetrieval waits for,
                    // Apply(true) is called and any exception it throws is ignored, so the trigger
                    // shutdown and flatness flush below still run.
                    if (m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister(1) != 0x1E)
                    {
                        // still waiting for control capture is done
                        try
                        {
                            m_T2Receiver.ReceiverApi.ReceiverApi.Apply(true);
                        }
                        catch (Exception)
                        {
                        }
                     }
                }
            }

            if (m_ListSeqTrigger != null)
            {
                m_ListSeqTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            if (m_FlatnessSetCompensator != null)
            {
                m_FlatnessSetCompensator.Flush();
            }

            return result;
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Fills one acquisition's result and reads only that acquisition's power data. The
        /// short-circuit skips GetPowerAccResult when there are no power accumulations, yet
        /// m_nextResultAcqIndex still moves to acqIndex + 1, so a later AutoRetrieval begins after
        /// this acquisition.
        /// </summary>
        protected override SacqReturnCODE FillAcqResult(int acqIndex, AbortHandler abortHandler)
        {
            SacqListSeqAcqResult result = m_Result.Acquisitions[acqIndex];
            SacqListSeqAcqConfig config = m_Config.Acquisitions[acqIndex];
            m_Result.ActualIFType = ComputeIFType(m_Config);

            result.PreviewOnly = false;
            result.AcquiredPoints = config.AcquisitionPoints;
            result.ActualIFBW = PreviewIfBandwidth(config.IFBW, 1.0 / config.SampleRate, m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
            result.ActualSamplePeriod = 1.0 / ComputeSampleRate(config.IFBW, config.SampleRate, m_Result.ActualIFType);
            result.ActualGainCompensation = m_RxGainCompensation[acqIndex];

            // get power accumulation part first
            if (config.NumPowerAccumulations > 0 && !GetPowerAccResult(acqIndex, acqIndex, abortHandler))
            {
                // GetPowerAccResult returns false only on AbortException, hence the aborted code.
                return SacqReturnCODE.sacqReturnABORTED;
            }
            m_nextResultAcqIndex = acqIndex + 1;
        

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Reads raw power data for acquisitions startAcqIndex through endAcqIndex, inclusive, in
        /// one GetRawData call, then turns each power accumulation into a dB reading in
        /// Signal.DefaultData and sets its over-range flags. Returns false only on AbortException;
        /// any other exception propagates after the abort event is released.
        /// </summary>
        protected bool GetPowerAccResult(int startAcqIndex, int endAcqIndex, AbortHandler abortHandler)
        {
            int totalSampleCount = 0;
            SacqListSeqAcqConfig acqConfig;
            for (int i = startAcqIndex; i <= endAcqIndex; ++i)
            {
                acqConfig = m_Config.Acquisitions[i];
                for (int j = 0; j < acqConfig.NumPowerAccumulations; ++j)
                {
                    totalSampleCount += acqConfig.PowerAccumulations[j].OutSampleCount;
                }
            }
            // A range with no output samples, including an empty range where start exceeds end,
            // returns before any hardware access.
            if (totalSampleCount == 0)
            {
                return true;        // nothing to get
            }

            // Two ints per output sample: the low and high 32-bit words of one 64-bit accumulation
            // value.
            m_rawPowerData = new int[totalSampleCount * 2];
            try
            {
                bool dummyEvent = false;
                using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, abortHandler))
                {
                    m_T2Receiver.ReceiverApi.ReceiverApi.GetRawData(0, new ArraySegment<int>(m_rawPowerData), Timeout.Infinite, abortHandler.getAbortEvent(ref dummyEvent));
                }
            }
            catch (AbortException)
            {
                // aborted
                return false;
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }

            int rawOffset = 0;
            int accumOffset = 0;
            // DefaultData holds one reading per power accumulation across all acquisitions in
            // order, so the offset counts the accumulations of earlier acquisitions; with 2 in
            // acquisition 0 and 3 in acquisition 1, a start index of 2 begins writing at 5.
            for (int i = 0; i < startAcqIndex; ++i)
            {
                accumOffset += m_Config.Acquisitions[i].NumPowerAccumulations;
            }
            // The return signal is usually SIGNED (two complement), but FELDSPAR slave acq 
            // uses positiv only raw data !!!!
            double doublePerCount = 65536 * ReceiverChannel.GetDataScaleFactor(ReceiverChannel.DataTypes.Accumulation);
            for (int i = startAcqIndex; i <= endAcqIndex; ++i)
            {
                acqConfig = m_Config.Acquisitions[i];
                for (int j = 0; j < acqConfig.NumPowerAccumulations; ++j)
                {
                    SacqListSeqPowerAccConfig powerConfig = acqConfig.PowerAccumulations[j];

                    double accumResult = 0;
                    bool overRange = false;
                    for (int k = 0; k < powerConfig.OutSampleCount; ++k)
                    {
                        // The low word is cast to uint so a negative int does not sign-extend into
                        // the high half; low -1 (0xFFFFFFFF) with high 1 gives 0x1FFFFFFFF. Bit 0
                        // of the combined value serves as that sample's over-range flag.
                        ulong mantissa = (uint)m_rawPowerData[rawOffset] | ((ulong)m_rawPowerData[rawOffset + 1] << 32);
                        rawOffset += 2;
                        accumResult += mantissa * doublePerCount;
                        overRange |= ((mantissa & 0x0000000000000001) != 0);
                    }
                    // Averages the scaled sum over PwrAccSamples and converts it to dB with a
                    // fixed +10 plus the acquisition's gain compensation. An average of 0.1 gives
                    // -10 + 10 = 0 dB before compensation, and an average of 0 gives negative
                    // infinity from Log10.
                    accumResult /= (double)powerConfig.PwrAccSamples;
                    double powerResult = 10.0 * Math.Log10((double)accumResult) + 10.0 + m_RxGainCompensationInDB[i];

                    // store reading
                    m_Result.Signal.DefaultData[accumOffset] = powerResult;
                    ++accumOffset;
                    m_Result.Acquisitions[i].PwrAccResults[j].ADCOverRange = overRange;
                    // ORed upward, so one flagged sample marks the accumulation, its acquisition
                    // and the whole result.
                    m_Result.Acquisitions[i].ADCOverRange |= overRange;
                    m_Result.ADCOverRange |= overRange;
                }
            }

            return true;
        }
        // END: SacqListSeqGenerator

        #endregion

        protected override bool SetupReceiver(SacqListSeqConfig listSeqConfig, SacqListSeqResult listSeqResult,
            AbortHandler abortHandler)
        {
            //Copy the base config from the first acquisition
            //  (the IF type must be the same in all acquisitions).
            SacqBaseConfig baseReceiverConfig = m_ReceiverConfig;
            SacqBaseConfig baseListSeqConfig = listSeqConfig;
            int firstAcquistionIndex = 0;
            // SetBaseFromAcquisition must run before copyFrom so the receiver config receives the
            // first acquisition's base values.
            listSeqConfig.SetBaseFromAcquisition(firstAcquistionIndex);
            baseReceiverConfig.copyFrom(baseListSeqConfig);
            //-------------------------------------------------------

            if (m_DmaDriver == null)
            {
                return false;
            }
            // Capture is disabled before the selector checks, so it stays disabled when a later
            // check fails and the method returns false.
            m_DmaDriver.CaptureEnable = false;

            // Each selector must be present and bound; a missing or unbound one ends setup with
            // false.
            if (ml_CaptureMemorySelect == null || !ml_CaptureMemorySelect.Bound)
            {
                return false;
            }
            //For Feldspar we always read data from dif
            ml_CaptureMemorySelect.Set(1);
         
            if (ml_DifSourceSelect == null || !ml_DifSourceSelect.Bound)
            {
                return false;
            }
            ml_DifSourceSelect.Set(0); // use preprocessing block (default)

            if (ml_AdcSelect == null || !ml_AdcSelect.Bound)
            {
                return false;
            }
            // The IF type is written back into the config and decides the receiver IF type, the
            // center frequency of both receiver channels, the ADC selection and which
            // frequency-response compensator runs.
            listSeqConfig.IFType = ComputeIFType(listSeqConfig);        // compute it (might be wide-bw)
            if (listSeqConfig.IFType == IFTypes.WideBW)
            {
                m_ReceiverConfig.IFType = IFTypes.WideBW;
                  m_ReceiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;
                  m_ReceiverConfig.ReceiverChannelConfigArray[0].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;
                ml_AdcSelect.Set(1); // DIF 40 for Feldspar
                if (m_DIF40FreqRespCompensator != null)
                {
                    m_DIF40FreqRespCompensator.DoFreqRespCompensation(false);  // not RF re-tune
                }
            }
            else
            {
                m_ReceiverConfig.IFType = IFTypes.LowBW;
                m_ReceiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = m_T2Receiver.LowBandwidthIfFrequency;
                m_ReceiverConfig.ReceiverChannelConfigArray[0].CenterFrequency = m_T2Receiver.LowBandwidthIfFrequency;
                ml_AdcSelect.Set(0); // DIF 25 for Feldspar
                if (m_DIF25FreqRespCompensator != null)
                {
                    m_DIF25FreqRespCompensator.DoFreqRespCompensation(false);  // not RF re-tune
                }
            }
            int numAcqu = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
            for (int i = 0; i < numAcqu; ++i)
            {
                SacqListSeqAcqConfig acqConfig = listSeqConfig.Acquisitions[i];
                // The sample rate is resolved first and IFBW is then previewed from the resolved
                // rate, so both values written back into the config match; in the reverse order
                // IFBW would be previewed from the requested rate.
                acqConfig.SampleRate = ComputeSampleRate(acqConfig.IFBW, acqConfig.SampleRate, listSeqConfig.IFType);
                acqConfig.IFBW = PreviewIfBandwidth(acqConfig.IFBW, 1.0 / acqConfig.SampleRate, 
                    listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);

                // The count is clamped to the array length, as with the acquisition count above.
                for (int j = 0; j < Math.Min(acqConfig.NumPowerAccumulations, acqConfig.PowerAccumulations.Length); ++j)
                {
                    SacqListSeqPowerAccConfig powerConfig = acqConfig.PowerAccumulations[j];
                    powerConfig.SampleRate = ComputeSampleRate(powerConfig.IFBW, powerConfig.SampleRate, listSeqConfig.IFType);
                    powerConfig.IFBW = PreviewIfBandwidth(powerConfig.IFBW, 1.0 / powerConfig.SampleRate, 
                        listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);
                }
            }

        
            // Trigger processing
            m_ListSeqTrigger.SetupRxExtTrigRoute(listSeqConfig);
 
            // The extension's result is returned only after the first acquisition's trigger config
            // is copied into m_Config, which ArmTrigger and DoneWithHw pass to the list trigger.
            bool result = m_T2ReceiverExt.SetupReceiver(m_ReceiverConfig, listSeqConfig, listSeqResult,
                m_RxGainCompensation, m_AmpErrorsIfbwGain,
                m_FlatnessSetCompensator.FlatnessSet, abortHandler);

            m_Config.TriggerConfig.copyFrom(listSeqConfig.Acquisitions[0].TriggerConfig);
            return result;
        }
    }
}
