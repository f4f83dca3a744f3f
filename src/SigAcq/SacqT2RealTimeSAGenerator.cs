/*
 * Runs real-time spectrum-analysis acquisitions on the T2 receiver by plugging typed config and
 * result objects into the IQ generator pipeline of its base class. SetConfig and SetResult keep
 * the typed objects, and the IQConfig and IQResult overrides hand them back to the base class.
 * SetupReceiver resets the FFT buffer index and configures the receiver with receiver sync turned
 * off. Each AutoRetrieval swaps to the other of two FFT buffers, then reads the main and overflow
 * histograms and fills the result. DoneWithHw stops the real-time run and reads channel 1 raw data
 * into the histogram buffer before the base class cleanup runs.
 */
namespace HADS.SigAcq
{
    using System;
    using Agilent.CommonBaseband.HWControl;
    using Agilent.Physics;
    using Agilent.Physics.Timing;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.DSPSignal;

    public class SacqT2RealTimeSAGenerator : SacqT2IQGenerator
    {
        protected override SacqIQConfig IQConfig
        {
            get
            {
                return this.m_RealTimeSAConfig;
            }
        }

        protected override SacqIQResult IQResult
        {
            get
            {
                return this.m_RealTimeSAResult;
            }
        }

        public override void Init()
        {
        }

