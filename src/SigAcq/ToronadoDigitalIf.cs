/*
 * Drives a digital IF processor through named hardware latches, and answers preview questions
 * about its filters without touching the hardware. Bind attaches the latches, opens the driver
 * session and finds the demodulator, DMA and memory-controller components; Init then resets the
 * processor. SetIfBandwidth programs decimation, filter mode, stage delays and scale from a
 * bandwidth table. SetVideoProcessing assigns up to four detector channels to four VBW filter
 * slots, then programs detector modes, averaging, VBW codes and settling times. Cached values
 * decide when latches are rewritten, and several derived values are read back from latches, so the
 * order of writes matters.
 */
namespace HADS.SigAcq
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    using Agilent.Physics.Timing;
    using NativeWrapper;
    
    //---------------------------------------------------------------
    public class ToronadoDigitalIf : LogicalMeasHW 
    {
        /// <summary>
        /// Rate of processed samples. SampleClockRate returns it, PreviewIfBwDelayInSec divides
        /// sample delays by it, and the prefilter formulas use half of it. MaxSampleRate is that
        /// half, 1.5e7, and MaxWidebandSampleRate is three times the half, 4.5e7.
        /// </summary>
        protected const double sm_ToronadoClockRate = 3.0E7;         // samples/sec
        protected const int    sm_ToronadoMaxSamples = 5000000;      // total bytes
        /// <summary>
        /// Four detector channels and four VBW filter slots. These counts size m_DetectorInfo,
        /// m_VbwInfo and the per-slot caches, and cap channelCount in SetVideoProcessing and
        /// PreviewChannelsUsed. They also match the four latches vbw0, vbw1, vbw0_2 and vbw1_2,
        /// which SetVideoBandwidth picks by slot number 0 to 3.
        /// </summary>
        protected const int    sm_AvailableChannels = 4;
        protected const int    sm_AvailableVbws = 4;
        /// <summary>
        /// Interrupt mask that VerifyCountDone passes to VerifyInterruptBit, which then blocks
        /// until the frequency counter signals it is done.
        /// </summary>
        protected const UInt32 sm_IntCountDone = 0x20;               // bit for count done
        /// <summary>
        /// Reference pair exposed by ReferenceIFBWInHz and ReferenceIFBWSettlingInSecs: 5 ms of
        /// settling at a 30 kHz IF bandwidth.
        /// </summary>
        protected const double sm_ReferenceIFBWInHz = 30000.0;         // Hz
        protected const double sm_ReferenceIFBWSettlingInSecs = 0.005; // seconds
        protected const double sm_MinFlattopSampleRate = 14.525;
        /// <summary>
        /// MinSampleRate reports this Gaussian figure.
        /// </summary>
        protected const double sm_MinGaussianSampleRate = 14.305;
        /// <summary>
        /// Constant false, read through the virtual isT2Hardware. SetIfBandwidth counts a change of
        /// acquisition type as a reason to reprogram only when that property returns true.
        /// </summary>
        protected const bool m_isT2Hardware = false;
        protected const UInt32 sm_analogControlRev1 = 33;  // Control Code version 033 is the Performance Center version (PVM + Analog Demod)

        /// <summary>
        /// Wait-result indices as the switch in VerifyInterruptBit treats them: 0 means the
        /// interrupt completed and 1 means the abort event fired.
        /// </summary>
        private const int COMPLETE_EVENT = 0;
        private const int ABORT_EVENT = 1;

        /// <summary>
        /// Base device path. Bind appends HardwareSuffix to it and opens the IOSession with the
        /// result, so it must be set before Bind. Each call to Bind appends the suffix again.
        /// </summary>
        public String DriverName;

        /// <summary>
        /// Each ManagedLatch wraps one named hardware field and has no effect until Bind attaches
        /// it. Fields ending in _2 form a second bank: SetVideoBandwidth sends VBW slots 2 and 3
        /// there, and single-detector QPD uses it. Setters such as DecSquared and InterpScale write
        /// both banks.
        /// </summary>
        public ManagedLatch ml_SoftReset = new ManagedLatch("SoftReset", "A_SoftReset");
        public ManagedLatch ml_intRequest = new ManagedLatch("intRequest", "A_IntRequest");
        public ManagedLatch ml_rbwScl_decCoarse = new ManagedLatch("rbwScl_decCoarse", "A_DecCoarse");
        public ManagedLatch ml_rbwScl_decFine = new ManagedLatch("rbwScl_decFine", "A_DecFine");
        public ManagedLatch ml_rbwScl_decVideo = new ManagedLatch("rbwScl_decVideo", "A_DecVideo");
        public ManagedLatch ml_mixerMod_hilbPeakg = new ManagedLatch("mixerMod_hilbPeakg", "A_HilbPeakg");
        public ManagedLatch ml_fltEn_filtMode = new ManagedLatch("fltEn_filtMode", "A_FiltMode");
        public ManagedLatch ml_fltEn_flatWide = new ManagedLatch("fltEn_flatWide", "A_FlatWide0");
        public ManagedLatch ml_rbwDly_prefiltComp = new ManagedLatch("rbwDly_prefiltComp", "A_PrefiltComp");
        /// <summary>
        /// Holds the eight 3-bit stage delays that the RbwDelays setter packs from a table
        /// alignment code. IndividualRbwDelays unpacks them for the gain and scale calculations.
        /// </summary>
        public ManagedLatch ml_rbwDly_rbwDelays = new ManagedLatch("rbwDly_rbwDelays", "A_RbwDelays");
        public ManagedLatch ml_interp_decSquared = new ManagedLatch("interp_decSquared", "A_DecSquared");
        public ManagedLatch ml_interp_interpScale = new ManagedLatch("interp_interpScale", "A_InterpScale");
        public ManagedLatch ml_interp_interpClear = new ManagedLatch("interp_interpClear", "A_InterpClear");
        public ManagedLatch ml_interp_recon3x = new ManagedLatch("interp_recon3x", "A_Recon3x");
        public ManagedLatch ml_interp_decSquared_2 = new ManagedLatch("interp_decSquared", "A_DecSquared_2");
        public ManagedLatch ml_interp_interpScale_2 = new ManagedLatch("interp_interpScale", "A_InterpScale_2");
        public ManagedLatch ml_interp_interpClear_2 = new ManagedLatch("interp_interpClear", "A_InterpClear_2");
        public ManagedLatch ml_interp_recon3x_2 = new ManagedLatch("interp_recon3x", "A_Recon3x_2");
        public ManagedLatch ml_rbwScl_scaleRbw = new ManagedLatch("rbwScl_scaleRbw", "A_ScaleRbw");
        public ManagedLatch ml_mixerMod_mixMod = new ManagedLatch("mixerMod_mixMod", "A_MixMod");
        public ManagedLatch ml_mixerMod_invQ = new ManagedLatch("mixerMod_invQ", "A_InvQ");
        public ManagedLatch ml_vbwBw_vbw0 = new ManagedLatch("vbwBw_vbw0", "A_Vbw0");
        public ManagedLatch ml_vbwBw_vbw1 = new ManagedLatch("vbwBw_vbw1", "A_Vbw1");
        public ManagedLatch ml_vbwBw_vbw0_2 = new ManagedLatch("vbwBw_vbw0", "A_Vbw0_2");
        public ManagedLatch ml_vbwBw_vbw1_2 = new ManagedLatch("vbwBw_vbw1", "A_Vbw1_2");
        public ManagedLatch ml_dacSel_audio623 = new ManagedLatch("dacSel_audio623", "A_Audio623");
        public ManagedLatch ml_dacSel_dacDec = new ManagedLatch("dacSel_dacDec", "A_DacDec");
        public ManagedLatch ml_dacSel_dacAttn = new ManagedLatch("dacSel_dacAttn", "A_DacAttn");
        public ManagedLatch ml_dacSel_dacInvMsb = new ManagedLatch("dacSel_dacInvMsb", "A_DacInvMsb");
        public ManagedLatch ml_selPreVbw_selPreVbw0 = new ManagedLatch("selPreVbw_selPreVbw0", "A_SelPreVbw0");
        public ManagedLatch ml_selPreVbw_selPreVbw1 = new ManagedLatch("selPreVbw_selPreVbw1", "A_SelPreVbw1");
        public ManagedLatch ml_selPreVbw_preVbwGain0 = new ManagedLatch("selPreVbw_preVbwGain0", "A_PreVbwGain0");
        public ManagedLatch ml_selPreVbw_preVbwGain1 = new ManagedLatch("selPreVbw_preVbwGain1", "A_PreVbwGain1");
        public ManagedLatch ml_selPreVbw_preVbwOffset0 = new ManagedLatch("selPreVbw_preVbwOffset0", "A_PreVbwMuxOffset0");
        public ManagedLatch ml_selPreVbw_preVbwOffset1 = new ManagedLatch("selPreVbw_preVbwOffset1", "A_PreVbwMuxOffset1");
        public ManagedLatch ml_adcCtl_adcInvMsb = new ManagedLatch("adcCtl_adcInvMsb", "A_AdcInvMsb");
        public ManagedLatch ml_fltEn_detSource = new ManagedLatch("fltEn_detSource", "A_DetSource");
        public ManagedLatch ml_freqCtl_magOffs = new ManagedLatch("freqCtl_magOffs", "A_MagOffs");
        public ManagedLatch ml_freqOff_freqOffs = new ManagedLatch("freqOff_freqOffs", "A_FreqOffs");
        public ManagedLatch ml_bvwCtl_filtAcum0 = new ManagedLatch("bvwCtl_filtAcum0", "A_FiltAcum0");
        public ManagedLatch ml_bvwCtl_filtAcum1 = new ManagedLatch("bvwCtl_filtAcum1", "A_FiltAcum1");
        public ManagedLatch ml_bvwCtl_qpd = new ManagedLatch("bvwCtl_qpd", "A_Qpd");
        public ManagedLatch ml_bvwCtl_vbwDecay = new ManagedLatch("bvwCtl_vbwDecay", "A_VbwDecay");
        public ManagedLatch ml_bvwCtl_phWrap0 = new ManagedLatch("bvwCtl_phWrap0", "A_PhWrap0");
        public ManagedLatch ml_bvwCtl_phWrap1 = new ManagedLatch("bvwCtl_phWrap1", "A_PhWrap1");
        public ManagedLatch ml_bvwCtl_postDist0 = new ManagedLatch("bvwCtl_postDist0", "A_PostDist0");
        public ManagedLatch ml_bvwCtl_postDist1 = new ManagedLatch("bvwCtl_postDist1", "A_PostDist1");
        public ManagedLatch ml_bvwCtl_selDist0 = new ManagedLatch("bvwCtl_selDist0", "A_PreDist0");
        public ManagedLatch ml_bvwCtl_selDist1 = new ManagedLatch("bvwCtl_selDist1", "A_PreDist1");
        public ManagedLatch ml_bvwCtl_filtAcum0_2 = new ManagedLatch("bvwCtl_filtAcum0", "A_FiltAcum0_2");
        public ManagedLatch ml_bvwCtl_filtAcum1_2 = new ManagedLatch("bvwCtl_filtAcum1", "A_FiltAcum1_2");
        public ManagedLatch ml_bvwCtl_qpd_2 = new ManagedLatch("bvwCtl_qpd", "A_Qpd_2");
        public ManagedLatch ml_bvwCtl_vbwDecay_2 = new ManagedLatch("bvwCtl_vbwDecay", "A_VbwDecay_2");
        public ManagedLatch ml_bvwCtl_phWrap0_2 = new ManagedLatch("bvwCtl_phWrap0", "A_PhWrap0_2");
        public ManagedLatch ml_bvwCtl_phWrap1_2 = new ManagedLatch("bvwCtl_phWrap1", "A_PhWrap1_2");
        public ManagedLatch ml_bvwCtl_postDist0_2 = new ManagedLatch("bvwCtl_postDist0", "A_PostDist0_2");
        public ManagedLatch ml_bvwCtl_postDist1_2 = new ManagedLatch("bvwCtl_postDist1", "A_PostDist1_2");
        public ManagedLatch ml_bvwCtl_selDist0_2 = new ManagedLatch("bvwCtl_selDist0", "A_PreDist0_2");
        public ManagedLatch ml_bvwCtl_selDist1_2 = new ManagedLatch("bvwCtl_selDist1", "A_PreDist1_2");
        public ManagedLatch ml_peakCtl_detMode0 = new ManagedLatch("peakCtl_detMode0", "A_DetMode0");
        public ManagedLatch ml_peakCtl_detMode1 = new ManagedLatch("peakCtl_detMode1", "A_DetMode1");
        public ManagedLatch ml_peakCtl_detMode2 = new ManagedLatch("peakCtl_detMode2", "A_DetMode2");
        public ManagedLatch ml_peakCtl_detMode3 = new ManagedLatch("peakCtl_detMode3", "A_DetMode3");
        public ManagedLatch ml_peakCtl_peakLog0 = new ManagedLatch("peakCtl_peakLog0", "A_PeakLog0");
        public ManagedLatch ml_peakCtl_peakLog1 = new ManagedLatch("peakCtl_peakLog1", "A_PeakLog1");
        public ManagedLatch ml_peakCtl_peakLog0_2 = new ManagedLatch("peakCtl_peakLog0", "A_PeakLog0_2");
        public ManagedLatch ml_peakCtl_peakLog1_2 = new ManagedLatch("peakCtl_peakLog1", "A_PeakLog1_2");
        public ManagedLatch ml_freqOff_freqLockBw = new ManagedLatch("freqOff_freqLockBw", "A_FreqLockBw");
        public ManagedLatch ml_freqOff_carrTrack = new ManagedLatch("freqOff_carrTrack", "A_CarrTrack");
        public ManagedLatch ml_freqOff_clrFreqLock = new ManagedLatch("freqOff_clrFreqLock", "A_ClrFreqLock");
        public ManagedLatch ml_freqOff_freqGateEn = new ManagedLatch("freqOff_freqGateEn", "A_FreqGateEn");
        public ManagedLatch ml_freqOff_freqDetBw = new ManagedLatch("freqOff_freqDetBw", "A_FreqGateBw");
        public ManagedLatch ml_phLock_phaseLockEn = new ManagedLatch("phLock_phaseLockEn", "A_PhaseLockEn");
        public ManagedLatch ml_phLock_phaseLockBw = new ManagedLatch("phLock_phaseLockBw", "A_PhaseLockBw");
        /// <summary>
        /// Backs PrefiltCompLocation. SetPrefilterCompensation writes the computed location here,
        /// capped at 117964, and IQNetGainInLog2 reads it back as a fraction of 131072.
        /// </summary>
        public ManagedLatch ml_ZeroLocation = new ManagedLatch("rbwDly_zeroLocation", "A_ZeroLocation");
        public ManagedLatch ml_DitherOn = new ManagedLatch("mixerMod_ditherOn", "A_DitherOn");
        /// <summary>
        /// Read by ControlCodeVersion. ResetDigitalIf runs its full processor-reset sequence only
        /// when this reads 13649 or more.
        /// </summary>
        public ManagedLatch ml_fwRevisionID = new ManagedLatch("A_ControlCodeVersion", "A_ControlCodeVersion");
        public ManagedLatch ml_freqCount_CntClr = new ManagedLatch("freqCount_CntClr", "A_FreqCountClear");
        public ManagedLatch ml_freqCount_CntEn = new ManagedLatch("freqCount_CntEn", "A_FreqCountEnable");
        public ManagedLatch ml_freqCount_zeroCrossCount = new ManagedLatch("freqCount_zeroCrossCount", "A_ZeroCrossCount");
        public ManagedLatch ml_freqCount_countPeriod = new ManagedLatch("freqCount_countPeriod", "A_CountPeriod");
        public ManagedLatch ml_freqCount_deltaPhase = new ManagedLatch("freqCount_deltaPhase", "A_DeltaPhase");
        public ManagedLatch ml_freqCount_countDone = new ManagedLatch("freqCount_countDone", "A_CountDone");
        /// <summary>
        /// Sweep state-machine controls. Both forced-settling methods clear trigger qualification
        /// and CPU stop, pulse the start latch from 0 to 1, wait, then set CPU stop back to 1.
        /// </summary>
        public ManagedLatch ml_SweepCpuStop = new ManagedLatch("sweCtl_cpu_stop", "A_SweCtl_Cpu_Stop");
        public ManagedLatch ml_TriggerEnableQualified = new ManagedLatch("sweCtl_triggerEnableQualified", "A_TriggerEnableQualified");
        public ManagedLatch ml_StartNewSweep = new ManagedLatch("sweCtl_start", "A_SweCtl_Start");
        public ManagedLatch ml_track_n_hold = new ManagedLatch("holdTicks_trackNHold", "A_TrackNHold");
        public ManagedLatch ml_hold_suppress = new ManagedLatch("suppress_select", "A_Suppress");
        public ManagedLatch ml_dacSel_dacMode = new ManagedLatch("dacSel_dacMode", "A_DacMode");
        public ManagedLatch ml_dacSel_dacSource = new ManagedLatch("dacSel_dacSource", "A_DacSource");
        public ManagedLatch ml_dac_off_sel = new ManagedLatch("dac_offSel", "A_DacOffSel");
        public ManagedLatch ml_dac_off_swp = new ManagedLatch("dac_offSwp", "A_DacOffSwp");
        public ManagedLatch ml_dac_output_hold = new ManagedLatch("dac_outputHold", "A_DacOutputHold");
        public ManagedLatch ml_dac_final_shift = new ManagedLatch("dacSel_dacShift0", "A_DacShift0");
        public ManagedLatch ml_dacSel_dacShift1 = new ManagedLatch("dacSel_dacShift1", "A_DacShift1");
        public ManagedLatch ml_dac_offs1 = new ManagedLatch("dac_offs1", "A_DacOffs1");

        // CONTROL CODE reset, processor reset, and frame-sync control
        public ManagedLatch ml_sys_dcm_reset = new ManagedLatch("A_ProcessorReset", "A_ProcessorReset");
        /// <summary>
        /// Lock status read after each processor reset pulse in ResetDigitalIf; any nonzero value
        /// ends that retry loop.
        /// </summary>
        public ManagedLatch ml_dcm_sys_locked = new ManagedLatch("processorResetStatus_dcmLocked", "A_DcmSysLocked");
        public ManagedLatch ml_mem_dcm_reset = new ManagedLatch("procSync_dcmReset_frameSyncReset", "A_FrameSyncReset");
        public ManagedLatch ml_dcm_mem_locked = new ManagedLatch("frameSyncResetStatus_dcmLocked", "A_DcmMemLocked");
        public ManagedLatch ml_trig_soft_rst = new ManagedLatch("trigger_soft_rst", "A_TriggerSoftReset");

        // Various settling parameters
        protected double m_bwSettlingGaussian = 4.17;       // ms
        protected double m_bwSettlingFlattop = 11.98;       // ms

        /// <summary>
        /// Source of every IF bandwidth lookup: coarse and fine decimation, alignment code, delays
        /// and factors for SetIfBandwidth and all the Preview methods.
        /// </summary>
        private ToronadoIfBwTables m_IfBwInfoTable;
        /// <summary>
        /// Result of SetVideoProcessing for each detector channel. An entry whose index is -1 gets
        /// no detector mode and is not counted in m_ChannelsUsed.
        /// </summary>
        private DetectorInfo[] m_DetectorInfo;

        /// <summary>
        /// Four VBW filter slots, each with a bandwidth, an average type, a filters code and two
        /// detectors. During assignment a vbw of 0.0 marks a slot as free, and during programming
        /// it marks a slot to skip, so a requested VBW of 0 Hz looks like an empty slot.
        /// </summary>
        private VbwInfo[] m_VbwInfo;
        /// <summary>
        /// Number of detector channels that SetVideoProcessing actually programmed. It is raised to
        /// four when three are used, or when two are used with QPD.
        /// </summary>
        private int m_ChannelsUsed = 0;

        /// <summary>
        /// Average type last programmed for each slot. CalculateVBWSettling and SetVideoBandwidth
        /// compare the new type against it to detect a switch into log-power averaging, so
        /// SetVideoProcessing updates it only after those calls.
        /// </summary>
        private VBWAverageType[] m_PreviousAverageTypes = new VBWAverageType[sm_AvailableChannels]; // remeber the average types

        /// <summary>
        /// Stays null for simulated hardware, and VerifyInterruptBit then returns true at once.
        /// </summary>
        private IOSession m_ToronadoIOSession = null;
        private ToronadoIfBwFreqResponse m_IfBwFreqResponse;
        /// <summary>
        /// Found by name in Bind and can be null. SetDecimation, SetIfBandwidth and
        /// SetVideoProcessing check it before calling it.
        /// </summary>
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemod = null;
        private ToronadoDmaDriver m_ToronadoDmaDriver = null;
        /// <summary>
        /// When present, it is set up again at the end of each ResetDigitalIf.
        /// </summary>
        private ToronadoMemoryController m_ToronadoMemoryController = null;

        /// <summary>
        /// Holds -1 until the first SetIfBandwidth, so that first call always sees a change and
        /// programs the filter. ForceWideVBWSettling divides by this value through IfBandwidth.
        /// </summary>
        private double m_CurrentIfBw = -1.0;
        private IfBwTypeSELECT m_CurrentIfBwType = IfBwTypeSELECT.ifbwUNKNOWN;
        /// <summary>
        /// Last bandwidth and filters code written for each VBW slot. SetVideoBandwidth skips its
        /// latch writes when both match, unless m_UpdateVbw or forceSetup is set.
        /// </summary>
        private double[] m_CurrentVbws;
        private int[] m_CurrentFiltAcums;
        /// <summary>
        /// Set after an IF bandwidth change, or after a forced wide settling, so that following
        /// SetVideoBandwidth calls rewrite filters even when the cached values match.
        /// SetVideoProcessing clears it at its end.
        /// </summary>
        private bool m_UpdateVbw = false;
        /// <summary>
        /// EMI band that ClearAndSetQPD passes to the QPD VBW setters; SetEMIBand replaces it.
        /// </summary>
        private EmiBand m_emiBand = EmiBand.EMI_BAND_A;

        /// <summary>
        /// modes[0] and channelCount from the last SetVideoProcessing call. The next call uses them
        /// to detect leaving QPD mode and to choose which bank to force wide.
        /// </summary>
        private DetectorMode m_previousDetectorMode = DetectorMode.VIDEO_SAMPLE;
        private int m_previousChannelCount = 0;

        /// <summary>
        /// Rising and falling bandwidths per band, in Hz. SetQPDVideoBandwidthChirp converts each
        /// pair into the vbw0 and vbwDecay codes.
        /// </summary>
        private double EMI_BAND_A_VBWfalling = 0.4;  //Hz 
        private double EMI_BAND_A_VBWRising = 5.0;   //Hz

        private double EMI_BAND_B_VBWfalling = 1.5;  //Hz 
        private double EMI_BAND_B_VBWRising = 384.0; //Hz

        private double EMI_BAND_CD_VBWfalling = 0.15; //Hz 
        private double EMI_BAND_CD_VBWRising = 111.7; //Hz

        private double EMI_BAND_E_VBWfalling = 4.55;  //Hz 
        private double EMI_BAND_E_VBWRising = 838.0;  //Hz

        // CW
        private SacqReqTypes m_CurrentAcquisitionType = SacqReqTypes.UnknownAcq;
        private bool m_IfBandwidthUpdated = false;


        // we'll need to force one clear of the chirp filter due to a change we don't currently see..
        // mode change.  The real solution would seem to be discovering why we don't see such a mode
        // change.  Board problem?  drift apparently not possible...
        private bool m_forceClearChirpFilter = false;
        //---------------------------------------------------------------

        #region Constructor/Destructor/dispose
        //-----------------------------------------------------------
        public ToronadoDigitalIf()
            : base()
        {
            // Repeats the declared initial values, then allocates four DetectorInfo and four
            // VbwInfo objects and the per-slot caches. No hardware is touched until Bind and Init.
            m_CurrentIfBw = -1.0;
            m_CurrentIfBwType = IfBwTypeSELECT.ifbwUNKNOWN;
            m_UpdateVbw = false;
            m_ChannelsUsed = 0;
            m_emiBand = EmiBand.EMI_BAND_A;
            m_previousDetectorMode = DetectorMode.VIDEO_SAMPLE;
            m_previousChannelCount = 0;
            m_bwSettlingGaussian = 4.17;
            m_bwSettlingFlattop = 11.98;
            m_CurrentAcquisitionType = SacqReqTypes.UnknownAcq;
            m_IfBwInfoTable = new ToronadoIfBwTables();
            m_DetectorInfo = new DetectorInfo[sm_AvailableChannels];
            for (int i = 0; i < m_DetectorInfo.Length; i++)
                m_DetectorInfo[i] = new DetectorInfo();
            
            m_VbwInfo = new VbwInfo[sm_AvailableVbws];
            for (int i = 0; i < m_VbwInfo.Length; i++)
                m_VbwInfo[i] = new VbwInfo();

            // New arrays start at zero. The first SetVideoBandwidth for a slot therefore writes
            // the latch unless the request is 0 Hz with filters code 0.
            m_CurrentVbws = new double[sm_AvailableChannels];
            m_CurrentFiltAcums = new int[sm_AvailableChannels];

            m_IfBwFreqResponse = new ToronadoIfBwFreqResponse();

            // Every slot starts at the enum's default value, which the log-power checks compare
            // against on the first call.
            m_PreviousAverageTypes = new VBWAverageType[sm_AvailableChannels];

            EMI_BAND_A_VBWfalling = 0.4;  //Hz 
            EMI_BAND_A_VBWRising = 5.0;   //Hz
            EMI_BAND_B_VBWfalling = 1.5;  //Hz 
            EMI_BAND_B_VBWRising = 384.0; //Hz
            EMI_BAND_CD_VBWfalling = 0.15; //Hz 
            EMI_BAND_CD_VBWRising = 111.7; //Hz
            EMI_BAND_E_VBWfalling = 4.55; //Hz 
            EMI_BAND_E_VBWRising = 838.0; //Hz
        }
        //-----------------------------------------------------------
        ~ToronadoDigitalIf()
        {
            // Releases the driver handle when the object is collected.
            if (m_ToronadoIOSession != null)
                m_ToronadoIOSession.Dispose();
        }
        #endregion

        #region LogicalMeasHW methods
        /// <summary>
        /// this is the version number as reported by the 
        /// physical hardware, as opposed to the cc version
        /// or software version
        /// </summary>
        public override UInt16 ControlCodeVersion
        {
            get
            {
                // Stays 0 when the latch is unbound, which sends ResetDigitalIf to its simple
                // soft-reset path. The 32-bit value read is cut to its low 16 bits.
                UInt32 versionCode = 0;
                
                if(ml_fwRevisionID.Bound)
                {
                    ml_fwRevisionID.Get(ref versionCode);
                }
                return (UInt16)versionCode;
            }
        }
        #endregion

        #region public methods

        public double IfBandwidth
        {
            // Table bandwidth stored by the last SetIfBandwidth, or -1 before any call.
            get { return m_CurrentIfBw; }
        }

        /// <summary>
        /// PDSF decimation * VIDEO_DECIMATION
        /// </summary>
        public int IQDecRate
        {
            // Both factors are read back from the latches. For example, coarse 3 and fine 1 give a
            // PdsfDecRate of 4 × 2 = 8, and a video decimation of 2 makes this 16.
            get { return ((int)PdsfDecRate * (int)VideoDecimation); }
        }


        /// <summary>
        /// 6.0205999 * IQNetGainInLog2()
        /// </summary>
        public double IQNetGainInDecibels
        {
            // 6.0205999 is 20·log10(2), which turns the log2 gain into decibels; a log2 gain of
            // -1.753 becomes about -10.55 dB.
            get { return 6.0205999 * IQNetGainInLog2(); }
        }
        public double IQNetGainLinear
        {
            // Linear counterpart of the same log2 gain: a log2 gain of -1 gives 0.5.
            get { return Math.Pow(2.0, IQNetGainInLog2()); }
        }
        
        public int ChannelsUsed
        {
            get { return m_ChannelsUsed; }
        }
        public DetectorInfo[] DetectorInfo
        {
            get { return this.m_DetectorInfo; }
        }

        public int AverageDetectorInUse
        {
            // Reports which detector completes the average pair that starts on channel 0 with
            // bitfield 5. It returns 1 when channel 1 holds bitfield 6, as the single-channel
            // layout sets it, and 2 when channel 2 holds it, as the paired layout with slot 0 sets
            // it. Otherwise it returns 0.
            get
            {
                int usedVbw = 0;
                
                if( 5 == m_DetectorInfo[0].bitfield )
                {
                    if( 6 == m_DetectorInfo[1].bitfield )
                        usedVbw = 1;
                    else if( 6 == m_DetectorInfo[2].bitfield )
                        usedVbw = 2;
                }
                return usedVbw;
            }
        }

        public static double SampleClockRate
        {
            get { return sm_ToronadoClockRate; }
        }

        public static double UndecimatedSampleClockRate
        {
            // The same 90e6 appears in the VBW formula's constant, π·90e6/2.
            get { return 90.0E6; }
        }

        static public double MaxSampleRate
        {
            get { return sm_ToronadoClockRate / 2.0; }
        }

        static public double MinSampleRate
        {
            get { return sm_MinGaussianSampleRate; }
        }

        // max ONLY if there is no phone display
        static public double MaxWidebandSampleRate
        {
            get { return sm_ToronadoClockRate / 2.0 * 3.0; } // 3x interpolation
        }

        static public int MaxSamples
        {
            get { return sm_ToronadoMaxSamples; }
        }

        static public double ReferenceIFBWInHz
        {
            get { return sm_ReferenceIFBWInHz; }
        }

        static public double ReferenceIFBWSettlingInSecs
        {
            get
            {
                return sm_ReferenceIFBWSettlingInSecs;
            }
        }

        public SacqReqTypes CurrentAcquisitionType
        {
            get { return m_CurrentAcquisitionType; }
            set { m_CurrentAcquisitionType = value; }
        }

        public virtual bool isT2Hardware
        {
            // Subclasses can override this; here it returns the constant false.
            get { return m_isT2Hardware; }
        }

        public UInt32 DecRatio
        {
            get
            {
                // Same product as PdsfDecRate, but unsigned. The latches hold each decimation
                // minus one, so coarse 3 and fine 1 mean 4 × 2 = 8.
                return ((this.DecCoarse + 1) * (this.DecFine + 1));
            }
        }

        public bool IfBandwidthUpdated
        {
            // True only when the last SetIfBandwidth reprogrammed the filter; each call resets it
            // to false first.
            get { return m_IfBandwidthUpdated; }
        }

        //-----------------------------------------------------------------------------------
        #region ManagedLatch accessors
        //-----------------------------------------------------------
        public int ScaleRbw	//	Phy_ScaleRbw
        {
            set
            {
                // SetRbwScale writes a value already clamped to 0..127 here, and IQNetGainInLog2
                // reads it back.
                this.ml_rbwScl_scaleRbw.Set(value);
            }
            get
            {
                int value = 0;
                this.ml_rbwScl_scaleRbw.Get(ref value);
                return value;
            }
        }

        //-----------------------------------------------------------
        public UInt32 DecSquared	//	Phy_DecSquared
        {
            set
            {
                // Writes both banks so they decimate alike; the getter reads only the first bank.
                this.ml_interp_decSquared.Set(value);
                this.ml_interp_decSquared_2.Set(value);
            }
            get
            {
                UInt32 value = 0;
                this.ml_interp_decSquared.Get(ref value);
                return value; 
            }
        }
        //-----------------------------------------------------------
        public UInt32 DecSquared_2	//	Phy_DecSquared
        {
            set
            {
                // Writes only the second bank. The DecSquared setter covers both.
                this.ml_interp_decSquared_2.Set(value);
            }
            get
            {
                UInt32 value = 0;
                this.ml_interp_decSquared_2.Get(ref value);
                return value; 
            }
        }

        //-----------------------------------------------------------
        public UInt32 CarrierTrack	//	Phy_CarrTrack
        {
            set
            {
                // Write-only pass-through to the carrier-track latch.
                this.ml_freqOff_carrTrack.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 ClearFreqLock	//	Phy_ClrFreqLock
        {
            set
            {
                this.ml_freqOff_clrFreqLock.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 DecCoarse
        {
            get
            {
                UInt32 value = 0;
                this.ml_rbwScl_decCoarse.Get(ref value);
                return value; 
            }
            set
            {
                // SetDecimation is the path that keeps DecSquared and InterpScale consistent with
                // this value. A direct write here changes only this field.
                this.ml_rbwScl_decCoarse.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 DecFine
        {
            get 
            {
                UInt32 value = 0;
                this.ml_rbwScl_decFine.Get(ref value);
                return value; 
            }
            set
            {
                this.ml_rbwScl_decFine.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 DecVideo
        {
            get
            {
                UInt32 value = 0;
                this.ml_rbwScl_decVideo.Get(ref value);
                return value;
            }
            set
            {
                // Raw latch value, one less than the decimation factor that VideoDecimation
                // reports.
                this.ml_rbwScl_decVideo.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 DacMode
        {
            get 
            {
                UInt32 value = 0;
                this.ml_dacSel_dacMode.Get(ref value);
                return value; 
            }
            set
            {
                // Raw DAC mode code. SetupReconstructedIF writes 0 for IF output and 1 otherwise.
                this.ml_dacSel_dacMode.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 DacSource
        {
            get 
            {
                UInt32 value = 0;
                this.ml_dacSel_dacSource.Get(ref value);
                return value;
            }
            set
            {
                // Raw DAC source code. SetupReconstructedIF writes 1 for demodulator output and 0
                // for the digital signal.
                this.ml_dacSel_dacSource.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 DacOffSel
        {
            get 
            {
                UInt32 value = 0;
                this.ml_dac_off_sel.Get(ref value);
                return value;
            }
            set
            {
                // SetupReconstructedIF writes 1 here when the reconstructed IF drives the DAC.
                this.ml_dac_off_sel.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 DacOffs1
        {
            get
            {
                UInt32 value = 0;
                this.ml_dac_offs1.Get(ref value);
                return value;
            }
            set
            {
                this.ml_dac_offs1.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 DacOffSwp
        {
            get 
            {
                UInt32 value = 0;
                this.ml_dac_off_swp.Get(ref value);
                return value;
            }
            set
            {
                // 0 gives normal DAC output between sweeps and 1 gives zero-offset output;
                // SetupReconstructedIF picks one from its second argument.
                this.ml_dac_off_swp.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 DacOutputHold
        {
            get {
                UInt32 value = 0;
                this.ml_dac_output_hold.Get(ref value);
                return value;
            }
            set {
                // SetupReconstructedIF writes 0 for IF output and 1 for the digital path.
                this.ml_dac_output_hold.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 DetSource
        {
            get
            {
                UInt32 value = 0;
                this.ml_fltEn_detSource.Get(ref value);
                return value;
            }
            set
            {
                // Raw detector source selection, written and read without conversion.
                this.ml_fltEn_detSource.Set(value);
            }
        }

        //-----------------------------------------------------------
        public Boolean Dither //	Phy_DitherOn
        {
            get 
            {
                UInt32 value = 0;
                this.ml_DitherOn.Get(ref value);
                // Any nonzero latch value counts as dither on.
                if(0 != value)
                    return true;

                return false;
            }
            set
            {
                // Writes 1 or 0, and skips the write entirely when the latch field is null.
                if( this.ml_DitherOn != null)
                {
                    UInt32 WrVal;
                    WrVal
                        = (value)
                            ? 1u
                            : 0u;
                    this.ml_DitherOn.Set(WrVal);
                }
            }
        }

        //-----------------------------------------------------------
        public UInt32 FreqDetBW	//	Phy_FreqDetBw
        {
            set
            {
                this.ml_freqOff_freqDetBw.Set(value);
            }
            get
            {
                UInt32 FreqDetBW = 0;
                this.ml_freqOff_freqDetBw.Get(ref FreqDetBW);
                return FreqDetBW;
            }
        }
        //-----------------------------------------------------------
        public UInt32 FreqLockBW	//	Phy_FreqLockBw
        {
            set
            {
                this.ml_freqOff_freqLockBw.Set(value);
            }
            get
            {
                UInt32 FreqLockBW = 0;
                this.ml_freqOff_freqLockBw.Get(ref FreqLockBW);
                return FreqLockBW; 
            }
        }

        //-----------------------------------------------------------
        public UInt32 PhaseLockEnable
        {
            set
            {
                // Skipped without error when the latch is absent or unbound. Bind binds it only
                // when the field is non-null.
                if (ml_phLock_phaseLockEn != null && ml_phLock_phaseLockEn.Bound)
                {
                    this.ml_phLock_phaseLockEn.Set(value);
                }
            }
        }
        
        //-----------------------------------------------------------
        public UInt32 PhaseLockBW
        {
            set
            {
                // Same guard as PhaseLockEnable: nothing is written unless the latch exists and is
                // bound.
                if ( (this.ml_phLock_phaseLockBw != null) && this.ml_phLock_phaseLockBw.Bound)
                {
                    this.ml_phLock_phaseLockBw.Set(value);
                }
            }
        }        
        

        //-----------------------------------------------------------
        public UInt32 PreVbwGain1	//	Phy_PreVbwGain1
        {
            get
            {
                UInt32 PreVbwGain1 = 0;
                this.ml_selPreVbw_preVbwGain1.Get(ref PreVbwGain1);
                return PreVbwGain1;
            }
            set
            {
                this.ml_selPreVbw_preVbwGain1.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 PreVbwMuxOffset1	//	Phy_PreVbwMuxOffset1
        {
            get
            {
                UInt32 offset = 0;
                this.ml_selPreVbw_preVbwOffset1.Get(ref offset);
                return offset;
            }
            set
            {
                this.ml_selPreVbw_preVbwOffset1.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 SuppressHoldVideo
        {
            get
            {
                UInt32 value = 0;
                this.ml_hold_suppress.Get( ref value );
                return value;
            }
            set
            {
                // Each write, even a repeat of the current value, costs the pause that follows.
                this.ml_hold_suppress.Set( value );
                SystemTimer.Tarry(0.0001);	// 100 usec, at least 70 usec needed
            }
        }

        //-----------------------------------------------------------
        public UInt32 InterpScale	//	Phy_InterpScale
        {
            set
            {
                // Writes both banks, as SetDecimation needs; the getter reads the first bank, and
                // SetupDemod relies on that value.
                this.ml_interp_interpScale.Set(value);
                this.ml_interp_interpScale_2.Set(value);
            }
            get
            {
                UInt32 interpScale = 0;
                this.ml_interp_interpScale.Get(ref interpScale);
                return interpScale;
            }
        }

        //-----------------------------------------------------------
        public UInt32 InterpScale_2	//	Phy_InterpScale
        {
            set
            {
                this.ml_interp_interpScale_2.Set(value);
            }
            get
            {
                UInt32 interpScale = 0;
                this.ml_interp_interpScale_2.Get(ref interpScale);
                return interpScale;
            }
        }

        //-----------------------------------------------------------
        public UInt32 MixMod
        {
            get
            {
                UInt32 value = 0;
                this.ml_mixerMod_mixMod.Get(ref value);
                return value; 
            }
            set
            {
                this.ml_mixerMod_mixMod.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 InvQ
        {
            get { 
                UInt32 value = 0;
                this.ml_mixerMod_invQ.Get(ref value);
                return value; 
            }
            set
            {
                this.ml_mixerMod_invQ.Set(value);
            }
        }

        
        //-----------------------------------------------------------
        public int PdsfDecRate    // decimation from PdsfMux to SWP input
        {
            get
            {
                // Decimation from both latches: (coarse + 1) × (fine + 1). VBW codes, prefilter
                // formulas and gain calculations all use it.
                return (int)(((this.DecCoarse + 1) * (this.DecFine + 1)));
            }
        }
        
        //-----------------------------------------------------------
        public UInt32 PhaseWrap1	//	Phy_PhWrap1
        {
            set
            {
                this.ml_bvwCtl_phWrap1.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 PreVbw1	//	Phy_SelPreVbw1
        {
            set
            {
                this.ml_selPreVbw_selPreVbw1.Set(value);
            }
        }

        //-----------------------------------------------------------
        public UInt32 PreDist1	//	Phy_SelDist1
        {
            set
            {
                this.ml_bvwCtl_selDist1.Set(value);
            }
            get
            {
                UInt32 PreDist1 = 0;
                this.ml_bvwCtl_selDist1.Get(ref PreDist1);
                return PreDist1;
            }
        }
        
        //-----------------------------------------------------------
        public UInt32 PostDist1	//	Phy_PostDist1
        {
            set
            {
                this.ml_bvwCtl_postDist1.Set(value);
            } 
            get
            {
                UInt32 PostDist1 = 0;
                this.ml_bvwCtl_postDist1.Get(ref PostDist1);
                return PostDist1;
            }
        }
        
        //-----------------------------------------------------------
        public UInt32 VideoDecimation	//	Phy_VideoDec
        {
            set
            {
                // Clamps to 1..4 and stores the value minus one. A request of 6 becomes 4, the
                // latch holds 3, and the getter reports 4 again.
                if ( 1 > value )
                    value = 1;
                if( 4 < value )
                    value = 4;
                
                this.ml_rbwScl_decVideo.Set( value - 1 );
            }
            get
            {
                UInt32 vidDec = 0;
                if(null != ml_rbwScl_decVideo)
                {
                    ml_rbwScl_decVideo.Get(ref vidDec);
                }
                // Adds back the one that the setter removed, so a latch holding 0 reads as 1.
                return vidDec + 1;
            }
        }
        
        //-----------------------------------------------------------
        public UInt32 DacAttn
        {
            get
            {
                UInt32 attn = 0;
                this.ml_dacSel_dacAttn.Get(ref attn);
                return attn;
            }
            set
            {
                this.ml_dacSel_dacAttn.Set(value);
            }
        }


        //-----------------------------------------------------------
        public UInt32 Vbw1		//	Phy_SelPreVbw1
        {
            set
            {
                this.ml_selPreVbw_selPreVbw1.Set(value);
            }
        }
        //-----------------------------------------------------------
        public UInt32 FiltAcum0	//	Phy_FiltAcum0
        {
            set
            {
                this.ml_bvwCtl_filtAcum0.Set(value);
            }
            get
            {
                UInt32 FiltAcum0 = 0;
                this.ml_bvwCtl_filtAcum0.Get(ref FiltAcum0);
                return FiltAcum0;
            }
        }
        //-----------------------------------------------------------
        public UInt32 FiltAcum1	//	Phy_FiltAcum1
        {
            set
            {
                this.ml_bvwCtl_filtAcum1.Set(value);
            }
            get
            {
                UInt32 FiltAcum1 = 0;
                this.ml_bvwCtl_filtAcum1.Get(ref FiltAcum1);
                return FiltAcum1;
            }
        }
        
        //-----------------------------------------------------------
        public UInt32 DacShift1
        {
            get
            {
                UInt32 DacShift1 = 0;
                this.ml_dacSel_dacShift1.Get(ref DacShift1);
                return DacShift1;
            }
            set
            {
                this.ml_dacSel_dacShift1.Set(value);
            }
        }
        //-----------------------------------------------------------
        public Boolean TrackNHold
        {
            set
            {
            }
        }
        #endregion ManagedLatch accessors
        //-----------------------------------------------------------------------------------
        #endregion


        #region Bind and Init and Tims
        // -------------------------------------------------------------------------------
        //  ToronadoHardwareManager::bindToResources()
        // -------------------------------------------------------------------------------

        /// <summary>
        /// Binds the logical and physical latches in the 
        /// obhect to their physical counter parts
        /// </summary>
        public override void Bind(HardwareManager hwmgr)
        {
            // Binds the latches, then the optional ones behind null checks, builds the driver
            // path, opens the session and looks up the collaborating components. Init must follow,
            // because ResetDigitalIf checks Bound and uses the memory controller found here.
            PhysicsTrace.Trace( TraceEventType.Error, "bindToResources()..." );

            //Binding physical latches
            ml_SoftReset.Bind(hwmgr);
            ml_intRequest.Bind(hwmgr);
            ml_rbwScl_decCoarse.Bind(hwmgr);
            ml_rbwScl_decFine.Bind(hwmgr);
            ml_rbwScl_decVideo.Bind(hwmgr);
            ml_mixerMod_hilbPeakg.Bind(hwmgr);
            ml_fltEn_filtMode.Bind(hwmgr);
            ml_fltEn_flatWide.Bind(hwmgr);
            ml_rbwDly_prefiltComp.Bind(hwmgr);
            ml_ZeroLocation.Bind(hwmgr);
            ml_rbwDly_rbwDelays.Bind(hwmgr);
            ml_interp_decSquared.Bind(hwmgr);
            ml_interp_interpScale.Bind(hwmgr);
            ml_interp_interpClear.Bind(hwmgr);
            ml_interp_recon3x.Bind(hwmgr);
            ml_interp_decSquared_2.Bind(hwmgr);
            ml_interp_interpScale_2.Bind(hwmgr);
            ml_interp_interpClear_2.Bind(hwmgr);
            ml_interp_recon3x_2.Bind(hwmgr);
            ml_rbwScl_scaleRbw.Bind(hwmgr);
            ml_mixerMod_mixMod.Bind(hwmgr);
            ml_mixerMod_invQ.Bind(hwmgr);
            ml_vbwBw_vbw0.Bind(hwmgr);
            ml_vbwBw_vbw1.Bind(hwmgr);
            ml_vbwBw_vbw0_2.Bind(hwmgr);
            ml_vbwBw_vbw1_2.Bind(hwmgr);
            ml_dacSel_audio623.Bind(hwmgr);
            ml_dacSel_dacDec.Bind(hwmgr);
            ml_dacSel_dacAttn.Bind(hwmgr);
            ml_dacSel_dacMode.Bind(hwmgr);
            ml_dacSel_dacSource.Bind(hwmgr);
            ml_dacSel_dacInvMsb.Bind(hwmgr);
            ml_dac_off_swp.Bind(hwmgr);
            ml_dac_off_sel.Bind(hwmgr);
            ml_dac_output_hold.Bind(hwmgr);
            ml_selPreVbw_selPreVbw0.Bind(hwmgr);
            ml_selPreVbw_selPreVbw1.Bind(hwmgr);
            ml_selPreVbw_preVbwGain0.Bind(hwmgr);
            ml_selPreVbw_preVbwGain1.Bind(hwmgr);
            ml_selPreVbw_preVbwOffset0.Bind(hwmgr);
            ml_selPreVbw_preVbwOffset1.Bind(hwmgr);
            ml_adcCtl_adcInvMsb.Bind(hwmgr);
            ml_fltEn_detSource.Bind(hwmgr);
            ml_freqCtl_magOffs.Bind(hwmgr);
            ml_freqOff_freqOffs.Bind(hwmgr);
            ml_bvwCtl_filtAcum0.Bind(hwmgr);
            ml_bvwCtl_filtAcum1.Bind(hwmgr);
            ml_bvwCtl_qpd.Bind(hwmgr);
            ml_bvwCtl_vbwDecay.Bind(hwmgr);
            ml_bvwCtl_phWrap0.Bind(hwmgr);
            ml_bvwCtl_phWrap1.Bind(hwmgr);
            ml_bvwCtl_postDist0.Bind(hwmgr);
            ml_bvwCtl_postDist1.Bind(hwmgr);
            ml_bvwCtl_selDist0.Bind(hwmgr);
            ml_bvwCtl_selDist1.Bind(hwmgr);
            ml_bvwCtl_filtAcum0_2.Bind(hwmgr);
            ml_bvwCtl_filtAcum1_2.Bind(hwmgr);
            ml_bvwCtl_qpd_2.Bind(hwmgr);
            ml_bvwCtl_vbwDecay_2.Bind(hwmgr);
            ml_bvwCtl_phWrap0_2.Bind(hwmgr);
            ml_bvwCtl_phWrap1_2.Bind(hwmgr);
            ml_bvwCtl_postDist0_2.Bind(hwmgr);
            ml_bvwCtl_postDist1_2.Bind(hwmgr);
            ml_bvwCtl_selDist0_2.Bind(hwmgr);
            ml_bvwCtl_selDist1_2.Bind(hwmgr);
            ml_peakCtl_detMode0.Bind(hwmgr);
            ml_peakCtl_detMode1.Bind(hwmgr);
            ml_peakCtl_detMode2.Bind(hwmgr);
            ml_peakCtl_detMode3.Bind(hwmgr);
            ml_peakCtl_peakLog0.Bind(hwmgr);
            ml_peakCtl_peakLog1.Bind(hwmgr);
            ml_peakCtl_peakLog0_2.Bind(hwmgr);
            ml_peakCtl_peakLog1_2.Bind(hwmgr);
            ml_freqOff_freqLockBw.Bind(hwmgr);
            ml_freqOff_carrTrack.Bind(hwmgr);
            ml_freqOff_clrFreqLock.Bind(hwmgr);
            ml_freqOff_freqGateEn.Bind(hwmgr);
            ml_freqOff_freqDetBw.Bind(hwmgr);
            ml_freqCount_CntClr.Bind(hwmgr);
            ml_freqCount_CntEn.Bind(hwmgr);
            ml_freqCount_zeroCrossCount.Bind(hwmgr);
            ml_freqCount_countPeriod.Bind(hwmgr);
            ml_freqCount_deltaPhase.Bind(hwmgr);
            ml_freqCount_countDone.Bind(hwmgr);
            ml_track_n_hold.Bind(hwmgr);
            ml_hold_suppress.Bind(hwmgr);
            ml_dacSel_dacShift1.Bind(hwmgr);
            ml_dac_final_shift.Bind(hwmgr);
            ml_dac_offs1.Bind(hwmgr);
            ml_SweepCpuStop.Bind(hwmgr);
            ml_TriggerEnableQualified.Bind(hwmgr);
            ml_StartNewSweep.Bind(hwmgr);
            ml_DitherOn.Bind(hwmgr);
            ml_fwRevisionID.Bind(hwmgr);

            // These latches are optional. Their users, ResetDigitalIf and the phase-lock setters,
            // check Bound before writing, and otherwise fall back or skip.
            if (ml_sys_dcm_reset != null)
            {
                ml_sys_dcm_reset.Bind(hwmgr);
            }

            if (ml_dcm_sys_locked != null)
            {
                ml_dcm_sys_locked.Bind(hwmgr);
            }

            if (ml_mem_dcm_reset != null)
            {
                ml_mem_dcm_reset.Bind(hwmgr);
            }

            if (ml_dcm_mem_locked != null)
            {
                ml_dcm_mem_locked.Bind(hwmgr);
            }

            if (ml_trig_soft_rst != null)
            {
                ml_trig_soft_rst.Bind(hwmgr);
            }

            if (ml_phLock_phaseLockEn != null)
            {
                ml_phLock_phaseLockEn.Bind(hwmgr);
            }

            if (ml_phLock_phaseLockBw != null)
            {
                ml_phLock_phaseLockBw.Bind(hwmgr);
            }

            // Cleared first, so simulated hardware ends with a null session, which
            // VerifyInterruptBit treats as an immediate pass.
            m_ToronadoIOSession = null;
            
            // Appended on each Bind call, so calling Bind a second time lengthens the path again.
            DriverName += (HardwareSuffix);
            if ( !SimulatedHardware )
            {
                try
                {
                    // Opens with read-write access and sharing. Any exception is replaced by one
                    // that names the path, and the field is left null.
                    m_ToronadoIOSession = new IOSession( DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                }
                catch
                {
                    m_ToronadoIOSession = null;
                    throw new Exception(  "Unable to open digital IF device driver with path: " + DriverName );
                }
            }

            // These lookups use 'as', so a missing or mistyped component leaves the field null.
            // SetDecimation skips the demod control update when the field is null.
            m_ToronadoAnalogDemod = hwmgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            m_ToronadoDmaDriver = hwmgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
            m_ToronadoMemoryController = hwmgr.GetHardware("ToronadoMemoryController") as ToronadoMemoryController;
        }

        /// <summary>
        /// Needs Bind first: the reset reads Bound latches and the memory controller that Bind
        /// looked up.
        /// </summary>
        public override void Init()
        {
            //Resetting Digital IF registers.
            this.ResetDigitalIf();
        }
        #endregion

        #region set routines

        /// <summary>
        /// Resets the digital IF. References: ToroBackus::resetDigitalIf()
        /// </summary>
        public void ResetDigitalIf()
        {
            // Each stage makes up to seven attempts: the do-while runs once, then repeats while
            // the post-increment count from 0 to 5 is at most 5. Each attempt waits 0.2 s twice,
            // so a stage that never locks takes about 2.8 s.
            const int cnt_reg_power_internal = 5;
            const double sys_dcm_reset_delay = 2.0E-1;

            // The full sequence needs all six latches bound and a control code version of 13649 or
            // more. Otherwise only a soft-reset pulse is written, and only if that latch is bound.
            if (ml_sys_dcm_reset != null && ml_sys_dcm_reset.Bound
                && ml_dcm_sys_locked != null && ml_dcm_sys_locked.Bound
                && ml_mem_dcm_reset != null && ml_mem_dcm_reset.Bound
                && ml_dcm_mem_locked != null && ml_dcm_mem_locked.Bound 
                && ml_trig_soft_rst != null && ml_trig_soft_rst.Bound
                && this.ml_SoftReset != null && this.ml_SoftReset.Bound
                && this.ControlCodeVersion >= 13649
            )
            {
                bool successfulReset = true;
                int dcmLocked = 0;
                int retryRegReset = 0;
                // Perform system processor reset
                do 
                {
                    // Pulses 0→1→0 with 0.2 s after each edge. Lock status is sampled only after
                    // the second wait.
                    this.ml_sys_dcm_reset.Set(0);
                    this.ml_sys_dcm_reset.Set(1);
                    SystemTimer.Tarry( sys_dcm_reset_delay );
                    this.ml_sys_dcm_reset.Set(0);
                    SystemTimer.Tarry(sys_dcm_reset_delay);

                    this.ml_dcm_sys_locked.Get(ref dcmLocked);
                    if (dcmLocked != 0) break; //if it locked, get out
                } while ( retryRegReset++ <= cnt_reg_power_internal );

                // A processor that never locked skips the memory stage and the soft resets, but
                // the memory controller setup below still runs.
                if (dcmLocked == 0) 
                {
                    successfulReset = false;
                } 

                // Perform tandem memory processor and external trigger sync 
                if (successfulReset) 
                {
                    // Counters are reset so the memory stage gets its own seven attempts.
                    dcmLocked = 0;
                    retryRegReset = 0;
                    do 
                    {
                        this.ml_mem_dcm_reset.Set(0);
                        this.ml_mem_dcm_reset.Set(1);
                        SystemTimer.Tarry(sys_dcm_reset_delay);
                        this.ml_mem_dcm_reset.Set(0);
                        SystemTimer.Tarry(sys_dcm_reset_delay);
                        //
                        this.ml_dcm_mem_locked.Get(ref dcmLocked);
                        if (dcmLocked != 0) break; //if it locked, get out
                    } while ( retryRegReset++ <= cnt_reg_power_internal );

                    if (dcmLocked == 0) 
                    {
                        successfulReset = false;
                    }
                }

                // Reset memory controllers on tandem memory processor
                if (successfulReset) 
                {
                    // Both are written high and left high on this path; the fallback path below
                    // pulses the soft reset instead.
                    this.ml_SoftReset.Set(1);
                    this.ml_trig_soft_rst.Set(1);
                }

            }
            else if (ml_SoftReset != null && ml_SoftReset.Bound)
            {
                this.ml_SoftReset.Set(1);
                this.ml_SoftReset.Set(0);
            }

            // Runs on every path, including a failed lock, after a further 0.2 s.
            if (m_ToronadoMemoryController != null)
            {
                SystemTimer.Tarry(sys_dcm_reset_delay);
                m_ToronadoMemoryController.SetupMemoryController();
            }

        }

        
        /// <summary>
        /// Sets up the demodulator for video analog demod. 
        /// This method should only be called when performing anlog demodulation 
        /// </summary>
        /// <param name="signalPower"></param>
        public virtual void SetupDemod(double signalPower)
        {
            // The final shift and MSB-inversion latches get 0 on either hardware type.
            if (isT2Hardware)
            {
                this.ml_dac_final_shift.Set(0);
                this.ml_dacSel_dacInvMsb.Set(0);
            }
            else
            {
                this.ml_dac_final_shift.Set(0);
                this.ml_dacSel_dacInvMsb.Set(0);
            }

            // Zeroes the first DAC offset before the attenuation choice.
            this.ml_dac_offs1.Set(0);

            // there are 4 coupled variables.  We can adjust our attenuation and 
            // Dac shift by examining the net decimation only.  We test for 
            // a safe condition to do it in, then proceed.
            
            double expNt = -6.0206 * (this.InterpScale - 2.0 * Math.Log((this.DecFine + 1), 2));
            if(expNt > -3.528)
            {
                this.DacAttn = (int)1;
                this.DacShift1 = (int)0;
            }
            else
            {
                this.DacAttn = (int)0;
                this.DacShift1 = (int)1;
            }
        }
        

        /// <summary>
        /// Sets up the DAC for video output through the analog output BNC
        /// </summary>
        /// <param name="arg"></param>
        public void SetupReconstructedIF(bool arg, bool isDACNormalBetweenSweep)
        {
            if (arg)
            {
                // Goes through SuppressHoldVideo, so this path includes the 100 µs pause.
                this.SuppressHoldVideo = 1;
                this.DacMode = (int)0;      // Internal absolute coordinates: 0 -> 7F7F when hold, 8080 -> FFFF when measure 
                this.DacSource = (int)1;    // analog demod output
                this.DacOutputHold = (int)0;
                this.DacOffSel = 1;         // dacOffsetOut is added via dacMix to mixerApply, which is muxed to get_dacOut
                
                // Consulted only when the reconstructed IF drives the DAC.
                if (isDACNormalBetweenSweep)
                {
                    // normal DAC output between sweeps
                    // during a sweep the DAC represents absolute coordinates
                    this.DacOffSwp = 0;
                }
                else
                {
                    // zero offset DAC output between sweeps
                    this.DacOffSwp = 1;
                }
            }
            else
            {
                this.SuppressHoldVideo = (int)0;   // always off for non- IF outputs
                this.DacOutputHold = (int)1;       // fixed to zero between sweeps
                this.DacMode = (int)1;             // Between sweeps: 7F7F when hold, 8080 when measure; Between sweeps DAC outputs 0V always
                this.DacSource = (int)0;           // digital signal from backus -- DAC OUTPUT FROM THE DSP
            }
        }

        public bool ForceClearChirpFilter
        {
            get { return m_forceClearChirpFilter; }
            set { m_forceClearChirpFilter = value; }
        }

        public double SetIfBandwidth(double requestBw, IfBwTypeSELECT mode, SacqReqTypes acqType)
        {
            // Clears the interpolator on every call unless the caller uses the five-argument form
            // with false.
            return SetIfBandwidth(requestBw, mode, acqType, true);
        }
        /// <summary>
        /// Sets the IF bandwidth. References: ToroBackus::setIfBandwidth()
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public double SetIfBandwidth(double requestBw, IfBwTypeSELECT mode, SacqReqTypes acqType, bool forceInterpClear)
        {
            // Reset on each call, so the flag describes only this call.
            m_IfBandwidthUpdated = false; // set to true if actual bandwidth changes
            double actualBwSet = requestBw;
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            
            // Looks up decimation, alignment code and the filter's actual bandwidth for the
            // request and filter type.
            bool found = m_IfBwInfoTable.GetIfBwInfo(
                ref ifbwInfo
                , requestBw
                , mode
                );
            if (!found)
            {
                PhysicsTrace.Trace( TraceEventType.Critical, string.Format( 
                    "ToronadoDigitalIf::setIfBandwidth(PROBLEM): can't getIfBwInfo() req {0} type {1}"
                    ,requestBw
                    ,(int) mode
                    ));                  
                actualBwSet = 0;
            }
            // The applied bandwidth is the table's ifBw that the lookup left in ifbwInfo, not
            // requestBw. It is cached, returned, and used by the filter-mode tests below.
            actualBwSet = ifbwInfo.ifBw;

            // some conditional logic for special cases
            bool update = (actualBwSet != m_CurrentIfBw) || (mode != m_CurrentIfBwType) || ForceClearChirpFilter;
            if(this.isT2Hardware)
            {   // T2 has additional AF path change to alternative path filters, hence the acquisition change consition check
                // Only hardware that reports isT2Hardware also reprograms when the acquisition
                // type changes.
                update = update || !(acqType == m_CurrentAcquisitionType);
            }
            if (update)
            {
                m_IfBandwidthUpdated = true;

                int coarseDec = ifbwInfo.coarseDec;
                int fineDec = ifbwInfo.fineDec;
                int alignCode = ifbwInfo.alignCode;
                switch (mode)
                {
                    case IfBwTypeSELECT.ifbwGAUSSIAN:
                        // Gaussian example: 5 MHz gives FiltMode 1, HilbPeakg 0 and FlatWide 1; 1
                        // MHz gives 0, 0 and 0; 8 MHz gives 0, 1 and 1.
                        this.FiltMode = (uint)(((5.0e+6 == actualBwSet)||(6.0e+6==actualBwSet))?1:0);
                        this.HilbPeakg = (uint)((actualBwSet >= 8.0e+6)?1:0);
                        this.FlatWide = (uint)((actualBwSet > 3.0e+6)?1:0);
                        break;
                    case IfBwTypeSELECT.ifbwFLATTOP:
                        // Flattop example: 4 MHz gives FiltMode 0 and FlatWide 1; 1 MHz gives
                        // FiltMode 1 and FlatWide 0; 8 MHz gives FiltMode 0, HilbPeakg 1 and
                        // FlatWide 1.
                        this.FiltMode = (uint)((4.0e+6==actualBwSet || actualBwSet >= 8.0e+6)?0:1);
                        this.HilbPeakg = (uint)((actualBwSet >= 8.0e+6)?1:0);
                        this.FlatWide = (uint)((actualBwSet > 3.0e+6)?1:0);
                        break;
                    // Custom filters clear all three bits; any other mode leaves them as they
                    // were.
                    case IfBwTypeSELECT.ifbwCUSTOM:
                        this.FlatWide = 0;
                        this.FiltMode = 0;
                        this.HilbPeakg = 0;
                        break;
                    default:
                        break;
                }

                PhysicsTrace.Trace(TraceEventType.Resume, string.Format("ToronadoDigitalIf::SetIfBandwidth alignCode = 0x{0:X}", alignCode));

                // The delays and decimation are written before SetRbwScale, because it reads both
                // back from the latches to compute the scale.
                this.RbwDelays = alignCode;
                this.SetDecimation((uint)coarseDec,(uint)fineDec);
                this.SetRbwScale();

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("ToronadoDigitalIf::setIfBandwidth( {0:0.##}, {1} ) actualBwSet {2:0.##}", requestBw / 1000.0, mode, actualBwSet / 1000.0));
                
                // Settling from CalculateBWSettling, for example 4.17 / 1e6 ≈ 4.2e-6 for a 1 MHz
                // Gaussian filter.
                HadsHardwareSettling.Instance.RBWSettlingTimeSec = CalculateBWSettling(mode, actualBwSet);
                m_UpdateVbw = true;      //Need to force an update of the vbw (henceforth known as forcing a settling of the bandwidth.)
            }
            
            // A pending demodulator sync clears the interpolator and consumes the sync flag.
            // Otherwise the clear depends on forceInterpClear. SetDecimation may already have
            // cleared it once during this call.
            if (m_ToronadoAnalogDemod != null && m_ToronadoAnalogDemod.ADemodSync)
            {
                this.ClearInterpolator();
                m_ToronadoAnalogDemod.ADemodSync = false; //clear Analog Demod Sync, after IF Bandwidth change
            }
            else if( forceInterpClear )
            {
                this.ClearInterpolator();
            }
            // The caches are updated even when nothing was reprogrammed, so a repeat call with the
            // same arguments writes no filter latches.
            m_CurrentIfBw = actualBwSet;
            m_CurrentIfBwType = mode;
            m_CurrentAcquisitionType = acqType;
            return actualBwSet;
        }

        /// <summary>
        /// Sets the Decimation. References: ToroBackus::setDecimation()
        /// </summary>
        /// <param name="coarse"></param>
        /// <param name="fine"></param>
        public void SetDecimation(UInt32 coarse, UInt32 fine)
        {
            // Writes only when a value differs from what the latches hold. For example, fine 3
            // gives DecSquared 16 and InterpScale ⌈2·log2 4⌉ = 4.
            if(this.DecCoarse != coarse || this.DecFine != fine)
            {
                this.DecCoarse = coarse;
                this.DecFine = fine;
                this.DecSquared	= (fine+1)*(fine+1);	// DecSquared = 2 ^ ( 2 * log2(DecFine + 1) )
                // The ceiling rounds odd decimations up: fine 2 gives 2·log2 3 ≈ 3.17, so
                // InterpScale is 4, while DecSquared is 9.
                this.InterpScale = (uint)Math.Ceiling(2.0 * Math.Log((fine+1), 2.0));
                
                //Update the demodulator decimation
                if (m_ToronadoAnalogDemod != null)
                    m_ToronadoAnalogDemod.UpdateDemodDecimation();

                this.ClearInterpolator();	// due to last settling time of bandwidth clearing
	        }
        }
        /// <summary>
        /// This is a hardware function. clears the interpolator
        /// </summary>
        public void ClearInterpolator()
        {
	        // SA-6140: clear interpolator - pulse
	        this.ml_interp_interpClear.Set( 1 );
	        // A 1 then a 0 with no wait between them, first on this bank and then the same on the
	        // second bank.
	        this.ml_interp_interpClear.Set( 0 );
            this.ml_interp_interpClear_2.Set(1);
	        this.ml_interp_interpClear_2.Set(0);
        }

        /// <summary>
        /// Sets the Video Processing. References: ToroBackus::setVideoProcessing()
        /// </summary>
        /// <param name="vbws"></param>
        /// <param name="modes"></param>
        /// <param name="avgTypes"></param>
        /// <param name="channelCount"></param>
        /// <param name="interpolating"></param>
        public void SetVideoProcessing(double[] vbws, DetectorMode[] modes, VBWAverageType[] avgTypes, int channelCount, bool interpolating, bool analogOutOn)
        {
            // Rebuilds the slot and detector layout from scratch on each call. Only the VBW
            // caches, m_PreviousAverageTypes and the previous mode and channel count carry over
            // from earlier calls.
            for (int i = 0; i < m_DetectorInfo.Length; i++)
            {
                m_DetectorInfo[i].Reset();
            }

            for (int i = 0; i < m_VbwInfo.Length; i++)
            {
                m_VbwInfo[i].Reset();
            }

            m_ChannelsUsed = 0; //reset the channels used.

            // channelCount is clamped to 1..4. The arrays are indexed by channel and, in the
            // programming loop, by slot, so they need entries for every channel and every slot
            // that ends up in use.
            if (channelCount < 1)
            {
                channelCount = 1;
            }
            if (channelCount > sm_AvailableChannels)
            {
                channelCount = sm_AvailableChannels;
            }

            // Find any QPD and return positive.
            int qpdIndex = -1;
            int avgIndex1 = -1;
            int avgIndex2 = -1;
            for (int i = 0; i < channelCount; i++)
            {
                if (modes[i] == DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID)
                {
                    // If several channels request QPD, the last one wins.
                    qpdIndex = i;
                }

                if (modes[i] == DetectorMode.VIDEO_POS || modes[i] == DetectorMode.CORRECTED_MAX
                    || modes[i] == DetectorMode.CALCULATED_MAX || modes[i] == DetectorMode.FFT_MAX_PEAK)
                {
                    if (avgIndex1 == -1)
                    {
                        avgIndex1 = i;
                    }
                    else
                    {
                        // avgIndex1 keeps the first average channel; avgIndex2 ends up as the last
                        // one after it.
                        avgIndex2 = i;
                    }
                }
            }
            
            // Two channels?
            bool switchMode = false;
            switch (channelCount)
            {
                case 1: //Design Doc Item: REQ_3-1.3

                    #region case 1 code
                    // A single channel always uses slot 0. Slot 1 is cleared and is used only when
                    // the channel needs a second detector.
                    m_VbwInfo[0].vbw = vbws[0];
                    m_VbwInfo[0].avgType = avgTypes[0];
                    m_VbwInfo[0].detectors[0].index = 0; //ch index

                    m_VbwInfo[1].vbw = 0.0;

                    if (!interpolating)
                    {
                        // ch+1 pair average detector on ch0: ch + QPD
                        if (modes[0] == DetectorMode.VIDEO_POS || modes[0] == DetectorMode.CORRECTED_MAX
                            || modes[0] == DetectorMode.CALCULATED_MAX || modes[0] == DetectorMode.FFT_MAX_PEAK)
                        {
                            // An average detector takes both first-bank filters for channel 0:
                            // slot 0 with bitfield 5 and slot 1 with bitfield 6. Slot 1 takes its
                            // bandwidth from vbws[1], so vbws needs two entries here.
                            m_VbwInfo[0].filters = 0;
                            m_VbwInfo[0].detectors[0].bitfield = 5; //select avg detector for 1st vbw
                            m_VbwInfo[0].detectors[0].avgCntOffset = 1;
                            m_VbwInfo[1].vbw = vbws[1];
                            m_VbwInfo[1].detectors[0].index = 0; // ch index
                            m_VbwInfo[1].detectors[0].bitfield = 6; //select avg detector for 2nd vbw
                        }
                            // Must be QPD
                        else if (modes[0] == DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID)
                        {
                            // ch+1 QPD on ch0: QPD + QPD
                            m_VbwInfo[0].detectors[0].bitfield = 8; //select QPD detector for 1st vbw
                            // QPD puts filters code 1 on both first-bank slots but leaves slot 1's
                            // bandwidth at 0, so the programming loop skips slot 1 and programs
                            // the QPD filters from slot 0.
                            m_VbwInfo[0].filters = 1;
                            m_VbwInfo[1].filters = 1;
                        }
                            // ch+1 on ch0
                        else
                        {
                            // Any other mode uses its plain detector pattern on one filter.
                            m_VbwInfo[0].detectors[0].bitfield = GetBitPattern(modes[0]);
                        }
                    }
                    else
                    {
                        // While interpolating, the detector pattern is 0 whatever mode was asked
                        // for.
                        m_VbwInfo[0].detectors[0].bitfield = 0;
                    }

                    // DetectorInfo 0 and 1 take the first detector of slots 0 and 1, and
                    // DetectorInfo 2 and 3 take their second detectors. For the average pair this
                    // puts bitfield 5 on channel 0 and bitfield 6 on channel 1, which
                    // AverageDetectorInUse reports as 1.
                    for (int i = 0; i < 2; i++)
                    {
                        m_DetectorInfo[i] = m_VbwInfo[i].detectors[0];
                        m_DetectorInfo[i + 2] = m_VbwInfo[i].detectors[1];
                    }
                    #endregion
                    break;

                case 2: //Design Doc Item: REQ_3-1.3.1 [only] for multi-trace

                    #region case 2 code
                    // Both are average detector, create combination: ch- + QPD.
                    if (avgIndex1 != -1 && avgIndex2 != -1)
                    {
                        // Two average channels: the first gets slot 0 as a 5/6 pair and the second
                        // gets slot 2 as a 13/14 pair, filling all four detectors. For example,
                        // modes [POS, CORRECTED_MAX] make detectors 0 and 1 channel 0, and
                        // detectors 2 and 3 channel 1.
                        m_VbwInfo[0].vbw = vbws[avgIndex1];
                        m_VbwInfo[0].avgType = avgTypes[avgIndex1];
                        m_VbwInfo[0].detectors[0].index = avgIndex1; // ch index
                        m_VbwInfo[0].detectors[0].bitfield = 5; //select avg detector for 1st vbw
                        m_VbwInfo[0].detectors[0].avgCntOffset = 1;
                        m_VbwInfo[0].detectors[1].index = avgIndex1;
                        m_VbwInfo[0].detectors[1].bitfield = 6;	//select avg detector for 2nd vbw
                        m_VbwInfo[0].filters = 0;

                        m_VbwInfo[2].vbw = vbws[avgIndex2];
                        m_VbwInfo[2].avgType = avgTypes[avgIndex2];
                        m_VbwInfo[2].detectors[0].index = avgIndex2; // ch index
                        // 13 and 14 are the second-bank forms of 5 and 6; every VBW_2 pattern is
                        // the plain pattern plus 8.
                        m_VbwInfo[2].detectors[0].bitfield = 13; //select avg detector for 1st vbw
                        m_VbwInfo[2].detectors[0].avgCntOffset = 1;
                        m_VbwInfo[2].detectors[1].index = avgIndex2;
                        m_VbwInfo[2].detectors[1].bitfield = 14; //select avg detector for 2nd vbw
                        m_VbwInfo[2].filters = 0;

                        m_DetectorInfo[0] = m_VbwInfo[0].detectors[0];
                        m_DetectorInfo[1] = m_VbwInfo[0].detectors[1];
                        m_DetectorInfo[2] = m_VbwInfo[2].detectors[0];
                        m_DetectorInfo[3] = m_VbwInfo[2].detectors[1];
                    }
                        //Two non-average detectors, create two VPs : ch + ch+1
                    else if (interpolating || (avgIndex1 == -1 && qpdIndex == -1)) 
                    {
                        // Two plain channels, or any two channels while interpolating, each get
                        // their own first-bank slot.
                        m_VbwInfo[0].vbw = vbws[0];
                        m_VbwInfo[0].avgType = avgTypes[0];
                        m_VbwInfo[0].detectors[0].index = 0; // ch index

                        m_VbwInfo[1].vbw = vbws[1];
                        m_VbwInfo[1].avgType = avgTypes[1];
                        m_VbwInfo[1].detectors[0].index = 1; // ch index

                        if (!interpolating)
                        {
                            m_VbwInfo[0].detectors[0].bitfield = GetBitPattern(modes[0]);
                            m_VbwInfo[1].detectors[0].bitfield = GetBitPattern(modes[1]);
                        }
                        else
                        {
                            m_VbwInfo[0].detectors[0].bitfield = 0;
                            m_VbwInfo[1].detectors[0].bitfield = 0;
                        }

                        for (int i = 0; i < 2; i++)
                        {
                            m_DetectorInfo[i] = m_VbwInfo[i].detectors[0];
                            m_DetectorInfo[i + 2] = m_VbwInfo[i].detectors[1];
                        }
                    }
                    else
                    {
                        // Mixed two-channel cases, such as one average channel or a QPD channel,
                        // are handled by the three- and four-channel code below.
                        switchMode = true;
                    }
                    #endregion
                    break;
            }
            
            // Four detectors
            if (channelCount == 3 || channelCount == 4 || switchMode)
            {
                int pairedIndex1 = -1;

                if (qpdIndex != -1)
                {
                    // QPD takes slot 0 with filters code 1 on slots 0 and 1 and detector pattern
                    // 0, using the QPD channel's bandwidth and average type.
                    m_VbwInfo[0].detectors[0].bitfield = 0;
                    m_VbwInfo[0].filters = 1;
                    m_VbwInfo[1].filters = 1;
                    m_VbwInfo[0].vbw = vbws[qpdIndex];
                    m_VbwInfo[0].avgType = avgTypes[qpdIndex];
                    m_VbwInfo[0].detectors[0].index = qpdIndex;

                    if (avgIndex1 != -1)
                    {
                        #region QPD and Avg pair
                        // An average channel next to QPD uses the second bank, slot 2, as the
                        // 13/14 pair.
                        m_VbwInfo[2].vbw = vbws[avgIndex1];
                        m_VbwInfo[2].avgType = avgTypes[avgIndex1];
                        m_VbwInfo[2].detectors[0].index = avgIndex1; // ch index
                        m_VbwInfo[2].detectors[0].bitfield = 13; //select avg detector for 1st vbw
                        m_VbwInfo[2].detectors[0].avgCntOffset = 1;
                        m_VbwInfo[2].detectors[1].index = avgIndex1;
                        m_VbwInfo[2].detectors[1].bitfield = 14; //select avg detector for 2nd vbw
                        m_VbwInfo[2].filters = 0;

                        // Each channel that is neither the QPD nor the first average channel is
                        // written to slot 3, so with four channels the later one overwrites the
                        // earlier.
                        for (int i = 0; i < channelCount; i++)
                        {
                            if ((i != qpdIndex) && (i != avgIndex1))
                            {
                                m_VbwInfo[3].vbw = vbws[i];
                                m_VbwInfo[3].avgType = avgTypes[i];
                                m_VbwInfo[3].detectors[0].index = i; // ch index
                                if (!interpolating)
                                    m_VbwInfo[3].detectors[0].bitfield = GetBitPatternVBW_2(modes[i]);
                                else
                                    m_VbwInfo[3].detectors[0].bitfield = 8;
                            }
                        }
                        // Detector 0 is QPD, detector 1 the remaining channel, and detectors 2 and
                        // 3 the average pair.
                        m_DetectorInfo[0] = m_VbwInfo[0].detectors[0];
                        m_DetectorInfo[1] = m_VbwInfo[3].detectors[0];
                        m_DetectorInfo[2] = m_VbwInfo[2].detectors[0];
                        m_DetectorInfo[3] = m_VbwInfo[2].detectors[1];
                        #endregion
                    }
                    else //QPD + 3 other channels
                    {
                        // Without an average channel, channel 1 goes to slot 2's second detector
                        // and, for three channels, channel 2 goes to slot 3's second detector.
                        // Slot 3's first detector keeps whatever Reset left.
                        m_VbwInfo[2].vbw = vbws[1];
                        m_VbwInfo[2].avgType = avgTypes[1];
                        m_VbwInfo[2].detectors[1].index = 1; // ch index.
                        if (!interpolating)
                            m_VbwInfo[2].detectors[1].bitfield = GetBitPatternVBW_2(modes[1]);
                        else
                            m_VbwInfo[2].detectors[1].bitfield = 8;

                        if (channelCount == 3)
                        {
                            m_VbwInfo[3].vbw = vbws[2];
                            m_VbwInfo[3].avgType = avgTypes[2];
                            m_VbwInfo[3].detectors[1].index = 2; // ch index
                            if (!interpolating)
                                m_VbwInfo[3].detectors[1].bitfield = GetBitPatternVBW_2(modes[2]);
                            else
                                m_VbwInfo[3].detectors[1].bitfield = 8;
                        }

                        m_DetectorInfo[0] = m_VbwInfo[0].detectors[0];
                        m_DetectorInfo[1] = m_VbwInfo[3].detectors[0];
                        m_DetectorInfo[2] = m_VbwInfo[2].detectors[1];
                        m_DetectorInfo[3] = m_VbwInfo[3].detectors[1];
                    }

                }
                else if (avgIndex1 != -1 && avgIndex2 != -1)
                {
                    #region Two Avg, and 2 other channels

                    // Two average detectors
                    //
                    // We cannot handle the three channel case (two with one average, 1 without).
                    
                    //Design Doc Item: REQ_3-1.3.1
                    m_VbwInfo[0].vbw = vbws[avgIndex1];
                    // Two average channels among three or four: the first uses slot 0 with
                    // bitfield 5 and avgCntOffset 3, the second uses slot 2 as a 13/14 pair, and
                    // the remaining channels share slot 1, the last one winning.
                    m_VbwInfo[0].avgType = avgTypes[avgIndex1];
                    m_VbwInfo[0].detectors[0].index = avgIndex1; // ch index
                    m_VbwInfo[0].detectors[0].bitfield = 5;	//select avg detector for 1st vbw
                    m_VbwInfo[0].detectors[0].avgCntOffset = 3;
                    m_VbwInfo[0].filters = 0;

                    m_VbwInfo[2].vbw = vbws[avgIndex2];
                    m_VbwInfo[2].avgType = avgTypes[avgIndex2];
                    m_VbwInfo[2].detectors[0].index = avgIndex2; // ch index
                    m_VbwInfo[2].detectors[0].bitfield = 13; //select avg detector for 1st vbw
                    m_VbwInfo[2].detectors[0].avgCntOffset = 1;
                    m_VbwInfo[2].detectors[1].index = avgIndex2;
                    m_VbwInfo[2].detectors[1].bitfield = 14; //select avg detector for 2nd vbw
                    m_VbwInfo[2].filters = 0;

                    for (int i = 0; i < channelCount; i++)
                    {
                        if ((i != avgIndex1) && (i != avgIndex2))
                        {
                            m_VbwInfo[1].vbw = vbws[i];
                            m_VbwInfo[1].avgType = avgTypes[i];
                            m_VbwInfo[1].detectors[0].index = i; // ch index
                            if (!interpolating)
                            {
                                m_VbwInfo[1].detectors[0].bitfield = GetBitPattern(modes[i]);
                            }
                            else
                            {
                                m_VbwInfo[1].detectors[0].bitfield = 0;
                            }
                        }
                    }

                    m_DetectorInfo[0] = m_VbwInfo[0].detectors[0];
                    m_DetectorInfo[1] = m_VbwInfo[1].detectors[0];
                    m_DetectorInfo[2] = m_VbwInfo[2].detectors[0];
                    m_DetectorInfo[3] = m_VbwInfo[2].detectors[1];
                    #endregion
                }
                else //2-avg & 2 channels or 1-avg & 3 channels or no-avg
                {
                    // Covers at most one average channel and no QPD. When not interpolating, the
                    // first average channel takes slot 0 as a 5/6 pair with avgCntOffset 2, and
                    // pairedIndex1 keeps the later loop from placing it again.
                    if (!interpolating)
                    {
                        for (int i = 0; i < channelCount; i++)
                        {
                            if (modes[i] == DetectorMode.VIDEO_POS || modes[i] == DetectorMode.CORRECTED_MAX
                                || modes[i] == DetectorMode.CALCULATED_MAX || modes[i] == DetectorMode.FFT_MAX_PEAK)
                            { 
                                if (m_VbwInfo[0].vbw == 0.0)
                                {
                                    m_VbwInfo[0].vbw = vbws[i];
                                    m_VbwInfo[0].avgType = avgTypes[i];
                                    m_VbwInfo[0].detectors[0].index = i; // ch index
                                    m_VbwInfo[0].detectors[0].bitfield = 5;
                                    m_VbwInfo[0].detectors[0].avgCntOffset = 2;
                                    m_VbwInfo[0].detectors[1].index = i; // ch index
                                    m_VbwInfo[0].detectors[1].bitfield = 6;
                                    m_VbwInfo[0].filters = 0;
                                    pairedIndex1 = i;
                                    break;
                                }
                            }
                        }
                    }

                    //Design Doc Item: REQ_3-1.3.1
                    bool found = false;
                    // Places each remaining channel. Average channels take the next free slot as a
                    // 5/6 pair. Other channels share a slot with the same bandwidth whose second
                    // detector index is still -1, or else take a free slot's first detector. For
                    // example, PEAK, NORM and SAMPLE at 1 kHz, 1 kHz and 3 kHz put channels 0 and
                    // 1 on slot 0 and channel 2 on slot 1.
                    for (int i = 0; i < channelCount; i++)
                    {
                        found = false;
                        if (i != pairedIndex1)
                        {
                            if ((modes[i] == DetectorMode.VIDEO_POS || modes[i] == DetectorMode.CORRECTED_MAX
                                || modes[i] == DetectorMode.CALCULATED_MAX || modes[i] == DetectorMode.FFT_MAX_PEAK)
                                && !interpolating)
                            {
                                for (int j = 0; j < sm_AvailableVbws; j++)
                                {
                                    if (m_VbwInfo[j].vbw == 0.0)
                                    {
                                        m_VbwInfo[j].vbw = vbws[i];
                                        m_VbwInfo[j].avgType = avgTypes[i];
                                        m_VbwInfo[j].detectors[0].index = i;
                                        m_VbwInfo[j].detectors[0].bitfield = 5;
                                        m_VbwInfo[j].detectors[0].avgCntOffset = 2;
                                        m_VbwInfo[j].detectors[1].index = i;
                                        m_VbwInfo[j].detectors[1].bitfield = 6;
                                        m_VbwInfo[j].filters = 0;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                for (int j = 0; j < sm_AvailableVbws; j++)
                                {
                                    // Sharing needs an exact bandwidth match, so channels at 1000
                                    // Hz and 1000.5 Hz end up on separate slots.
                                    if (m_VbwInfo[j].vbw == vbws[i] && m_VbwInfo[j].detectors[1].index == -1)
                                    {
                                        m_VbwInfo[j].detectors[1].index = i;
                                        if (!interpolating)
                                        {
                                            m_VbwInfo[j].detectors[1].bitfield = GetBitPattern(modes[i]);
                                        }
                                        else
                                        {
                                            m_VbwInfo[j].detectors[1].bitfield = 0;
                                        }
                                        found = true;
                                        break;
                                    }
                                }
                                // Falls back to an empty slot. If none is left, the channel stays
                                // unplaced and its detector is not programmed.
                                if (!found)
                                {
                                    for (int j = 0; j < sm_AvailableVbws; j++)
                                    {
                                        if (m_VbwInfo[j].vbw == 0.0)
                                        {
                                            m_VbwInfo[j].vbw = vbws[i];
                                            m_VbwInfo[j].avgType = avgTypes[i];
                                            m_VbwInfo[j].detectors[0].index = i;
                                            if (!interpolating)
                                            {
                                                m_VbwInfo[j].detectors[0].bitfield = GetBitPattern(modes[i]);
                                            }
                                            else
                                            {
                                                m_VbwInfo[j].detectors[0].bitfield = 0;
                                            }
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    //converts VbwInfo to DetectorInfo
                    for (int i = 0; i < 2; i++)
                    {
                        // Only slots 0 and 1 feed DetectorInfo here. In the example above,
                        // detector 0 is channel 0, detector 1 is channel 2 and detector 2 is
                        // channel 1.
                        m_DetectorInfo[i] = m_VbwInfo[i].detectors[0];
                        m_DetectorInfo[i + 2] = m_VbwInfo[i].detectors[1];
                    }
                }
            } //end of "if (channelCount == 3 || channelCount == 4 || switchMode)"

            //Design Doc Item: REQ_3-1.3 setting up detector mode for each channel
            for (int i = 0; i < sm_AvailableChannels; i++)
            {
                // Writes each placed detector's pattern to its detMode latch and counts it;
                // entries with index -1 are skipped.
                if (m_DetectorInfo[i].index != -1)
                {
                    this.SetDetectorMode(i, m_DetectorInfo[i].bitfield);
                    m_ChannelsUsed++;
                }
            }

            // Three used detectors, or two with QPD, are reported as all four. PreviewChannelsUsed
            // rounds three up to four the same way.
            if (m_ChannelsUsed == 3 || (m_ChannelsUsed == 2 && qpdIndex != -1))
            {
                m_ChannelsUsed = sm_AvailableChannels;
            }

            // Largest VBW settling over the non-average slots, published once after the loop.
            double settling = 0.0;
            for (int i = 0; i < sm_AvailableVbws; i++)
            {
                if (m_VbwInfo[i].vbw != 0.0)
                {
                    if (i == 0) //Design Doc Item: REQ_3-1.3.1
                    {
                        // Slot 0 always selects pre-VBW input 0.
                        this.ml_selPreVbw_selPreVbw0.Set( 0 );
                    }
                    else if (channelCount > 1 && m_ToronadoAnalogDemod != null)
                    {
                        //ANA-7076 - analogDemodInterp::nextStep resets last sweep 
                        m_ToronadoAnalogDemod.StopDemod();
                    }

                    // Avg detector mode
                    if (m_VbwInfo[i].detectors[0].bitfield == 5 || m_VbwInfo[i].detectors[0].bitfield == 13)
                    {
                        // Both halves of an average pair get their distortion setting through the
                        // first detector's slot, with VIDEO_POS forcing postDist 1. Partner slots
                        // with bitfield 6 or 14 get neither an average type nor a settling time.
                        this.SetAverageType(DetectorMode.VIDEO_POS, m_VbwInfo[i].avgType, i);
                    }
                    else if (m_VbwInfo[i].detectors[0].bitfield != 6 && m_VbwInfo[i].detectors[0].bitfield != 14)
                    {
                        // modes is indexed by slot number here, so slot i takes the QPD average
                        // type when channel i requested QPD.
                        if (modes[i] == DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID)
                        {
                            this.SetQPDAverageType(channelCount);
                        }
                        else
                        {
                            //Ch+1 detector mode
                            this.SetAverageType(DetectorMode.VIDEO_NORM, m_VbwInfo[i].avgType, i);
                        }

                        //Design Doc Item: REQ_3-1.3.1
                        //Get the maximum settling time of the 4 video bandwidth
                        settling = Math.Max(this.CalculateVBWSettling(i), settling);
                    }

                    // Only slot 0 handles QPD transitions. Leaving QPD forces the bank that QPD
                    // used wide: bank 2 after single-channel QPD, bank 1 otherwise. It then
                    // reprograms slot 0 with m_UpdateVbw set so the cached values do not suppress
                    // the write.
                    if (((m_previousDetectorMode == DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID) || 
                        (modes[0] == DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID)) && (i == 0))
                    {
                        if( modes[0] != DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID )
                        {
                            if ((m_previousDetectorMode == DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID) &&
                                (m_previousChannelCount == 1))
                            {
                                this.ForceWideVBWSettling( 2 );
                                this.ForceWideVBWSettling( 3 );
                            }
                            else
                            {
                                this.ForceWideVBWSettling( 0 );
                                this.ForceWideVBWSettling( 1 );
                            }
                            
                            m_UpdateVbw = true;
                            this.SetVideoBandwidth(
                                m_VbwInfo[i].vbw
                                ,i
                                ,m_VbwInfo[i].filters
                                ,m_VbwInfo[i].avgType
                                );
                        }
                        else
                        {
                            // While QPD stays active, slot 0's settings are written to the whole
                            // bank that QPD uses: filters 2 and 3 for one channel, filters 0 and 1
                            // otherwise.
                            if (channelCount == 1)
                            {
                                //Only use TWO VBW's...
                                // This is so the filter does not change when action QPD in 1 channel mode and
                                // a third trace is changed from Clr-Wr to VP or AVG
                                    this.SetVideoBandwidth(
                                    m_VbwInfo[i].vbw
                                    ,2
                                    ,m_VbwInfo[i].filters
                                    ,m_VbwInfo[i].avgType
                                    );
                                this.SetVideoBandwidth(
                                    m_VbwInfo[i].vbw
                                    ,3
                                    ,m_VbwInfo[i].filters
                                    ,m_VbwInfo[i].avgType
                                    );
                            }
                            else
                            {
                                this.SetVideoBandwidth(
                                    m_VbwInfo[i].vbw
                                    ,0
                                    ,m_VbwInfo[i].filters
                                    ,m_VbwInfo[i].avgType
                                    );
                                this.SetVideoBandwidth(
                                    m_VbwInfo[i].vbw
                                    ,1
                                    ,m_VbwInfo[i].filters
                                    ,m_VbwInfo[i].avgType
                                    );
                            }
                        }
                    }
                    else if(analogOutOn)
                    {
                        //If Analog Output is on,ith and ith +1 VBW filters are updated
                        //Used to fix SA-5496: for any value of VBW, the RBW is updated properly. 
                        this.SetVideoBandwidth(
                            m_VbwInfo[i].vbw
                            ,i
                            ,m_VbwInfo[i].filters
                            ,m_VbwInfo[i].avgType
                            );
                        // With analog output on, slot i's settings also go to filter i + 1 when
                        // that exists. Slot 3 writes only itself.
                        if (i + 1 < sm_AvailableVbws)
                        this.SetVideoBandwidth(
                            m_VbwInfo[i].vbw
                            , i + 1
                            , m_VbwInfo[i].filters
                            , m_VbwInfo[i].avgType
                            );
                    }
                    else if (!(m_VbwInfo[i].detectors[0].bitfield == 6 || m_VbwInfo[i].detectors[0].bitfield == 14))
                    {
                        //Always set up VBW first to force the analog demodulator to update (SA-4754)
                        //We do not need to set up vbw for ch+1 since ch+1 vbw is set up during avg detector setting
                        // 
                        //Design Doc Item: REQ_3-1.3.1:  BandwidthData::set_VBW   .. need to update the two vbws associated with
                        //                               an average detector
                        this.SetVideoBandwidth(
                            m_VbwInfo[i].vbw
                            , i
                            ,m_VbwInfo[i].filters
                            ,m_VbwInfo[i].avgType
                            );
                    }

                    // Updated after this slot's settling and VBW writes, so both compared against
                    // the type from the previous call.
                    m_PreviousAverageTypes[i] = m_VbwInfo[i].avgType;
                }
            }

            // Remembered so that the next call can detect leaving QPD mode and pick the bank to
            // force wide.
            m_previousDetectorMode = modes[0] ;
            m_previousChannelCount = channelCount ;

            PhysicsTrace.Trace(TraceEventType.Resume, string.Format("ToronadoDigitalIf::Updating settling time {0:E}", settling));
            // Published as the largest value found; with only average or partner slots this is 0.
            HadsHardwareSettling.Instance.VBWSettlingTimeSec = settling;
            m_UpdateVbw = false;

            // Force logs to start up off
            this.ml_peakCtl_peakLog0.Set( 1 );
            this.ml_peakCtl_peakLog1.Set( 1 );
            this.ml_peakCtl_peakLog0_2.Set( 1 );
            this.ml_peakCtl_peakLog1_2.Set( 1 );
        }

        /// <summary>
        /// Fixed two-channel layout: channels 0 and 1 get slots 0 and 1 with one detector each,
        /// average or not. Only slot 0 gets an average type, a settling time and a VBW write here.
        /// </summary>
        public void SetVideoProcessingStreamCh1(double[] vbws, DetectorMode[] modes, VBWAverageType[] avgTypes, int channelCount, bool interpolating)
        {
            for (int i = 0; i < m_DetectorInfo.Length; i++)
            {
                m_DetectorInfo[i].Reset();
            }

            for (int i = 0; i < m_VbwInfo.Length; i++)
            {
                m_VbwInfo[i].Reset();
            }            
            m_ChannelsUsed = 0; //reset the channels used.

            // vbws, modes and avgTypes each need at least two entries.
            m_VbwInfo[0].vbw = vbws[0];
            m_VbwInfo[0].avgType = avgTypes[0];
            m_VbwInfo[0].detectors[0].index = 0; //ch index

            m_VbwInfo[1].vbw = vbws[1];
            m_VbwInfo[1].avgType = avgTypes[1];
            m_VbwInfo[1].detectors[0].index = 1; //ch index            

            // Uses plain patterns, so an average-class mode gets bitfield 5 with no partner
            // detector.
            if (!interpolating)
            {
                m_VbwInfo[0].detectors[0].bitfield = GetBitPattern(modes[0]);
                m_VbwInfo[1].detectors[0].bitfield = GetBitPattern(modes[1]);
            }
            else
            {
                m_VbwInfo[0].detectors[0].bitfield = 0;
                m_VbwInfo[1].detectors[0].bitfield = 0;
            }

            for (int i = 0; i < 2; i++)
            {
                m_DetectorInfo[i] = m_VbwInfo[i].detectors[0];
                m_DetectorInfo[i + 2] = m_VbwInfo[i].detectors[1];
            }

            for (int i = 0; i < sm_AvailableChannels; i++)
            {
                if (m_DetectorInfo[i].index != -1)
                {
                    this.SetDetectorMode(i, m_DetectorInfo[i].bitfield);
                    m_ChannelsUsed++;
                }
            }

            // Only detectors 0 and 1 carry channel indexes here, so the count is two at most.
            if (m_ChannelsUsed == 3)
            {
                m_ChannelsUsed = sm_AvailableChannels;
            }

            double settling = 0.0;
            // Fixed at slot 0; slot 1's bandwidth is never programmed by this method.
            int i1 = 0;

            if (m_VbwInfo[i1].vbw != 0.0)
            {
                if (i1 == 0)
                {
                    this.ml_selPreVbw_selPreVbw0.Set( 0 );
                }
                else if (m_ToronadoAnalogDemod != null)
                {
                        //ANA-7076 - analogDemodInterp::nextStep resets last sweep 
                        m_ToronadoAnalogDemod.StopDemod();
                }

                // Bitfield 5 means an average-class mode on channel 0, so slot 0 gets VIDEO_POS
                // distortion and adds no settling time.
                if (m_VbwInfo[i1].detectors[0].bitfield == 5)
                {
                    // Avg detector mode
                    this.SetAverageType(DetectorMode.VIDEO_POS, m_VbwInfo[i1].avgType, i1);
                }
                else
                {
                    // Ch+1 detector mode
                    this.SetAverageType(DetectorMode.VIDEO_NORM, m_VbwInfo[i1].avgType, i1);

                    //Get the maximum settling time of the 4 video bandwidth
                    settling = Math.Max(this.CalculateVBWSettling(i1), settling);
                }

                //Always set up VBW first to force the analog demodulator to update (SA-4754)
                //We do not need to set up vbw for ch+1 since ch+1 vbw is set up during avg detector setting
                this.SetVideoBandwidth(
                    m_VbwInfo[i1].vbw
                    ,i1
                    ,m_VbwInfo[i1].filters
                    ,m_VbwInfo[i1].avgType
                    );

                // Recorded after the write so the next log-power check sees this type.
                m_PreviousAverageTypes[i1] = m_VbwInfo[i1].avgType;
            }

            PhysicsTrace.Trace(TraceEventType.Resume, string.Format("ToronadoDigitalIf::Updating settling time {0:E}", settling));

            HadsHardwareSettling.Instance.VBWSettlingTimeSec = settling;
            m_UpdateVbw = false;

            // Force logs to start up off
            this.ml_peakCtl_peakLog0.Set( 1 );
            this.ml_peakCtl_peakLog1.Set( 1 );
            this.ml_peakCtl_peakLog0_2.Set( 1 );
            this.ml_peakCtl_peakLog1_2.Set( 1 );
        }

        /// <summary>
        /// Sets the VBW settling parameter
        /// </summary>
        public void SetVBWSettling()
        {
            // Recomputes the published VBW settling from the current slot layout without touching
            // any latch.
            double settling = 0.0;
            for (int i = 0; i < sm_AvailableChannels; i++ )
            {
                if ( m_VbwInfo[i].vbw != 0.0)
                {
                    // Average and partner slots are left out, leaving plain channels and QPD.
                    if ((m_VbwInfo[i].detectors[0].bitfield != 5) &&
                        (m_VbwInfo[i].detectors[0].bitfield != 13) &&
                        (m_VbwInfo[i].detectors[0].bitfield != 6) &&
                        (m_VbwInfo[i].detectors[0].bitfield != 14))
                    {
                        //exclude the average detector pairs, only calculate the settling time for CH+1 and QPD
                        settling = Math.Max(this.CalculateVBWSettling(i),settling);
                    }
                }
            }

            PhysicsTrace.Trace(TraceEventType.Resume, string.Format("ToronadoDigitalIf::Updating settling time {0:E}", settling));

            HadsHardwareSettling.Instance.VBWSettlingTimeSec = settling;
        }


        /// <summary>
        /// Calculates the VBW settling value.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private double CalculateVBWSettling(int channel)
        {
            // Time constants scaled by 1/VBW. At 100 Hz, log power gives 12.5 ms, or 193 ms when
            // switching into log power; power and voltage give 73.5 ms. A VBW of 0 would divide by
            // zero, which callers avoid by testing vbw first.
            double settling = 0.0;
            switch(m_VbwInfo[channel].avgType)
            {
                case VBWAverageType.VBW_AVG_LOG_POWER:
                    settling = 1.25 / m_VbwInfo[channel].vbw;
                    // A different previous type means the filter restarts in the log domain, so
                    // the longer 19.3 factor is used.
                    if (m_PreviousAverageTypes[channel] != VBWAverageType.VBW_AVG_LOG_POWER)
                    {
                        PhysicsTrace.Trace(TraceEventType.Resume,"ToronadoDigitalIf::Switching to Log Power Average type");
                        settling = 19.3 / m_VbwInfo[channel].vbw;
                    }
                    break;

                case VBWAverageType.VBW_AVG_POWER:
                    settling = 7.35 / m_VbwInfo[channel].vbw;
                    break;

                case VBWAverageType.VBW_AVG_VOLTAGE:
                    settling = 7.35 / m_VbwInfo[channel].vbw;
                    break;

                // Any other type uses the log-power constant.
                default:
                    settling = 1.25 / m_VbwInfo[channel].vbw;
                    break;
            }
            return settling;
        }

        /// <summary>
        /// Takes effect at the next ClearAndSetQPD.
        /// </summary>
        public void SetEMIBand(EmiBand emiBand )
        {
            m_emiBand = emiBand;
        }
        
        /// <summary>
        /// This will force VBW using the minimum VBW optimize for a single detector. Used with "clear"
        /// When changed.
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="channel"></param>
        /// <param name="filter"></param>
        /// <param name="avgType"></param>
        /// <returns></returns>
        public double SetVideoBandwidth(
            double requestBw
            , int channel
            , int filter
            , VBWAverageType avgType
            )
        {
            // forceSetup false: writes only when the request, filters code or m_UpdateVbw call for
            // it.
            return SetVideoBandwidth(requestBw, channel, filter, avgType, false);
        }
        
        /// <summary>
        /// Sets the Video Bandwidth. References: ToroBackus::setVideoBandwidth()
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="channel"></param>
        /// <param name="filter"></param>
        /// <param name="avgType"></param>
        /// <returns></returns>
        public double SetVideoBandwidth(
            double requestBw
            , int channel
            , int filter
            , VBWAverageType avgType
            , bool forceSetup
            )
        {
            // Returns requestBw, or 0 for a slot outside 0..3.
            double actualBwSet = requestBw;
            // Both QPD gates are cleared on each call, even when no filter is rewritten.
            this.ml_bvwCtl_qpd.Set(0);
            this.ml_bvwCtl_qpd_2.Set(0);

            // Switching a slot into log-power averaging first forces that filter wide, then sets
            // m_UpdateVbw so the filter is written even if the cached bandwidth matches.
            if( avgType == VBWAverageType.VBW_AVG_LOG_POWER && m_PreviousAverageTypes[channel] != avgType)
            {
                this.ForceWideVBWSettling(channel);
                m_UpdateVbw = true;	//Need to force an update of the vbw (henceforth known as forcing a settling of the bandwidth.)
            }

            // Skips all VBW latch writes when nothing changed. The QPD gates above have already
            // been cleared.
            if (m_CurrentVbws[channel] != actualBwSet || m_CurrentFiltAcums[channel] != filter || m_UpdateVbw || forceSetup)
            {
                int pdsfDecRate = this.PdsfDecRate;
                // Worked example: 1 kHz at decimation 8 gives f·D = 8000, times 4.1888e-7 ≈
                // 3.351e-3, so expM ≈ 0.996655 and 1 − expM ≈ 3.345e-3.
                double expM = Math.Exp( requestBw * pdsfDecRate * (-4.188790204786391E-007));
        
                //
                //      Canonical VBW formula
                // ************************************************************* 
                //
                //     defLogmult = log2(1-exp(-1.0*f*pdsfDecRate/(pi*sampleClockRate/2.0)));
                //
                // ********* On the above final formula for defLog mult: ****************
                //
                // -4.188790204786391E-007 = (-1.0 / (3.14159265358979E0 * 90,000,000.0 / 2));
                //
                // (collect f *= -4.188790204786391E-007 in formula)
                //
                double logmult = Math.Log((1.0 - expM),2);
                // Continuing the example: log2(3.345e-3) ≈ -8.224, plus 0.2461 gives an offset log
                // of about -7.978.
                double offsetLogMult = logmult + 0.2461;
                // Truncating 7.978 gives 7, so the exponent is -2 - 7 = -9.
                int exponent = -2 - (int)(-1.0 * offsetLogMult);
                UInt32 multCode;
                // A filter too wide to encode gets the widest code, exponent -1 with code 0, the
                // same one ForceWideVBWSettling writes. An offset log below -30 is held at
                // exponent -32 with code 5.
                if(offsetLogMult >= 0.0)
                {
                    exponent = -1;
                    multCode = 0;
                }
                else if(offsetLogMult < -30.0)
                {
                    exponent = -32;
                    multCode = 5;
                }
                else
                {
                    // The multiplier works out to the fractional part of the negated offset log,
                    // always in [0, 1). In the example, -7 + 7.978 = 0.978, which GetLogmult maps
                    // to 5.
                    double multiplier = (exponent + 2.0) - offsetLogMult;
                    multCode = this.GetLogmult(multiplier);
                }

                PhysicsTrace.Trace(TraceEventType.Resume, string.Format("ToronadoDigitalIf::SetVideoBw {0} exponent {1} multcode {2}", channel, exponent, multCode));

                // Slots 0 and 1 use the first bank and slots 2 and 3 the second. Each write sets
                // the bandwidth code and that filter's filters code.
                switch (channel)
                {
                    case 0:
                        // Exponent in the upper bits and the 4-bit code in the low nibble. A
                        // negative exponent is cut to 16-bit two's complement: -9 << 4 is -144,
                        // which becomes 0xFF70, and with code 5 the written value is 0xFF75.
                        this.ml_vbwBw_vbw0.Set( (UInt16) (exponent << 4) | (UInt32)(multCode & 15));
                        this.ml_bvwCtl_filtAcum0.Set(filter);
                        break;
                    case 1:
                        this.ml_vbwBw_vbw1.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                        this.ml_bvwCtl_filtAcum1.Set(filter);
                        break;
                    case 2:
                        this.ml_vbwBw_vbw0_2.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                        this.ml_bvwCtl_filtAcum0_2.Set(filter);
                        break;
                    case 3:
                        this.ml_vbwBw_vbw1_2.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                        this.ml_bvwCtl_filtAcum1_2.Set(filter);
                        break;
                    default:
                        PhysicsTrace.Trace( TraceEventType.Critical, string.Format("ToronadoDigitalIf::ERROR: illegal VBW channel ( {0} )",channel) );		
                        // An illegal slot is traced and reported as 0. It is still stored in the
                        // cache below at that index.
                        actualBwSet = 0;
                        break;
                }

                // Caches the request, so the next identical request skips the writes.
                m_CurrentVbws[channel] = actualBwSet;
                m_CurrentFiltAcums[channel] = filter;
            }

            return actualBwSet;
        }

        /// <summary>
        /// Sets the QPD Video Bandwidth. References: ToroBackus::setVideoBandwidth()
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="channel"></param>
        /// <param name="filter"></param>
        /// <param name="avgType"></param>
        /// <param name="emiBand"></param>
        /// <param name="numDetectors"></param>
        public void SetQPDVideoBandwidth(double requestBw, int channel, int filter, VBWAverageType avgType, EmiBand emiBand, int numDetectors) 
        {
            // Writes fixed QPD codes chosen only by EMI band. requestBw, filter and avgType are
            // just recorded in the slot cache, and the second filter's exponent and multiplier
            // stay 0.
            double actualBwSet = requestBw;
            //qpd address decoding has hardware delay so need to set the hardware in the logical order
            //filter cf is first pass vbw
            Byte vbw0Exponent = 0;					
            Byte vbw0Logmult  = 0;					
            //filter lc is second pass vbw
            Byte vbw1Exponent = 0;					
            Byte vbw1Logmult  = 0;					
            
            //vbw drops by a factor of 2 every n clocks
            UInt16 vbwDecayValue = 0;
            UInt16 vbwDecayExponent = 0;	

            // Each band fixes the first-filter exponent and code and a decay value packed as
            // exponent << 4 plus a low code.
            switch( emiBand )
            {
                case EmiBand.EMI_BAND_B:
                    vbw0Exponent = 57;
                    vbw0Logmult  = 7;
                    vbwDecayExponent = 49;
                    // Band B decay: 49 << 4 is 784, plus 2 gives 786.
                    vbwDecayValue = (UInt16)((vbwDecayExponent<<4) + 2);
                    break;

                case EmiBand.EMI_BAND_C:
                case EmiBand.EMI_BAND_D:
                case EmiBand.EMI_BAND_E:
                    vbw0Exponent = 53;
                    vbw0Logmult  = 15;
                    vbwDecayExponent = 44;
                    // Bands C, D and E share decay 44 << 4 = 704 with no low code.
                    vbwDecayValue = (UInt16)(vbwDecayExponent<<4);
                    break;

                case EmiBand.EMI_BAND_A:
                default:
                    //EMI_BAND_A as default, use in other cases
                    vbw0Exponent = 56;
                    vbwDecayExponent = 53;
                    vbw0Logmult  = 15;
                    // Band A, and any band not listed, gives decay 53 << 4 + 7 = 855 and a
                    // first-filter value of 56 << 4 | 15 = 911.
                    vbwDecayValue = (UInt16)((vbwDecayExponent<<4) + 7);
                    break;
            }

            // A single detector uses the second bank, as SetVideoProcessing does for
            // single-channel QPD. More detectors use the first bank.
            if( numDetectors == 1)
            {
                this.ml_vbwBw_vbw0_2.Set((vbw0Exponent<<4)|(vbw0Logmult&15));
                this.ml_bvwCtl_filtAcum0_2.Set(1);  //there is no beneficial meaning of filter at this point. because EMI_BAND_A-E use 2 different DDSs to get separate peak and average magnitude
                this.ml_vbwBw_vbw1_2.Set((vbw1Exponent<<4)|(vbw1Logmult&15));
                this.ml_bvwCtl_filtAcum1_2.Set(1);  //there is no beneficial meaning of filter at this point. because EMI_BAND_A-E use 2 different DDSs to get separate peak and average magnitude
                this.ml_bvwCtl_vbwDecay_2.Set(vbwDecayValue);
            }
            else
            {
                this.ml_vbwBw_vbw0.Set((vbw0Exponent<<4)|(vbw0Logmult&15));
                this.ml_bvwCtl_filtAcum0.Set(1);  //there is no beneficial meaning of filter at this point. because EMI_BAND_A-E use 2 different DDSs to get separate peak and average magnitude
                this.ml_vbwBw_vbw1.Set((vbw1Exponent<<4)|(vbw1Logmult&15));
                this.ml_bvwCtl_filtAcum1.Set(1);  //there is no beneficial meaning of filter at this point. because EMI_BAND_A-E use 2 different DDSs to get separate peak and average magnitude
                this.ml_bvwCtl_vbwDecay.Set(vbwDecayValue);
            }

            //Sets the member attributes for CW and QPD
            m_CurrentVbws[ channel ] = actualBwSet;
            // Caches the request for the slot, so a later SetVideoBandwidth with the same
            // bandwidth and filters code skips its write.
            m_CurrentFiltAcums[ channel ] = filter;
        }

        /// <summary>
        /// ToroBackus::setVideoBandwidth_QPD_Chirp()
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="channel"></param>
        /// <param name="filter"></param>
        /// <param name="avgType"></param>
        /// <param name="emiBand"></param>
        /// <param name="numDetectors"></param>
        public void SetQPDVideoBandwidthChirp(double requestBw, int channel, int filter, VBWAverageType avgType, EmiBand emiBand, int numDetectors)
        {
            // Chirp variant: converts the band's rising and falling bandwidths into exponent/code
            // pairs with the normal VBW formula. The rising pair goes to the first filter and the
            // falling pair to the decay latch.
            uint multCode0 = 0;
            uint multCode1 = 0;
            // The second bank's second filter is zeroed and given filters code 1 before the band
            // is examined, whatever numDetectors is.
            this.ml_vbwBw_vbw1_2.Set(0);
            this.ml_bvwCtl_filtAcum1_2.Set(1);


            // Bands not listed leave both bandwidths at 0.0.
            double vbwRising = 0.0;
            double vbwFalling = 0.0;
            switch (emiBand)
            {
                case EmiBand.EMI_BAND_A:
                    vbwFalling = EMI_BAND_A_VBWfalling;
                    vbwRising = EMI_BAND_A_VBWRising;
                    break;

                case EmiBand.EMI_BAND_B:
                    vbwFalling = EMI_BAND_B_VBWfalling;
                    vbwRising = EMI_BAND_B_VBWRising;
                    break;

                case EmiBand.EMI_BAND_C:
                case EmiBand.EMI_BAND_D:
                    vbwFalling = EMI_BAND_CD_VBWfalling;
                    vbwRising = EMI_BAND_CD_VBWRising;
                    break;

                case EmiBand.EMI_BAND_E:
                    vbwFalling = EMI_BAND_E_VBWfalling;
                    vbwRising = EMI_BAND_E_VBWRising;
                    break;
            }

            int vbw0Exponent = 0;				//hardware exponent
            int vbw1Exponent = 0;

            // Both results depend on the current PdsfDecRate, so the IF bandwidth must already be
            // programmed.
            this.CalculateVBWExponentAndMultiplier(vbwRising, ref vbw0Exponent, ref multCode0);
            this.CalculateVBWExponentAndMultiplier(vbwFalling, ref vbw1Exponent, ref multCode1);

            // After this renaming, vbw1Exponent_new carries the rising exponent and
            // vbw0Exponent_new the falling one. Each is written with its own code: multCode0 with
            // the rising exponent, multCode1 with the falling one.
            int vbw1Exponent_new = vbw0Exponent;
            int vbw0Exponent_new = vbw1Exponent;

            // One detector writes the second bank and more write the first bank. Either way the
            // second filter gets 0 and both filters get filters code 1.
            if (numDetectors == 1)
            {
                this.ml_vbwBw_vbw0_2.Set((UInt16)(vbw1Exponent_new << 4) | (UInt32)(multCode0 & 15));
                this.ml_bvwCtl_filtAcum0_2.Set(1);
                this.ml_vbwBw_vbw1_2.Set(0);
                this.ml_bvwCtl_filtAcum1_2.Set(1);
                this.ml_bvwCtl_vbwDecay_2.Set((UInt16)(vbw0Exponent_new << 4) | (UInt32)(multCode1 & 15));
            }
            else
            {
                this.ml_vbwBw_vbw0.Set((UInt16)(vbw1Exponent_new << 4) | (UInt32)(multCode0 & 15));
                this.ml_bvwCtl_filtAcum0.Set(1);
                this.ml_vbwBw_vbw1.Set(0);
                this.ml_bvwCtl_filtAcum1.Set(1);
                this.ml_bvwCtl_vbwDecay.Set((UInt16)(vbw0Exponent_new << 4) | (UInt32)(multCode1 & 15));
            }
        
        }

        /// <summary>
        /// Same formula as SetVideoBandwidth, but without its clamps for very wide or very narrow
        /// bandwidths. At decimation 8, 1 kHz gives exponent -9 and code 5. A positive offset log
        /// makes the fraction negative, and GetLogmult returns 16 for it.
        /// </summary>
        public void CalculateVBWExponentAndMultiplier(double requestBw, ref int exponent, ref uint multCode)
        {
                int pdsfDecRate = this.PdsfDecRate;
                double expM = Math.Exp(requestBw * pdsfDecRate * (-4.188790204786391E-007));
                
                //
                //      Canonical VBW formula
                // ************************************************************* 
                //
                //     defLogmult = log2(1-exp(-1.0*f*pdsfDecRate/(pi*sampleClockRate/2.0)));
                //
                // ********* On the above final formula for defLog mult: ****************
                //
                // -4.188790204786391E-007 = (-1.0 / (3.14159265358979E0 * 90,000,000.0 / 2));
                //
                // (collect f *= -4.188790204786391E-007 in formula)
                //
                double logmult = Math.Log((1.0 - expM),2);
                double offsetLogMult = logmult + 0.2461;
                exponent = -2 - (int)(-1.0 * offsetLogMult);

                double multiplier = (exponent + 2.0) - offsetLogMult;
                multCode = this.GetLogmult(multiplier);
        }
        
        /// <summary>
        /// Does call the magic wait.
        /// </summary>
        /// <param name="channel"></param>
        public void ForceWideVBWSettling(int channel)
        {
            // Writes the widest code, exponent -1 with code 0, to one filter, then runs the sweep
            // machine briefly so the filter output settles at that width. The slot cache is not
            // updated, which is why callers set m_UpdateVbw so that the real bandwidth is written
            // next.
            PhysicsTrace.Trace( TraceEventType.Error, "ToronadoDigitalIf::ForceWideVBWSettling");

            int exponent = -1;				                 //hardware exponent
            UInt32	multCode = 0;

            switch (channel) {
            case 0:
                this.ml_vbwBw_vbw0.Set( (UInt16) (exponent << 4) | (UInt32)(multCode & 15));
                break;
            case 1:
                this.ml_vbwBw_vbw1.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                break;
            case 2:
                this.ml_vbwBw_vbw0_2.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                break;
            case 3:
                this.ml_vbwBw_vbw1_2.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                break;
            default:
                PhysicsTrace.Trace( TraceEventType.Critical, string.Format("ERROR: illegal VBW channel ( {0} )",channel)	);		
                break;
            }

	        uint originalState = (uint)this.ml_SweepCpuStop.Value; // remember the present state

	        // turn off the state machines so we do not get a trigger after reset or
	        // while loading the registers
            this.ml_TriggerEnableQualified.Set( 0 );// set state machine here so it is ready by next line
            // Trigger qualification stays 0 and the start latch is left at 1 when this returns;
            // only CPU stop is restored.
            this.ml_SweepCpuStop.Set( 0 );	//turnoff completion
	        this.ml_StartNewSweep.Set( 0 ); //idle the prebrupt machine
            this.ml_StartNewSweep.Set( 1 ); //pulse out on command,

	        // This 10.0 has been used since R5.00 of SA, but assumes that we are using a gaussian filter.
	        // Changing the filter will affect the IIR integrator speed, so this parameter is no longer
	        // guaranteed to be correct.
            
            double waitTime = 1.0 / (10.0 * this.IfBandwidth);	//Design Doc Item: REQ_3-1.3.1.1
            // Wait of one tenth of an IF period: 3.33e-6 s at 30 kHz and 1e-7 s at 1 MHz.
            // IfBandwidth is -1 until SetIfBandwidth has run, so a bandwidth must be set first for
            // this to be a positive wait.
            PhysicsTrace.Trace(TraceEventType.Error, string.Format("ToronadoDigitalIf::ForceWideVBWSettling wait for {0:E}",waitTime));
            SystemTimer.Tarry( waitTime );

            this.ml_SweepCpuStop.Set(1);	//turnon completion
        }

        /// <summary>
        /// Does call the magic wait.
        /// </summary>
        /// <param name="numDetectors"></param>
        public void ForceQPDVBWSettling(int numDetectors)
        {

            // Clears the QPD gate, sets both filters of the QPD bank to the code for 1 MHz, and
            // runs the sweep machine for 1 ms.
            PhysicsTrace.Trace( TraceEventType.Error, "ToronadoDigitalIf::ForceQPDVBWSettling");

            double qpdVBW = 1e6;	//Set to 1Mhz (Unrealistic so that no matter what the VBW might be in the FPGA
                                    // the atan and exp decrease of 0x7f will not bee in effect.
            //disable gate decay
            if(numDetectors == 1)
            {
                // One detector uses the second bank, matching SetQPDVideoBandwidth.
                this.ml_bvwCtl_qpd_2.Set(0);
            }
            else
            {
                this.ml_bvwCtl_qpd.Set(0);
            }

            // At decimation 8, 1 MHz gives an offset log near +0.195, so the clamp chooses
            // exponent -1 with code 0. At decimation 1 it is about -1.301, giving exponent -3 and
            // fraction 0.301, which maps to code 13.
            int pdsfDecRate = this.PdsfDecRate;
            double exp = Math.Exp(qpdVBW * pdsfDecRate * (-4.188790204786391E-007));
            
            double logmult = Math.Log((1.0 - exp),2);
            double offsetLogMult = logmult + 0.2461;
            int exponent = -2 - (int)(-1.0 * offsetLogMult);

            UInt32 multCode;
            if(offsetLogMult >= 0.0)
            {
                exponent = -1;
                multCode = 0;
            }
            else if(offsetLogMult < -30.0)
            {
                exponent = -32;
                multCode = 5;
            }
            else
            {
                double multiplier = (exponent + 2.0) - offsetLogMult;
                multCode = this.GetLogmult(multiplier);
            }

            if (numDetectors == 1)
            {
                this.ml_vbwBw_vbw0_2.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                this.ml_vbwBw_vbw1_2.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
            }
            else
            {
                this.ml_vbwBw_vbw0.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
                this.ml_vbwBw_vbw1.Set((UInt16)(exponent << 4) | (UInt32)(multCode & 15));
            }

	        uint originalState = (uint)this.ml_SweepCpuStop.Value; // remember the present state

	        // turn off the state machines so we do not get a trigger after reset or
	        // while loading the registers
            this.ml_TriggerEnableQualified.Set( 0 );	// set state machine here so it is ready by next line
            // Same sweep-machine sequence as ForceWideVBWSettling. Trigger qualification is left
            // at 0 and the start latch at 1.
            this.ml_SweepCpuStop.Set( 0 );	            //turnoff completion
	        this.ml_StartNewSweep.Set( 0 );             //idle the prebrupt machine
            this.ml_StartNewSweep.Set( 1 );             //pulse out on command,

	        // waittime needs to be increased in the event that we are in chirp mode and at wide span.
	        // ZSpan = 6Mhz and Video BW being used to clear the chirp filter is 1Mhz....
            double waitTime = 0.001; //This is a long enough wait.
            PhysicsTrace.Trace(TraceEventType.Error, string.Format("ToronadoDigitalIf::ForceQPDVBWSettling wait for {0:E}", waitTime));
            SystemTimer.Tarry( waitTime );

            // Restores completion. The caller then enables the QPD gate and writes the real QPD
            // bandwidth.
            this.ml_SweepCpuStop.Set(1);	//turnon completion
        }


        public void ClearAndSetQPD(int numDetectors, bool useChirpFilter)
        {
            // Waits out the current hardware settling before clearing. The QPD gate is enabled
            // only after the 1 MHz flush, and the EMI-band filter is written last.
            double settling = HadsHardwareSettling.Instance.CurrentSettlingTimeSec( true );
            SystemTimer.Tarry( settling );
            this.ForceQPDVBWSettling( numDetectors );
            // Enables the gate on the same bank that ForceQPDVBWSettling just flushed.
            if (numDetectors == 1)
            {
                this.ml_bvwCtl_qpd_2.Set(1);
            }
            else
            {
                this.ml_bvwCtl_qpd.Set(1);
            }

            // Both setters take slot 0's bandwidth, filters and average type, plus the stored EMI
            // band. The chirp form derives codes from the band's rising and falling values; the
            // other writes fixed codes.
            if(useChirpFilter)
            {
                this.SetQPDVideoBandwidthChirp(
                    m_VbwInfo[0].vbw
                    , 0
                    , m_VbwInfo[0].filters
                    , m_VbwInfo[0].avgType
                    , m_emiBand
                    , numDetectors);
            }
            else
            {
                this.SetQPDVideoBandwidth(
                    m_VbwInfo[0].vbw
                    , 0
                    , m_VbwInfo[0].filters
                    , m_VbwInfo[0].avgType
                    , m_emiBand
                    , numDetectors);
            }
        }

        public void SetAverageType(DetectorMode mode, VBWAverageType type, int channel)
        {
            // Log power maps to 0, voltage to 2 and power to 3. An unknown type is traced and left
            // at 0, which is the log-power code.
            UInt32 averageType = 0;
            switch (type)
            {
                case VBWAverageType.VBW_AVG_LOG_POWER:
                    averageType = 0;
                    break;
                case VBWAverageType.VBW_AVG_POWER:
                    averageType = 3;
                    break;
                case VBWAverageType.VBW_AVG_VOLTAGE:
                    averageType = 2;
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Error, string.Format("ToronadoDigitalIf::WARNING setAverageType {0} maybe out of bounds!",(int)type));
                    break;
            }

            uint postDist;

            // Average-class modes force postDist 1 whatever the average type; other modes use the
            // same code for both latches.
            switch (mode)
            {
                case DetectorMode.VIDEO_POS:
                case DetectorMode.FFT_MAX_PEAK:
                case DetectorMode.CORRECTED_MAX:
                case DetectorMode.CALCULATED_MAX:
                    postDist = 1;
                    break;
                default:
                    postDist = averageType;
                    break;

            }

            // Slots 0 and 1 use the first bank and slots 2 and 3 the second. Any other value is
            // traced and nothing is written.
            switch (channel)
            {
                case 0:
                    this.ml_bvwCtl_selDist0.Set( averageType );
                    this.ml_bvwCtl_postDist0.Set( postDist );
                    break;

                case 1:
                    this.ml_bvwCtl_selDist1.Set( averageType );
                    this.ml_bvwCtl_postDist1.Set( postDist );
                    break;

                case 2:
                    this.ml_bvwCtl_selDist0_2.Set( averageType );
                    this.ml_bvwCtl_postDist0_2.Set( postDist );
                    break;

                case 3:
                    this.ml_bvwCtl_selDist1_2.Set( averageType );
                    this.ml_bvwCtl_postDist1_2.Set( postDist );
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Error, "ERROR: invalid average type channel" );
                    break;
            }
        }

        public void SetQPDAverageType(int channelCount)
        {
            // QPD forces code 2 into both distortion latches of both filters in its bank: the
            // second bank for one channel, the first bank otherwise.
            uint averageType = 2;
            uint postDist = 2;
            if (channelCount == 1)
            {
                this.ml_bvwCtl_selDist0_2.Set(averageType);
                this.ml_bvwCtl_postDist0_2.Set(postDist);
                this.ml_bvwCtl_selDist1_2.Set(averageType);
                this.ml_bvwCtl_postDist1_2.Set(postDist);
            }
            else
            {
                this.ml_bvwCtl_selDist0.Set(averageType);
                this.ml_bvwCtl_postDist0.Set(postDist);
                this.ml_bvwCtl_selDist1.Set(averageType);
                this.ml_bvwCtl_postDist1.Set(postDist);
            }
        }
        public void SetDetectorMode(int channel, int bitfield)
        {
            // Channels outside 0..3 are ignored without a trace.
            switch (channel)
            {
                case 0:
                    this.ml_peakCtl_detMode0.Set(bitfield);
                    break;
                case 1:
                    this.ml_peakCtl_detMode1.Set(bitfield);
                    break;
                case 2:
                    this.ml_peakCtl_detMode2.Set(bitfield);
                    break;
                case 3:
                    this.ml_peakCtl_detMode3.Set(bitfield);
                    break;
            }
        }

        public void SetPrefilterCompensation(
            double requestBw
            , IfBwTypeSELECT mode
            , double prefiltBw
            , HADS.AifSignalRouteEnums.PrefilterSelectEnum prefiltType
            )
        {
            // Any prefilter other than bypass turns compensation on and places its zero from the
            // formula below, taking decimation from the table through PreviewPdsfDecRate rather
            // than from the latches.
            if(prefiltType != HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
            {
                this.PrefiltComp = 1;
                //
                //      Canonical Prefilter LOCATION compensation.
                // *************************************************************
                //
                // expm = exp(-1.0*f*pdsfDecRate*pi/sampleClockRate);
                //
                //for G3 narrow
                //buf[i] = (1 - 3.4 * atan( (1.0/3.4) * (1.0 - expm) / (1.0 - 0.93*expm)) ) * ( 1<<shift);
                //
                //for G3 wide
                //buf[i] = (1 - 5.6 * atan( (1.0/5.6) * (1.0 - expm) / (1.0 - 0.90*expm)) ) * ( 1<<shift);
                //
                //for catalyst LC3 narrow
                //buf[i] = (1 - 4.5 * atan( (1.0/4.5) * (1.0 - expm) / (1.0 - 0.928*expm)) ) * ( 1<<shift);
                //
                //for catalyst LC3 wide
                //buf[i] = (1 - 2.7 * atan( (1.0/2.7) * (1.0 - expm) / (1.0 - 0.97*expm)) ) * ( 1<<shift);
                //
                //where shift === log2(clutchtable size) = 17
                //
                int tmpLoc;
                if( IfBwTypeSELECT.ifbwFLATTOP == mode || IfBwTypeSELECT.ifbwCUSTOM == mode)
                {
                    // Flattop and custom filters use a fixed 2.6 factor, since 0.38461... is
                    // 1/2.6, with no scaling on the exponent, whatever prefilter type is given.
                    tmpLoc = (int) (131072.0 *(1.0-2.6 * Math.Atan( 0.3846153846153846 * (1-Math.Exp(-1.0 * this.PreviewPdsfDecRate(requestBw, mode) *Math.PI * prefiltBw / (SampleClockRate / 2.0) ))) ) + 0.5);
                    
                }
                else
                {	//gaussian
                    // Gaussian filters take the factor and exponent scale from the prefilter type.
                    // A type not listed keeps 3.0 and 1.0.
                    double myWide = 3.0;
                    double subEq = 1.0;
                    switch(prefiltType)
                    { 
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow:
                            myWide = 3.4;
                            subEq = 0.93;
                            break;
                        
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide:
                            myWide = 5.6;
                            subEq = 0.9;
                            break;
                        
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow:
                            myWide = 4.5;
                            subEq = 0.928;
                            break;
                        
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide:
                            myWide = 2.7;
                            subEq = 0.97;
                            break;
                    }//switch
                    // Example for a crystal-narrow prefilter at 100 kHz with decimation 8: the
                    // exponent is 0.93·8·π·1e5/1.5e7 ≈ 0.1558, 1 − e^-0.1558 ≈ 0.1443, and the
                    // atan term is about 0.1442. The location is about 131072 × 0.8558 ≈ 112170,
                    // which is below the cap.
                    tmpLoc = (int) (131072.0 *(1.0-myWide * Math.Atan( (1.0/myWide) * (1-Math.Exp(-subEq * this.PreviewPdsfDecRate(requestBw, mode) * Math.PI * prefiltBw / (SampleClockRate / 2.0) ))) ) + 0.5);
                }
                //Out of abundance of caution, do not exceed 117964          
                if( 117964 < tmpLoc)
                {
                    tmpLoc = 117964; 
                }
                // IQNetGainInLog2 reads this back to compute the prefilter gain as log2(1 −
                // location/131072).
                this.PrefiltCompLocation = tmpLoc;
            }
            else
            {
                // Bypass clears both latches, so the gain calculation adds nothing for the
                // prefilter.
                this.PrefiltComp = 0;
                this.PrefiltCompLocation = 0;
            }
        }
        #endregion
        
        #region Frequency response methods
        /// <summary>
        /// Get the bandwidths
        /// </summary>
        /// <param name="type">filter type</param>
        /// <returns></returns>
        public double[] GetIfBandwidths(IfBwTypeSELECT type)
        {
            // Lists the table bandwidths in table order for the given filter type; returns null
            // for any other type.
            ToronadoIfBwInfo[] tableArray;
            
            switch(type)
            {           
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    tableArray = m_IfBwInfoTable.GaussianTable;
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    tableArray = m_IfBwInfoTable.FlattopTable;
                    break;
                case IfBwTypeSELECT.ifbwCUSTOM:
                    tableArray = m_IfBwInfoTable.CustomTable;
                    break;
                default:
                    return null;
            }

            double[] bwArray = new double[tableArray.Length];
            for(int i = 0; i < tableArray.Length; i++)
            {
                bwArray[i] = tableArray [i].ifBw;
            }
            
            return bwArray;
        }
        
        /// <summary>
        /// Get the maximum IF Bandwidth
        /// </summary>
        /// <param name="type">filter type</param>
        /// <returns></returns>
        public double GetMaxIfBandwidth(IfBwTypeSELECT type)
        {
            // Delegates to the table.
            return m_IfBwInfoTable.GetMaxBandwidth(type);
        }
        
        /// <summary>
        /// For MeasMgr. Preview how much delay RBW filter has caused.
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="mode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type)
        {
            // Table delay in samples for the requested capture type. Bucket capture, and any type
            // not listed, uses the pdsf delay; a bandwidth the table lacks gives 0.
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            int delay = 0;
            if (found)
            {
                switch (type)
                {
                    case SacqCaptureSELECT.sacqBUCKETcapture:
                        delay = ifbwInfo.rbwpdsfDelay;
                        break;
                    case SacqCaptureSELECT.sacqIQcapture:
                        delay = ifbwInfo.rbwIQDelay;
                        break;
                    case SacqCaptureSELECT.sacqGATEcapture:
                        delay = ifbwInfo.rbwGateDelay;
                        break;
                    default:                    
                        delay = ifbwInfo.rbwpdsfDelay;
                        break;
                }
            }
            return delay;
        }

        public virtual int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type, double sweepRate_Hz_per_s)
        {
            // Ignores the sweep rate here and returns the plain table delay.
            return PreviewIfBwDelay(requestBw, mode, type);
        }

        public virtual double PreviewTriggerDelayDueToChirpInSec(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type, double sweepRate_Hz_per_s)
        {
            // No chirp trigger delay in this class.
            return 0.0;
        }

        public virtual int PreviewMinDelayIF(double requestBW)
        {
            // Ignores the requested bandwidth.
            return PreviewMinDelayIF();
        }
        
        public virtual int PreviewMinDelayIF()
        {
            // @@ minimum delay of 20 buckets before scaling for sweep rate and processing delay
            return 60; // this is what T1 needs and we'll pad it a little.
        }

        public double PreviewIfBandwidth(double requestBw, IfBwTypeSELECT mode)
        {
            // Preview of the bandwidth SetIfBandwidth would apply, or 0.0 when the table has none.
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            if (found)
            {
                return ifbwInfo.ifBw;
            }

            return 0.0;
        }

        /// <summary>
        /// Preview the product of fine and coarse decimations if Video Decimation is 1
        /// Video Decimation simply chooses that datastream
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="mode"></param>
        /// <param name="vidDecRate"></param>
        /// <returns></returns>
        public int PreviewIQDecRate(double requestBw, IfBwTypeSELECT mode, int vidDecRate)
        {
            // Clamps video decimation to 1..4, as the VideoDecimation setter does. A table entry
            // with coarse 3 and fine 1 and a video decimation of 9 gives 8 × 4 = 32; an unknown
            // bandwidth gives 1 × 4.
            if (vidDecRate > 4)
            {
                vidDecRate = 4;
            }
            else if (vidDecRate < 1)
            {
                vidDecRate = 1;
            }

            return (PreviewPdsfDecRate(requestBw, mode) * vidDecRate);
        }

        /// <summary>
        /// This is the time of the first sample since the trigger happened (I think)
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="mode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public double PreviewIfBwDelayInSec(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type)
        {
            // Converts table samples to seconds at 3e7 samples per second: 300 samples is 1e-5 s.
            double val = (double)(this.PreviewIfBwDelay(requestBw, mode, type));
            return (val / SampleClockRate);
        }

        public virtual double PreviewIfBwNoiseFactor(double requestBw, IfBwTypeSELECT mode)
        {
            // Noise bandwidth factor from the table, or 0.0 when the bandwidth is not found.
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            if (found)
            {
                return ifbwInfo.noiseBWFactor;
            }

            return 0.0;
        }
        
        public virtual double PreviewIfBwNoiseFactorForTDS(
            int binsPerRBW
            , double rbw
            , int numOfDetectors
            , DetectorMode det1
            , DetectorMode det2
            , DetectorMode det3
        )
        {
            // Hard-coded noise-bandwidth factors chosen by RBW and bins per RBW. Only 2 and 4 bins
            // have values; any other bin count returns 0.
            double rbwForCal = 100000.0;
            bool signalChirp = false;
            double noiseBw = 0.0;

            double binNormalizedNBW_2bin_200Hz = 1.0457;
            double binNormalizedNBW_4bin_200Hz = 1.0614;
            double binNormalizedNBW_2bin_9kHz = 1.0476;
            double binNormalizedNBW_4bin_9kHz = 1.0446;

            // see if any input detector needs chirp filter
            if ((rbw == 200.0) || (rbw == 9e3) || (rbw == 120e3) || (rbw == 1.0E6))
            {
                // The chirp factors apply only at 200 Hz, 9 kHz, 120 kHz and 1 MHz, and only when
                // one of the first numOfDetectors detectors is QPD, CORRECTED_MAX or
                // CALCULATED_MAX.
                if ((DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID == det1) ||
                    (DetectorMode.CORRECTED_MAX == det1) ||
                    (DetectorMode.CALCULATED_MAX == det1))
                {
                    signalChirp = true;
                }

                if (numOfDetectors >= 2)
                {
                    if ((DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID == det2) ||
                        (DetectorMode.CORRECTED_MAX == det2) ||
                        (DetectorMode.CALCULATED_MAX == det2))
                    {
                        signalChirp = true;
                    }
                }

                if (numOfDetectors >= 3)
                {
                    if ((DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID == det3) ||
                        (DetectorMode.CORRECTED_MAX == det3) ||
                        (DetectorMode.CALCULATED_MAX == det3))
                    {
                        signalChirp = true;
                    }
                }
            }

            // Exact matches select measured factors. For example, 9 kHz with 4 bins gives 1.0599,
            // or 1.0614 with a chirp detector.
            if (10.0 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    noiseBw = 1.0379;
                }
                else if (4 == binsPerRBW)
                {
                    noiseBw = 1.0610;
                }
            }
            else if (100.0 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    noiseBw = 1.0343;
                }
                else if (4 == binsPerRBW)
                {
                    noiseBw = 1.0656;
                }
            }
            else if (200.0 == rbw)
            {
                if (signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_2bin_200Hz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_4bin_200Hz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = 1.0601;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = 1.0667;
                    }
                }
            }
            else if (1e3 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    noiseBw = 1.0457;
                }
                if (4 == binsPerRBW)
                {
                    noiseBw = 1.0714;
                }
            }
            else if (9e3 == rbw)
            {
                if (signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_2bin_200Hz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_4bin_200Hz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = 1.0563;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = 1.0599;
                    }
                }
            }
            else if (10e3 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    noiseBw = 1.0548;
                }
                else if (4 == binsPerRBW)
                {
                    noiseBw = 1.0681;
                }
            }
            else if (120e3 == rbw)
            {
                if (signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_2bin_9kHz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_4bin_9kHz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = 1.0449;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = 1.0456;
                    }
                }
            }
            else if (1.0E6 == rbw)
            {
                if (signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_2bin_9kHz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = binNormalizedNBW_4bin_9kHz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        noiseBw = 1.0428;
                    }
                    else if (4 == binsPerRBW)
                    {
                        noiseBw = 1.0418;
                    }
                }
            }
            else if (rbw < rbwForCal)
            {
                // An RBW not listed below 100 kHz uses the 200 Hz chirp factors; 100 kHz and above
                // uses the 9 kHz ones. For example, 5 kHz with 2 bins gives 1.0457.
                if (2 == binsPerRBW)
                {
                    noiseBw = binNormalizedNBW_2bin_200Hz;
                }
                else if (4 == binsPerRBW)
                {
                    noiseBw = binNormalizedNBW_4bin_200Hz;
                }
            }
            else
            {
                if (2 == binsPerRBW)
                {
                    noiseBw = binNormalizedNBW_2bin_9kHz;
                }
                else if (4 == binsPerRBW)
                {
                    noiseBw = binNormalizedNBW_4bin_9kHz;
                }
            }
            return noiseBw;
        }
        
        public virtual double Preview3dBIfBwFactorForTDS(
            int binsPerRBW
            , double rbw
            , int numOfDetectors
            , DetectorMode det1
            , DetectorMode det2
            , DetectorMode det3
            )
        {
	        // This number cannot be calulated as it depends of the accuracy of advertised BW factors for Gaussian filters
            // Shape of CF VBW is so that noise doesn't follow each sweep to sweep, so levels for peak and POS detectors are the same 

            double returnValue = 0.0;
            // Returns RBW times a 3 dB factor, with the same RBW and chirp selection as the noise
            // method. Bin counts other than 2 and 4 leave the factor at 0, so the result is 0.
            double rbwForCal = 100000.0;
            bool signalChirp = false;
            double m3dBBw = 0.0;
            double binNormalized3dB_2bin_200Hz = 0.7188;
            double binNormalized3dB_4bin_200Hz = 0.7109;
            double binNormalized3dB_2bin_9kHz = 0.7188;
            double binNormalized3dB_4bin_9kHz = 0.7208;

            // see if any input detector needs chirp filter
            if((rbw == 200.0) || (rbw == 9e3) || (rbw == 120e3) || (rbw == 1.0E6))
            {
                if((DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID == det1) ||
                    (DetectorMode.CORRECTED_MAX == det1) ||
                    (DetectorMode.CALCULATED_MAX == det1))
                {
                    signalChirp = true;
                }
                if (numOfDetectors >= 2)
                {
                    if ((DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID == det2) ||
                        (DetectorMode.CORRECTED_MAX == det2) ||
                        (DetectorMode.CALCULATED_MAX == det2))
                    {
                        signalChirp = true;
                    }
                }
                if (numOfDetectors >= 3)
                {
                    if ((DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID == det3) ||
                        (DetectorMode.CORRECTED_MAX == det3) ||
                        (DetectorMode.CALCULATED_MAX == det3))
                    {
                        signalChirp = true;
                    }
                }
            }

            if (10.0 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    m3dBBw = 0.6406;
                }
                else if (4 == binsPerRBW)
                {
                    m3dBBw = 0.5781;
                }
            }
                //Positive detecter
            else if (100.0 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    m3dBBw = 0.75;
                }
                else if (4 == binsPerRBW)
                {
                    m3dBBw = 0.7813;
                }
            }
            else if (200.0 == rbw)
            {
                if (signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_2bin_200Hz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_4bin_200Hz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        // In some cases without a chirp detector, a measured RBW replaces the
                        // nominal one before the multiply. For 200 Hz with 2 bins that gives 218.8
                        // × 0.71435 ≈ 156.3; with a chirp detector the same request gives 200 ×
                        // 0.7188 = 143.76.
                        rbw = 218.8;
                        m3dBBw = 0.71435;
                    }
                    else if (4 == binsPerRBW)
                    {
                        rbw = 217.2;
                        m3dBBw = 0.70488;
                    }
                }
            }
            else if (1e3 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    m3dBBw = 0.7188;
                }
                else if (4 == binsPerRBW)
                {
                    m3dBBw = 0.6719;
                }
            }
            else if (9e3 == rbw)
            {
                if(signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_2bin_200Hz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_4bin_200Hz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        rbw = 9141.0;
                        m3dBBw = 0.70769;
                    }
                    else if (4 == binsPerRBW)
                    {
                        rbw = 8719.0;
                        m3dBBw = 0.70971;
                    }
                }
            }
            else if (10e3 == rbw)
            {
                if (2 == binsPerRBW)
                {
                    m3dBBw = 0.7031;
                }
                else if (4 == binsPerRBW)
                {
                    m3dBBw = 0.6719;
                }
            }
            else if (120e3 == rbw)
            {
                if(signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_2bin_9kHz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_4bin_9kHz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        // 120 kHz with 2 bins and no chirp detector gives 136630 × 0.8125 ≈
                        // 111012.
                        rbw = 136630.0;
                        m3dBBw = 0.8125;
                    }
                    else if (4 == binsPerRBW)
                    {
                        rbw = 136866.0;
                        m3dBBw = 0.71924;
                    }
                }
            }
            else if (1.0E6 == rbw)
            {
                if(signalChirp)
                {
                    if (2 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_2bin_9kHz;
                    }
                    else if (4 == binsPerRBW)
                    {
                        m3dBBw = binNormalized3dB_4bin_9kHz;
                    }
                }
                else
                {
                    if (2 == binsPerRBW)
                    {
                        rbw = 937500.0;
                        m3dBBw = 0.72501;
                    }
                    else if (4 == binsPerRBW)
                    {
                        rbw = 960900.0;
                        m3dBBw = 0.72133;
                    }
                }
            }
            else if (rbw < rbwForCal)
            {
                if (2 == binsPerRBW)
                {
                    m3dBBw = binNormalized3dB_2bin_200Hz;
                }
                else if (4 == binsPerRBW)
                {
                    m3dBBw = binNormalized3dB_4bin_200Hz;
                }
            }
            else
            {
                if (2 == binsPerRBW)
                {
                    m3dBBw = binNormalized3dB_2bin_9kHz;
                }
                else if (4 == binsPerRBW)
                {
                    m3dBBw = binNormalized3dB_4bin_9kHz;
                }
            }
            // rbw may have been replaced above, so the product uses the measured bandwidth where
            // one was set.
            returnValue = rbw * m3dBBw;
            return returnValue;
        }

        public double PreviewSweepCompFactor(double requestBw, IfBwTypeSELECT mode)
        {
            // Over-sweep compensation from the table, or 0.0 when the bandwidth is not found.
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            if (found)
            {
                return ifbwInfo.overSwpComp;
            }

            return 0.0;
        }

        public void PreviewIfBwFreqResponse(
                        double requestBw
                        , IfBwTypeSELECT mode
                        , int videoDecimation
                        , bool forCompensation
                        , bool bandLimit
                        , bool removePhaseShift
                        , double[] response)
        {
            // Fills response in place from the table entry. When the bandwidth is not found, the
            // array is left untouched.
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            bool isAfour;
            bool is8MHzFlattop;
            switch(mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    // The flags come from the table bandwidth: Gaussian 5 or 6 MHz, or flattop
                    // other than 4 and 8 MHz. is8MHzFlattop is true for any filter type at exactly
                    // 8 MHz.
                    isAfour = ((5.0e+6 == ifbwInfo.ifBw)||(6.0e+6 == ifbwInfo.ifBw));
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    isAfour = (4.0e+6 != ifbwInfo.ifBw) && (8.0e+6 != ifbwInfo.ifBw);
                    break;
                default:
                    isAfour = false;
                    break;
            }
            is8MHzFlattop = (8.0e+6 == ifbwInfo.ifBw);
            if(found)
            {
                this.m_IfBwFreqResponse.FrequencyResponse( 
                    ref ifbwInfo
                    , isAfour
                    , is8MHzFlattop
                    , videoDecimation
                    , forCompensation
                    , bandLimit
                    , removePhaseShift
                    , response);
            }
        }

        public double PreviewIfBwMagResponsePoint(
                        double requestBw
                        , IfBwTypeSELECT mode
                        , int videoDecimation
                        , bool forCompensation
                        , bool bandLimit
                        , double frequencyOffset)
        {
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            bool isAfour;
            bool is8MHzFlattop;
            switch(mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    isAfour = ((5.0e+6 == ifbwInfo.ifBw)||(6.0e+6 == ifbwInfo.ifBw));
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    isAfour = (4.0e+6 != ifbwInfo.ifBw) && (8.0e+6 != ifbwInfo.ifBw);
                    break;
                default:
                    isAfour = false;
                    break;
            }
            is8MHzFlattop = (8.0e+6 == ifbwInfo.ifBw);
            // Unity magnitude is returned when the bandwidth is not found.
            double response = 1.0;
            if(found)
            {
                response = this.m_IfBwFreqResponse.MagResponsePoint( 
                    ref ifbwInfo
                    , isAfour
                    , is8MHzFlattop
                    , videoDecimation
                    , forCompensation
                    , bandLimit
                    , frequencyOffset);
            }
            return response;
        }

        public double PreviewIfBwPhaseResponsePoint(
                        double requestBw
                        , IfBwTypeSELECT mode
                        , int videoDecimation
                        , bool forCompensation
                        , bool bandLimit
                        , double frequencyOffset)
        {
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            bool found = m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, requestBw, mode);
            bool isAfour;
            bool is8MHzFlattop;
            switch(mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    isAfour = ((5.0e+6 == ifbwInfo.ifBw)||(6.0e+6 == ifbwInfo.ifBw));
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    isAfour = (4.0e+6 != ifbwInfo.ifBw) && (8.0e+6 != ifbwInfo.ifBw);
                    break;
                default:
                    isAfour = false;
                    break;
            }
            is8MHzFlattop = (8.0e+6 == ifbwInfo.ifBw);
            // Zero phase is returned when the bandwidth is not found.
            double response = 0.0;
            if(found)
            {
                response = this.m_IfBwFreqResponse.PhaseResponsePoint( 
                    ref ifbwInfo
                    , isAfour
                    , is8MHzFlattop
                    , videoDecimation
                    , forCompensation
                    , bandLimit
                    , frequencyOffset);
            }
            return response;
        }

        public double PreviewPrefilterCompensationDelay(double prefiltBw, HADS.AifSignalRouteEnums.PrefilterSelectEnum prefiltType, int rbwDecimation)
        {
            // @@ this formula assumes Crystal filter compensation exactly
            // @@ with x-0.8 compensation, this formula will approximate the delay time
            // @@ calculated, but it will overestimate by quite a bit
            //      (overestimate by factor of ~2 for 300 kHz bandwidths,
            //       overestimate by factor of ~1.4 for 100 kHz bandwidths)
            // @@ and this is tested with the compensator, which has a steeper 
            // @@ rise in the gain than the calculated filter response
            //
            // @@ the compensated overall response is about 1.7 dB lower at the 
            // @@ passband edge for a 3 dB bandwidth and 2 dB lower at the 
            // @@ passband edge for a 6 dB bandwidth
            //
            // @@ since the delay is only related to the high frequency 
            // @@ behavior in this system, you can use a combination of tda.m 
            // @@ (to find the highest frequency where the gain exceeds the 
            // @@ channel selectivity requirement) 
            // @@ and tdq.m (to find the delay for a 3 dB 
            // @@ bandwidth filter with a gain of x at the stopband frequency)
            // 
            // @@ to get a more exact approximation for the delay time in seconds

            double delay = 0.0;
            // τ = 1/(π·B) and T = 2D/fs give τ − T·e^(−T/τ)/(1 − e^(−T/τ)). At 100 kHz and
            // decimation 8: τ ≈ 3.183e-6 and T ≈ 5.333e-7, so the delay is about 2.6e-7 s.
            double constant = 1.0 / (Math.PI * prefiltBw);
            double divider = 2.0 * (double)rbwDecimation / SampleClockRate;

            // Bypass has no delay, and 0 is returned.
            if(prefiltType != HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
            {
	            delay = constant - divider * Math.Exp( -1.0 * divider/constant) 
				            / (1.0 - Math.Exp(-1.0 * divider / constant));
            }

            return delay;
        }

        public static int PreviewChannelsUsed(DetectorMode[] modes, int channelsRequested, bool interpolating)
        {
            // Static estimate of the detectors SetVideoProcessing will use: one extra per
            // average-class channel, capped at four, with three rounded up to four. For example,
            // [POS, PEAK] gives 3, reported as 4. Interpolation, or a modes array shorter than the
            // request, adds nothing.
            int channelsUsed = channelsRequested;

            if (!interpolating && modes.Length >= channelsRequested)
            {
                for (int i = 0; i < channelsRequested; i++)
                {
                    if (modes[i] == DetectorMode.VIDEO_POS || modes[i] == DetectorMode.CORRECTED_MAX
                        || modes[i] == DetectorMode.CALCULATED_MAX || modes[i] == DetectorMode.FFT_MAX_PEAK)
                    {
                        channelsUsed++;
                    }
                }
            }

            channelsUsed = Math.Min(sm_AvailableChannels, channelsUsed);
            if (channelsUsed == 3)
            {
                channelsUsed = sm_AvailableChannels;
            }

            return channelsUsed;        
        }
        #endregion
    
        #region Count routines
        public int get_ZeroCrossCount()
        {
            // Raw counter read; the meaning of the count depends on the counter setup done through
            // the enable and clear latches.
            int returnValue = 0;
            this.ml_freqCount_zeroCrossCount.Get(ref returnValue );
            return returnValue;
        }
    
        public int get_DeltaPhase()
        {
            int returnValue = 0;
            this.ml_freqCount_deltaPhase.Get(ref returnValue);
            return returnValue;
        }
    
        public UInt32 get_CountPeriod()
        {
            UInt32 returnValue = 0;
            this.ml_freqCount_countPeriod.Get(ref returnValue);
            return returnValue;
        }
    
        /// <summary>
        /// Enables or disables the frequency counter.
        /// </summary>
        /// <param name="value"></param>
        public void set_FreqCountEnable(bool value)
        {
            // Writes 1 or 0 to the enable latch.
            this.ml_freqCount_CntEn.Set((value)?(1) :(0));
        }
    
        /// <summary>
        /// Sets the frequency counter clear bit.
        /// </summary>
        /// <param name="value"></param>
        public void set_FreqCountClear(bool value)
        {
            // Writes 1 or 0 to the clear latch; the caller decides when to release it.
            this.ml_freqCount_CntClr.Set((value) ? (1) : (0));
        }
    
        /// <summary>
        /// Reads the count done bit.
        /// </summary>
        /// <returns></returns>
        public bool get_CountDone()
        {
            // True only for a latch value of exactly 1.
            UInt32 done = 0;
            this.ml_freqCount_countDone.Get(ref done);
            if (done == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for the count done interrupt.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public bool VerifyCountDone(AbortHandler abortHandler)
        {
            // Blocks on the count-done interrupt until it fires or the abort handler signals.
            return this.VerifyInterruptBit(sm_IntCountDone, abortHandler);
        }
        
        #endregion
    
        #region Inner class methods

        protected virtual double CalculateBWSettling(IfBwTypeSELECT mode, double actualBwSet)
        {
            // Virtual, so derived hardware can replace the model. Here flattop uses 11.98 /
            // bandwidth and every other mode uses the Gaussian 4.17 / bandwidth.
            double settling = m_bwSettlingGaussian / actualBwSet;
            
            if (mode == IfBwTypeSELECT.ifbwFLATTOP)
            {
                settling = m_bwSettlingFlattop / actualBwSet;
            }
            
            return settling;
        }

        /// <summary>
        /// Verifies the interrupt bit.
        /// </summary>
        /// <param name="whichBit">the interrupt bit.</param>
        /// <param name="abortHandler">The abort handler.</param>
        /// <returns></returns>
        private bool VerifyInterruptBit(UInt32 whichBit, AbortHandler abortHandler)
        {
            // Without a session, as with simulated hardware, the wait passes at once.
            if (m_ToronadoIOSession == null)
            {
                return true; //simulating hardware, pass
            }

            bool tmp = false;
            IOResult result = null;
            
            // The finally block releases the abort event on every exit after this point, including
            // the early abort return.
            try
                {
                    List<System.Threading.WaitHandle> handles = new List<System.Threading.WaitHandle>();
                    if (null != abortHandler)
                    {
                        // The abort event is taken first. If it is already signaled, the method
                        // returns false before any driver request is made.
                        handles.Add((System.Threading.WaitHandle)abortHandler.getAbortEvent(ref tmp));
                        if (tmp)
                        {
                            return false;
                        }
                    }

                    // Starts an asynchronous driver control request carrying the interrupt mask.
                    result = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal,
                                                               new SafePinnedObject(whichBit, 0, 0), new SafePinnedObject(null, 0, 0), null);
                    
                    
                    // A request that completes without pending is treated as a failure and returns
                    // false.
                    if (result.IOPending)
                    {
                        // Waits with no timeout on the request and the abort event; the result
                        // index chooses the case.
                        int waitResult = m_ToronadoIOSession.EndIO(result, handles, NativeDefinitions.Win32ApiConstants.Infinite);
                        switch (waitResult)
                        {
                            case 0:
                                //interrupt bit signaled, continue processing
                                break;
                            // An abort cancels the pending request; the error code is fetched when
                            // the cancel fails, and false is returned either way.
                            case 1:
                                bool cancelResult = m_ToronadoIOSession.CancelIO();
                                if (false == cancelResult)
                                {
                                    uint lastErr = (uint)m_ToronadoIOSession.GetLastError();
                                }
                                return false; //aborted.  return function.
                            // Any other wait result also cancels and returns false.
                            default:
                                m_ToronadoIOSession.CancelIO();
                                return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    if (null != abortHandler)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            return true;
        }

        #region IQ Calculations
        protected virtual double IQNetGainInLog2()
        {
            // Rebuilds the IQ path gain in log2 from latch read-backs, so it reflects the last
            // programmed IF bandwidth. With delays [0,1,1,2,2,2,3,4], decimation 8, ScaleRbw 20,
            // MixMod 0 and the other bits off, it is -0.830 + (11.077 + 15 - 27) ≈ -1.753.
            RbwDelayStruct rbwStruct = new RbwDelayStruct();
            this.IndividualRbwDelays( out rbwStruct );
            double delayGain = 
                    Math.Log( rbwStruct.delay1 + 1, 2.0 )
                + Math.Log( rbwStruct.delay2 + 1, 2.0 )
                + Math.Log( rbwStruct.delay3 + 1, 2.0 )
                + Math.Log( rbwStruct.delay4 + 1, 2.0 )
                + Math.Log( rbwStruct.delay5 + 1, 2.0 )
                + Math.Log( rbwStruct.delay6 + 1, 2.0 )
                + Math.Log( rbwStruct.delay7 + 1, 2.0 )
                + Math.Log( rbwStruct.delay8 + 1, 2.0 );
            // Each factor of decimation adds five bits of growth: decimation 8 gives 15.
            double decimationGain = 5.0 * Math.Log( this.PdsfDecRate, 2.0 );
            // The gain removed by the scale shift, 7 plus the ScaleRbw written by SetRbwScale.
            double scale = 7 + this.ScaleRbw;       //scale 7, should be IQ_COARSE_SCALE_LOG2
            double scaleGain = Math.Log( 0.56247, 2.0 );
            // Prefilter compensation lowers the gain by the fraction of 131072 used by the
            // location. For 112170 that is log2(0.1442) ≈ -2.79.
            double prefiltGain = (0 != this.PrefiltComp) ? Math.Log(1.0 - ( this.PrefiltCompLocation / 131072.0 ), 2.0) : 0.0;
            double filtModeGain = Math.Log( (1 == this.FiltMode) ?0.74989 :1.0, 2.0 );
            double hilbPeakgGain = Math.Log( (1 == this.HilbPeakg) ?0.375016 :1.0, 2.0 );

            double IQNetGain = prefiltGain + filtModeGain;
            // Scale and Hilbert gains apply only with MixMod 0.
            if(0 == this.MixMod)
            {
                IQNetGain += scaleGain + hilbPeakgGain;
            }
            // Delay, decimation and scale terms apply unless FiltMode reads 2; SetIfBandwidth
            // writes only 0 or 1.
            if(2 != this.FiltMode)
            {
                IQNetGain += delayGain + decimationGain - scale;
            }
            return IQNetGain;
        }
        #endregion

        #region rbwScale Calculations
        /// <summary>
        /// Sets the RBW Scale
        /// </summary>
        private void SetRbwScale()
        {
            // Derives the scale from decimation and the first five stage delays, read back from
            // latches. This is why SetIfBandwidth writes RbwDelays and decimation first.
            RbwDelayStruct rbwStruct = new RbwDelayStruct();
            this.IndividualRbwDelays( out rbwStruct );

            // Example: decimation 8 gives 15, delays [0,1,1,2,2] give 5.170, and log2(0.5625) is
            // -0.830. Adding 1.5 gives 20.84, which truncates to 20.
            int scaleRbw = (int)(    
                  5.0 * Math.Log( this.PdsfDecRate, 2.0 )
                + Math.Log( rbwStruct.delay1 + 1.0, 2.0 )
                + Math.Log( rbwStruct.delay2 + 1.0, 2.0 )
                + Math.Log( rbwStruct.delay3 + 1.0, 2.0 )
                + Math.Log( rbwStruct.delay4 + 1.0, 2.0 )
                + Math.Log( rbwStruct.delay5 + 1.0, 2.0 )
                + Math.Log( 0.5625 ,2.0)
                + (double)(1.5)           // adds half to round naturally instead of floored
                );

            // With MixMod 3, a scale above 2 gets one more step, so 20 becomes 21.
            if (MixMod == 3)
            {
                int iqOffsettingScale = ((scaleRbw > 2.0) ?  (int)1 :  (int)0);
                PhysicsTrace.Trace( TraceEventType.Error, string.Format("setRbwScale() IQ offsetting scale {0} by {1}",scaleRbw,iqOffsettingScale ));
                scaleRbw += iqOffsettingScale;
                PhysicsTrace.Trace( TraceEventType.Error, string.Format("setRbwScale() final scale {0}",scaleRbw ));
            }

            // Clamped to 0..127 with a critical trace before the write.
            if (scaleRbw < 0) 
            {
                PhysicsTrace.Trace( TraceEventType.Critical, string.Format("WARNING setRbwScale() scale {0} CLAMPED to 0",scaleRbw ));
                scaleRbw = 0;
            }

            if ( scaleRbw > 127) 
            {
                PhysicsTrace.Trace( TraceEventType.Critical, string.Format("WARNING setRbwScale() scale {0} CLAMPED to 127",scaleRbw ));
                scaleRbw = (int) 127;
            }

            this.ScaleRbw = scaleRbw;
        }
        #endregion


        /// <summary>
        /// Maps a fractional log multiplier to its hardware code.
        /// </summary>
        /// <returns></returns>
        private uint GetLogmult(double logmult)
        {
            // Maps the fractional part of the VBW offset log, in [0, 1], to a 4-bit hardware code
            // in bins. For example, 0.978 gives 5 and 0.301 gives 13. Values outside the bins are
            // traced and return 16, which callers mask with 15 into 0.
            if( 0.0 <= logmult && 0.0825 >= logmult)
                return(12); //4.125
            else if( 0.0825 <  logmult && 0.1402 >= logmult )
                return(14); //4.25
            else if( 0.1402 <  logmult && 0.2003 >= logmult )
                return(8);  //4.5
            else if( 0.2003 <  logmult && 0.263 >= logmult ) 
                return(15); //4.75
            else if( 0.263 <  logmult && 0.3626 >= logmult ) 
                return(13); //5.125
            else if( 0.3626 <  logmult && 0.507 >= logmult ) 
                return(2); //5.5
            else if( 0.507 <  logmult && 0.6256 >= logmult ) 
                return(4); // 6
            else if( 0.6256 <  logmult && 0.7105 >= logmult ) 
                return(6); //6.5
            else if( 0.7105 <  logmult && 0.8007 >= logmult ) 
                return(0); //7
            else if( 0.8007 <  logmult && 0.8969 >= logmult ) 
                return(7); // 7.5
            else if( 0.8969 <  logmult && 1.0 >= logmult ) 
                return(5); //8

            PhysicsTrace.Trace( TraceEventType.Critical, "getLogmult() SHOULD NOT BE HERE..." );        
            return(16);					
        }

        /// <summary>
        /// Detector pattern
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private int GetBitPattern(DetectorMode arg)
        {
            // Plain detector codes 0..5 for the first filter of a pair. Average-class modes give
            // 5, and QPD and unknown modes give 0.
            int value = 0;
            switch (arg)
            {
                case DetectorMode.VIDEO_NORM:
                    value = 0;
                    break;
                case DetectorMode.VIDEO_PEAK:
                case DetectorMode.CORRECTED_PEAK:
                    value = 1;
                    break;
                case DetectorMode.VIDEO_NEG:
                case DetectorMode.CORRECTED_MIN:
                    value = 2;
                    break;
                case DetectorMode.VIDEO_SAMPLE:
                    value = 3;
                    break;
                case DetectorMode.SELECT_SINGLE:
                    value = 4;
                    break;
                case DetectorMode.VIDEO_POS:
                    value = 5;
                    break;
                case DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID:
                    value = 0;
                    break;
                case DetectorMode.CORRECTED_MAX:
                    value = 5;
                    break;
                case DetectorMode.CALCULATED_MAX:
                    value = 5;
                    break;
                case DetectorMode.FFT_MAX_PEAK:
                    value = 5;
                    break;
                default:
                    value = 0;
                    break;
            }
            return value;
        }
        private int GetBitPatternVBW_2(DetectorMode arg)
        {
            // Each code here is the plain GetBitPattern code plus 8, for detectors placed on the
            // second filter of a pair; QPD and unknown modes give 8.
            int value = 0;
            switch (arg)
            {
                case DetectorMode.VIDEO_NORM:
                    value = 8;
                    break;
                case DetectorMode.VIDEO_PEAK:
                case DetectorMode.CORRECTED_PEAK:
                    value = 9;
                    break;
                case DetectorMode.VIDEO_NEG:
                case DetectorMode.CORRECTED_MIN:
                    value = 10;
                    break;
                case DetectorMode.VIDEO_SAMPLE:
                    value = 11;
                    break;
                case DetectorMode.SELECT_SINGLE:
                    value = 12;
                    break;
                case DetectorMode.VIDEO_POS:
                    value = 13;
                    break;
                case DetectorMode.VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID:
                    value = 8;
                    break;
                case DetectorMode.CORRECTED_MAX:
                    value = 13;
                    break;
                case DetectorMode.CALCULATED_MAX:
                    value = 13;
                    break;
                case DetectorMode.FFT_MAX_PEAK:
                    value = 13;
                    break;

                default:
                    value = 8;
                    break;
            }
            return value;

        }
        private void IndividualRbwDelays( out RbwDelayStruct rbwStruct )
        {
            // Unpacks eight 3-bit fields with delay1 in the highest bits, the reverse of the
            // packing in the RbwDelays setter. A packed value of 304284 gives delays
            // 0,1,1,2,2,2,3,4.
            int rbwDelays = this.RbwDelays;

            rbwStruct.delay8 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay7 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay6 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay5 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay4 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay3 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay2 = (rbwDelays & 7);
            rbwDelays >>= 3;
            rbwStruct.delay1 = (rbwDelays & 7);
        }

        private int PreviewPdsfDecRate(double bw, IfBwTypeSELECT mode)
        {
            // Decimation the table would give for a bandwidth, without reading latches. An unknown
            // bandwidth gives (0+1)·(0+1) = 1.
            int coarseDec = 0;
            int fineDec = 0;
            ToronadoIfBwInfo ifbwInfo = new ToronadoIfBwInfo();
            if (m_IfBwInfoTable.GetIfBwInfo(ref ifbwInfo, bw, mode))
            {
                coarseDec = ifbwInfo.coarseDec;
                fineDec = ifbwInfo.fineDec;
            }
            return (coarseDec + 1) * (fineDec + 1);
        }

        #region Properties

        /// <summary>
        /// SetIfBandwidth writes only 0 or 1; IQNetGainInLog2 treats 1 as a gain of 0.74989.
        /// </summary>
        private UInt32 FiltMode
        {
            get
            {
                UInt32 value = 0;
                this.ml_fltEn_filtMode.Get(ref value);
                return value;
            }
            set
            {
                this.ml_fltEn_filtMode.Set(value);
            }
        }

        private UInt32 FlatWide
        {
            get 
            {
                UInt32 value = 0;
                this.ml_fltEn_flatWide.Get(ref value);
                return value; 
            }
            set
            {
                this.ml_fltEn_flatWide.Set(value);
            }
        }


        private UInt32 HilbPeakg
        {
            get 
            {
                UInt32 value = 0;
                this.ml_mixerMod_hilbPeakg.Get(ref value);
                return value;
            }
            set
            {
                this.ml_mixerMod_hilbPeakg.Set(value);
            }
        }

        
        /// <summary>
        /// 1 when a prefilter is compensated, 0 for bypass; IQNetGainInLog2 adds the prefilter gain
        /// only when it is nonzero.
        /// </summary>
        private int PrefiltComp
        {
            get 
            {
                int value = 0;
                this.ml_rbwDly_prefiltComp.Get(ref value);
                return value;
            }
            set
            {
                this.ml_rbwDly_prefiltComp.Set(value);
            }
        }
        
        private int PrefiltCompLocation
        {
            get 
            {
                int returnValue = 0;	
                this.ml_ZeroLocation.Get(ref returnValue);
                return returnValue; 
            }
            set
            {
                this.ml_ZeroLocation.Set(value);
            }
        }
        /// <summary>
        /// Getter returns the packed 24-bit form written by the setter, not the alignment code that
        /// was passed in.
        /// </summary>
        private int RbwDelays
        {
            get 
            {
                int returnValue = 0;
                this.ml_rbwDly_rbwDelays.Get(ref returnValue);
                return returnValue;
            }
            set
            {
                // Expands an alignment code whose five nibbles, from high to low, count how many
                // consecutive stages get delays 0, 1, 2, 3 and 4. For example, 0x12311 gives
                // stages 0,1,1,2,2,2,3,4. Stages past the total stay 0, and counts totalling more
                // than 8 would index past the array.
                UInt32[] rbwDelays = new UInt32[8];
                for (int i = 0; i < 8; i++)
                {
                    rbwDelays[i] = 0;
                }
                int pos = 0;
                UInt32 del = 0;
                // Only the low 20 bits of value are read; higher bits are ignored.
                for (int j = 4; j >= 0; j--)
                {
                    int pbc_set = (value >> (4 * j)) & 15;
                    for (int i = 0; i < pbc_set; i++)
                    {
                        rbwDelays[pos] = del;
                        pos++;
                    }
                    del++;
                }

                // Packs stage 0 into the highest 3 bits and stage 7 into the lowest. Every delay
                // is at most 4, so it fits in 3 bits.
                UInt32 returnValue = rbwDelays[0];
                returnValue <<= 3;
                returnValue += rbwDelays[1];
                returnValue <<= 3;
                returnValue += rbwDelays[2];
                returnValue <<= 3;
                returnValue += rbwDelays[3];
                returnValue <<= 3;
                returnValue += rbwDelays[4];
                returnValue <<= 3;
                returnValue += rbwDelays[5];
                returnValue <<= 3;
                returnValue += rbwDelays[6];
                returnValue <<= 3;
                returnValue += rbwDelays[7];

                this.ml_rbwDly_rbwDelays.Set(returnValue);
            }
        }
        #endregion

        /// <summary>
        /// Eight unpacked stage delays, delay1 first; the gain and scale formulas use each one as
        /// log2(delay + 1).
        /// </summary>
        private struct RbwDelayStruct
        {
            public int delay1;
            public int delay2;
            public int delay3;
            public int delay4;
            public int delay5;
            public int delay6;
            public int delay7;
            public int delay8;
        }

        #endregion
    }
}
