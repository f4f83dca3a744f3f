using System;
using System.Collections;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.RTSA;
using Agilent.CommonBaseband.Instrument;
using Agilent.CommonBaseband.Instrument.Util;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.RealTimeSA;
using System.Collections.Generic;
using static Agilent.CommonBaseband.HWControl.ReceiverChannel;

namespace HADS.SigAcq
{
	/// <summary>
	/// Real time spectrum analysis acquisition on the wideband digital IF.
	/// </summary>
	public class FeldsparWBDIFRealTimeSAGenerator : FeldsparWBDIFIQGenerator
	{
        /// <summary>
        /// The spectrogram counter is 23 bits, a max of 8388608 counts, so it
        /// rolls over. So, we have to have the concept of roll-over counts.
        /// We maintain this count for the spectrogram and the pvt counter.
        /// </summary>
        private const long MAX_ROLLOVERS = 1099511627775; //2^40 - 1

        public enum CounterType
        {
            spectrogram,
            pvt
        }
		private FeldsparWBDIFDualRealTimeSAGenerator m_FeldsparWBDIFDualRealTimeSAGenerator = null;
		private SacqRealTimeSAConfig m_RealTimeSAConfig;
		private SacqRealTimeSAResult m_RealTimeSAResult;

		private int m_WhichFFTBuffer;
		private bool m_ApplyCorrectionGainOffset;
		private double m_DebugLinearOffset;
		private IntervalTimer m_PersistenceTimer = null;
		private long m_CaptureOffset = 0L;
        /// <summary>The current spectrogram swap number (Number of slices captured + the m_PreviousSwaps)</summary>
		private long m_SwapNumber = 0L;
        /// <summary>The count of swaps for the spectrogram buffer when the trigger occurs
        /// the hardware resets its counter to 0. m_Previous counts are used to maintain
        /// them.</summary>
        private long m_PreviousSwaps = 0L;

        private long m_PvTSwapNumber = 0L;
        private long m_LastSwapRegNumber = 0L;
        private long m_LastPvTSwapRegNumber = 0L;
        private UInt32 m_SwapNumberRollCount = 0;
        private UInt32 m_PvTSwapNumberRollCount = 0;

        private bool m_TriggerVerifyNeeded = false;

        private Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_CalFile = null;

        /// <summary>
        /// The current capture information retrieved while retrieving data
        /// </summary>
        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {

                RealTimeSACaptureInfo currentCaptureInfo = new RealTimeSACaptureInfo();

                currentCaptureInfo.ActiveChannels = 0;

                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                {
                    currentCaptureInfo.ActiveChannels += 1;
                }
                if (m_RealTimeSAConfig.IsActive(ActiveResults.PvT))
                {
                    currentCaptureInfo.ActiveChannels += 1;
                }

                currentCaptureInfo.CaptureSize[0] = 4096;
                currentCaptureInfo.IFType = IFTypes.WBDIF;
                currentCaptureInfo.ReceiverGainCompensation = m_RealTimeSAResult.ReceiverGainCompensation;
                currentCaptureInfo.SliceInfo = m_RealTimeSAResult.SliceInfo;

                return currentCaptureInfo;
            }
        }

        /// <summary>
        /// This is used to calculate and return the sweep number in a thread safe manner.
        /// It is mainly used by the GetCorrelatedSliceInfo methods
        /// </summary>
        public long SwapNumber
        {
            get
            {
                // The field is copied to a local before the addition so that only one read of it
                // is used. The sum adds m_PreviousSwaps, which carries the slice totals of earlier
                // triggers, because each new trigger resets the hardware counter.
                long hardwareSwapNumber = m_SwapNumber;
                return hardwareSwapNumber + m_PreviousSwaps;
            }
        }

        /// <summary>
        /// This is used to calculate and return the Pvt sweep number in a thread safe manner.
        /// It is mainly used by the GetCorrelatedPvTSliceInfo methods
        /// </summary>
        public long PvTSwapNumber
        {
            get
            {
                // PvT also adds m_PreviousSwaps, which is accumulated from the spectrogram
                // UpdatesPerTrigger. There is no separate PvT carry.
                long hardwareSwapNumber = m_PvTSwapNumber;
                return hardwareSwapNumber + m_PreviousSwaps;
            }
        }

		public double CorrectionGainOffset
		{
            //The gain compensation value we receive already contains the 20x-to-10x offset.
            //Feldspar hardware does not do 20x; only 10x.
			get { return 20.0 * Math.Log10(m_RxGainCompensation); }
		}

		public double FinalCorrectionGainOffset
		{
            //The Rts Histogram display offset of 45.826 less the total correction gain offset supplied to the receiver
            get { return 45.826 - (20 * Math.Log10(m_RxGainCompensation * 1000)); }
		}

		public bool ApplyCorrectionGainOffset
		{
			get { return m_ApplyCorrectionGainOffset; }
			set { m_ApplyCorrectionGainOffset = value; }
		}

		public double DebugLinearOffset
		{
			get { return m_DebugLinearOffset; }
			set { m_DebugLinearOffset = value; }
		}

		protected override SacqIQConfig IQConfig
		{
			get { return m_RealTimeSAConfig; }
		}

		protected override SacqIQResult IQResult
		{
			get { return m_RealTimeSAResult; }
		}

        public FeldsparWBDIFRealTimeSAGenerator(): base()
        {
            m_ApplyCorrectionGainOffset = true;
            m_PersistenceTimer = null;

            m_RtsaMinAcqTimes = new double[8];
        }