        /// <summary>
        /// The check requires the real-time SA request type and an IF type of W1 or W2; any other
        /// combination reports the acquisition as unsupported.
        /// </summary>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if ((config.SacqReqType == SacqReqTypes.RealTimeSAAcq) &&
                ((config.IFType == IFTypes.W2) || (config.IFType == IFTypes.W1)))
            {
                return true;
            }
            return false;
        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            return base.LateConfigure(abortHandler);
        }

        public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE sacqReturnOK = SacqReturnCODE.sacqReturnOK;
            bool resetEvent = false;
            // The first loop only verifies the trigger armed during normal setup; later loops must
            // stop the receiver and set up and arm the trigger again before verifying.
            if (loopCount == 0)
            {
                sacqReturnOK = this.VerifyTrigger(abortHandler);
            }
            else
            {
                this.m_T2Receiver.ReceiverApi.ReceiverApi.Stop();
                // The wait ends when the receiver reports TaskIsDone, or earlier through the abort
                // event taken from the handler.
                this.m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.TaskIsDone, -1, abortHandler.getAbortEvent(ref resetEvent));
                // A fixed command value is written to the receiver FPGA after it has stopped and
                // before the trigger is set up again.
                this.m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Command.Write(10);
                this.SetupTrigger(abortHandler);
                this.ArmTrigger(abortHandler);
                // The result of this re-verification is returned, so any pass can return a
                // failure code.
                sacqReturnOK = this.VerifyTrigger(abortHandler);
            }
            return sacqReturnOK;
        }

        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool succeeded = true;
            bool resetEvent = false;
            if (((this.IQConfig != null) && (this.IQResult != null)) && (this.m_T2Receiver != null))
            {
                try
                {
                    // Toggles between 0 and 1; since SetupReceiver resets the index to 0, the
                    // first retrieval after setup swaps to buffer 1, the next to buffer 0, and so
                    // on.
                    this.m_WhichFFTBuffer = (this.m_WhichFFTBuffer + 1) % 2;
                    // The count returned by the buffer swap is stored as HistogramFFTCounts a few
                    // lines below.
                    int fftCount = this.m_T2Receiver.ReceiverApi.ReceiverApi.SwapRTSABuffers2(this.m_WhichFFTBuffer, abortHandler.getAbortEvent(ref resetEvent));
                    int blockCount = 0;
                    ReceiverChannel.DataTypes dataType = ReceiverChannel.DataTypes.Unknown;
                    int blockSize = 0;
                    int blocksPerCapture = 0;
                    this.m_T2Receiver.ReceiverApi.ReceiverApi.Channels[0].GetDataInfo(out blockCount, out dataType, out blockSize, out blocksPerCapture);
                    this.m_RealTimeSAResult.HistogramFFTCounts = fftCount;
                }
                finally
                {
                    // Runs even if the swap or data-info call throws, so the abort event obtained
                    // above is always released.
                    abortHandler.releaseAbortEvent();
                }
                // Channel 1 carries the main histogram and channel 0 the overflow histogram. succeeded
                // is true only when both calls succeed.
                succeeded = this.m_T2Receiver.GetData(1, this.m_RealTimeSAResult.HistogramSignal.NumberOfPoints, this.m_RealTimeSAResult, false, this.m_RxGainCompensation, abortHandler);
                succeeded = this.m_T2Receiver.GetData(0, this.m_RealTimeSAResult.OverflowHistogramSignal.NumberOfPoints, this.m_RealTimeSAResult, true, this.m_RxGainCompensation, abortHandler) && succeeded;
                this.IQResult.ReceiverGainCompensation = this.m_RxGainCompensation;
                // The FPGA status is read first, so the FFTFifoOverflow value tested next comes
                // from the current register contents.
                this.m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Status.Read();
                this.m_RealTimeSAResult.FFTFifoOverflow = this.m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.Status.FFTFifoOverflow != 0;
                this.IQResult.ActualIFBW = this.IQConfig.IfBw;
                // The reported IF bandwidth is whatever PreviewIfBandwidth derives from the
                // config's bandwidth, sample time, bandwidth type, wide limit, IF type and
                // sample-rate settings.
                this.IQResult.ActualIFBW = this.PreviewIfBandwidth(this.IQConfig.IfBw, this.IQConfig.SampleTime, this.IQConfig.IfBwType, this.IQConfig.IfWideMax, this.IQConfig.IFType, this.IQConfig.ArbitrarySampleRate);
                this.IQResult.ActualIFType = this.IQConfig.IFType;
                // Real-time SA results carry no trigger delay remainder or interpolation time, so
                // both are reported as zero.
                this.IQResult.TriggerDelayRemainderInSecs = 0.0;
                this.IQResult.TriggerInterpTimeInSecs = 0.0;
            }
            // When the config, result or receiver is null, nothing is read and true is returned.
            return succeeded;
        }

        public override bool DoneWithHw()
        {
            // A new wait handle, not the acquisition's abort handler, serves as the abort event
            // for stopping the real-time run.
            DelayWaitHandle abortEvent = new DelayWaitHandle(false, 2.0);
            this.m_T2Receiver.ReceiverApi.ReceiverApi.StopRTSA(abortEvent);
            if (this.m_RealTimeSAResult != null)
            {
                // The segment covers exactly the histogram signal's slice of its buffer, so raw
                // channel 1 data lands in place; the cast fails if that buffer is not an int
                // array.
                ArraySegment<int> data = new ArraySegment<int>((int[]) this.m_RealTimeSAResult.HistogramSignal.Data.Buffer, this.m_RealTimeSAResult.HistogramSignal.Data.Offset, this.m_RealTimeSAResult.HistogramSignal.Data.Length);
                this.m_T2Receiver.ReceiverApi.ReceiverApi.GetRawData(1, data, 0x7d0, null);
            }
            // Returns true whatever the stop and raw read did.
            base.DoneWithHw();
            return true;
        }

        protected override void SetConfig(SacqBaseConfig configIn)
        {
            // Throws InvalidCastException if the config is not a real-time SA config; SetResult
            // behaves the same for the result.
            this.m_RealTimeSAConfig = (SacqRealTimeSAConfig) configIn;
        }

        protected override void SetResult(SacqBaseResult resultIn)
        {
            this.m_RealTimeSAResult = (SacqRealTimeSAResult) resultIn;
        }

        protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
        {
            this.m_WhichFFTBuffer = 0;
            bool succeeded = true;
            SacqReceiverConfig config = this.PrepareReceiver(iqConfig);
            if ((config != null) && (this.m_T2Receiver != null))
            {
                // Receiver sync is turned off on the prepared config before the receiver is set
                // up.
                config.SynchUpReceiver = false;
                succeeded = this.m_T2Receiver.SetupReceiver(config, this.m_RealTimeSAConfig);
                iqResult.BitPacking32Bits = this.m_T2Receiver.BitPacking32Bits(config, 0);
                return succeeded;
            }
            // Returns false when PrepareReceiver yields no config or there is no receiver.
            return false;
        }

        private SacqRealTimeSAConfig m_RealTimeSAConfig;

        private SacqRealTimeSAResult m_RealTimeSAResult;

        /// <summary>
        /// Index, 0 or 1, of the FFT buffer most recently swapped in by AutoRetrieval.
        /// </summary>
        private int m_WhichFFTBuffer;
    }
}