		public override void Init()
		{
			// This hardware supports requests for a sacq; it was
			// not requested by the base HardwareManager.

			//We do support real time data, but we do not do it to the same bandwidth that we do normal sacq data.
			m_DifCapabilitiesManager.AddSupportedRequest("WBDIF", IFTypes.WBDIF, DifCapabilitiesManager.BandwidthOptions.B140, "RealTimeSA");

            if (m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFReceiver.ReceiverApi != null && m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null)
            {
                //Determine what the maximum supported realtime if Bandwidth is.
                //If using RTSA and FT2, set it to be no more than the maximum supported by real time.
                //If using RTSA and it is not FT2, allow the maximum IF bandwidth to
                //be no more than 10 MHz, which is the prior limit on the Feldspar.
                PathModelOptions modelOptions = PathModelOptions.Instance;
                bool RT2 = modelOptions.IsOption("RT2");
                bool FT2 = modelOptions.IsOption("FT2");
                double maxRBW = Double.MinValue;
                double anchorBW = Double.MinValue;
                const double MAX_NON_RT2_BANDWIDTH = 10000000;        //10 MHz

                DifCapabilitiesContainer[] difs = m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.WBDIF);
                for (int i = 0; i < difs.Length; i++)
                {
                    difs[i].MaxRealTimeIFBw = difs[i].MaxIFBw;

                    if (m_DifCapabilitiesManager.Doubler)
                    {
                        double maxRtBw;
                        // In Doubler mode, the real-time bandwidth per bin is half the sample rate
                        // over 1024 bins, scaled by the maximum number of dual display bins.
                        maxRtBw = ((difs[i].MaxSampleRate / 2) / 1024);
                        difs[i].MaxRealTimeIFBw = (m_FeldsparWBDIFReceiver.MaxDualDisplayFrequencyBins * maxRtBw);
                    }

                    difs[i].MaxStoredSlices = 10000;
                    difs[i].MinRealTimeAmplitudeScale = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.MinAmplitudeScale();

                    // With RT2 or FT2, the maximum RBW follows the real-time bandwidth, halved in
                    // Doubler mode. Otherwise it is fixed at 10 MHz.
                    if (RT2 || FT2)
                    {
                        difs[i].MaxRTSARBW = difs[i].MaxRealTimeIFBw;

                        if (m_DifCapabilitiesManager.Doubler)
                        {
                            difs[i].MaxRTSARBW = difs[i].MaxRTSARBW / 2.0;
                        }
                    }
                    else
                    {
                        difs[i].MaxRTSARBW = MAX_NON_RT2_BANDWIDTH;
                    }
                    
                    if (maxRBW < difs[i].MaxRealTimeIFBw)
                    {
                        maxRBW = difs[i].MaxRealTimeIFBw;
                    }

                    if (anchorBW < difs[i].MaxIFBw)
                    {
                        anchorBW = difs[i].MaxIFBw;
                    }

                    difs[i].MinRTSAAcquisitionTimes = CreateMinAcquisitionTimeInfo(difs[i].MaxRealTimeIFBw , difs[i].MaxIFBw , m_DifCapabilitiesManager.Doubler);
                }

                //The RT Capabilities pushed to the hardware manager need to be with respect to display spectrogram bins.
                //The max IFBW for RT calculated above is not with respect to displayed bins, so calculation is needed to adjust for bins.
                double maxRTRBW;
                maxRTRBW = maxRBW;
                // In Doubler mode, the single-acquisition window capability uses half the anchor
                // bandwidth. The dual one uses the full real-time bandwidth.
                if (m_DifCapabilitiesManager.Doubler)
                {
                    maxRTRBW = (anchorBW / 2.0);
                }

                AddFFTWindowInfoToHWCapability(maxRTRBW , 0);

                if (m_DifCapabilitiesManager.Doubler)
                {
                    AddFFTWindowInfoToHWCapability(maxRBW , 64);		//For dual acquisition at max BW, allow for a minimum length of 64 to be used
                }
            }
        }

		public override void Bind(HardwareManager hwMgr)
		{
			// bind base class methods first, including finding which
			// receiver we will be able to use
			base.Bind(hwMgr);

            m_CalFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RtsaMinimumAcquisitionTimes");
            if (m_CalFile != null)
            {
                m_CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalFileChanged);
            }


			// ReBind always returns false, and we use it to uniquely
			// bind to our extra resources, which is what happens here.
			ReBind(hwMgr);

			m_FeldsparWBDIFDualRealTimeSAGenerator = hwMgr.GetHardware("WBDIFDualRealTimeSAGenerator") as FeldsparWBDIFDualRealTimeSAGenerator;
		}

		public override bool ReBind(HardwareManager hwMgr)
		{
			// bind base class methods first, including the receiver, etc.
			base.ReBind(hwMgr);

			m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFRealTimeSATrigger") as FeldsparWBDIFTrigger;

			return false;
		}

		public override bool SupportedAcquisition(SacqBaseConfig config)
		{
			if (config.SacqReqType == SacqReqTypes.RealTimeSAAcq && 
				config.IFType == IFTypes.WBDIF)
			{
				if (m_FeldsparWBDIFDualRealTimeSAGenerator != null)
				{
					// A direct cast throws on a wrong type rather than returning null, so this
					// null check only catches a null config.
					SacqRealTimeSAConfig sacqConfig = (SacqRealTimeSAConfig)config;
					if (sacqConfig == null)
					{
						return false;
					}

					DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WBDIF, sacqConfig.ExtendIfFlatness));
                    //Realtime widebwidth is the determining factor, not normal sacq width
                    double BwSupported = caps.MaxIFBw;

                    // In Doubler mode, only half of the IF bandwidth is accepted.
                    if(m_DifCapabilitiesManager.Doubler)
                    {
                        BwSupported = caps.MaxIFBw / 2.0;
                    }

					// if our bandwidth is greater than the supported bandwidth, we can't supported it
					if (config.IfBw > BwSupported)
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
		{
			SacqRealTimeSAConfig sacqConfig = config as SacqRealTimeSAConfig;
			if (sacqConfig != null)
			{
				DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WBDIF, sacqConfig.ExtendIfFlatness));

				sacqConfig.MaxRBWSetting = caps.MaxRTSARBW;
			}

			return base.PreviewSetupData(config, result);
		}

		public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
		{
			bool retVal = true;

			try
			{
				// Loop 0 uses the config set earlier. Later loops take the new config, and a wrong
				// type fails the step.
				if (loopCount > 0)
				{
					SetConfig(config);
				}
			}
			catch (InvalidCastException)
			{
				retVal = false;
			}

			return retVal;
		}

		public override bool LateConfigure(AbortHandler abortHandler)
		{
			// flush the waveform data buffers, as the waveform data doesn't change during a
			// multi-acquisition, but the buffers need to be flushed before beginning an
			// acquisition.
			if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
			{
				m_FeldsparWBDIFReceiver.FlushRTSABuffers(m_RealTimeSAResult, abortHandler);
			}

			// what to add to the slice number when sourcing the correct slice
			m_CaptureOffset = m_RealTimeSAConfig.SpectrogramCaptureOffset;
            // Without a spectrogram, slice numbering follows the PvT capture offset.
            if (!m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                m_CaptureOffset = m_RealTimeSAConfig.PvTCaptureOffset;
            }

            //ReSync the counts
            m_SwapNumber = 0;
            m_LastSwapRegNumber = 0;
            m_PreviousSwaps = 0;
            m_PvTSwapNumber = 0;
            m_LastPvTSwapRegNumber = 0;
            m_SwapNumberRollCount = 0;
            m_PvTSwapNumberRollCount = 0;

            // reset for a new acquisition
            m_TriggerVerifyNeeded = false;

			bool retCode = base.LateConfigure(abortHandler);

            ToronadoTrigger.TimingConfig rtsaTimingConfig = new ToronadoTrigger.TimingConfig();

            rtsaTimingConfig.CompLeadDelay = (uint)IQConfig.CompLeadDelayForChirp;
            rtsaTimingConfig.CompLagDelay = (uint)IQConfig.CompLagDelayForChirp;

            // The sweep length is the number of acquisition points × the sample period × the
            // sample clock, plus 30 clocks of margin.
            rtsaTimingConfig.SweepLength = (ulong)(((double)(((double)IQConfig.AcquisitionPoints) *
                                                        IQResult.ActualSamplePeriod)) *
                                                    ToronadoDigitalIf.SampleClockRate) + 30;

            rtsaTimingConfig.PostTriggerDelay =
                        (uint)(IQConfig.TriggerConfig.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);

            m_FeldsparWBDIFTrigger.SetupTiming(rtsaTimingConfig);

            return retCode;
		}

		public override SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
		{
            if (NewTriggerRequired(loopCount, true))
            {
                //This code is for actively arming for the next trigger

                bool isAborted = false;
                // This is set before the rearm so that VerifyNextTrigger stamps the new trigger's
                // first slice time at m_CaptureOffset.
                m_TriggerVerifyNeeded = true;

                try
                {
                    SacqRealTimeSATriggerConfig rtsaLocalTrigConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

                    // abort in case some pesky process just sent data to the RTSA and the RTSA isn't done yet.
                    m_FeldsparWBDIFReceiver.WaitForRTSASpectrogramIO(1000);
                    // The spectrogram IO is drained for up to 1000 before the engine stops, so
                    // that an in-flight transfer does not overlap the shutdown.
                    ShutdownRTSA(abortHandler.getAbortEvent(ref isAborted));

                    m_FeldsparWBDIFReceiver.Stop();

                    m_FeldsparWBDIFReceiver.CleanUpAcquisition();

                    // reset the walruses' trigger settings for a new trigger, but
                    // first make certain the walrus's trigger is off.
                    m_FeldsparWBDIFTrigger.ShutdownTrigger(m_RealTimeSAConfig.TriggerConfig);

                    //Keep the spectrogram counts
                    m_CaptureOffset += rtsaLocalTrigConfig.UpdatesPerTrigger;
                    // This adds UpdatesPerTrigger as it stands before it is recomputed below, so
                    // the carry reflects the slice count the previous trigger was set up for.
                    m_PreviousSwaps += rtsaLocalTrigConfig.UpdatesPerTrigger;

                    //Keep the local counters but reset the hardware counter
                    m_LastSwapRegNumber = m_SwapNumber = 0x0;
                    m_SwapNumberRollCount = 0x0;
                    m_LastPvTSwapRegNumber = m_PvTSwapNumber = 0x0;
                    m_PvTSwapNumberRollCount = 0x0;

                    // This is only important if the user requests less slices than the
                    // hardware limit and there are left over slices from a previous acq.
                    // Each acquisition (either the entire acq or in the verify trigger loop)
                    // we need to only ask for the slices we'll need
                    if ((m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0) &&
                        (rtsaLocalTrigConfig.UserUpdatesPerTrigger != 0) )
                    {
                        //If there are extra slices left over from a previous acq, only ask for the extra amount
                        if (((m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable + rtsaLocalTrigConfig.UserUpdatesPerTrigger) >
                              m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture))
                        {
                            // This cast to UInt32 wraps to a very large value if MaxSliceAvailable
                            // already exceeds NumberOfSpectrogramSlicesToCapture.
                            rtsaLocalTrigConfig.UpdatesPerTrigger = (UInt32)((long)m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture -
                                                                             m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable);
                        }
                    }
                    // we're going to ask for what we need or at least aren't guaranteed we'll have the slices we need
                    else
                    {
                        rtsaLocalTrigConfig.UpdatesPerTrigger = rtsaLocalTrigConfig.UserUpdatesPerTrigger;
                    }  

                    if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                    {
                        m_FeldsparWBDIFReceiver.FlushRTSABuffers(m_RealTimeSAResult, abortHandler);
                    }

                    SetupTrigger(abortHandler);
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }

                // The abort event is released before arming, because ArmTrigger acquires its own.
                return ArmTrigger(abortHandler);
            }
            else if (NewFMTPollRequired(loopCount))
            {
                //If this is loop zero we're dealing with times that we don't want verifications,
                //but in all other other conditions the need for verification is betwenn triggers
                if(loopCount != 0)
                {
                    m_TriggerVerifyNeeded = true;
                }

                m_RealTimeSAConfig.TriggerConfig.SignalTriggeredState(false);
                m_RealTimeSAConfig.TriggerConfig.SignalWaitForTriggerState(true);
            }
            return SacqReturnCODE.sacqReturnOK;
		}

		public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
		{
			SacqReturnCODE retVal = base.VerifyTrigger(abortHandler);

			// disable the alt events (ie. no one except callers to this method znd this object are interested in the alt event)
			m_FeldsparWBDIFTrigger.AlternateRunEvent = ReceiverEvents.None;

			return retVal;
		}

		public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
		{
			SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;

			// verify the trigger only on the first loop, otherwise verify when told to
			if ((loopCount == 0) || (m_TriggerVerifyNeeded))
			{
				retCode = VerifyTrigger(abortHandler);
				
				if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
				{
					// if not in auto swap monitor the swap events in WFM mode
                    if (m_PersistenceTimer != null)
                        m_PersistenceTimer.Dispose();

                    // HistogramUpdateRate is in seconds, and the timer takes milliseconds. Any
                    // existing timer is disposed first so that only one runs.
                    m_PersistenceTimer = new IntervalTimer(m_RealTimeSAConfig.HistogramUpdateRate * 1000);

					m_PersistenceTimer.Enabled = true;
				}

                // Grab the trigger time so the client can determine msot important
                // slice time. The first slice time is determined through this method
                if (loopCount == 0)
                {
                    DateTime accTime = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();

                    //Assign spectrogram FirstSliceTime and FirstSliceNumber
                    m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].FirstSliceTime = (UInt64)accTime.Ticks;
                    m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].FirstSliceNumber =
                        m_RealTimeSAConfig.SpectrogramSliceNumber;

                    //Assign PvT FirstSliceTime and FirstSliceNumber
                    m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].FirstSliceTime = (UInt64)accTime.Ticks;
                    m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].FirstSliceNumber =
                        m_RealTimeSAConfig.PowerVsTimeSliceNumber;

                    //We're anticipating the first piece of data to be triggered on.  This should remedy timestamps when asking for PvT
                    m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (UInt64)m_CaptureOffset, (UInt64)accTime.Ticks);
                    m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (UInt64)m_CaptureOffset, (UInt64)accTime.Ticks);
                }
                else if (m_TriggerVerifyNeeded)
                {
                    //Make sure we've verifed this.  The resetting of this flag will be part of NewTriggerNeeded
                    m_TriggerVerifyNeeded = false;

                    //Tag the first slice number for this triggered acquisition
                    DateTime accTime = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();

                    //We're anticipating the first piece of data to be triggered on.  This should remedy timestamps when asking for PvT
                    m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (UInt64)m_CaptureOffset, (UInt64)accTime.Ticks);
                    m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (UInt64)m_CaptureOffset, (UInt64)accTime.Ticks);
                }
			}

			return retCode;
		}

		public override SacqReturnCODE WaitForAcquisitionComplete(AbortHandler abortHandler, int loopCount)
		{
			SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;

            bool swapReceived = false;

            //on the first waiting before trigger, we don't need to wait at all
            bool waitTimeRequired = true;

			if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
			{
				// wait for a buffer full condition, 1 swap at a time
                while(retCode == SacqReturnCODE.sacqReturnOK && RequiredSlicesReceived() == false)
                {
                    //To prevent premature BufferFullEvents, we need to double-check that the required number of swaps have come in
                    if(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSAPostTriggerComplete())
                    {
                        //The buffer full event has been received, and it's at the correct value, we can stop now.
                        //Determine how many slices were returned for each result.  This is used for retrieving, in case the number of slices were
                        //less than requested.

                        //Get Spectrogram slice availability
                        ReadSwapCounter(CounterType.spectrogram);

                        // The start slice is relative to the capture. The difference with
                        // SwapNumber is the number of slices actually produced since that start.
                        Int64 startSliceForSpectrogram = (Int64)m_RealTimeSAConfig.SpectrogramSliceNumber -
                                                              m_RealTimeSAConfig.SpectrogramCaptureOffset;

                        //Check for the same slices we want to return as with spectrogram and spectrum are not greater than what we got.
                        if(m_RealTimeSAConfig.NumSpectrogramSlicesToReturn > (UInt32)(SwapNumber - startSliceForSpectrogram))
                        {
                            //Check for a count of 0 as result of the math
                            if ((SwapNumber - startSliceForSpectrogram) == 0)
                            {
                                //We know at least 1
                                m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = 1;
                            }
                            else
                            {
                                m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = (UInt32)(SwapNumber - startSliceForSpectrogram);
                            }
                        }

                        //Get Pvt slice availability only if it's on.
                        if(m_RealTimeSAConfig.IsActive(ActiveResults.PvT))
                        {
                            ReadSwapCounter(CounterType.pvt);

                            Int64 startSliceForPvT = (Int64)m_RealTimeSAConfig.PowerVsTimeSliceNumber - m_RealTimeSAConfig.PvTCaptureOffset;

                            //Check for the same slices we want to return for PvT aren't greater than what we got.
                            //If they are, the correct value needs to be set
                            if (m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn > (UInt32)(PvTSwapNumber - startSliceForPvT))
                            {
                                //Check for a count of 0 as result of the math
                                if ((PvTSwapNumber - startSliceForPvT) == 0)
                                {
                                    //We know at least 1
                                    m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = 1;
                                }
                                else
                                {
                                    m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = (UInt32)(PvTSwapNumber - startSliceForPvT);
                                }

                            }
                        }

                        break;
                    }

                    //If the proper swaps haven't come through yet, we need to get the event that triggers the wait event

					try
					{
                        bool isAborted = false;

						// wait for a swap or an abort or a timeout   
                        AutoResetEvent abortEvent = abortHandler.getAbortEvent(ref isAborted);
                        if (isAborted)
                        {
                            retCode = SacqReturnCODE.sacqReturnABORTED;
                            break;
                        }

                        //For the first time through, we don't want to wait because we've verified.
                        //After that we will need to wait
                        if (loopCount != 0 || waitTimeRequired == false || m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                        {
                            m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.BufferFullCALC, Timeout.Infinite, abortEvent);
                        }
                        waitTimeRequired = false;

                        //Read the latest confirmed counts
                        ReadSwapCounter(CounterType.spectrogram);
                        if (m_RealTimeSAConfig.IsActive(ActiveResults.PvT))
                        {
                            ReadSwapCounter(CounterType.pvt);
                        }

                        swapReceived = true;
					}
                    catch (Agilent.CommonBaseband.HWControl.AbortException)
                    {
                        retCode = SacqReturnCODE.sacqReturnABORTED;
                    }
                    catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                    {
                        retCode = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                    }
                    catch
                    {
                        // Any other exception ends the wait with ACQ_FAILURE. The finally block
                        // still releases the abort event.
                        return SacqReturnCODE.sacqReturnACQ_FAILURE;
                    }
					finally
					{
						abortHandler.releaseAbortEvent();
					}
				}

                //If no Buffer Full Swap events have been received, we need to see what the slice count is
                //Otherwise we are confirming by re-reading the last received counts
                if (swapReceived == false)
                {
                    //One of the events is still pending, so we'll re-read it but only once
                    ReadSwapCounter(CounterType.spectrogram);

                    if (m_RealTimeSAConfig.IsActive(ActiveResults.PvT))
                    {
                        ReadSwapCounter(CounterType.pvt);
                    }
                }
			}
			else
			{
				bool isAborted = false;
				WaitHandle abortHandle = null;
				if (abortHandler != null)
				{
					abortHandle = abortHandler.getAbortEvent(ref isAborted);
				}

				try
				{
					// wait for the precalculated number of microseconds for the next swap to occur
					if (isAborted == false)
					{
						double msecs;
                        if (loopCount == 0)
                        {
                            // Without auto-swap, the wait is one FFT length (1024 points) of
                            // sample periods on loop 0. Later loops wait only for the
                            // non-overlapped part; for example, 256 overlap points give 768
                            // periods.
                            msecs = m_RealTimeSAResult.ActualSamplePeriod * 1024;
                        }
                        else
                        {
							msecs = m_RealTimeSAResult.ActualSamplePeriod * (1024 - m_RealTimeSAConfig.FFTOverlapPoints);
						}

						if (abortHandle != null)
						{
							m_PersistenceTimer.Wait(msecs, Timeout.Infinite, abortHandle, true);
						}
						else
						{
							m_PersistenceTimer.Wait(msecs, Timeout.Infinite, true);
						}
					}
					else
					{
						retCode = SacqReturnCODE.sacqReturnABORTED;
					}
				}
				finally
				{
					if (abortHandler != null)
					{
						abortHandler.releaseAbortEvent();
					}
				}
			}

			return retCode;
		}

		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			bool retVal = true;
			bool isAborted = false;

			bool fmtOccured = false;

			if ((IQConfig != null) && (IQResult != null) && (m_FeldsparWBDIFReceiver != null))
			{
				if ((IQConfig.HardbopControl != null) && (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.DataReceived)))
				{
					// before doing our data stuff, process the hardbop data event...
					ProcessHardbopDataEvent(abortHandler);
				}

				int nResultCount;
                AutoResetEvent abortEvent;
				try
				{
                    abortEvent = abortHandler.getAbortEvent(ref isAborted);
                    if (isAborted)
                    {
                        // If an abort is already pending, the method returns success without
                        // retrieving anything.
                        return true;
                    }

					//We are interleving the results, so any rotation is quickest in data retrieval.
					m_WhichFFTBuffer = (m_WhichFFTBuffer + 1) % 2;

					// start by swapping the buffer and getting the count of how many times the buffer was swapped, etc.
					// Stop monitoring the swap speed signals to the GPIB when this function is called.

                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false)
					{
						// In manual swap mode the buffers are swapped here, and the swap count
						// becomes the histogram count. In auto-swap mode the hardware swaps, and
						// the count is the number of FFTs per update.
						nResultCount = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.SwapRTSABuffers(abortEvent, out fmtOccured);
						m_RealTimeSAResult.AutoSwapMode = false;		//Since we're swapping manually, we're not in autoswap mode
					}
					else
					{
                        // since we're not using persistence in the auto swap mode, we don't have to swap the buffers here.
                        // hardware does that automatically, but we still need to know how many slices we have returned for
                        // both Spectrogram and Histogram
						nResultCount = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
						m_RealTimeSAResult.AutoSwapMode = true;
					}

                    DataTypes spectrumDataType = DataTypes.Packed;
                    int bytesPerPoint;
                    int leftUnused;
                    int rightUnused;
                    int dataOffset;

                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[0].GetDataInfo(out dataOffset,
                                                                                            out spectrumDataType,
                                                                                            out leftUnused,
                                                                                            out rightUnused);

					// HistogramFFTCounts really means histogram acquisition count, which it still does
					// on this machine, since our buffers are always ready to be histogrammed as
					// long as the hardware is not still doing any FFTs and doesn't know about
					// slices to support persistence & spectrogram
					m_RealTimeSAResult.HistogramFFTCounts = nResultCount;
					m_RealTimeSAResult.FMTTriggerPresent = fmtOccured;
					m_RealTimeSAResult.AverageDetectorScale = 1 << m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTControl.FFTTracePreshiftFactor;
				}
				finally
				{
					abortHandler.releaseAbortEvent();
				}

                if(m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram))
                {
				    // set a few things that overflow histogram and histogram both need
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.HistogramAutoMode;

                        //For histogram
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].CurrentSliceNumber =
                            m_RealTimeSAConfig.HistogramNumber;

                        //The number of slices to send back, may result in less than what the user requests if we don't have it.
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].CurrentNumberOfSlices =
                            m_RealTimeSAConfig.NumberOfHistogramsToReturn;

                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.Histogram;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].CurrentSliceNumber = 1;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].CurrentNumberOfSlices = 1;

                        //We are not in AutoSwap mode.  This class is the master of our availability.  We have already confirmed it
                        //in the WaitFor method.  Lets set it now instead of calling a hardware method for it.
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].MaxSliceAvailable = 0;
                    }

                    // Channel 1 carries the histogram and channel 0 the overflow histogram.
                    // CurrentResult must be set before each GetData so that the receiver fills the
                    // right signal.
                    retVal = m_FeldsparWBDIFReceiver.GetData(1,
												  m_RealTimeSAResult.HistogramSignal.NumberOfPoints,
												  m_RealTimeSAResult,
												  m_RxGainCompensation,
                                                  abortHandler);

                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogramAutoMode;
                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogram;
                    }
                    
                    retVal = m_FeldsparWBDIFReceiver.GetData(0,
												  m_RealTimeSAResult.OverflowHistogramSignal.NumberOfPoints,
												  m_RealTimeSAResult,
												  m_RxGainCompensation,
                                                  abortHandler);

                    //Because issues can arise with the SPI line communications, we need to double-check that we've got the
                    //swap count right. It's not a memory sensitive thing, so we'll allow the extra time
                    if (SwapNumber <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Histogram].MaxSliceAvailable = SwapNumber - 1;
                    }

                    //To gather the last buffer that fired the swap counter because reading the raw data can take longer than the
                    //buffer swap speed, we're going to need to calculate the last slice in the buffer and pass it back
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                    // This gives the absolute number of the last swapped slice: hardware count +
                    // previous swaps + capture offset. All three are truncated to 32 bits.
                    UInt32 lastSwapCountRead = (UInt32)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter + 
                                               (UInt32)m_PreviousSwaps + (UInt32)m_RealTimeSAConfig.SpectrogramCaptureOffset;

                    // Buffers in flight = slices requested + last slice number - requested start.
                    // For example, 10 + 500 - 495 = 15.
                    m_RealTimeSAResult.NumHistogramBuffersInFlight = (UInt32)(m_RealTimeSAConfig.NumberOfHistogramsToReturn + 
                                                                              lastSwapCountRead - 
                                                                              m_RealTimeSAConfig.HistogramNumber);
                }

                //Needed for the retrieval method
                if(m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum))
                {
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.SpectrumAutoMode;

                        bool rtsaCalc = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Spectrum);
                        bool rtsaHistogram = m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram);

                        //Request Spectrum data from the spectrogram buffer except for a Shared Spectrum/Spectrogram request
                        if (rtsaCalc == false || rtsaHistogram == true)
                        {

                            m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrum].CurrentSliceNumber = (m_RealTimeSAConfig.HistogramNumber);
                            m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrum].CurrentNumberOfSlices =
                                                                            m_RealTimeSAConfig.NumberOfHistogramsToReturn;

                            m_RealTimeSAResult.SharedSpectrumSpectrogram = false;
                        }
                        else
                        {
                            //Shared Spectrogram/Spectrum
                            m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrum].CurrentSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;
                            m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrum].CurrentNumberOfSlices = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                            
                            m_RealTimeSAResult.SharedSpectrumSpectrogram = m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram);
                        }
                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.Spectrum;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrum].CurrentNumberOfSlices = 1;
                        m_RealTimeSAResult.SharedSpectrumSpectrogram = false;
                    }

                    if (m_RealTimeSAResult.SharedSpectrumSpectrogram == false)
                    {
                        retVal = m_FeldsparWBDIFReceiver.GetData(1,
                                                               2048,
                                                               m_RealTimeSAResult,            
                                                               m_RxGainCompensation,
                                                               abortHandler);
                    }
                }

                // The spectrogram slice info and MaxSliceAvailable are refreshed whenever
                // spectrogram or PvT is active. Data is only read when spectrogram is also
                // required.
                if(m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) == true ||
                    m_RealTimeSAConfig.IsActive(ActiveResults.PvT) == true)
                {
                    m_RealTimeSAResult.MarkSpectrogram = true;

                    m_RealTimeSAResult.CurrentResult = ResultType.Spectrogram;

                    m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].CurrentSliceNumber = 
                        m_RealTimeSAConfig.SpectrogramSliceNumber;

                    // user request, may be less than available - dependent on set range
                    m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].CurrentNumberOfSlices = 
                        m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;

                    if(m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram))
                    {
                        //In the case of a Shared Spectrum/Spectrogram, we really only want to mark the Spectrum data
                        if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum) && m_RealTimeSAResult.SharedSpectrumSpectrogram == false)
                        {
                            m_RealTimeSAResult.MarkSpectrogram = false;
                        }

                        retVal = m_FeldsparWBDIFReceiver.GetData(1,
                                                      2048,
                                                      m_RealTimeSAResult,
                                                      m_RxGainCompensation,
                                                      abortHandler);
                    }


                    //Because issues can arise with the SPI line communications, we need to double-check that we've got the
                    //swap count right. It's not a memory sensitive thing, so we'll allow the extra time
                    if (SwapNumber <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable = SwapNumber - 1;
                    }

                    m_RealTimeSAResult.FFTsPerSlice = (uint)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;

                }

                if(m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.PvT) ||
                    m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.PvTMinMax) )
                {
                    m_RealTimeSAResult.CurrentResult = ResultType.PowerVsTime;

                    m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].CurrentSliceNumber = 
                        m_RealTimeSAConfig.PowerVsTimeSliceNumber;

                    // user request, may be less than available - dependent on set range
                    m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].CurrentNumberOfSlices =
                        m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;

                    retVal = m_FeldsparWBDIFReceiver.GetData(1,
                                                  2048,
                                                  m_RealTimeSAResult,
                                                  m_RxGainCompensation,
                                                  abortHandler);


                    //Because issues can arise with the SPI line communications, we need to double-check that we've got the
                    //swap count right. It's not a memory sensitive thing, so we'll allow the extra time
                    if (PvTSwapNumber <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable = PvTSwapNumber - 1;
                    }

                }

				// grab the FFT FIFO Overflow flag here, not in waitforbufferfull/waitbufferidle (stepped FFT abort method)
				//		or auto so that all methods catch the condition
				if (abortHandler.abortRequested() == false)	
				{
					// grab the FFT FIFO overflow status (and clear the flag) right here
					m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Status.Read();

					m_RealTimeSAResult.FFTFifoOverflow = !(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Status.FFTFifoOverflow == 0);
				}

				// set up a few results so base trigger and auto retrieval can calculate the correct timestamps
				IQResult.ReceiverGainCompensation = m_RxGainCompensation;
				IQResult.ActualIFBW = IQConfig.IfBw;
				IQResult.ActualIFType = IQConfig.IFType;

				// Real-time results carry no trigger delay remainder or interpolation time, so
				// both are zeroed for the base timestamp calculation.
				IQResult.TriggerDelayRemainderInSecs = 0;			// if you have one of those, it is being designed out between FPGA and instrument
				IQResult.TriggerInterpTimeInSecs = 0;				// not in realtime

				// next, process the datavalid event
				if ((IQConfig.HardbopControl != null) && (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.DataValid)))
				{
					// sum up the processing time and compare it to the ADC rate for load analysis - this will limit the analysis to
					// just the GetData and Postprocessing step
					ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.DataValid);
				}
			}

			return retVal;
		}

		public override SacqReturnCODE StopLastAcquisition(AbortHandler abortHandler, int loopCount)
		{
			SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;

			// A null handle makes ShutdownRTSA use a fixed 200 ms delay handle.
			ShutdownRTSA(null);  // no wait handle whatsoever known at this time to cause any trouble in the shutdown

            if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                // There is no floor at 0 here, unlike AutoRetrieval, so a count of 0 gives -1.
                m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable = SwapNumber - 1;
            }
            if (m_RealTimeSAConfig.IsActive(ActiveResults.PvT))
            {
                m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable = PvTSwapNumber - 1;
            }

			return retVal;
		}

		public override bool DoneWithHw()
		{
			// The RTSA engine is only shut down here when neither spectrogram nor PvT is active.
			// Those results keep their capture so it can be read later.
			if ((m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) == false) &&
                (m_RealTimeSAConfig.IsActive(ActiveResults.PvT) == false))
			{
				ShutdownRTSA(null);
			}

			base.DoneWithHw();

            // ensure that the persistence timer is shut down
            lock (this)
            {
                if (m_PersistenceTimer != null)
                {
                    m_PersistenceTimer.Dispose();
                    m_PersistenceTimer = null;
                }
            }

			return true;
		}


        /// <summary>
        /// This method is used to retrieve captured data from hardware.  The normal data access method to handle
        /// normal and multislice acquisitions
        /// </summary>
        /// <param name="settings">Object instance of the type "CapturePlaybackSettings"  Data retrieval parameters.</param>
        /// <param name="results">Object instance of the type "CapturePlaybackResults"  Results of data retrieval.</param>

        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            //Retrieve the input parameter data
            SortedList<RtsaCaptureRange, RtsaCaptureInfo> captureInfo = settings.ReadInfo as SortedList<RtsaCaptureRange, RtsaCaptureInfo>;

            //Confirm that the input parameter data is valid.  If not, the read has failed.
            if (captureInfo == null)
            {
                // If the read info is not a capture-range list, or the length is zero, the method
                // returns without setting any results.
                return;
            }
            if (settings.Length == 0)
            {
                return;
            }

            //Unpack the necessary data to perform the read
            bool overRangeOccurred = false;
            // The buffer mode is taken from the first capture range only. All ranges are assumed
            // to share the same active results.
            bool activeResultsSpectrogram = captureInfo.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.Spectrogram);
            bool activeResultsPvT = captureInfo.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.PvT);

            //ASSUMPTION: The hardware RTSA FFT shift factor has been set and DetectorType is the same for all timestamps
            //ASSUMPTION: The active results are the same for all timestamps.

            //We need to set the correct spectrogram interrupt selections that match the active result types
            //Even though we've set the result types up we've never told the hardware to get it ready.
            m_FeldsparWBDIFReceiver.SetRTSABufferMode(activeResultsSpectrogram, activeResultsPvT, false, settings.AbortHandler);

            if (settings.RawBuffer == null)
            {
                // Each slice needs 1024 × 2 ints of raw storage, so Length slices get Length ×
                // 2048 ints.
                settings.RawBuffer = MemoryManager.GetSegmentInt((int)settings.Length * (1024 * 2));
            }

            ArraySegment<int> rawPtSegment = new ArraySegment<int>(settings.RawBuffer.InnerArray(), settings.RawBuffer.InnerLowerBound, settings.RawBuffer.Count);

            // Channel 0 reads spectrogram data in one contiguous block. Any other channel reads
            // PvT data section by section, through the iterator.
            if (settings.Channel == 0)
            {
                //Spectrogram related

                //It's unknown at this date if we need to perform checks on a TimestampGroup Level.
                //Rather than asking for each slice individually, we want to ask for the larger chunk
                //of continguous data that meets the "Channel" and "GroupAddrSpan" constraints

                m_FeldsparWBDIFReceiver.GetRTSASpectrogramData(rawPtSegment, settings.Offset, (uint)settings.Length, overRangeOccurred, true, settings.AbortHandler);
            }
            else
            {
                // PvT-related
                RtsaCaptureSectionIterator iterator = new RtsaCaptureSectionIterator((uint)settings.Offset, (uint)settings.Length, captureInfo, /* repack = */false);

                while (iterator.MoveNext())
                {
                    RtsaCaptureSection current = iterator.Current;

                    uint groupSize = (uint)(current.End - current.Start);

                    if (settings.OutputBuffer is double[])
                    {
                        // Each section writes 1024 doubles per slice, starting at Start × 1024 in
                        // the output.
                        ArraySegment<double> resultAsArraySegment = new ArraySegment<double>((double[])settings.OutputBuffer, (int)(current.Start * 1024), (int)(groupSize * 1024));

                        m_FeldsparWBDIFReceiver.GetRTSAPowerVsTimeData(
                            rawPtSegment, resultAsArraySegment, ref overRangeOccurred,
                            current.Info.PvTGainCompensation, current.Slice, groupSize, false,
                            current.Info.PvTAverageDetector, current.Info.PvTAverageScale, current.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                    }
                    else if (settings.OutputBuffer is Agilent.Common.MemoryManager.ArraySegmentEx<double>)
                    {
                        Agilent.Common.MemoryManager.ArraySegmentEx<double> resultAsArraySegmentEx = (Agilent.Common.MemoryManager.ArraySegmentEx<double>)settings.OutputBuffer;

                        ArraySegment<double> resultAsArraySegment = new ArraySegment<double>(resultAsArraySegmentEx.InnerArray(), resultAsArraySegmentEx.InnerLowerBound + (int)(current.Start * 1024), (int)(groupSize * 1024));

                        m_FeldsparWBDIFReceiver.GetRTSAPowerVsTimeData(
                            rawPtSegment, resultAsArraySegment, ref overRangeOccurred,
                            current.Info.PvTGainCompensation, current.Slice, groupSize, false,
                            current.Info.PvTAverageDetector, current.Info.PvTAverageScale, current.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                    }
                    else
                    {
                        //Assume Memory spectrogram playback.  Use the internal copy
                        Agilent.SAPhysics.RealTimeSA.SpectrogramPlaybackBuffer spectroOutput = settings.OutputBuffer as Agilent.SAPhysics.RealTimeSA.SpectrogramPlaybackBuffer;

                        ArraySegment<double> resultAsArraySegment = new ArraySegment<double>(spectroOutput.SliceData, (int)(current.Start * 1024), (int)(groupSize * 1024));

                        m_FeldsparWBDIFReceiver.GetRTSAPowerVsTimeData(
                            rawPtSegment, resultAsArraySegment, ref overRangeOccurred,
                            current.Info.PvTGainCompensation, current.Slice, groupSize, false,
                            current.Info.PvTAverageDetector, current.Info.PvTAverageScale, current.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                    }
                }

                results.OverRange = overRangeOccurred;
            }

            // SamplesRead is always reported as Length × 2048, whatever the path. Over-range is
            // only reported for PvT.
            results.SamplesRead = settings.Length * (1024 * 2);
        }

		protected override void SetConfig(SacqBaseConfig configIn)
		{
			m_RealTimeSAConfig = (SacqRealTimeSAConfig)configIn;
		}

		protected override void SetResult(SacqBaseResult resultIn)
		{
			m_RealTimeSAResult = (SacqRealTimeSAResult)resultIn;
		}

		protected override bool SetupReceiver(AbortHandler abortHandler)
		{
			// we will always be ready to acquire when this routine is called

			// we will use whichever FFT buffer is not in use, so
			m_WhichFFTBuffer = 0;

			// need this to cause the auto filter to be re-calculated for every acquisition
			IQConfig.CalFilterAutoScaling = true;

			if (m_RealTimeSAConfig != null)
			{
				DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WBDIF, m_RealTimeSAConfig.ExtendIfFlatness));

				m_RealTimeSAConfig.MaxRBWSetting = caps.MaxRTSARBW;
			}

			// call the RTSA specific receiver setup method instead of the common
			// method supplied at the IQGenerator level specifically because
			// we don't have data buffers to output since we have no extra data to acquire at this level.
			return m_FeldsparWBDIFReceiver.SetupReceiver(m_RealTimeSAConfig);
		}

		protected override void FinishTriggerSetup(AbortHandler abortHandler)
		{
			base.FinishTriggerSetup(abortHandler);

			int displayedAmplitudeBins = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[0].DisplayedAmplitudeBins;
			int singleDifFrequencyBins = 0;
			int displayFrequencyBins = 0;
			int edgeFrequencyBinsOffset = 0;
			int centerFrequencyBinsOffset = 0;
			m_FeldsparWBDIFReceiver.GetDisplayFrequencyBins(IQConfig.IfBw, m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0), m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength, false, ref displayFrequencyBins, ref singleDifFrequencyBins, ref edgeFrequencyBinsOffset, ref centerFrequencyBinsOffset);

			// We have to compensate gain for a spectrogram, but not for spectrum.  So, this
			// method will allow us to explicitly tell the hardware to do what we want at will.
			if (m_ApplyCorrectionGainOffset)
			{
				m_RealTimeSAResult.VideoShift = m_FeldsparWBDIFReceiver.SetRtsaGainCompensation(m_RxGainCompensation);
			}
			else	// needed to debug why dB measurement is off by too much, not used in normal operation
			{
				m_RealTimeSAResult.VideoShift = 0;
				m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.LinearMultiplier = m_DebugLinearOffset;
				m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = 0;
			}

			// Set up the offsets for the spectrogram signal frequency grid.
			// Unlike MHL cal, non-cal acquisitions are both compensated for frequency and dB here
			// Frequency compensation is accomplished with an offset due to a fixed conversion from time-domain PS to frequency-domain IF outside of the
			//        RTSA block.  This results in a constant offset at RBW steps, so none of the data is distorted.  Further, this makes the FSU RT algorithms
			//        place the trigger point correctly in the spectrogram data even though the FGPA has to run a dirty frequency setting.
			// Gain compensation is accomplished here within RTSA block so that the hardware FFT/postfft detectors can make use of the shift.  This
			//        avoids aliasing and sensitivity loss when detectors come into play and shifting later becomes impossible, as would be the only
			//        alternative.
			m_FeldsparWBDIFReceiver.SetupFMTFrequencyAndAmplitudeBinOffsets(0, edgeFrequencyBinsOffset, centerFrequencyBinsOffset, singleDifFrequencyBins, IQConfig.TriggerConfig.UserCenterFrequency, 0, IQConfig.TriggerConfig.UserAmplitudeOffset, m_RealTimeSAResult.VideoShift, false);

			m_RealTimeSAResult.IsDualAcquisition = false;
			m_RealTimeSAResult.DisplayAmplitudeBins = displayedAmplitudeBins;
			m_RealTimeSAResult.DisplayFrequencyBins = displayFrequencyBins;
			m_RealTimeSAResult.SingleDifFrequencyBins = singleDifFrequencyBins;
			m_RealTimeSAResult.EdgeFrequencyBinsOffset = edgeFrequencyBinsOffset;
			m_RealTimeSAResult.CenterFrequencyBinsOffset = centerFrequencyBinsOffset;

			// reset this since re-entrant into this method called from the repeated calls in LateConfigure from Sweep.cs
			// where each iteration has a specified time stamp.
			IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.FreeRun;
		}

		protected override double LimitIFBw(double bw, bool extendFlatness)
		{
			DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WBDIF, extendFlatness));
			// bring the passed in bandwidth inside the real acquisition limits
			double adjustedBW = base.LimitIFBw(bw, extendFlatness);

			// we need to also restrict the effective rbw to the max supported by this acquisition, since it is
			// less than the standard WBDIF acq (due, we believe, to processing limits)
			if (adjustedBW > caps.MaxRealTimeIFBw)
			{
				adjustedBW = caps.MaxRealTimeIFBw;
			}

			return adjustedBW;
		}

		protected override double LimitSampleTime(double st, bool extendFlatness)
		{
			DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WBDIF, extendFlatness));
			// this method does something different than the above - it forces the sample time to be
			// consistant with the real time range
			double adjustedST = base.LimitSampleTime(st, extendFlatness);

			// if implied analysis bw is greater than the max an spectrogram acq can handle, force the sample time adjustment
			double currentRTAnalysisBw = 1.0 / (adjustedST * m_FeldsparWBDIFReceiver.OverSampleRatio);
			// The analysis bandwidth is 1 / (sample time × OverSampleRatio). When it exceeds the
			// real-time limit, the sample time is lengthened to bring it back within that limit.
			if (currentRTAnalysisBw > caps.MaxRealTimeIFBw)
			{
				adjustedST = 1.0 / ((caps.MaxRealTimeIFBw) * m_FeldsparWBDIFReceiver.OverSampleRatio);
			}

			return adjustedST;
		}

		protected bool ShutdownRTSA(WaitHandle handle)
		{
			// now shutdown the calc engine
			DelayWaitHandle waitHandle;

			// check for a null handle to avoid an exception in the constructor
			if (handle == null)
			{
				waitHandle = new DelayWaitHandle(false, 200e-3);
			}
			else
			{
				waitHandle = new DelayWaitHandle(2, handle as EventWaitHandle);
			}

			// After a successful stop, manual-swap histogram and spectrum data are drained into
			// the result buffers, using whatever time the delay handle has left.
			if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.StopRTSA(waitHandle))
			{
				ArraySegment<int> hist, overHist;

				if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) &&
						(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false))
				{
					// These buffers are only filled in manual swap mode.
					hist = new ArraySegment<int>((Int32[])m_RealTimeSAResult.HistogramSignal.Data.Buffer,
						m_RealTimeSAResult.HistogramSignal.Data.Offset,
						m_RealTimeSAResult.HistogramSignal.HistogramMemorySize);
					overHist = new ArraySegment<int>((Int32[])m_RealTimeSAResult.OverflowHistogramSignal.Data.Buffer,
						m_RealTimeSAResult.OverflowHistogramSignal.Data.Offset,
						m_RealTimeSAResult.OverflowHistogramSignal.HistogramMemorySize);

					m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetRawData(1,
						hist,
						waitHandle.TimeRemainingMs, handle);
					m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetRawData(0,
						overHist,
						waitHandle.TimeRemainingMs, handle);
				}

				if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) &&
					(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false))
				{
					ArraySegment<int> data = new ArraySegment<int>((Int32[])m_RealTimeSAResult.SpectrumSignal.Data.Buffer,
											  m_RealTimeSAResult.SpectrumSignal.Data.Offset,
											  2048);

					// The ipm10's block mover is unreliable when the ARM is busy like when FSUs are using MMRs in FMT-based mode.
					// We need to use a delay instead of a null value for waitHandle to avoid an exception in the block_mover.
					m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetRawData(1,
							data,
							waitHandle.TimeRemainingMs, handle);
				}
			}

            bool calcIsActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Spectrum) &&
                               m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;


            bool histIsActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Histogram);



            // The spectrogram IO and the BufferFull polling are stopped only when a spectrum or
            // histogram calculation was running.
            if (calcIsActive || histIsActive)
            {
                //We're going to kill the spectrogram polling thread because we don't need it
                m_FeldsparWBDIFReceiver.StopRTSASpectrogramIO();
                m_FeldsparWBDIFReceiver.SetRTSAPollRate(0, (uint)ReceiverEventsInternal.BufferFullCALC, null);
            }

            // keep the count even if this is a final buffer.  If it is, the spectrogram & PvT counters at least need to keep going.
            if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                ReadSwapCounter(CounterType.spectrogram);
            }
            if (m_RealTimeSAConfig.IsActive(ActiveResults.PvT))
            {
                ReadSwapCounter(CounterType.pvt);
            }

			m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.ResetRTSA();
			return true;
		}

		protected override SacqReturnCODE StartReceiver(AbortHandler abortHandler)
		{
			// wait for the acquisition to start to avoid accidental triggers
			SacqReturnCODE retCode = m_FeldsparWBDIFTrigger.WaitForSettled(IQConfig.TriggerConfig, abortHandler, Timeout.Infinite);	// wait as long as necessary to let the system get to a stable state
			if (retCode == SacqReturnCODE.sacqReturnOK)
			{
				SacqRealTimeSATriggerConfig trigConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

				// get the auto-swap state
				bool autoSwapping = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
				bool onFlyIsActive = (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Spectrum) ? autoSwapping : false);
				bool histIsActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Histogram);
				bool pvtIsActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.PvT);

                //Data to support Spectrum times
                m_RealTimeSAResult.SliceTimes.SetMode(onFlyIsActive, histIsActive);

                //Clear out the types
                if (onFlyIsActive || histIsActive)
                {
                    m_FeldsparWBDIFReceiver.SetRTSABufferMode(onFlyIsActive, histIsActive, pvtIsActive, abortHandler);

                    //Erase the old times, we don't want bogus data in the signal
                    m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.Spectrogram, (UInt64)m_CaptureOffset,
                                                             m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);
                    m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.PvT, (UInt64)m_CaptureOffset,
                                                             m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);

                    m_FeldsparWBDIFReceiver.StartRTSASpectrogramIO(m_RealTimeSAConfig.NumberOfSpectrogramSlices, trigConfig.UpdatesPerTrigger, m_CaptureOffset,
                                                                   m_RealTimeSAConfig.HistogramUpdateRate, abortHandler);

                    //Set the poll rate
                    uint sliceCountReadToFifo = m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;
                    if (onFlyIsActive)
                    {
                        sliceCountReadToFifo = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                    }

                    // The custom poll rate applies only when HistogramUpdateRate is below 1 ms and
                    // more than 10 slices are read per FIFO. The period in milliseconds is the
                    // rate × 1000 × the slice count.
                    if (m_RealTimeSAConfig.HistogramUpdateRate < 0.001)
                    {
                        if (sliceCountReadToFifo > 10)
                        {
                            //Snippet for when hardware supports custom BufferFullEvents polling period
                            m_FeldsparWBDIFReceiver.SetRTSAPollRate((UInt32)(m_RealTimeSAConfig.HistogramUpdateRate * 1000 * sliceCountReadToFifo),
                                                                        (uint)ReceiverEventsInternal.BufferFullCALC, abortHandler);
                        }
                    }
                }

                //"Triggered Acquisition"
				m_FeldsparWBDIFReceiver.Start(true);
			}

			return retCode;
		}

        /// <summary>
        /// This method is used to determine if a new trigger is required.  We do not want to wait again for the FMT to occur
        /// so we are more concerned with the hardware being ready to accept another trigger.  In order to fire off an entire
        /// series of slices equal to UpdatesPerTrigger.
        /// </summary>
        /// <param name="loopCount"></param>
        /// <param name="arming"></param>
        /// <returns></returns>
		private bool NewTriggerRequired(int loopCount, bool arming)
		{
			SacqRealTimeSATriggerConfig trigConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

			// No new trigger is ever needed on loop 0, and none is needed without a real-time
			// trigger config.
			if ((loopCount != 0) && (trigConfig != null))
			{
                if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false)
                {
                    // now if the user has requested a trigger after so many counts, honor that
                    if (trigConfig.UpdatesPerTrigger != 0)
                    {
                        // new trigger on boundary of update rate
                        if ((loopCount % (long)trigConfig.UpdatesPerTrigger) == 0)
                        {
                            // on modulo number of counts a trigger is always needed when not arming,
                            // when arming only for triggers other than free run FDDA
                            if (arming == false)
                            {
                                return true;
                            }
                            else if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false &&
                                     m_RealTimeSAConfig.TriggerConfig.TriggerType != TriggerSource.FreeRunFDDA)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    bool postTriggerRequirementsMet = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSAPostTriggerComplete();

                    // In auto-swap mode without a required spectrogram or PvT, a completed
                    // post-trigger only rearms on an UpdatesPerTrigger boundary.
                    if (postTriggerRequirementsMet &&
                        m_RealTimeSAConfig.IsRequired(ActiveResults.Spectrogram) == false &&
                        m_RealTimeSAConfig.IsActive(ActiveResults.PvT) == false)
                    {
                        postTriggerRequirementsMet = false;

                        //Support Max Hold repeat times
                        if (trigConfig.UpdatesPerTrigger != 0 && (loopCount % (long)trigConfig.UpdatesPerTrigger) == 0)
                        {
                            return true;
                        }
                    }
                    else if (postTriggerRequirementsMet == true && m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0)
                    {
                        //We need to swap the capture routine if the slice count meets our user requirements.  RTSA requires
                        //the need to abort the acquisition in this case.
                        ReadSwapCounter(CounterType.spectrogram);

                        // Once the capture target has been reached, no rearm happens, so the
                        // captured slices are kept.
                        if (this.SwapNumber >= (long)m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
                        {
                            postTriggerRequirementsMet = false;    
                        }
                    }

                    return postTriggerRequirementsMet;
                }
			}

			return false;
		}

        /// <summary>
        /// This is used to determine if a full trigger sequence must be performed again by examining the
        /// trigger type.  Some trigger types don't require an entire synchronization sequence.
        /// </summary>
        /// <param name="loopCount"></param>
        /// <returns></returns>
        private bool NewFMTPollRequired(int loopCount)
        {
            //Support Max Hold repeat times
            SacqRealTimeSATriggerConfig trigConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

            if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false &&
                m_RealTimeSAConfig.TriggerConfig.TriggerType == TriggerSource.FreeRunFDDA)
            {
                // A FreeRunFDDA in manual swap mode polls on loop 0 and on every UpdatesPerTrigger
                // boundary. It does not do a full rearm.
                if (loopCount == 0)
                {
                    return true;
                }
                // new trigger on boundary of update rate
                if ((trigConfig.UpdatesPerTrigger != 0) && 
                    ((loopCount % (long)trigConfig.UpdatesPerTrigger) == 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method is used to read the data as well as adjust the result type
        /// Since each result type isn't saved concurrently, we maintain the same
        /// counter number.  Ideally, we could continue to move forward but we've
        /// opted to verify between counters, so that we can assure we're ready for
        /// the next step in the postprocessing phase
        /// </summary>
        /// <param name="which"></param>
        /// <returns></returns>
        private long ReadSwapCounter(CounterType which)
        {
            switch (which)
            {
                case CounterType.spectrogram:

                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                    UInt32 count = (UInt32)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter;

                    //As a work-around, we were using the COUNTER_FIFO_LIMIT variable in the RTSA driver
                    //to tell the hardware not to let the counter go beyond a certain value.  The later
                    //revisions removed the SPI control of it and this is the work-around.  Some customers are seeing
                    //this issue which is why we've added it since we don't know what their hardware can support
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0 &&
                        (count > m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices))
                    {
                        count = (UInt32)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
                    }

                    // A register value below the last one read counts as exactly one rollover. If
                    // two rollovers happen between reads, only one is counted, so the counter has
                    // to be read at least once per 8388608 slices.
                    if (count < m_LastSwapRegNumber)
                    {
                        //We've rolled over, track it
                        m_SwapNumberRollCount++;

                        // The roll count is a UInt32, so it can never exceed MAX_ROLLOVERS (2^40 -
                        // 1). This reset therefore never fires, and the UInt32 itself wraps to
                        // zero after 2^32 increments.
                        if (m_SwapNumberRollCount > MAX_ROLLOVERS)
                        {
                            m_SwapNumberRollCount = 0;
                        }
                    }

                    // The hardware register is 23 bits, so each rollover adds 8388608 slices; e.g.
                    // roll count 2 and register 100 give 2 × 8388608 + 100 = 16777316. The product
                    // is computed in unsigned 32-bit arithmetic before widening to long, so it
                    // wraps once the roll count exceeds 511.
                    m_SwapNumber = (long)(count + (m_SwapNumberRollCount * 8388608u));

                    m_LastSwapRegNumber = count;

                    return m_SwapNumber;

                case CounterType.pvt:

                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Read();
                    UInt32 pvtcount = (UInt32)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Counter;

                    //As a work-around, we were using the COUNTER_FIFO_LIMIT variable in the RTSA driver
                    //to tell the hardware not to let the counter go beyond a certain value.  The later
                    //revisions removed the SPI control of it and this is the work-around.  Some customers are seeing
                    //this issue which is why we've added it since we don't know what their hardware can support
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0 &&
                        (pvtcount > m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices))
                    {
                        pvtcount = (UInt32)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
                    }

                    // The PvT rollover is detected the same way, by a register value below the
                    // last one read. The PvT and spectrogram counters are never compared with each
                    // other.
                    if (pvtcount < m_LastPvTSwapRegNumber)
                    {
                        //We've rolled over, track it
                        m_PvTSwapNumberRollCount++;

                        if (m_PvTSwapNumberRollCount > MAX_ROLLOVERS)
                        {
                            m_PvTSwapNumberRollCount = 0;
                        }
                    }

                    // The PvT count uses the same 23-bit rollover arithmetic as the spectrogram
                    // count. Its roll count and last register value are tracked separately.
                    m_PvTSwapNumber = (long)(pvtcount + (m_PvTSwapNumberRollCount * 8388608u));

                    m_LastPvTSwapRegNumber = pvtcount;

                    return m_PvTSwapNumber;
            }
            // An unrecognised CounterType changes no state and returns 0.
            return 0;
        }

        /// <summary>
        /// This method is used to determine how many slices are available with respect to the current acquisition
        /// settings.  The availability should be hardware driven, but because of hardware issues on the falcon, we
        /// need to determine this within the legacy code.
        /// </summary>
        /// <returns></returns>
        private bool RequiredSlicesReceived()
        {
            bool ready = false;

            if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) ||
                m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) ||
                m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {

                long spectrogramEndSlice = Int64.MinValue;
                long histogramEndSlice = Int64.MinValue;

                if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                {
					//SwapNumber (the latest sweep captured) is compared with the following, because if condition
					//shown below is met we've definitely got the buffer full condition for the histogram in auto continuous swap mode
                    histogramEndSlice = m_RealTimeSAConfig.HistogramNumber + 1 - m_RealTimeSAConfig.SpectrogramCaptureOffset;
                }

                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) ||
                    m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                {
					//SwapNumber (the latest sweep captured) is compared with the following, because if condition
					//shown below is met we've definitely got the buffer full condition for the spectrum/Spectrogram (depending on the active result)
					//in auto continuous swap mode
                    spectrogramEndSlice = (m_RealTimeSAConfig.SpectrogramSliceNumber +
                                                        m_RealTimeSAConfig.NumSpectrogramSlicesToReturn -
                                                        m_RealTimeSAConfig.SpectrogramCaptureOffset);
                }

                // An inactive result leaves its end slice at Int64.MinValue, so Max picks the
                // active one.
                long slicesRequired = Math.Max(spectrogramEndSlice, histogramEndSlice);

                if (SwapNumber >= (long)slicesRequired)
                {
                    ready = true;
                }
            }
            else
            {
                //Pvt is the only one
                long slicesRequired = m_RealTimeSAConfig.PowerVsTimeSliceNumber +
                                        m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn -
                                        m_RealTimeSAConfig.PvTCaptureOffset;

                if (PvTSwapNumber >= (long)slicesRequired)
                {
                    ready = true;
                }
            }

            return ready;
        }

        /// <summary>
        /// This method is used to calculate the window capabilities as well as determine how many
        /// detectors are supported by this hardware.  It's important to note that these vars and the data
        /// determined within this method wind up in a hashtable.  The hastable items do NOT reset automatically
        /// and could be seen as problematic when looking at the hwcaps dialog this defect may be addressed at either
        /// level or both.  At this time, this function while setting up the capabilities on the RTSA path is only
        /// called by the Init() method.
        /// </summary>
        /// <param name="maxIFBW"></param>
        /// <param name="minLength"></param>
		private void AddFFTWindowInfoToHWCapability(double maxIFBW, int minLength)
		{
			// go over all window types and window lengths taking note of the  
			//		RBW, ENBW, and detector type support for each.  Unfortunately this doesn't
			//		cross the RBW and shape values, since the hardware doesn't support those.
			FFTWindowType[] windowsToTry = (FFTWindowType[])Enum.GetValues(typeof(FFTWindowType));
			for (int i = 0; i < windowsToTry.Length; i++)
			{
				m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Window = windowsToTry[i];

				int[] windowLengthsToTry = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLengths;
				for (int j = 0; j < windowLengthsToTry.Length; j++)
				{
					m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength = windowLengthsToTry[j];

					Int32 actualWindowLength = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength;
					Double windowrbwRatio = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowRbwRatio;

					// flag a window as supported if it has a length longer than the required FFT
					if (actualWindowLength > minLength)
					{
						m_HWCapabilitiesContainer.AddRtsaWindow(windowsToTry[i].ToString(), windowsToTry[i], actualWindowLength, windowrbwRatio, maxIFBW);
					}
				}
			}
		}

		private ArrayList CreateMinAcquisitionTimeInfo(double maxRTSAIFBW , double maxIFBW , bool dualAcquisition)
		{
			//Calculates the minimum acquisition Times for each of the result groups...
            //Use RtsaMinimumAcquisitionTimes CalFile for values
			ArrayList alRTSA = new ArrayList();
			int listLength = 4;

			double singleMaxBW = maxRTSAIFBW;
			double dualMaxBW = maxRTSAIFBW;

			// Dual mode adds rows 4 to 6 at the full real-time bandwidth. Rows 0 to 3 use half the
			// anchor bandwidth.
			if (dualAcquisition)
			{
				listLength = 7;
				singleMaxBW = maxIFBW / 2;
			}


			for (int x = 0; x < listLength; x++)
			{
				Hashtable hashRTSAMinAcqTimes = new Hashtable();
				ActiveResults results = ActiveResults.Histogram;
				// Row x takes calibration value x. The array has 8 entries, and at most 7 are
				// used.
				double minAcquisitionTime = m_RtsaMinAcqTimes[x];
				double maxBWSupported = singleMaxBW;

				switch(x)
				{
					case 0:
						results = ActiveResults.Histogram | ActiveResults.Spectrum;
						maxBWSupported = singleMaxBW;
						break;
					case 4:
						results = ActiveResults.Histogram | ActiveResults.Spectrum;
                        maxBWSupported = dualMaxBW;
						break;
					case 1:
						results = ActiveResults.Spectrum | ActiveResults.Spectrogram;
						maxBWSupported = singleMaxBW;
						break;
					case 5:
						results = ActiveResults.Spectrum | ActiveResults.Spectrogram;
                        maxBWSupported = dualMaxBW;
						break;
					case 2:
						results = ActiveResults.Histogram | ActiveResults.Spectrogram;
						maxBWSupported = singleMaxBW;
						break;
                    case 6:
                        results = ActiveResults.Histogram | ActiveResults.Spectrogram;
                        maxBWSupported = dualMaxBW;
                        break;
					case 3:
						results = ActiveResults.PvT;
						maxBWSupported = singleMaxBW;
						break;
				}
				hashRTSAMinAcqTimes.Add("ActiveResults" , results);
				hashRTSAMinAcqTimes.Add("MinAcquisitionTime" , minAcquisitionTime);
				hashRTSAMinAcqTimes.Add("MaxIFBWSupported" , maxBWSupported);
				alRTSA.Add(hashRTSAMinAcqTimes);
			}
			return alRTSA;
		}

        private void CalFileChanged(object sender, CalFileChangedEventArgs args)
        {
            BasicCalFile calFile = (BasicCalFile)sender;

            if (args == null)
            {
                //We need to initialize the values because this is the startup case
                for (int i = 0; i < m_RtsaMinAcqTimes.Length; i++)
                {
                    try
                    {
                        // Cal file items are 1-based, so array slot i reads item i + 1. A missing
                        // item leaves the existing value in that slot.
                        m_RtsaMinAcqTimes[i] = calFile[i + 1];
                    }
                    catch
                    {
                        //The specification may not exist. It's not important to catch it at this time.  We'll let the
                        //formula produce the correct output based on it's default, which shouldn't be zero.
                    }
                }

                return;
            }

            //1 based indexes
            //args.Index - 1 because values are 1 based and the array elements are 0 based

            int rTSAIndex = args.Index - 1; 

            // Changes outside the 8 slots are ignored.
            if (rTSAIndex < m_RtsaMinAcqTimes.Length && rTSAIndex >= 0)
            {
                m_RtsaMinAcqTimes[args.Index - 1] = args.Value;
            }
        }

        //Used to capture pre-calculated min time values from the FSU Cal file
        private double[] m_RtsaMinAcqTimes;
	}
}
