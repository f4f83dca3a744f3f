/*
 * Drives a tunable preselector filter through hardware latches: the register properties cache the
 * last value written and skip a write when nothing changed, unless m_sync forces it, and read the
 * latch back instead when ReadLatchValue is set. Bind subscribes to calibration-file change
 * events, binds the latches and looks up the synthesizer, trigger and statistics objects. Init
 * then writes a known default state with m_sync raised. For a sweep, PreviewFullSweep attaches
 * PreselectorSegment entries to each sweep segment, InitializeFullSweep turns the active ones into
 * register counts and delays, and SetupSweep and ProgramPreselector write those counts to
 * hardware. Calibration callbacks fill the lookup tables, presweep coefficients and delay terms
 * that these steps read later, and subclasses supply the abstract members and may override the
 * virtual hooks that return zero or do nothing here.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.Datastream;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.SweepSystemPhysics;
using HADS.SigAcq;

namespace HADS
    {
    /// <summary>
    /// Abstract base that holds the latch fields, their cached register images and the
    /// sweep-planning logic; subclasses provide the temperature members and may override hooks such
    /// as setupBfc, AdjustPreselectorSlope and the step-adjust calculations.
    /// </summary>
    abstract public class Ytf : Preselector
        {
        #region Abstract Methods

        /// <summary>
        /// Span ceiling in Hz for the narrow-span plan in PreviewFullSweep: when UserSpanInHz is at
        /// most this value and the first segment's LO mode is dual-loop, each acquisition segment
        /// gets a parked entry at its centre instead of a swept one.
        /// </summary>
        protected const double sm_steppedYtfSpanLimit = 10.0e6;

        /// <summary>
        /// Temperature change since alignment, supplied by each subclass; this class only declares
        /// it.
        /// </summary>
        abstract public double YtfTempDeltaSinceAlign
            {
            get;
            }

        /// <summary>
        /// Subclass hook for refreshing coil temperature data; this class only declares it.
        /// </summary>
        abstract public void UpdateTwoPointCoilTemp();

        // This constructor accounts for the shared logical YTF code
        public Ytf
            (
            )
            {
            // Seeds table sizes, default thresholds and scan-up times before any calibration data
            // arrives; the callbacks that Bind subscribes later overwrite several of these values.
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing YTF object");

            // Entry counts for the hardware lookup tables; ComputeFirstSweepTimeDelay uses the
            // post-dehysteresis count both to scale a frequency into an index and to clamp that
            // index to 63.
            m_tuningOffsetLookupTableDataSize = 64;
            m_postDehysteresisSettlingTimeDataSize = 64;
            m_tuningTemperatureErrorsDataSize = 23;
            m_firstSegmentWithPreselectorInfo = false;
            // Defaults for the delay-compensation slope correction; rows 30 and 31 of the
            // YtfDelayCompDefaults calibration file replace them through
            // YtfDelayCompDefaultsRowChanged.
            m_ytfThresholdTempForDelayCompTempCorrInDegC = 40;
            m_ytfDelayCompTempCorrRatio = 0.7;
            // Dictionaries keyed by table index and presized to the table counts; an entry appears
            // only when a setter writes it, so reading an index that was never written throws
            // KeyNotFoundException.
            m_ArrTuningOffsetLookupTableData = new Dictionary<int, int>((int)m_tuningOffsetLookupTableDataSize);
            m_ArrPostDehysteresisSettlingTimeDataInMilliSecs = new Dictionary<int, double>((int)m_postDehysteresisSettlingTimeDataSize);
            m_ArrTuningTemperatureErrorsDataInMHz = new Dictionary<int, double>((int)m_tuningTemperatureErrorsDataSize);
            // Four presweep coefficients read by BackupFreq and filled from rows 1 to 4 of the
            // YTFPresweepFreqCoeffs calibration file; while all four are still zero BackupFreq
            // returns 0.
            m_PreSweepFreqCoeff = new double[4];
            // Stays null until Bind finds a HardwareStatistics object; the characterization
            // setters test for null before forwarding to it.
            m_hardwareStatistics = null;
            // Note: Sept 2018 - High Band Slow sweeps slow sweeps were not working. (SCPR #5058).
            //                   Increasing this value is the work around for now. 
            m_highBandScanUpTimeInMilliSecs = 10.0;
            // Scan-up times in milliseconds: ComputeScanUpSettlingTime picks the high-band value
            // for UW bands 2 to 6 and the default otherwise, and GetScanUpTimeForESCInSecs splits
            // between them at 8.4e9 Hz.
            m_defaultScanUpTimeInMilliSecs = 4.0;
            }

        #endregion Abstract Methods


        #region YTF Specific Members

        #region Preselector Register Latches
        //Right click on the interface name and click on 'Go to Declaration' to see the complete interface definition
        public ManagedLatch YtfFilterSelectLatch;
        public ManagedLatch YtfDriveEnableLatch;
        public ManagedLatch YtfSweepEnableLatch;
        public ManagedLatch YtfDehysteresisEnableLatch;
        public ManagedLatch YtfPostDehysteresisSettlingEnableLatch;
        public ManagedLatch YtfTemperatureCompensationEnableLatch;
        public ManagedLatch YtfDelayCompensationEnableLatch;
        public ManagedLatch YtfHysteresisCompensationEnableLatch;

        /// <summary>
        /// Strobe that ProgramPreselector pulses with the reset code before the first swept entry
        /// of a segment; it has no cached property.
        /// </summary>
        public ManagedLatch YtfResetSweepStrobeLatch;
        public ManagedLatch YtfStartFreqLatch;
        public ManagedLatch YtfStopFreqLatch;
        public ManagedLatch YtfStepFreqLatch;
        public ManagedLatch YtfSweepRateLatch;
        public ManagedLatch YtfDelayLatch;
        public ManagedLatch YtfDehysteresisPulsePeriodLatch;
        public ManagedLatch YtfFrequencyLatch;
        public ManagedLatch YtfTuningSlopeLatch;
        public ManagedLatch YtfTuningOffsetLatch;
        public ManagedLatch YtfCurrentTemperatureLatch;

        /// <summary>
        /// Address and write-data pair for the tuning-offset table;
        /// SetArrTuningOffsetLookupTableData sets the address first and then the data, and only
        /// when both latches are bound.
        /// </summary>
        public ManagedLatch YtfTableOffsetAddressLatch;
        public ManagedLatch YtfTableOffsetWriteDataLatch;
        public ManagedLatch YtfTableOffsetReadDataLatch;

        /// <summary>
        /// Address and write-data pair used by SetArrPostDehysteresisSettlingTimeData, which the
        /// post-dehysteresis calibration callback drives.
        /// </summary>
        public ManagedLatch YtfPostDehysteresisSettlingAddressLatch;
        public ManagedLatch YtfPostDehysteresisSettlingWriteDataLatch;
        public ManagedLatch YtfPostDehysteresisSettlingReadDataLatch;

        /// <summary>
        /// Address and write-data pair used by SetArrTuningTemperatureErrorsData, which the
        /// tuning-temperature-errors calibration callback drives.
        /// </summary>
        public ManagedLatch YtfTemperatureCompensationAddressLatch;
        public ManagedLatch YtfTemperatureCompensationWriteDataLatch;
        public ManagedLatch YtfTemperatureCompensationReadDataLatch;

        public ManagedLatch YtfDelayCompensationAddressLatch;
        public ManagedLatch YtfDelayCompensationWriteDataLatch;
        public ManagedLatch YtfDelayCompensationReadDataLatch;

        public ManagedLatch YtfScanUpSettleTimeLatch;

        public ManagedLatch YtfScanUpSweepRateNormalLatch;
        public ManagedLatch YtfScanUpSweepRateAccuracyLatch;
        public ManagedLatch YtfScanUpSweepRateAlignmentLatch;
        /// <summary>
        /// Written through the PreselectorSweepAccuracyMode property, which maps the three sweep
        /// accuracy modes onto DefsOld.YtfAccuracyMode codes.
        /// </summary>
        public ManagedLatch YtfAccuracyModeLatch;

        public ManagedLatch YtfDelayCompSlowSweepRateLatch;
        public ManagedLatch YtfDelayCompSlowSweepStepLatch;
        public ManagedLatch YtfDelayCompLowFreqLatch;
        public ManagedLatch YtfDelayCompLowFreqStepLatch;
        public ManagedLatch YtfDelayCompSweepRate1Latch;
        public ManagedLatch YtfDelayCompFreq1Latch;
        public ManagedLatch YtfDelayCompFreqStep1Latch;
        public ManagedLatch YtfDelayCompSweepRate2Latch;
        public ManagedLatch YtfDelayCompFreq2Latch;
        public ManagedLatch YtfDelayCompFreqStep2Latch;
        public ManagedLatch YtfDelayCompSweepRate3Latch;
        public ManagedLatch YtfDelayCompFreq3Latch;
        public ManagedLatch YtfDelayCompFreqStep3Latch;
        public ManagedLatch YtfDelayCompSlopeRampFreqLatch;
        public ManagedLatch YtfDelayCompSlopeRampLatch;
        /// <summary>
        /// Target of DelayCompSlopeReg, which SystemTemperatureRowChanged rewrites with the
        /// temperature-corrected slope.
        /// </summary>
        public ManagedLatch YtfDelayCompSlopeLatch;
        public ManagedLatch YtfDelayCompReserved1Latch;
        public ManagedLatch YtfDelayCompReserved2Latch;
        public ManagedLatch YtfDelayCompReserved3Latch;
        public ManagedLatch YtfDelayCompReserved4Latch;

        /// <summary>
        /// Register behind Band0ParkFreqReg; DisableStateMachine and ProgramPreselector write the
        /// count of m_ytfOffFrequency here.
        /// </summary>
        public ManagedLatch YtfBand0ParkFrequencyLatch;

        /// <summary>
        /// Get and set the YTF ramp DAC
        /// </summary>
        public ManagedLatch YtfRampDacLatch;

        /// <summary>
        /// Get the YTF ramp DACs read-back value
        /// </summary>
        public ManagedLatch YtfRampDacReadbackLatch;
        #endregion

        #region Inherited Members
        /// <summary>
        /// Logical filter choice; FilterSelect converts it to and from DefsOld.YtfFilterSelect
        /// codes.
        /// </summary>
        public enum YtfFilterSelectEnum
            {
            Narrow100HzLPF,
            Wide10kHzLPF
            };

        /// <summary>
        /// Thermometer read by SystemTemperatureRowChanged; nothing in this class assigns it, so
        /// while it is null that callback does nothing.
        /// </summary>
        protected Thermometer m_YtfTherm;
        protected HardwareStatistics m_hardwareStatistics;
        protected double m_PreselectorAdjustInHz;
        protected int m_TuningSlope;
        protected short m_TuningOffset;
        /// <summary>
        /// Characterization time kept as a double and mirrored into HardwareStatistics by
        /// DateTimeOfCharacterization.
        /// </summary>
        protected double m_dateTimeOfCharacterization;
        protected double m_tempOfCharacterization;
        protected int m_YtfBfcSettlingAccuracyMode;
        protected int m_YtfBfcSettlingNormalMode;
        protected int m_YtfBfcSettlingAlignmentMode;
        /// <summary>
        /// Dehysteresis parameters read by InitializeFullSweep and ProgramPreselector; this class
        /// assigns them only here, so with all at 0.0 every active entry with a positive sweep rate
        /// takes the dehysteresis branch in InitializeFullSweep, and only a span of 0 Hz or less
        /// parks through the span test in ProgramPreselector.
        /// </summary>
        protected double m_dehysteresisPulseWidthInMilliSecs = 0.0;
        protected double m_dehysteresisPulseMinSpanInHz = 0.0;
        protected double m_sweepRateInHzPerSecDehysterisisThreshold = 0.0;
        protected double m_backupPresweepFrequencyInHzDehysterisisThreshold = 0.0;
        protected double m_retraceFrequencyDeltaInHzDehysterisisThreshold = 0.0;
        protected PreselectorRouteSelectEnum m_PreselectorRoute;
        /// <summary>
        /// Quadratic coefficients for ExpectedBandwidthInHz, taking frequency in GHz and giving
        /// bandwidth in MHz.
        /// </summary>
        protected double m_zeroOrderCoeff;
        protected double m_firstOrderCoeff;
        protected double m_secondOrderCoeff;
        /// <summary>
        /// Frequency written to the band-0 park register by DisableStateMachine and by
        /// ProgramPreselector for an inactive entry when the preselector is not parked.
        /// </summary>
        protected double m_ytfOffFrequency;
        /// <summary>
        /// Synthesizer found by Bind; SetupSweep(double...) and Tune use it to split a request into
        /// LO segments, and SetupSweep(segment) asks it about dual-loop capability.
        /// </summary>
        protected Synthesizer m_Synth;
        protected double m_scanUpRateNormalClampedRate;    // Calculated, not pulled from cal file
        /// <summary>
        /// Scan-up rate copied into each new PreselectorSegment; in the narrow-span and full-sweep
        /// plans an entry starting above 4.9e10 Hz gets m_scanUpRateNormalClampedRate instead.
        /// </summary>
        protected double m_scanUpRateNormal;
        protected double m_highBandScanUpTimeInMilliSecs;
        protected double m_defaultScanUpTimeInMilliSecs;
        #endregion


        /// <summary>
        /// Created in Bind only when an FECapabilitiesContainer exists; Init calls it to report the
        /// preselector and bypass capabilities.
        /// </summary>
        private FrontEndComponentHandler m_FrontEndComponentDelegate = null;
        private FECapabilitiesContainer m_FECapabilitiesContainer = null;

        /// <summary>
        /// User sweep settings set from outside with no hardware effect; SystemDelay,
        /// PreviewFullSweep, InitializeFullSweep and ProgramPreselector read them, so they must be
        /// current before a sweep is planned.
        /// </summary>
        private double m_UserCenterFrequencyInHz;
        private double m_UserSpanInHz;
        private int m_UserStartedBand;
        /// <summary>
        /// When set, PreviewFullSweep builds the centre-tuned plan, ProgramPreselector parks active
        /// entries at their midpoint, and inactive entries leave the hardware as it is instead of
        /// moving to the off frequency.
        /// </summary>
        private bool m_ParkPreselector;
        private double m_PreselectorCurrentTemperatureInDegC;
        private PreselectorSweepAccuracyModeEnum m_PreselectorSweepAccuracyMode;

        /// <summary>
        /// Cached images of the latch registers; each setter compares the request against its image
        /// to skip redundant writes, and an image is updated only when its latch is bound and
        /// written.
        /// </summary>
        private YtfFilterSelectEnum m_FilterSelect;
        private bool m_DriveEnable;
        private bool m_SweepEnable;
        private bool m_DehysteresisEnable;
        private bool m_PostDehysteresisSettlingEnable;
        private bool m_TemperatureCompensationEnable;
        private bool m_DelayCompensationEnable;
        private bool m_HysteresisCompensationEnable;
        private uint m_StartFreqReg;
        private uint m_StopFreqReg;
        private uint m_StepFreqReg;
        private uint m_FreqReg;
        private uint m_Band0ParkFreqReg;
        private uint m_SweepRateReg;
        private uint m_DelayReg;
        private uint m_DehysteresisPulsePeriodReg;
        private uint m_ScanUpSettleTimeReg;

        /// <summary>
        /// Shadow copies of the hardware tables keyed by index; the post-dehysteresis table keeps
        /// the clamped milliseconds and the temperature table keeps the input megahertz, not the
        /// register counts written.
        /// </summary>
        private Dictionary<int, Int32> m_ArrTuningOffsetLookupTableData;
        private Dictionary<int, double> m_ArrPostDehysteresisSettlingTimeDataInMilliSecs;
        private Dictionary<int, double> m_ArrTuningTemperatureErrorsDataInMHz;

        private uint m_tuningOffsetLookupTableDataSize;
        private uint m_postDehysteresisSettlingTimeDataSize;
        private uint m_tuningTemperatureErrorsDataSize;
        /// <summary>
        /// Image for DelayCompSlopeReg, following the same write-skip rule as the other registers.
        /// </summary>
        private uint m_DelayCompSlopeReg;

        /// <summary>
        /// Uncorrected delay-compensation slope from calibration; SystemTemperatureRowChanged
        /// always subtracts its correction from this base, so repeated callbacks do not compound
        /// the correction.
        /// </summary>
        private uint m_ytfDelayCompSlopeCalFileValue;
        /// <summary>
        /// Temperature at which slope correction starts, and the slope reduction per degree above
        /// it.
        /// </summary>
        private double m_ytfThresholdTempForDelayCompTempCorrInDegC;
        private double m_ytfDelayCompTempCorrRatio;

        /// <summary>
        /// Anchor and running total for RF preselector step mode: RFPreselFreqStep adds each step
        /// to the total and retunes to anchor plus total; SetupSweep zeroes the total and sets the
        /// anchor, and ProgramPreselector re-anchors at a parked midpoint.
        /// </summary>
        private double m_RFPreselStartFreq;
        private double m_RFPreselStepFreq;

        /// <summary>
        /// Shared by PreviewFullSweep and InitializeFullSweep, each of which sets it true at its
        /// start; InitializeFullSweep clears it after the first active entry, so only that entry is
        /// forced into the dehysteresis branch.
        /// </summary>
        private bool m_firstSegmentWithPreselectorInfo;

        /// <summary>
        /// When true, InitializeFullSweep skips the step-adjust calculations and leaves
        /// DelayCompStepAdjustScan and AdditionalStepAdjust as PreviewFullSweep left them.
        /// </summary>
        public bool DisableStepScanAdjust
            { get; set; }

        /// <summary>
        /// Span seen by the previous ProgramPreselector call, compared with
        /// m_dehysteresisPulseMinSpanInHz in the reset-strobe test.
        /// </summary>
        private double m_previousSweepSpanInHz;

        // Delay parameters
        // These are doubles, as opposed to ints, to mitigate 
        // round off in the computation of the system delay.
        private double m_ytfDelayDcIntercept;
        /// <summary>
        /// SystemDelay adds m_ytfDelayDcIntercept to this slope times UserCenterFrequencyInHz; both
        /// come from rows 1 and 2 of the YTFDelayParameters calibration file.
        /// </summary>
        private double m_ytfDelaySlope;

        //Coefficient for equation to calculate Backup Frequency.
        private double[] m_PreSweepFreqCoeff;

        /// <summary>
        /// Per-route delay table indexed by MixFreqBandRouteSelectEnum; assigned in Bind and read
        /// on demand by PreselectorBypassDelay, which throws while the reference is null.
        /// </summary>
        private BasicCalFile m_RFPathDelays;
        /// <summary>
        /// Trigger object found by Bind; TriggerIntSweep does nothing while it is null.
        /// </summary>
        private ToronadoTrigger m_ToronadoTrigger;

        /// <summary>
        /// Set-only: storing a new base slope does not touch hardware; the register changes at the
        /// next SystemTemperatureRowChanged call.
        /// </summary>
        protected uint ytfDelayCompSlopeCalFileValue
            {
            set
                {
                m_ytfDelayCompSlopeCalFileValue = value;
                }
            }

        /// <summary>
        /// Fixed-frequency tuning register; LimitFreq adjusts the value before the change test, so
        /// a request outside the limits is compared and cached in its limited form.
        /// </summary>
        override public uint FreqReg
            {
            get
                {
                // Read-back pattern shared by the register properties: with ReadLatchValue set and
                // the latch bound, the getter refreshes the image from hardware; otherwise it
                // returns the last value written.
                if (ReadLatchValue)
                    {
                    if (YtfFrequencyLatch != null && YtfFrequencyLatch.Bound)
                        {
                        uint FreqReg = 0;
                        YtfFrequencyLatch.Get(ref FreqReg);
                        m_FreqReg = FreqReg;
                        }
                    }

                return (m_FreqReg);
                }
            set
                {
                LimitFreq(ref value);

                // m_sync forces the write even when the image already matches, which Init and
                // SetupSweep rely on to bring hardware and images back in step.
                if ((value != m_FreqReg) || (m_sync == true))
                    {
                    if (YtfFrequencyLatch != null && YtfFrequencyLatch.Bound)
                        {
                        YtfFrequencyLatch.Set(value);
                        m_FreqReg = value;
                        // Fixed tuning, start/stop sweep and band-0 park use separate registers;
                        // zeroing the other images means the next nonzero write to any of them is
                        // not skipped as unchanged.
                        m_StartFreqReg = 0;
                        m_StopFreqReg = 0;
                        m_Band0ParkFreqReg = 0;
                        }
                    }
                }
            }
        /// <summary>
        /// Filter selection; the setter writes the matching DefsOld code, and a target value
        /// outside the two cases writes nothing but is still cached.
        /// </summary>
        public YtfFilterSelectEnum FilterSelect
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfFilterSelectLatch != null && YtfFilterSelectLatch.Bound)
                        {
                        Int32 FilterSelect = 0;   // Default to narrowest filter

                        // The image is preset to wide, so any read-back code other than the narrow
                        // one is reported as Wide10kHzLPF.
                        m_FilterSelect = YtfFilterSelectEnum.Wide10kHzLPF;
                        YtfFilterSelectLatch.Get(ref FilterSelect);
                        if ((DefsOld.YtfFilterSelect) (FilterSelect) == DefsOld.YtfFilterSelect.Narrow100HzLPF)
                            {
                            m_FilterSelect = YtfFilterSelectEnum.Narrow100HzLPF;
                            }
                        }
                    }

                return (m_FilterSelect);
                }
            set
                {
                if ((value != m_FilterSelect) || (m_sync == true))
                    {
                    if (YtfFilterSelectLatch != null && YtfFilterSelectLatch.Bound)
                        {
                        switch(value)
                            {
                            case YtfFilterSelectEnum.Narrow100HzLPF:
                                {
                                YtfFilterSelectLatch.Set((int)DefsOld.YtfFilterSelect.Narrow100HzLPF);
                                break;
                                }
                            case YtfFilterSelectEnum.Wide10kHzLPF:
                                {
                                YtfFilterSelectLatch.Set((int)DefsOld.YtfFilterSelect.Wide10kHzLPF);
                                break;
                                }
                            }
                        m_FilterSelect = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Drive enable; on read-back any code other than the disabled one counts as enabled, and
        /// Init switches it on.
        /// </summary>
        public bool DriveEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfDriveEnableLatch != null && YtfDriveEnableLatch.Bound)
                        {
                        Int32 DriveEnable = (int) DefsOld.YtfDriveEnable.Enabled;

                        m_DriveEnable = true;
                        YtfDriveEnableLatch.Get(ref DriveEnable);
                        if ((DefsOld.YtfDriveEnable) (DriveEnable) == DefsOld.YtfDriveEnable.Disabled)
                            {
                            m_DriveEnable = false;
                            }
                        }
                    }

                return (m_DriveEnable);
                }
            set
                {
                if ((value != m_DriveEnable) || (m_sync == true))
                    {
                    if (YtfDriveEnableLatch != null && YtfDriveEnableLatch.Bound)
                        {
                        int DriveEnable = (int) DefsOld.YtfDriveEnable.Disabled;

                        if (value == true)
                            {
                            DriveEnable = (int) DefsOld.YtfDriveEnable.Enabled;
                            }
                        YtfDriveEnableLatch.Set(DriveEnable);
                        m_DriveEnable = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Sweep enable; ProgramPreselector turns it on for swept entries and off when parking, and
        /// SetupSweep forces it off under m_sync for step-mode entries.
        /// </summary>
        public bool SweepEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfSweepEnableLatch != null && YtfSweepEnableLatch.Bound)
                        {
                        Int32 SweepEnable = (int) DefsOld.YtfSweepEnable.Enabled;

                        m_SweepEnable = true;
                        YtfSweepEnableLatch.Get(ref SweepEnable);
                        if ((DefsOld.YtfSweepEnable)(SweepEnable) == DefsOld.YtfSweepEnable.Disabled)
                            {
                            m_SweepEnable = false;
                            }
                        }
                    }

                return (m_SweepEnable);
                }
            set
                {
                if ((value != m_SweepEnable) || (m_sync == true))
                    {
                    if (YtfSweepEnableLatch != null && YtfSweepEnableLatch.Bound)
                        {
                        int SweepEnable = (int) DefsOld.YtfDehysteresisEnable.Disabled;
                        if (value == true)
                            {
                            SweepEnable = (int) DefsOld.YtfDehysteresisEnable.Enabled;
                            }
                        YtfSweepEnableLatch.Set(SweepEnable);
                        m_SweepEnable = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Dehysteresis enable, with the same image-and-skip rule as DriveEnable; Init switches it
        /// on.
        /// </summary>
        public bool DehysteresisEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfDehysteresisEnableLatch != null && YtfDehysteresisEnableLatch.Bound)
                        {
                        Int32 DehysteresisEnable = (int) DefsOld.YtfDehysteresisEnable.Enabled;

                        m_DehysteresisEnable = true;
                        YtfDehysteresisEnableLatch.Get(ref DehysteresisEnable);
                        if ((DefsOld.YtfDehysteresisEnable)(DehysteresisEnable) == DefsOld.YtfDehysteresisEnable.Disabled)
                            {
                            m_DehysteresisEnable = false;
                            }
                        }
                    }

                return (m_DehysteresisEnable);
                }
            set
                {
                if ((value != m_DehysteresisEnable) || (m_sync == true))
                    {
                    if (YtfDehysteresisEnableLatch != null && YtfDehysteresisEnableLatch.Bound)
                        {
                        int DehysteresisEnable = (int) DefsOld.YtfDehysteresisEnable.Disabled;
                        if (value == true)
                            {
                            DehysteresisEnable = (int) DefsOld.YtfDehysteresisEnable.Enabled;
                            }
                        YtfDehysteresisEnableLatch.Set(DehysteresisEnable);
                        m_DehysteresisEnable = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Post-dehysteresis settling enable, switched on by Init.
        /// </summary>
        public bool PostDehysteresisSettlingEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfPostDehysteresisSettlingEnableLatch != null && YtfPostDehysteresisSettlingEnableLatch.Bound)
                        {
                        Int32 PostDehysteresisSettlingEnable = (int) DefsOld.YtfPostDehysteresisSettlingEnable.Enabled;

                        m_PostDehysteresisSettlingEnable = true;
                        YtfPostDehysteresisSettlingEnableLatch.Get(ref PostDehysteresisSettlingEnable);
                        if ((DefsOld.YtfPostDehysteresisSettlingEnable)(PostDehysteresisSettlingEnable) == DefsOld.YtfPostDehysteresisSettlingEnable.Disabled)
                            {
                            m_PostDehysteresisSettlingEnable = false;
                            }
                        }
                    }

                return (m_PostDehysteresisSettlingEnable);
                }
            set
                {
                if ((value != m_PostDehysteresisSettlingEnable) || (m_sync == true))
                    {
                    if (YtfPostDehysteresisSettlingEnableLatch != null && YtfPostDehysteresisSettlingEnableLatch.Bound)
                        {
                        int PostDehysteresisSettlingEnable = (int) DefsOld.YtfPostDehysteresisSettlingEnable.Disabled;
                        if (value == true)
                            {
                            PostDehysteresisSettlingEnable = (int) DefsOld.YtfPostDehysteresisSettlingEnable.Enabled;
                            }
                        YtfPostDehysteresisSettlingEnableLatch.Set(PostDehysteresisSettlingEnable);
                        m_PostDehysteresisSettlingEnable = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Temperature compensation enable, switched off by Init.
        /// </summary>
        public bool TemperatureCompensationEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfTemperatureCompensationEnableLatch != null && YtfTemperatureCompensationEnableLatch.Bound)
                        {
                        Int32 TemperatureCompensationEnable = (int) DefsOld.YtfTempCompEnable.Enabled;

                        m_TemperatureCompensationEnable = true;
                        YtfTemperatureCompensationEnableLatch.Get(ref TemperatureCompensationEnable);
                        if ((DefsOld.YtfTempCompEnable)(TemperatureCompensationEnable) == DefsOld.YtfTempCompEnable.Disabled)
                            {
                            m_TemperatureCompensationEnable = false;
                            }
                        }
                    }

                return (m_TemperatureCompensationEnable);
                }
            set
                {
                if ((value != m_TemperatureCompensationEnable) || (m_sync == true))
                    {
                    if (YtfTemperatureCompensationEnableLatch != null && YtfTemperatureCompensationEnableLatch.Bound)
                        {
                        int TemperatureCompensationEnable = (int) DefsOld.YtfTempCompEnable.Disabled;
                        if (value == true)
                            {
                            TemperatureCompensationEnable = (int) DefsOld.YtfTempCompEnable.Enabled;
                            }
                        YtfTemperatureCompensationEnableLatch.Set(TemperatureCompensationEnable);
                        m_TemperatureCompensationEnable = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Delay compensation enable, switched on by Init.
        /// </summary>
        public bool DelayCompensationEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfDelayCompensationEnableLatch != null && YtfDelayCompensationEnableLatch.Bound)
                        {
                        Int32 DelayCompensationEnable = (int) DefsOld.YtfDelayCompEnable.Enabled;

                        m_DelayCompensationEnable = true;
                        YtfDelayCompensationEnableLatch.Get(ref DelayCompensationEnable);
                        if ((DefsOld.YtfDelayCompEnable)(DelayCompensationEnable) == DefsOld.YtfDelayCompEnable.Disabled)
                            {
                            m_DelayCompensationEnable = false;
                            }
                        }
                    }

                return (m_DelayCompensationEnable);
                }
            set
                {
                if ((value != m_DelayCompensationEnable) || (m_sync == true))
                    {
                    if (YtfDelayCompensationEnableLatch != null && YtfDelayCompensationEnableLatch.Bound)
                        {
                        int DelayCompensationEnable = (int) DefsOld.YtfDelayCompEnable.Disabled;
                        if (value == true)
                            {
                            DelayCompensationEnable = (int) DefsOld.YtfDelayCompEnable.Enabled;
                            }
                        YtfDelayCompensationEnableLatch.Set(DelayCompensationEnable);
                        m_DelayCompensationEnable = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Hysteresis compensation enable, switched on by Init.
        /// </summary>
        public bool HysteresisCompensationEnable
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfHysteresisCompensationEnableLatch != null && YtfHysteresisCompensationEnableLatch.Bound)
                        {
                        Int32 HysteresisCompensationEnable = (int) DefsOld.YtfHysteresisCompEnable.Enabled;

                        m_HysteresisCompensationEnable = true;
                        YtfHysteresisCompensationEnableLatch.Get(ref HysteresisCompensationEnable);
                        if ((DefsOld.YtfHysteresisCompEnable)(HysteresisCompensationEnable) == DefsOld.YtfHysteresisCompEnable.Disabled)
                            {
                            m_HysteresisCompensationEnable = false;
                            }
                        }
                    }

                return (m_HysteresisCompensationEnable);
                }
            set
                {
                if ((value != m_HysteresisCompensationEnable) || (m_sync == true))
                    {
                    if (YtfHysteresisCompensationEnableLatch != null && YtfHysteresisCompensationEnableLatch.Bound)
                        {
                        int HysteresisCompensationEnable = (int) DefsOld.YtfHysteresisCompEnable.Disabled;
                        if (value == true)
                            {
                            HysteresisCompensationEnable = (int) DefsOld.YtfHysteresisCompEnable.Enabled;
                            }
                        YtfHysteresisCompensationEnableLatch.Set(HysteresisCompensationEnable);
                        m_HysteresisCompensationEnable = value;
                        }
                    }
                }
            }

        /// <summary>
        /// Sweep start register, range-limited by LimitFreq; writing it clears the fixed-frequency
        /// and park images so those are rewritten the next time they are used.
        /// </summary>
        public uint StartFreqReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfStartFreqLatch != null && YtfStartFreqLatch.Bound)
                        {
                        uint StartFreqReg = 0;
                        YtfStartFreqLatch.Get(ref StartFreqReg);
                        m_StartFreqReg = StartFreqReg;
                        }
                    }

                return (m_StartFreqReg);
                }
            set
                {
                LimitFreq(ref value);

                if ((value != m_StartFreqReg) || (m_sync == true))
                    {
                    if (YtfStartFreqLatch != null && YtfStartFreqLatch.Bound)
                        {
                        YtfStartFreqLatch.Set(value);
                        m_StartFreqReg = value;
                        m_FreqReg = 0;
                        m_Band0ParkFreqReg = 0;
                        }
                    }
                }
            }
        /// <summary>
        /// Sweep stop register, with the same limiting and image clearing as StartFreqReg.
        /// </summary>
        public uint StopFreqReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfStopFreqLatch != null && YtfStopFreqLatch.Bound)
                        {
                        uint StopFreqReg = 0;
                        YtfStopFreqLatch.Get(ref StopFreqReg);
                        m_StopFreqReg = StopFreqReg;
                        }
                    }

                return (m_StopFreqReg);
                }
            set
                {
                LimitFreq(ref value);

                if ((value != m_StopFreqReg) || (m_sync == true))
                    {
                    if (YtfStopFreqLatch != null && YtfStopFreqLatch.Bound)
                        {
                        YtfStopFreqLatch.Set(value);
                        m_StopFreqReg = value;
                        m_FreqReg = 0;
                        m_Band0ParkFreqReg = 0;
                        }
                    }
                }
            }
        /// <summary>
        /// Step register for stepped tuning; it is not range-limited. SetupSweep loads it for
        /// step-mode entries and ProgramPreselector zeroes it on every call.
        /// </summary>
        public uint StepFreqReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfStepFreqLatch != null && YtfStepFreqLatch.Bound)
                        {
                        uint StepFreqReg = 0;
                        YtfStepFreqLatch.Get(ref StepFreqReg);
                        m_StepFreqReg = StepFreqReg;
                        }
                    }

                return (m_StepFreqReg);
                }
            set
                {
                if ((value != m_StepFreqReg) || (m_sync == true))
                    {
                    if (YtfStepFreqLatch != null && YtfStepFreqLatch.Bound)
                        {
                        YtfStepFreqLatch.Set(value);
                        m_StepFreqReg = value;

                        m_FreqReg = 0;
                        m_Band0ParkFreqReg = 0;
                        }
                    }
                }
            }
        /// <summary>
        /// Sweep-rate register; a written value of 0 is raised to 1 before it reaches the latch.
        /// </summary>
        public uint SweepRateReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfSweepRateLatch != null && YtfSweepRateLatch.Bound)
                        {
                        uint SweepRateReg = 0;
                        YtfSweepRateLatch.Get(ref SweepRateReg);
                        m_SweepRateReg = SweepRateReg;
                        }
                    }

                return (m_SweepRateReg);
                }
            set
                {
                if ((value != m_SweepRateReg) || (m_sync == true))
                    {
                    if (YtfSweepRateLatch != null && YtfSweepRateLatch.Bound)
                        {
                        if (value < 1)
                            {
                            value = 1;
                            }
                        if (value > UInt32.MaxValue)
                            {
                            value = UInt32.MaxValue;
                            }
                        YtfSweepRateLatch.Set(value);
                        m_SweepRateReg = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Delay from the sweep trigger to data acquisition, in counts from
        /// ComputeDelayAfterINT_SWP4Register.
        /// </summary>
        public uint DelayReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfDelayLatch != null && YtfDelayLatch.Bound)
                        {
                        uint DelayReg = 0;
                        YtfDelayLatch.Get(ref DelayReg);
                        m_DelayReg = DelayReg;
                        }
                    }

                return (m_DelayReg);
                }
            set
                {
                if ((value != m_DelayReg) || (m_sync == true))
                    {
                    if (YtfDelayLatch != null && YtfDelayLatch.Bound)
                        {
                        YtfDelayLatch.Set(value);
                        m_DelayReg = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Dehysteresis pulse period in counts from ComputeDehysteresisPeriod4Register.
        /// </summary>
        public uint DehysteresisPulsePeriodReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfDehysteresisPulsePeriodLatch != null && YtfDehysteresisPulsePeriodLatch.Bound)
                        {
                        uint DehysteresisPulsePeriodReg = 0;
                        YtfDehysteresisPulsePeriodLatch.Get(ref DehysteresisPulsePeriodReg);
                        m_DehysteresisPulsePeriodReg = DehysteresisPulsePeriodReg;
                        }
                    }

                return (m_DehysteresisPulsePeriodReg);
                }
            set
                {
                if ((value != m_DehysteresisPulsePeriodReg) || (m_sync == true))
                    {
                    if (YtfDehysteresisPulsePeriodLatch != null && YtfDehysteresisPulsePeriodLatch.Bound)
                        {
                        YtfDehysteresisPulsePeriodLatch.Set(value);
                        m_DehysteresisPulsePeriodReg = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Scan-up settling time in counts from ComputeScanUpSettlingTime; 0 for step-mode
        /// segments.
        /// </summary>
        public uint ScanUpSettleTimeReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfScanUpSettleTimeLatch != null && YtfScanUpSettleTimeLatch.Bound)
                        {
                        uint ScanUpSettleTimeReg = 0;
                        YtfScanUpSettleTimeLatch.Get(ref ScanUpSettleTimeReg);
                        m_ScanUpSettleTimeReg = ScanUpSettleTimeReg;
                        }
                    }

                return (m_ScanUpSettleTimeReg);
                }
            set
                {
                if ((value != m_ScanUpSettleTimeReg) || (m_sync == true))
                    {
                    if (YtfScanUpSettleTimeLatch != null && YtfScanUpSettleTimeLatch.Bound)
                        {
                        YtfScanUpSettleTimeLatch.Set(value);
                        m_ScanUpSettleTimeReg = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Tuning slope; SetArrTuningTemperatureErrorsData scales each error by the cached value,
        /// and the table is not rescaled when the slope changes later, so it must hold its final
        /// value when that table loads.
        /// </summary>
        public int TuningSlope
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfTuningSlopeLatch != null && YtfTuningSlopeLatch.Bound)
                        {
                        uint TuningSlope = 0;
                        YtfTuningSlopeLatch.Get(ref TuningSlope);
                        m_TuningSlope = (int)TuningSlope;
                        }
                    }

                return (m_TuningSlope);
                }
            set
                {
                if ((value != m_TuningSlope) || (m_sync == true))
                    {
                    if (YtfTuningSlopeLatch != null && YtfTuningSlopeLatch.Bound)
                        {
                        YtfTuningSlopeLatch.Set(value);
                        m_TuningSlope = value;
                        }
                    }
                }
            }
        public short TuningOffset
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfTuningOffsetLatch != null && YtfTuningOffsetLatch.Bound)
                        {
                        uint TuningOffset = 0;
                        YtfTuningOffsetLatch.Get(ref TuningOffset);
                        // The truncating cast keeps the low 16 bits, so a raw read of 65535
                        // becomes -1.
                        m_TuningOffset = (Int16)TuningOffset;
                        }
                    }

                return (m_TuningOffset);
                }
            set
                {
                if ((value != m_TuningOffset) || (m_sync == true))
                    {
                    if (YtfTuningOffsetLatch != null && YtfTuningOffsetLatch.Bound)
                        {
                        YtfTuningOffsetLatch.Set((int)value);
                        m_TuningOffset = value;
                        }
                    }
                }
            }
        /// <summary>
        /// Band-0 park register, range-limited like the other frequency registers; writing it
        /// clears the fixed, start and stop images.
        /// </summary>
        public uint Band0ParkFreqReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfBand0ParkFrequencyLatch != null && YtfBand0ParkFrequencyLatch.Bound)
                        {
                        uint Band0ParkFreqReg = 0;
                        YtfBand0ParkFrequencyLatch.Get(ref Band0ParkFreqReg);
                        m_Band0ParkFreqReg = Band0ParkFreqReg;
                        }
                    }

                return (m_Band0ParkFreqReg);
                }
            set
                {
                LimitFreq(ref value);

                if ((value != m_Band0ParkFreqReg) || (m_sync == true))
                    {
                    if (YtfBand0ParkFrequencyLatch != null && YtfBand0ParkFrequencyLatch.Bound)
                        {
                        YtfBand0ParkFrequencyLatch.Set(value);
                        m_Band0ParkFreqReg = value;
                        m_FreqReg = 0;
                        m_StartFreqReg = 0;
                        m_StopFreqReg = 0;
                        }
                    }
                }
            }
        /// <summary>
        /// Temperature-corrected delay-compensation slope; SystemTemperatureRowChanged is its only
        /// writer in this class.
        /// </summary>
        public uint DelayCompSlopeReg
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfDelayCompSlopeLatch != null && YtfDelayCompSlopeLatch.Bound)
                        {
                        uint DelayCompSlopeReg = 0;
                        YtfDelayCompSlopeLatch.Get(ref DelayCompSlopeReg);
                        m_DelayCompSlopeReg = DelayCompSlopeReg;
                        }
                    }

                return (m_DelayCompSlopeReg);
                }
            set
                {
                if ((value != m_DelayCompSlopeReg) || (m_sync == true))
                    {
                    if (YtfDelayCompSlopeLatch != null && YtfDelayCompSlopeLatch.Bound)
                        {
                        YtfDelayCompSlopeLatch.Set(value);
                        m_DelayCompSlopeReg = value;
                        }
                    }
                }
            }

        /// <summary>
        /// Compute the system delay associated with RF sweeping. Account for both the delay from the
        /// band crossing filter, as well as delay in sweeping the downconverter path.
        /// </summary>
        public override double SystemDelay
            {
            // On the preselected route the delay grows linearly with the user centre frequency: an
            // intercept of 1e-6, a slope of 1e-17 and a centre of 10 GHz give 1e-6 + 1e-7 =
            // 1.1e-6.
            get
                {
                double LocalDelay = 0.0;

                if (PreselectorRoute == PreselectorRouteSelectEnum.PreselBypass)
                    {
                    LocalDelay += PreselectorBypassDelay;
                    }
                else
                    {
                    LocalDelay += (m_ytfDelayDcIntercept + (m_ytfDelaySlope * UserCenterFrequencyInHz));
                    }

                return (LocalDelay);
                }
            }


        /// <summary>
        /// Adds the register count of the step to the current FreqReg; when ReadLatchValue is set
        /// the base comes from hardware, and the sum still passes through LimitFreq.
        /// </summary>
        public override double FreqStep
            {
            set
                {
                FreqReg = FreqReg + ComputeFreqCount4Register(value);
                }
            }

        public virtual double RFPreselStartFreq
            {
            set
                {
                m_RFPreselStartFreq = value;
                }
            }

        /// <summary>
        /// Accumulates the step and retunes to the count of the anchor plus the count of the
        /// running total, independent of the current register; steps of 1 MHz and then 2 MHz land
        /// at the anchor plus 3 MHz.
        /// </summary>
        public override double RFPreselFreqStep
            {
            set
                {
                m_RFPreselStepFreq = m_RFPreselStepFreq + value;
                FreqReg = ComputeFreqCount4Register(m_RFPreselStartFreq) + ComputeFreqCount4Register(m_RFPreselStepFreq);
                }
            }

        /// <summary>
        /// Sets the running step total outright rather than adding to it; SetupSweep passes 0.0
        /// before stepping.
        /// </summary>
        public virtual double ResetRFPreselFreqStep
            {
            set
                {
                m_RFPreselStepFreq = value;
                }
            }

        /// <summary>
        /// Stores the value and mirrors it into HardwareStatistics when Bind found one.
        /// </summary>
        public virtual double DateTimeOfCharacterization
            {
            get
                {
                return m_dateTimeOfCharacterization;
                }
            set
                {
                m_dateTimeOfCharacterization = value;
                if (null != m_hardwareStatistics)
                    {
                    m_hardwareStatistics.DateTimePreselectorCharacterization = value;
                    }
                }
            }

        /// <summary>
        /// Same storage and mirroring as DateTimeOfCharacterization, for the characterization
        /// temperature.
        /// </summary>
        public virtual double TemperatureOfCharacterization
            {
            get
                {
                return m_tempOfCharacterization;
                }
            set
                {
                m_tempOfCharacterization = value;
                if (null != m_hardwareStatistics)
                    {
                    m_hardwareStatistics.TemperaturePreselectorCharacterization = value;
                    }
                }
            }

        /// <summary>
        /// Delay for the bypass route, read from the RFPathDelays table at the PreselectorBypass
        /// entry; SystemDelay uses it when the route is bypassed.
        /// </summary>
        public virtual double PreselectorBypassDelay
            {
            get
                {
                return m_RFPathDelays[(int)MixFreqBandRouteSelectEnum.PreselectorBypass];
                }
            }

        // It is being forced to always be in the preselector route, because of GateDelay being tied too close to this setting.
        // (Specifically, Calibrate Full Sweep Timing.)
        //
        // The performance improvements for the PreselectorBypass route do not appear to be worth the trouble.
        public override PreselectorRouteSelectEnum PreselectorRoute
            {
            get
                {
                return PreselectorRouteSelectEnum.Presel;
                }
            set
                {
                }
            }

        /// <summary>
        /// For YTF PreselectorStatus is always true - that is there is always a bypassable route
        /// </summary>
        public override bool PreselectorBypassPresent
            {
            get
                {
                // UW Preselector is bypassable
                return (true);
                }
            }

        /// <summary>
        /// Stored value only; the getter and setter have no hardware effect.
        /// </summary>
        public override double UserCenterFrequencyInHz
            {
            get { return m_UserCenterFrequencyInHz; }
            set { m_UserCenterFrequencyInHz = value; }
            }

        public override double UserSpanInHz
            {
            get { return m_UserSpanInHz; }
            set { m_UserSpanInHz = value; }
            }

        /// <summary>
        /// Stored flag only; its effects appear in PreviewFullSweep and ProgramPreselector.
        /// </summary>
        public override bool ParkPreselector
            {
            get
                {
                return m_ParkPreselector;
                }
            set
                {
                m_ParkPreselector = value;
                }
            }

        public override double PreselectorCurrentTemperatureInDegC
            {
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfCurrentTemperatureLatch != null && YtfCurrentTemperatureLatch.Bound)
                        {
                        Int32 CurrentTemp = 0;
                        YtfCurrentTemperatureLatch.Get(ref CurrentTemp);
                        // Raw counts map to degrees as raw / 64 * 5 - 10, so a raw 640 reads back
                        // as 40 degrees C.
                        m_PreselectorCurrentTemperatureInDegC = CurrentTemp/64.0 * 5.0 - 10.0;
                        }
                    }
                return (m_PreselectorCurrentTemperatureInDegC);
                }
            set
                {
                // Clamped to -10..149 degrees before conversion, which keeps the register between
                // 0 and 2035 (159 / 5 * 64 = 2035.2, floored).
                if (value > 149)
                    {
                    value = 149;
                    }
                if (value < -10)
                    {
                    value = -10;
                    }
                if ((value != m_PreselectorCurrentTemperatureInDegC) || (m_sync == true))
                    {
                    if (YtfCurrentTemperatureLatch != null && YtfCurrentTemperatureLatch.Bound)
                        {
                        // Inverse of the getter, floored: 40 degrees gives 50 / 5 * 64 = 640,
                        // while 40.1 gives floor(641.28) = 641, which reads back as about 40.08,
                        // slightly below the cached value.
                        int CurrentTemp = (int) Math.Floor(((value + 10)/5.0 * 64.0));
                        YtfCurrentTemperatureLatch.Set(CurrentTemp);
                        m_PreselectorCurrentTemperatureInDegC = value;
                        }
                    }
                }
            }

        /// <summary>
        /// This can take two possible values:
        /// 0x0 - Normal mode
        ///     uses the noraml tuning equation for the YTF tuning offset
        /// 0x1 - Accuracy mode
        ///     uses a more accurate tuning equation for the ytf tuning offset
        /// </summary>
        public override PreselectorSweepAccuracyModeEnum PreselectorSweepAccuracyMode
            {
            // When ReadLatchValue is set, a recognised hardware code updates the image; any other
            // code leaves the previously cached mode.
            get
                {
                if (ReadLatchValue)
                    {
                    if (YtfAccuracyModeLatch != null && YtfAccuracyModeLatch.Bound)
                        {
                        Int32 AccuracyMode = (int) DefsOld.YtfAccuracyMode.NormalMode;
                        YtfAccuracyModeLatch.Get(ref AccuracyMode);
                        switch ((DefsOld.YtfAccuracyMode) AccuracyMode)
                            {
                            case DefsOld.YtfAccuracyMode.NormalMode:
                                {
                                m_PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.NormalSweepAccuracyMode;
                                break;
                                }
                            case DefsOld.YtfAccuracyMode.AccuracyMode:
                                {
                                m_PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.AccuracySweepAccuracyMode;
                                break;
                                }
                            case DefsOld.YtfAccuracyMode.AlignmentMode:
                                {
                                m_PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.AlignmentSweepAccuracyMode;
                                break;
                                }
                            }
                        }
                    }

                return m_PreselectorSweepAccuracyMode;
                }
            set
                {
                // The latch is not tested for null or Bound here, so YtfAccuracyModeLatch must
                // exist whenever the mode changes or m_sync is set; a value outside the three
                // cases writes nothing but is still cached.
                if ((value != m_PreselectorSweepAccuracyMode) || (m_sync == true))
                    {
                    switch (value)
                        {
                        case PreselectorSweepAccuracyModeEnum.NormalSweepAccuracyMode:
                            {
                            YtfAccuracyModeLatch.Set((int) DefsOld.YtfAccuracyMode.NormalMode);
                            break;
                            }
                        case PreselectorSweepAccuracyModeEnum.AccuracySweepAccuracyMode:
                            {
                            YtfAccuracyModeLatch.Set((int) DefsOld.YtfAccuracyMode.AccuracyMode);
                            break;
                            }
                        case PreselectorSweepAccuracyModeEnum.AlignmentSweepAccuracyMode:
                            {
                            YtfAccuracyModeLatch.Set((int) DefsOld.YtfAccuracyMode.AlignmentMode);
                            break;
                            }
                        }
                    m_PreselectorSweepAccuracyMode = value;
                    }
                }
            }

        /// <summary>
        /// Stored band number with no hardware effect, reachable only from subclasses.
        /// </summary>
        protected int UserStartedInBand
            {
            get { return m_UserStartedBand; }
            set { m_UserStartedBand = value; }
            }

        /// <summary>
        /// The base BFC settling properties report 0 and discard writes; subclasses may override
        /// all three.
        /// </summary>
        public virtual int BfcSettlingAccuracyMode
            {
            get { return 0; }
            set { }
            }

        public virtual int BfcSettlingNormalMode
            {
            get { return 0; }
            set { }
            }

        public virtual int BfcSettlingAlignmentMode
            {
            get { return 0; }
            set { }
            }

        /// <summary>
        /// Calibration subscriptions are made before the PredictSettings check, so such an instance
        /// still receives table and coefficient updates while its latches stay unbound; every latch
        /// field must be assigned before this runs, since each Bind call dereferences it.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
            {
            BasicCalFile YtfPostDehysteresisSettlingTimeTable = AlignDataFactory.Instance.GetCalFile("YtfPostDehysteresisSettlingTime") as BasicCalFile;
            if (null != YtfPostDehysteresisSettlingTimeTable)
                {
                YtfPostDehysteresisSettlingTimeTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfPostDehysteresisSettlingTimeRowChanged);
                }
            BasicCalFile YtfTuningTemperatureErrorsTable = AlignDataFactory.Instance.GetCalFile("YtfTuningTemperatureErrors") as BasicCalFile;
            if (null != YtfTuningTemperatureErrorsTable)
                {
                YtfTuningTemperatureErrorsTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfTuningTemperatureErrorsRowChanged);
                }

            BasicCalFile YTFPresweepFreqCoeffsTable = AlignDataFactory.Instance.GetCalFile("YTFPresweepFreqCoeffs") as BasicCalFile;
            if (null != YTFPresweepFreqCoeffsTable)
                {
                YTFPresweepFreqCoeffsTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YTFPresweepFreqCoeffsRowChanged);
                }

            BasicCalFile YtfDelayCompDefaultsTable = AlignDataFactory.Instance.GetCalFile("YtfDelayCompDefaults") as BasicCalFile;
            if (null != YtfDelayCompDefaultsTable)
                {
                YtfDelayCompDefaultsTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompDefaultsRowChanged);
                }

            // Temperature Compensation
            BasicCalFile SystemTemperatureTable = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (null != SystemTemperatureTable)
                {
                SystemTemperatureTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemTemperatureRowChanged);
                }

            // Delay Compensation
            BasicCalFile YTFDelayParametersTable = AlignDataFactory.Instance.GetCalFile("YTFDelayParameters") as BasicCalFile;
            if (null != YTFDelayParametersTable)
                {
                YTFDelayParametersTable.ItemChanged += YTFDelayParametersRowChanged;
                }

            // Kept as a reference rather than a subscription and read on demand by
            // PreselectorBypassDelay.
            m_RFPathDelays = AlignDataFactory.Instance.GetCalFile("RFPathDelays") as BasicCalFile;

            // Instances whose Name contains PredictSettings stop here, leaving latches unbound and
            // hardware references null, so every latch-guarded setter on them does nothing.
            if (this.Name.IndexOf("PredictSettings") >= 0)
                {
                return; // we don't use YTF in Predict Settings
                }

            YtfFilterSelectLatch.Bind(hwMgr);
            YtfDriveEnableLatch.Bind(hwMgr);
            YtfSweepEnableLatch.Bind(hwMgr);
            YtfDehysteresisEnableLatch.Bind(hwMgr);
            YtfPostDehysteresisSettlingEnableLatch.Bind(hwMgr);
            YtfTemperatureCompensationEnableLatch.Bind(hwMgr);
            YtfDelayCompensationEnableLatch.Bind(hwMgr);
            YtfHysteresisCompensationEnableLatch.Bind(hwMgr);
            YtfResetSweepStrobeLatch.Bind(hwMgr);
            YtfStartFreqLatch.Bind(hwMgr);
            YtfStopFreqLatch.Bind(hwMgr);
            YtfStepFreqLatch.Bind(hwMgr);
            YtfSweepRateLatch.Bind(hwMgr);
            YtfDelayLatch.Bind(hwMgr);
            YtfDehysteresisPulsePeriodLatch.Bind(hwMgr);
            YtfFrequencyLatch.Bind(hwMgr);
            YtfTuningSlopeLatch.Bind(hwMgr);
            YtfTuningOffsetLatch.Bind(hwMgr);
            YtfCurrentTemperatureLatch.Bind(hwMgr);

            YtfTableOffsetAddressLatch.Bind(hwMgr);
            YtfTableOffsetWriteDataLatch.Bind(hwMgr);
            YtfTableOffsetReadDataLatch.Bind(hwMgr);

            YtfPostDehysteresisSettlingAddressLatch.Bind(hwMgr);
            YtfPostDehysteresisSettlingWriteDataLatch.Bind(hwMgr);
            YtfPostDehysteresisSettlingReadDataLatch.Bind(hwMgr);

            YtfTemperatureCompensationAddressLatch.Bind(hwMgr);
            YtfTemperatureCompensationWriteDataLatch.Bind(hwMgr);
            YtfTemperatureCompensationReadDataLatch.Bind(hwMgr);

            YtfDelayCompensationAddressLatch.Bind(hwMgr);
            YtfDelayCompensationWriteDataLatch.Bind(hwMgr);
            YtfDelayCompensationReadDataLatch.Bind(hwMgr);

            YtfScanUpSettleTimeLatch.Bind(hwMgr);

            YtfScanUpSweepRateNormalLatch.Bind(hwMgr);
            YtfScanUpSweepRateAccuracyLatch.Bind(hwMgr);
            YtfScanUpSweepRateAlignmentLatch.Bind(hwMgr);
            YtfAccuracyModeLatch.Bind(hwMgr);

            YtfDelayCompSlowSweepRateLatch.Bind(hwMgr);
            YtfDelayCompSlowSweepStepLatch.Bind(hwMgr);
            YtfDelayCompLowFreqLatch.Bind(hwMgr);
            YtfDelayCompLowFreqStepLatch.Bind(hwMgr);
            YtfDelayCompSweepRate1Latch.Bind(hwMgr);
            YtfDelayCompFreq1Latch.Bind(hwMgr);
            YtfDelayCompFreqStep1Latch.Bind(hwMgr);
            YtfDelayCompSweepRate2Latch.Bind(hwMgr);
            YtfDelayCompFreq2Latch.Bind(hwMgr);
            YtfDelayCompFreqStep2Latch.Bind(hwMgr);
            YtfDelayCompSweepRate3Latch.Bind(hwMgr);
            YtfDelayCompFreq3Latch.Bind(hwMgr);
            YtfDelayCompFreqStep3Latch.Bind(hwMgr);
            YtfDelayCompSlopeRampFreqLatch.Bind(hwMgr);
            YtfDelayCompSlopeRampLatch.Bind(hwMgr);
            YtfDelayCompSlopeLatch.Bind(hwMgr);
            YtfDelayCompReserved1Latch.Bind(hwMgr);
            YtfDelayCompReserved2Latch.Bind(hwMgr);
            YtfDelayCompReserved3Latch.Bind(hwMgr);
            YtfDelayCompReserved4Latch.Bind(hwMgr);

            YtfBand0ParkFrequencyLatch.Bind(hwMgr);

            YtfRampDacLatch.Bind(hwMgr);
            YtfRampDacReadbackLatch.Bind(hwMgr);

            // The lookups use 'as', so a missing or differently typed object leaves the field
            // null; TriggerIntSweep, SetupSweep(double...), Tune and the characterization setters
            // test for null before use.
            m_Synth = hwMgr.GetHardware("Synthesizer") as Synthesizer;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            m_FECapabilitiesContainer = hwMgr.GetHardware("FECapabilitiesContainer") as FECapabilitiesContainer;
            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
            // Without the capabilities container no delegate is created and Init reports no
            // capabilities.
            if (null != m_FECapabilitiesContainer)
                {
                m_FrontEndComponentDelegate = new FrontEndComponentHandler(m_FECapabilitiesContainer.AddFrontEndCapability);
                }
            }

        /// <summary>
        /// Raises m_sync so that every setter writes hardware even when its image already holds the
        /// requested value, putting the hardware into a known state after Bind.
        /// </summary>
        public override void Init()
            {
            m_sync = true;

            if (this.Name.IndexOf("PredictSettings") >= 0)
                {
                return; // we don't use YTF in Predict Settings
                }

            PreselectorRoute = PreselectorRouteSelectEnum.Presel;
            SweepEnable = false;
            PostDehysteresisSettlingEnable = true;
            TemperatureCompensationEnable = false;
            FilterSelect = YtfFilterSelectEnum.Wide10kHzLPF;
            DriveEnable = true;
            DehysteresisEnable = true;
            DelayCompensationEnable = true;
            HysteresisCompensationEnable = true;

            // Clears the RF step anchor and total so a stale step cannot offset the first RF step
            // tuning.
            m_RFPreselStepFreq = 0.0;
            m_RFPreselStartFreq = 0.0;

            PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.NormalSweepAccuracyMode;

            if (null != m_FrontEndComponentDelegate)
                {
                // Reports the preselector as present and the bypass according to
                // PreselectorBypassPresent, through the container found in Bind.
                m_FrontEndComponentDelegate(FrontEndCapabilityEnum.Preselector, true);
                m_FrontEndComponentDelegate(FrontEndCapabilityEnum.PreselectorBypass, PreselectorBypassPresent);
                }

            // Lowered last so that later setters go back to skipping unchanged values.
            m_sync = false;
            }

        /// <summary>
        /// Adds PreselectorSegment entries to each sweep segment using one of three plans: a single
        /// centre-tuned entry per segment when parked or bypassed, one parked entry per LO segment
        /// for a narrow span with a dual-loop LO, or one swept entry per LO segment otherwise. The
        /// array must be non-empty and its segments must already carry their LO segments from the
        /// synthesizer.
        /// </summary>
        public override void PreviewFullSweep
            (
            SweepSegmentInfo[] segments
            )
            {
            System.Collections.IEnumerator segmentsEnum = segments.GetEnumerator();

            m_firstSegmentWithPreselectorInfo = true;
            bool BackedUpToStart = false;

            segmentsEnum.MoveNext();
            SweepSegmentInfo CurrentSegment = (SweepSegmentInfo) segmentsEnum.Current;            
            // Only the first segment's LO mode decides whether the narrow-span plan may be used.
            bool bfcSupported = Synthesizer.DualLoop(CurrentSegment.LOMode);

            // A fresh enumerator is taken so the loops below still begin at the first segment
            // after the peek above.
            segmentsEnum = segments.GetEnumerator();

            // We can not use the per-buckets presweep algorithm since we would have to jump all the way to the
            // start of the segment. We can generate our preselector information based on the start frequency
            // of each intermediate sweep.
            if (ParkPreselector || ExternalMixingBypass || (PreselectorRoute == PreselectorRouteSelectEnum.PreselBypass))
                {
                // Parked: only the first segment gets an active centre-tuned entry and the rest
                // get inactive ones. Bypassed or external mixing: the flag starts true, so every
                // entry is inactive.
                bool InitializeToCenter = false;

                if (ExternalMixingBypass || (PreselectorRoute == PreselectorRouteSelectEnum.PreselBypass))
                    {
                    InitializeToCenter = true;
                    }

                while (segmentsEnum.MoveNext())
                    {
                    CurrentSegment = (SweepSegmentInfo)segmentsEnum.Current;

                    // First Segment
                    PreselectorSegment FirstPreselSeg = new PreselectorSegment();
                    FirstPreselSeg.ScanUpSweepRateNormal = m_scanUpRateNormal;
                    FirstPreselSeg.DelayCompStepAdjustScan = 0;

                    if (InitializeToCenter == false)
                        {   // Since we are not preselecting, we need the preselector to go to the center frequency
                            // and don't need to initialize to some specified target frequency. The center frequency
                            // is passed back to the UI as the target frequency
                        FirstPreselSeg.PreselectorActive = true;
                        SweepSegmentInfo LastSegment = segments[segments.Length - 1];

                        FirstPreselSeg.StartFreq = UserCenterFrequencyInHz;
                        FirstPreselSeg.StopFreq = UserCenterFrequencyInHz;
                        FirstPreselSeg.DataAcqStartFreq = UserCenterFrequencyInHz;
                        FirstPreselSeg.DataAcqStopFreq = UserCenterFrequencyInHz;
                        // Start and stop are equal, so the step is 0 whenever NBuckets is above 1.
                        FirstPreselSeg.StepFreq = (FirstPreselSeg.DataAcqStopFreq - FirstPreselSeg.DataAcqStartFreq) / (CurrentSegment.NBuckets - 1);
                        FirstPreselSeg.SteppedSegment = false;
                        // The dwell is the longer of the last segment's and this segment's sweep
                        // time; 0.2 s and 0.05 s give 0.2 s.
                        double preSweepTime = LastSegment.SweepTime;
                        if (preSweepTime < CurrentSegment.SweepTime)
                            {
                            preSweepTime = CurrentSegment.SweepTime;
                            }

                        FirstPreselSeg.DataAcqSweepTime = preSweepTime;
                        // Set after the first entry so the remaining segments get inactive
                        // entries.
                        InitializeToCenter = true;
                        }
                    // An entry is added for every segment, active or not, so
                    // PreselectorSegments[0] exists for InitializeFullSweep to pair with
                    // LOSegments[0].
                    CurrentSegment.PreselectorSegments.Add(FirstPreselSeg);
                    }
                return;
                }

            // Narrow-span plan: one entry per LO segment, in the same order, so
            // InitializeFullSweep can pair PreselectorSegments[j] with LOSegments[j].
            if ((UserSpanInHz <= sm_steppedYtfSpanLimit) && bfcSupported)
                {
                while (segmentsEnum.MoveNext())
                    {
                    CurrentSegment = (SweepSegmentInfo) segmentsEnum.Current;
                    System.Collections.IEnumerator loSegmentEnum = CurrentSegment.LOSegments.GetEnumerator();

                    while (loSegmentEnum.MoveNext())
                        {
                        LODataAcqSegment DataAcqSegment = (LODataAcqSegment)loSegmentEnum.Current;

                        PreselectorSegment PresDataAcqSegment = new PreselectorSegment();
                        PresDataAcqSegment.ScanUpSweepRateNormal = m_scanUpRateNormal;
                        PresDataAcqSegment.DelayCompStepAdjustScan = 0;

                        // BandLock above 0 forces preselection, and BandLock of -1 lets the route
                        // decide with band 0 left inactive; any other BandLock value, including 0,
                        // leaves the entry inactive.
                        if ((BandLock > 0)
                            || ((BandLock == -1)
                                && (CurrentSegment.MixFreqBandRoute != MixFreqBandRouteSelectEnum.Band0)))
                            {
                            PresDataAcqSegment.PreselectorActive = true;
                            // Parks at the midpoint of the acquisition range, so 10.000 GHz to
                            // 10.004 GHz gives 10.002 GHz.
                            double center = (DataAcqSegment.DataAcqStop.Freq + DataAcqSegment.DataAcqStart.Freq) / 2.0;

                            PresDataAcqSegment.StartFreq = center;
                            PresDataAcqSegment.StopFreq = center;

                            PresDataAcqSegment.DataAcqStartFreq = center;
                            PresDataAcqSegment.DataAcqStopFreq = center;
                            PresDataAcqSegment.StepFreq = (PresDataAcqSegment.DataAcqStopFreq - PresDataAcqSegment.DataAcqStartFreq) / (CurrentSegment.NBuckets - 1);
                            // Marked stepped so ProgramPreselector parks this entry with sweeping
                            // off instead of enabling the sweep.
                            PresDataAcqSegment.SteppedSegment = true;
                            double preSweepTime = DataAcqSegment.DataAcqSweepTime;
                            if (preSweepTime < CurrentSegment.SweepTime)
                                {
                                preSweepTime = CurrentSegment.SweepTime;
                                }

                            PresDataAcqSegment.DataAcqSweepTime = preSweepTime;

                            // We feel that the clamping up to the faster sweep rate is now only necessary for the upper half of the 
                            // stepped segments.  Typical signal analyzer operation in single sweep mode would not require the 
                            // clamping for almost any segment (assuming you stay in preselector route) because the peripheral 
                            // segments are just too fast to have a problem.  On the other hand, user's with wide spans probably encounter this
                            // all the time.
                            //
                            // The start frequencies of the stepped segments can be as low as 5.1 GHz which is a 2.7 second segment.
                            // Anything with the upper half stepped segment start frequency can be clamped to the faster sweep rate..
                            //
                            // This will require data processing to mask the lower half of the slow sweep frequencies though because the now unprotected
                            // from the poor settling algorithm problem at those specific frequencies.
                            if (PresDataAcqSegment.StartFreq 
                                > 4.9e10)
                                {
                                PresDataAcqSegment.ScanUpSweepRateNormal = m_scanUpRateNormalClampedRate;
                                }
                            }
                        // Inactive entries are still added to keep the indices aligned with
                        // LOSegments.
                        CurrentSegment.PreselectorSegments.Add(PresDataAcqSegment);
                        }
                    }
                return;
                }

            // Full-sweep plan: each active entry sweeps its acquisition range, with the start
            // moved below the acquisition start by BackupFreq for ordinary sweeps.
            while (segmentsEnum.MoveNext())
                {
                CurrentSegment = (SweepSegmentInfo)segmentsEnum.Current;
                System.Collections.IEnumerator loSegmentEnum = CurrentSegment.LOSegments.GetEnumerator();

                while (loSegmentEnum.MoveNext())
                    {
                    LODataAcqSegment DataAcqSegment = (LODataAcqSegment)loSegmentEnum.Current;

                    PreselectorSegment PresDataAcqSegment = new PreselectorSegment();
                    // DelayCompStepAdjustScan is not set in this plan; InitializeFullSweep
                    // computes it unless DisableStepScanAdjust is set.
                    PresDataAcqSegment.ScanUpSweepRateNormal = m_scanUpRateNormal;

                    // Same BandLock rule as the narrow-span plan.
                    if ((BandLock > 0)
                        || ((BandLock == -1) && (CurrentSegment.MixFreqBandRoute != MixFreqBandRouteSelectEnum.Band0)))
                        {
                        PresDataAcqSegment.PreselectorActive = true;
                        PresDataAcqSegment.StopFreq = DataAcqSegment.DataAcqStop.Freq;
                        PresDataAcqSegment.DataAcqStartFreq = DataAcqSegment.DataAcqStart.Freq;
                        PresDataAcqSegment.DataAcqStopFreq = DataAcqSegment.DataAcqStop.Freq;
                        PresDataAcqSegment.DataAcqSweepTime = DataAcqSegment.DataAcqSweepTime;
                        PresDataAcqSegment.Band = DataAcqSegment.RFBand;
                        PresDataAcqSegment.SteppedSegment = false;
                        // The step is the acquisition width over NBuckets - 1 intervals; 100 MHz
                        // over 1001 buckets gives 100 kHz.
                        PresDataAcqSegment.StepFreq = (PresDataAcqSegment.DataAcqStopFreq - PresDataAcqSegment.DataAcqStartFreq) / (CurrentSegment.NBuckets - 1);
                        // Only the first active entry of the sweep gets BackedUpToStart false and
                        // every later one gets true, which gates AdditionalStepAdjust in
                        // InitializeFullSweep.
                        PresDataAcqSegment.BackedUpToStart = BackedUpToStart;
                        BackedUpToStart = true;

                        if (DataAcqSegment.DataAcqStart.Freq == DataAcqSegment.DataAcqStop.Freq)
                            { // data acq hop (start == stop)
                            m_firstSegmentWithPreselectorInfo = false;
                            // A hop starts exactly at its single frequency, with no backup.
                            PresDataAcqSegment.StartFreq = DataAcqSegment.DataAcqStart.Freq;
                            }
                        else
                            { // normal or concatenated sweep
                            // Cleared on the first active entry; InitializeFullSweep sets it true
                            // again before relying on it.
                            if (m_firstSegmentWithPreselectorInfo)
                                {
                                m_firstSegmentWithPreselectorInfo = false;
                                }

                            PresDataAcqSegment.StartFreq = PresDataAcqSegment.DataAcqStartFreq;
                            // Backup applies only when neither TGState nor RFPreselStepMode is
                            // set; otherwise the entry starts exactly at the acquisition start.
                            if ((DataAcqSegment.TGState == false)
                                && (DataAcqSegment.RFPreselStepMode == false))
                                {
                                // A 10 GHz acquisition start with a 42 MHz backup gives a 9.958
                                // GHz start.
                                PresDataAcqSegment.StartFreq = PresDataAcqSegment.StartFreq - BackupFreq(PresDataAcqSegment);
                                }
                            }

                        // The start frequencies of the full segments can be as low as 5.1 GHz which is a 2.7 second segment.
                        // Anything with a full segment start frequency over 49 GHz can be clamped to the faster sweep rate.
                        // This is not a typical operation and was put in place to protect the slow sweeps.
                        //
                        // Full segments don't have to be protected through the clamping of the sweep rate because they are normally
                        // not encountered in a typical signal analyzer operation. The peropherial steps are just too quick to bump
                        // into the poor dehystersis removal algorithm.
                        //
                        // It is probably not necessary to implement this clamp for full segments in this implementation since we only
                        // write the global scanuptimerate value to the register of segments that are actually part of a dehystersis pair.
                        // Implemented for robustness.
                        if (PresDataAcqSegment.StartFreq > 4.9e10)
                            {
                            PresDataAcqSegment.ScanUpSweepRateNormal = m_scanUpRateNormalClampedRate;
                            }
                        }

                    // Added whether active or not, one per LO segment.
                    CurrentSegment.PreselectorSegments.Add(PresDataAcqSegment);
                    }
                }
            }

        /// <summary>
        /// Converts each active PreselectorSegment into register counts and delays, pairing it with
        /// the LO segment at the same index, and stores the active entries in sweep order in
        /// m_PreselectorSegments; inactive entries are left untouched and not collected.
        /// </summary>
        public override void InitializeFullSweep
            (
            SweepSegmentInfo[] segments
            )
            {
            // Reset so the first active entry of this sweep takes the dehysteresis branch.
            m_firstSegmentWithPreselectorInfo = true;

            System.Collections.ArrayList PresSegArrayList = new System.Collections.ArrayList();

            for (Int32 i = 0; i < segments.Length; i++)
                {
                SweepSegmentInfo CurrentSegment = (SweepSegmentInfo)segments[i];

                for (Int32 j = 0; j < CurrentSegment.PreselectorSegments.Count; j++)
                    {
                    PreselectorSegment CurrentPresSeg = (PreselectorSegment)CurrentSegment.PreselectorSegments[j];
                    // Pairing by index relies on PreviewFullSweep's per-LO plans keeping both
                    // lists aligned; the centre-tuned plan adds one entry, which pairs with
                    // LOSegments[0].
                    LODataAcqSegment CurrentDataAcqSeg = (LODataAcqSegment)CurrentSegment.LOSegments[j];

                    if (CurrentPresSeg.PreselectorActive)
                        {
                        // pick up the delayAfterINT_SWP register value, dehysteresis pulse must be written prior to running ComputeDelayAfterINT_SWPInSecs
                        if ((m_firstSegmentWithPreselectorInfo == true) 
                            || (CurrentPresSeg.SweepRate > m_sweepRateInHzPerSecDehysterisisThreshold) 
                            || (CurrentPresSeg.PreSweepTime * CurrentPresSeg.SweepRate > m_backupPresweepFrequencyInHzDehysterisisThreshold))
                            {
                            // The dehysteresis branch covers the first active entry, a sweep rate
                            // above the threshold, or a presweep excursion (PreSweepTime times
                            // SweepRate) above the backup threshold; it sets the pulse period and
                            // computes the delay without the presweep difference.
                            CurrentPresSeg.DelayAfterSweepBeforeDataAcq = ComputeDelayAfterINT_SWPInSecs(false, CurrentPresSeg, CurrentDataAcqSeg);
                            // The pulse width in milliseconds becomes seconds and then register
                            // counts, so 2 ms gives 0.002 s and 1250 counts.
                            CurrentPresSeg.DehysteresisPulsePeriod = m_dehysteresisPulseWidthInMilliSecs / 1000.0;
                            CurrentPresSeg.DehysteresisPulsePeriodRegister = ComputeDehysteresisPeriod4Register(CurrentPresSeg.DehysteresisPulsePeriod);

                            m_firstSegmentWithPreselectorInfo = false;
                            }
                        else
                            {
                            // Other entries keep whatever pulse period they already held and add
                            // the LO-minus-preselector presweep difference to their delay.
                            CurrentPresSeg.DelayAfterSweepBeforeDataAcq = ComputeDelayAfterINT_SWPInSecs(true, CurrentPresSeg, CurrentDataAcqSeg);
                            }

                        // StartFreq may already include the BackupFreq offset, so the start count
                        // can lie below the acquisition start.
                        CurrentPresSeg.StartFreqRegister = ComputeFreqCount4Register(CurrentPresSeg.StartFreq);
                        CurrentPresSeg.StopFreqRegister = ComputeFreqCount4Register(CurrentPresSeg.StopFreq);
                        CurrentPresSeg.DelayAfterINT_SWPRegister = ComputeDelayAfterINT_SWP4Register(CurrentPresSeg.DelayAfterSweepBeforeDataAcq);
                        // SweepRate is divided by giga before conversion, matching the
                        // MHz-per-millisecond input of ComputeSweepRate4Register.
                        CurrentPresSeg.SweepRateRegister = ComputeSweepRate4Register(CurrentPresSeg.SweepRate/(giga));
                        // Uses the sweep segment's band route and the LO segment's RF step mode;
                        // step mode gives 0.
                        CurrentPresSeg.ScanUpSettlingTimeRegister = ComputeScanUpSettlingTime(CurrentSegment.MixFreqBandRoute, CurrentDataAcqSeg.RFPreselStepMode);

                        if (! DisableStepScanAdjust)
                            {
                            int OrigBand = CurrentPresSeg.Band;
                            // The step adjust is based on the user start frequency, centre minus
                            // half span, so a 10 GHz centre with a 2 GHz span gives 9 GHz, which
                            // the subclass maps to a harmonic band.
                            double userStartFreqMinusHalfSpan = this.UserCenterFrequencyInHz - (this.UserSpanInHz/ 2);
                            int userStartfreqMinusHalfSpanBand = MapUserStartFreqToHarmonicBand(userStartFreqMinusHalfSpan);
                            double scanUpStepAdjust = CalculateDelayCompStepAdjustScan(userStartFreqMinusHalfSpan, userStartfreqMinusHalfSpanBand, OrigBand);

                            // A positive adjust is scaled by SweepRateFactor and rounded, so 3.4
                            // with a factor of 2 gives 6.8 and then 7; zero or negative results
                            // become 0, and with the base hooks the adjust is always 0.
                            if (scanUpStepAdjust > 0)
                                {
                                CurrentPresSeg.DelayCompStepAdjustScan = (int) (Math.Round(CurrentPresSeg.SweepRateFactor * scanUpStepAdjust));
                                }
                            else
                                {
                                CurrentPresSeg.DelayCompStepAdjustScan = 0;
                                }

                            // The extra adjust applies only to backed-up entries that lie in the
                            // same band as the user start frequency.
                            if (CurrentPresSeg.BackedUpToStart
                                && OrigBand == userStartfreqMinusHalfSpanBand)
                                {
                                CurrentPresSeg.AdditionalStepAdjust = (int) (Math.Round((this.RetrieveAdditionalStepAdjust(OrigBand)) * CurrentPresSeg.SweepRateFactor));
                                }
                            }

                        PresSegArrayList.Add(CurrentPresSeg);
                        }
                    }
                }
            // Only active entries, in sweep order, reach m_PreselectorSegments.
            m_PreselectorSegments = (PreselectorSegment [])
                (PresSegArrayList.ToArray(typeof(PreselectorSegment)));
            }

        /// <summary>
        /// Programs one sweep segment: active step-mode entries are loaded directly as parked
        /// steps, and every other entry first chooses whether BFC is used and then goes through
        /// ProgramPreselector. LOSegments must hold at least as many items as PreselectorSegments,
        /// indexed in parallel.
        /// </summary>
        public override void SetupSweep
            (
            SweepSegmentInfo segment
            )
            {
            // Subclass hook run once before any entry is programmed; empty here.
            AdjustPreselectorSlope();

            for (int i = 0; i < segment.PreselectorSegments.Count; i++)
                {
                LODataAcqSegment CurrentDataAcqSeg = (LODataAcqSegment) segment.LOSegments[i];
                int p;
                // This scans forward from i and keeps the last physical (data-acquisition) LO
                // segment. When none is found, the segment at index i stays in use.
                for (p = i; p < segment.LOSegments.Count; p++)
                    {
                    if (((LODataAcqSegment)segment.LOSegments[p]).SegmentType == SegmentType.DataAcq)
                        {
                        CurrentDataAcqSeg = (LODataAcqSegment)(segment.LOSegments[p]);
                        }
                    }

                PreselectorSegment CurrentPreselSeg = (PreselectorSegment) segment.PreselectorSegments[i];

                // TGState or RFPreselStepMode takes the direct path only for active entries;
                // inactive ones fall through to the BFC choice and ProgramPreselector.
                if ((CurrentDataAcqSeg.TGState == true) || (CurrentDataAcqSeg.RFPreselStepMode == true))
                    {
                    if (CurrentPreselSeg.PreselectorActive)
                        {
                        ScanUpSettleTimeReg = CurrentPreselSeg.ScanUpSettlingTimeRegister;
                        DehysteresisPulsePeriodReg = CurrentPreselSeg.DehysteresisPulsePeriodRegister;
                        // Raised after the scan-up and pulse registers, so the sweep-disable,
                        // rate, step and frequency writes all reach hardware even when their
                        // images already match.
                        m_sync = true;
                        SweepEnable = false;
                        SweepRateReg = CurrentPreselSeg.SweepRateRegister;
                        // The step in Hz is scaled by 2^32 / (6.75 * giga) and rounded to the
                        // nearest count.
                        StepFreqReg = (UInt32)Math.Round((CurrentPreselSeg.StepFreq * Math.Pow(2, 32)) / (6.75*giga));
                        FreqReg = ComputeFreqCount4Register(CurrentPreselSeg.StartFreq);

                        if (CurrentDataAcqSeg.RFPreselStepMode)
                            {
                            // Zeroes the running total before anchoring, so the first
                            // RFPreselFreqStep lands at the start plus one step.
                            ResetRFPreselFreqStep = 0.0;
                            RFPreselStartFreq = CurrentPreselSeg.StartFreq;
                            }
                        m_sync = false;
                        // Skips the BFC choice and ProgramPreselector for this entry.
                        continue;
                        }
                    }

                // BFC is requested only for a single-entry segment whose span fits BfcSpanLimit on
                // the preselected route and whose entry allows it; a dual-loop LO mode qualifies
                // directly, while a synthesizer without dual-loop capability qualifies in the
                // harmonics-switched-in mode with a nonzero span.
                if (Synthesizer.DualLoop(CurrentDataAcqSeg.LOMode)
                    && (segment.PreselectorSegments.Count == 1)
                    && (UserStopFrequency - UserStartFrequency <= BfcSpanLimit)
                    && (PreselectorRoute != PreselectorRouteSelectEnum.PreselBypass)
                    && CurrentPreselSeg.UseBfcIfDesired)
                    {
                    setupBfc(true);
                    }
                else if (!m_Synth.DualLoopCapable()
                    && (CurrentDataAcqSeg.LOMode == LOMode.Normal1stLOHarmonicsSwitchedIn)
                    && (segment.PreselectorSegments.Count == 1)
                    && (UserStopFrequency - UserStartFrequency > 0)
                    && (UserStopFrequency - UserStartFrequency <= BfcSpanLimit)
                    && (PreselectorRoute != PreselectorRouteSelectEnum.PreselBypass)
                    && CurrentPreselSeg.UseBfcIfDesired)
                    {
                    setupBfc(true);
                    }
                else
                    {
                    setupBfc(false);
                    }

                // The loop index is passed so ProgramPreselector pulses the reset strobe only for
                // the first entry.
                ProgramPreselector(CurrentPreselSeg, i);
                }
            }

        /// <summary>
        /// Moves the filter to the off frequency and stops sweeping; the park write also clears the
        /// fixed, start and stop images.
        /// </summary>
        public override void DisableStateMachine()
            {
            Band0ParkFreqReg = ComputeFreqCount4Register(m_ytfOffFrequency);
            SweepEnable = false;
            }

        /// <summary>
        /// Runs a self-contained sweep: builds one segment, lets the synthesizer split it, plans
        /// and initializes it, then programs and triggers each preselector entry in turn while
        /// blocking on SystemTimer.
        /// </summary>
        public override void SetupSweep
            (
            double startFrequency,
            double stopFrequency,
            double sweepTime,
            int nBuckets
            )
            {
            System.Collections.IEnumerator SegmentsEnum;

            SweepSegmentInfo[] FullSweep = new SweepSegmentInfo[1];

            if (m_Synth != null)
                {
                SweepSegmentInfo NewSweepSegment = new SweepSegmentInfo();

                NewSweepSegment.StartFreq = startFrequency;
                NewSweepSegment.StopFreq = stopFrequency;
                NewSweepSegment.SweepTime = sweepTime;

                System.Collections.ArrayList SweepArrayList = new System.Collections.ArrayList();
                SweepArrayList.Add(NewSweepSegment);

                // The synthesizer preview runs first because PreviewFullSweep and
                // InitializeFullSweep read the LO segments and modes it attaches.
                m_Synth.PreviewFullSweep(SweepArrayList);

                FullSweep = (SweepSegmentInfo[])
                       (SweepArrayList.ToArray(typeof(SweepSegmentInfo)));
                }

            PreviewFullSweep(FullSweep);

            InitializeFullSweep(FullSweep);

            // arm the Intermediate sweep
            SegmentsEnum = FullSweep.GetEnumerator();
            while (SegmentsEnum.MoveNext())
                {
                double sweepTimeInSecs = 0.0;
                double delayBeforeDataAcqInSecs = 0.0;
                double preSweepTimeInSecs = 0.0;
                bool firstDataAcq = true;

                SweepSegmentInfo CurrentSegment = (SweepSegmentInfo) SegmentsEnum.Current;
                for (int i = 0; i < CurrentSegment.PreselectorSegments.Count; i++)
                    {
                    // program YTF hardware to the selected frequency
                    PreselectorSegment PresSegment = (PreselectorSegment) CurrentSegment.PreselectorSegments[i];
                    ProgramPreselector(PresSegment, i);

                    if (firstDataAcq)
                        {
                        // The first segment waits for its presweep, truncated to whole ms.
                        // Later segments wait for the previous sweep length. Sweep lengths are
                        // doubled as margin.
                        sweepTimeInSecs = 2.0 * PresSegment.DataAcqSweepTime;
                        // Truncates to whole milliseconds: a PreSweepTime of 0.0127 s gives
                        // (int)12.7 = 12, so 0.012 s.
                        preSweepTimeInSecs = (int)(PresSegment.PreSweepTime * 1000.0) / 1000.0;
                        firstDataAcq = false;
                        }
                    else
                        {
                        // A DataAcqSweepTime of 0.05 s with a 0.01 s delay gives 0.12 s, and this
                        // entry first waits out the previous entry's doubled sweep time.
                        sweepTimeInSecs = 2.0 * (PresSegment.DataAcqSweepTime + PresSegment.DelayAfterSweepBeforeDataAcq);
                        preSweepTimeInSecs = delayBeforeDataAcqInSecs;
                        }

                    // Each entry waits its pre-time before the trigger is armed for the doubled
                    // sweep length.
                    SystemTimer.Tarry(preSweepTimeInSecs);
                    TriggerIntSweep(sweepTimeInSecs, null);

                    // The next entry's pre-wait is this entry's doubled sweep time.
                    delayBeforeDataAcqInSecs = sweepTimeInSecs;

                    // Can't proceed with anything until the sweep is finished, because data must be preloaded before
                    // subsequent sweep
                    SystemTimer.Tarry(sweepTimeInSecs);
                    }
                }
            }

        /// <summary>
        /// Tunes to one frequency by planning a zero-span segment the same way as a sweep, then
        /// programming it through SetupSweep(segment) without triggering a sweep.
        /// </summary>
        public override void Tune
            (
            double centerFrequency
            )
            {
            System.Collections.IEnumerator SegmentsEnum;
            SweepSegmentInfo[] FullSweep = new SweepSegmentInfo[1];

            if (m_Synth != null)
                {
                SweepSegmentInfo NewSweepSegment = new SweepSegmentInfo();

                NewSweepSegment.StartFreq = centerFrequency;
                NewSweepSegment.StopFreq = centerFrequency;

                System.Collections.ArrayList SweepArrayList = new System.Collections.ArrayList();
                SweepArrayList.Add(NewSweepSegment);

                m_Synth.PreviewFullSweep(SweepArrayList);

                FullSweep = (SweepSegmentInfo[])
                       (SweepArrayList.ToArray(typeof(SweepSegmentInfo)));
                }

            PreviewFullSweep(FullSweep);

            InitializeFullSweep(FullSweep);

            // program the Intermediate sweep
            SegmentsEnum = FullSweep.GetEnumerator();
            while (SegmentsEnum.MoveNext())
                {
                SweepSegmentInfo CurrentSegment = (SweepSegmentInfo) SegmentsEnum.Current;
                // Each planned segment goes through the normal programming path, including the
                // step-mode shortcut and the BFC choice.
                SetupSweep(CurrentSegment);
                }
            }

        /// <summary>
        /// Returns how far below the acquisition start, in Hz, a swept entry begins, from a
        /// polynomial in sweep rate and start frequency whose coefficients come from the
        /// YTFPresweepFreqCoeffs calibration file.
        /// </summary>
        public double BackupFreq
            (
            PreselectorSegment preselectorSegment
            )
            {
            // get the local copies of coefficient
            double a = m_PreSweepFreqCoeff[0];
            double b = m_PreSweepFreqCoeff[1];
            double c = m_PreSweepFreqCoeff[2];
            double d = m_PreSweepFreqCoeff[3];

            // Both inputs are divided by 1e9, so 2e11 Hz/s becomes 200 and 10e9 Hz becomes 10.
            double rate = preselectorSegment.SweepRate / 1.0e9;
            double freq = preselectorSegment.DataAcqStartFreq/1.0e9;

            double preSweepFreq;
            // Rates below 100 get no backup; 5e10 Hz/s gives 50 and a result of 0.
            if (rate < 100.0)
                {
                preSweepFreq = 0.0;
                }
            else
                {
                // With a = 0.01, b = 1, c = 0.05, d = 2, freq 10 and rate 200 this is 20 + 10 + 10
                // + 2 = 42, returned as 42e6 Hz; a negative result is clamped to 0.
                preSweepFreq = a * freq * rate + b * freq + c * rate + d;
                if (preSweepFreq < 0.0)
                    {
                    preSweepFreq = 0.0;
                    }
                }
            return preSweepFreq * 1.0e6;
            }

        /// <summary>
        /// Subclass hook called at the start of SetupSweep(segment); empty here.
        /// </summary>
        virtual public void AdjustPreselectorSlope()
            {
            }

        /// <summary>
        /// Settling-curve helpers for subclasses; the base versions return null or 0.0.
        /// </summary>
        virtual public double[] GenerateSettlingCurve_Hz
                (
                double ampl_MHz,
                double tau,
                double[] timeArray_s
                )
            {
            return null;
            }

        virtual public double[] GenerateSettlingCurve_Hz
                (
                double ampl_MHz,
                double tau
                )
            {
            return null;
            }

        virtual public double ComputeSettlingCurve
                (
                double ampl_MHz,
                double tau,
                double offset_MHz,
                double time_ms
                )
            {
            return 0.0;
            }

        /// <summary>
        /// Returns -1.0 when every active entry has equal start and stop, and the fixed ceiling as
        /// soon as one active swept entry is found; break leaves only the inner loop, but the
        /// result cannot change afterwards.
        /// </summary>
        override public double MaximumSweepRate(SweepSegmentInfo[] segments)
            {
            double maxSweepRate = -1.0; // increasing
            System.Collections.IEnumerator SegmentsEnum;

            SegmentsEnum = segments.GetEnumerator();
            while (SegmentsEnum.MoveNext())
                {
                SweepSegmentInfo CurrentSegment = (SweepSegmentInfo)SegmentsEnum.Current;

                for (int i = 0; i < CurrentSegment.PreselectorSegments.Count; i++)
                    {
                    PreselectorSegment PresSegment = (PreselectorSegment)CurrentSegment.PreselectorSegments[i];

                    if (PresSegment.PreselectorActive)
                        {
                        if (PresSegment.StartFreq != PresSegment.StopFreq)
                            {
                            maxSweepRate = 1.0299683e+12;
                            break;
                            }
                        }
                    }
                }
            return maxSweepRate;
            }

        /// <summary>
        /// Quadratic model in GHz giving MHz: coefficients 20, 2 and 0.1 at 10 GHz give 20 + 20 +
        /// 10 = 50 MHz, returned as 5e7 Hz.
        /// </summary>
        public double ExpectedBandwidthInHz(double centerFrequencyInHz)
            {
            double freq = centerFrequencyInHz / 1e9;
            double bandwidth = (m_zeroOrderCoeff + m_firstOrderCoeff * freq + m_secondOrderCoeff * freq * freq) * 1.0e6;
            return bandwidth;
            }

        #region IFrontEndDelay Members
        /// <summary>
        /// A time required to settle after the given sweep amount. This includes both ESC and INT_SWP, units seconds.
        /// </summary>
        /// <param name="tgStartFreq"></param>
        /// <param name="tgStopFreq"></param>
        /// <returns></returns>
        public override double GetScanUpTimeForESCInSecs(
            double tgStartFreq, 
            double tgStopFreq)
            {
            // Zero span needs no scan-up time. With the constructor defaults, both ends at or
            // below 8.4e9 Hz give 4.0 ms (0.004 s); otherwise 10.0 ms plus 0.2 ms gives 0.0102 s.
            double delayTimeInMilliseconds = 0.0;
            if (tgStartFreq != tgStopFreq)
                {
                if ((tgStartFreq <= 8.4e9)
                    && (tgStopFreq <= 8.4e9))
                    {
                    delayTimeInMilliseconds = m_defaultScanUpTimeInMilliSecs;
                    }
                else
                    {
                    delayTimeInMilliseconds = m_highBandScanUpTimeInMilliSecs + 0.2;
                    }
                }
            return (delayTimeInMilliseconds / 1000.0);
            }
        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// BFC setup hook; SetupSweep(segment) calls it with the outcome of its BFC test for each
        /// entry not taken by the step-mode path. Empty here.
        /// </summary>
        virtual protected void setupBfc
            (
            bool bfcRequested
            )
            { ; }

        /// <summary>
        /// Base returns 0, so InitializeFullSweep sets DelayCompStepAdjustScan to 0 unless a
        /// subclass overrides this.
        /// </summary>
        virtual protected double CalculateDelayCompStepAdjustScan
            (
            double userStartFreq,
            int userStartBand,
            int band
            )
            {
            return 0.0;
            }

        /// <summary>
        /// Base returns 0, which gives AdditionalStepAdjust 0.
        /// </summary>
        virtual protected int RetrieveAdditionalStepAdjust
            (
            int band
            )
            {
            return 0;
            }
        
        /// <summary>
        /// Base maps every frequency to band 0, so the band match in InitializeFullSweep holds only
        /// for entries whose Band is 0.
        /// </summary>
        virtual protected int MapUserStartFreqToHarmonicBand
            (
            double startFreq
            ) // Different harmonic bands have different start frequencies (band 0 is 0 Hz)
            {
            return 0;
            }
        
        /// <summary>
        /// Writes one tuning-offset table entry; when either latch is missing or unbound nothing is
        /// written and the shadow copy is not updated.
        /// </summary>
        protected void SetArrTuningOffsetLookupTableData
            (
            uint index,
            int value
            )
            {
            if ((null != YtfTableOffsetAddressLatch)
                && (YtfTableOffsetAddressLatch.Bound)
                && (null != YtfTableOffsetWriteDataLatch)
                && (YtfTableOffsetWriteDataLatch.Bound))
                {
                YtfTableOffsetAddressLatch.Set(index);
                YtfTableOffsetWriteDataLatch.Set(value);
                m_ArrTuningOffsetLookupTableData[(int)index] = value;
                }
            }

        /// <summary>
        /// Writes one planned entry to hardware. Active entries are either parked at their midpoint
        /// with sweeping off (small span, parked mode or stepped entry) or swept between their
        /// start and stop counts; inactive entries move to the off frequency unless the preselector
        /// is parked.
        /// </summary>
        virtual protected void ProgramPreselector
            (
            PreselectorSegment preselectorSegment,
            int preselectorSegmentCount
            )
            {
            // set StepFreqReg to zero to guarantee StepFreqReg is re-written each sweep
            StepFreqReg = 0;

            if (preselectorSegment.PreselectorActive)
                {
                ScanUpSettleTimeReg = preselectorSegment.ScanUpSettlingTimeRegister;
                DehysteresisPulsePeriodReg = preselectorSegment.DehysteresisPulsePeriodRegister;

                if ((UserSpanInHz <= m_dehysteresisPulseMinSpanInHz) || (ParkPreselector)
                    || (preselectorSegment.SteppedSegment))
                    {
                    SweepEnable = false;

                    // adjust the Freq to the center of the given segment
                    double freq = preselectorSegment.StartFreq + (preselectorSegment.StopFreq - preselectorSegment.StartFreq) * 0.5;
                    uint freqReg = ComputeFreqCount4Register(freq);

                    // Sweeping is switched off before the rate and the midpoint frequency are
                    // loaded.
                    SweepRateReg = preselectorSegment.SweepRateRegister;
                    FreqReg = freqReg;

                    // Re-anchors RF step mode at the parked frequency, so later RFPreselFreqStep
                    // calls add the running total to this point.
                    RFPreselStartFreq = freq;
                    }
                else
                    {
                    // Sweeping is switched on before start, stop, rate and delay are loaded.
                    SweepEnable = true;

                    StartFreqReg = preselectorSegment.StartFreqRegister;
                    StopFreqReg = preselectorSegment.StopFreqRegister;
                    SweepRateReg = preselectorSegment.SweepRateRegister;
                    DelayReg = preselectorSegment.DelayAfterINT_SWPRegister;

                    // The reset strobe is pulsed only for the first entry of the segment, and only
                    // when the current or the previous span reaches the dehysteresis minimum span.
                    if ((preselectorSegmentCount == 0) && ((UserSpanInHz >= m_dehysteresisPulseMinSpanInHz) || (m_previousSweepSpanInHz >= m_dehysteresisPulseMinSpanInHz)))
                        {
                        YtfResetSweepStrobeLatch.Set((int)Agilent.SAPhysics.DefsOld.YtfResetStrobe.Reset);
                        }
                    }
                }
            else if (! ParkPreselector)
                {
                // Inactive entry with the preselector not parked: park at the off frequency, which
                // also clears the fixed, start and stop images.
                Band0ParkFreqReg = ComputeFreqCount4Register(m_ytfOffFrequency);
                SweepEnable = false;
                }

            // Recorded on every call, so for later entries in the same segment it equals the
            // current span.
            m_previousSweepSpanInHz = UserSpanInHz;
            }

        /// <summary>
        /// Obtain the pre-crossing scan up settling time.
        /// </summary>
        /// <returns>Value expected by the field-programmable gate array</returns>
        virtual protected UInt32 ComputeScanUpSettlingTime(MixFreqBandRouteSelectEnum mixFreqBandRoute, bool stepMode)
            {
            // Step mode yields 0. Otherwise the chosen milliseconds are divided by 0.0016 and
            // truncated, so 4.0 ms gives 2500 counts and 10.0 ms gives 6250.
            UInt32 validSettlingTimeUnits = 0;

            double settleTimeInMilliSecs = 0.0;
            if (!stepMode)
                {
                if (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand6 ||
                    mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand5 ||
                    mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand4 ||
                    mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand3 ||
                    mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand2)
                    {
                    settleTimeInMilliSecs = m_highBandScanUpTimeInMilliSecs;
                    }
                else
                    {
                    settleTimeInMilliSecs = m_defaultScanUpTimeInMilliSecs;
                    }
                }

            validSettlingTimeUnits = (UInt32)(settleTimeInMilliSecs / 0.0016);
            return validSettlingTimeUnits;
            }

        /// <summary>
        /// Input in MHz per millisecond, divided by 2.3981e-07 and rounded, so an input of 1.0
        /// gives about 4.17 million counts.
        /// </summary>
        private UInt32 ComputeSweepRate4Register
            (
            double sweepRateInMHzPerMilliSecs
            )
            {
            UInt32 fpgaSweepRateValue = (UInt32)(Math.Round(sweepRateInMHzPerMilliSecs / 2.3981e-07));
            return (fpgaSweepRateValue);
            }
        /// <summary>
        /// Seconds to counts of 1e-7 s, rounded: 0.008 s gives 80,000, and the 1.68 s ceiling from
        /// ComputeDelayAfterINT_SWPInSecs gives 16,800,000.
        /// </summary>
        private UInt32 ComputeDelayAfterINT_SWP4Register
            (
            double delayInSecs
            )
            {
            UInt32 fpgaDelayValue = (UInt32)(Math.Round(delayInSecs / 1e-7));
            return fpgaDelayValue;
            }
        /// <summary>
        /// Seconds to counts of 1.6e-6 s, rounded: 0.002 s gives 1250.
        /// </summary>
        private UInt32 ComputeDehysteresisPeriod4Register
            (
            double dehysterisisPeriodInSecs
            )
            {
            UInt32 fpgaDehysteresisValue = (UInt32)(Math.Round(dehysterisisPeriodInSecs / 1.6e-6));
            return fpgaDehysteresisValue;
            }

        /// <summary>
        /// Given a start frequency for the YTF, determine the amount of time to add to the dehysteresis pulse
        /// width time, to account for the settling properties of the YTF/RF path. Uses cal file data to do this.
        /// </summary>
        /// <param name="segmentStartFreqInHz">Start frequency of the local segment</param>
        /// <returns></returns>
        private double ComputeFirstSweepTimeDelay(double segmentStartFreqInHz)
            {
            // Adds the settling-table entry for the start frequency to the pulse width and returns
            // seconds. The index is floor(start / 2.7e10 * 64), so 13.5e9 Hz gives 32 and anything
            // at or above 2.7e10 Hz is clamped to 63; that entry must already have been loaded by
            // the calibration callback.
            double LocalFirstSweepTimeDelay = m_dehysteresisPulseWidthInMilliSecs;

            UInt32 Index = (UInt32)(Math.Floor((segmentStartFreqInHz / 2.7e10) * m_postDehysteresisSettlingTimeDataSize));
            if (Index >= m_postDehysteresisSettlingTimeDataSize)
                {
                Index = m_postDehysteresisSettlingTimeDataSize - 1;
                }
            LocalFirstSweepTimeDelay += m_ArrPostDehysteresisSettlingTimeDataInMilliSecs[(int)Index];

            return LocalFirstSweepTimeDelay / 1000.0;
            }

        /// <summary>
        /// Compute the delay after INT_SWP before data acquisition can start.
        /// </summary>
        /// <param name="addPresweep">true if the presweep time is to be added to delay</param>
        /// <returns></returns>
        private double ComputeDelayAfterINT_SWPInSecs(bool addPresweep, PreselectorSegment preselectorSegment, LODataAcqSegment loSegment)
            {
            // Delay from the sweep trigger to acquisition: the gate's discarded-bucket delay, plus
            // the LO presweep time minus the preselector presweep time when addPresweep is set,
            // clamped to 0..1.68 s; 0.010 - 0.004 + 0.002 gives 0.008 s.
            double delay = 0.0;

            if (addPresweep)
                {
                delay += (loSegment.PreSweepTime - preselectorSegment.PreSweepTime);
                }
            delay += preselectorSegment.GateDiscardedBucketsDelay;

            if (delay < 0)
                {
                delay = 0;
                }
            if (delay > 1.68)
                {
                delay = 1.68;
                }

            return delay;
            }



        /// <summary>
        /// Writes one post-dehysteresis settling entry in milliseconds; nothing happens while
        /// either latch is missing or unbound.
        /// </summary>
        private void SetArrPostDehysteresisSettlingTimeData
            (
            uint index,
            double value
            ) // Value in milliseconds
            {
            // Writes when the index is new, the value differs from the shadow copy, or m_sync
            // forces it; otherwise the hardware already holds this entry.
            if ((m_ArrPostDehysteresisSettlingTimeDataInMilliSecs.ContainsKey((int)index) == false) || (value != m_ArrPostDehysteresisSettlingTimeDataInMilliSecs[(int)index] || (m_sync == true)))
                {
                if ((null != YtfPostDehysteresisSettlingAddressLatch)
                    && (YtfPostDehysteresisSettlingAddressLatch.Bound)
                    && (null != YtfPostDehysteresisSettlingWriteDataLatch)
                    && (YtfPostDehysteresisSettlingWriteDataLatch.Bound))
                    {
                    // Clamped to 0..104.86 ms before conversion; the clamped milliseconds, not the
                    // count, go into the shadow copy.
                    if (value < 0.0)
                        {
                        value = 0.0;
                        }
                    if (value > 104.86)
                        {
                        value = 104.86;
                        }

                    // Truncated to counts of 0.0016 ms, so 1.6 ms gives 1000.
                    int Value = (int)(value / 0.0016);

                    YtfPostDehysteresisSettlingAddressLatch.Set(index);
                    YtfPostDehysteresisSettlingWriteDataLatch.Set(Value);

                    m_ArrPostDehysteresisSettlingTimeDataInMilliSecs[(int)index] = value;
                    }
                }
            }

        /// <summary>
        /// Converts a tuning error in MHz to a signed register count using the current
        /// m_TuningSlope and writes it to the temperature-compensation table at index, under the
        /// same new-or-changed-or-m_sync rule as the settling table.
        /// </summary>
        private void SetArrTuningTemperatureErrorsData
            (
            uint index,
            double value
            ) // Value in megahertz
            {
            if ((m_ArrTuningTemperatureErrorsDataInMHz.ContainsKey((int) index) == false) || (value != m_ArrTuningTemperatureErrorsDataInMHz[(int)index] || (m_sync == true)))
                {
                if ((null != YtfTemperatureCompensationAddressLatch)
                    && (YtfTemperatureCompensationAddressLatch.Bound)
                    && (null != YtfTemperatureCompensationWriteDataLatch)
                    && (YtfTemperatureCompensationWriteDataLatch.Bound))
                    {

                    // 2 MHz with a slope of 1,000,000 gives round(2,000,000 * 9.6154e-06) =
                    // round(19.23) = 19, while a slope of 5000 gives round(0.096) = 0.
                    int Value = (int)(Math.Round((value * m_TuningSlope) * 9.6154e-06));
                    // Clamped to the signed 8-bit range -128..127; the unclamped MHz value is kept
                    // in the shadow copy.
                    if (Value < -128)
                        {
                        Value = -128;
                        }
                    if (Value > 127)
                        {
                        Value = 127;
                        }

                    YtfTemperatureCompensationAddressLatch.Set(index);
                    YtfTemperatureCompensationWriteDataLatch.Set(Value);
                    m_ArrTuningTemperatureErrorsDataInMHz[(int)index] = value;
                    }
                }
            }
        /// <summary>
        /// Arms a software-triggered sweep of the given length on the trigger object; does nothing
        /// when Bind found no trigger.
        /// </summary>
        private void TriggerIntSweep
            (
            double sweepLengthInSecs,
            AbortHandler abortHandler
            )
            {
            if (null != m_ToronadoTrigger)
                {
                ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();

                SacqTriggerConfig triggerConfig = new SacqTriggerConfig();
                triggerConfig.TriggerType = TriggerSource.Software;

                // Seconds times the sample clock rate, truncated to a whole tick count.
                timingConfig.SweepLength = (UInt64)(sweepLengthInSecs * ToronadoDigitalIf.SampleClockRate);
                m_ToronadoTrigger.SetupTiming(timingConfig);
                m_ToronadoTrigger.SetupTrigger(triggerConfig, abortHandler);
                m_ToronadoTrigger.ArmTrigger(triggerConfig, abortHandler);
                }
            }

        #endregion

        #region Event Handling

        //Post Dehysteresis Settling Time Calfile change receive event call back function
        private void YtfPostDehysteresisSettlingTimeRowChanged(object sender, CalFileChangedEventArgs e)
            {            
            // Row 0 holds the file format id, so row n maps to table index n - 1; row 1 writes
            // index 0.
            int index = (int)e.Index;
            if (index == 0)
                {
                return; // Disregard the FileFormatId item - index locations are established as 1-relative.
                }
            double value = e.Value;

            index = index - 1; // Convert file index to the data arrays' base 0. Ignore the first row that is the file id.
            SetArrPostDehysteresisSettlingTimeData((uint)index, value);
            }

        //Tuning Temperature Errors Calfile change receive event call back function
        private void YtfTuningTemperatureErrorsRowChanged(object sender, CalFileChangedEventArgs e)
            {            
            // Same row mapping as the post-dehysteresis callback, with every row at or below 0
            // ignored.
            int index = (int)e.Index;
            if (index <= 0)
                {
                return; // Disregard the FileFormatId item - index locations are established as 1-relative.
                }
            double value = e.Value;

            index = index - 1; // Convert file index to the data arrays' base 0. Ignore the first row that is the file id.
            SetArrTuningTemperatureErrorsData((uint)index, value);
            }

        private void YTFPresweepFreqCoeffsRowChanged(object sender, CalFileChangedEventArgs e)
            {
            // Rows 1 to 4 fill coefficients a to d for BackupFreq; row 0 and negative rows are
            // ignored, and a row above 4 throws.
            int index = (int)e.Index;
            if (0 < index && index <= 4)
                {
                m_PreSweepFreqCoeff[index - 1] = e.Value;
                }
            else if (index > 4)
                {
                throw new System.Exception("Invalid index in Presweep freq coefficients table");
                }
            }

        private void YtfDelayCompDefaultsRowChanged(object sender, CalFileChangedEventArgs e)
            {
            int index = (int)e.Index;
            // Only rows 30 and 31 are used; all other rows are ignored.
            if (index > 29)
                {
                double value = e.Value;
                switch(index)
                    {
                    case 30: // ytfDelayCompSlopeCorrThreshInC
                        {
                        m_ytfThresholdTempForDelayCompTempCorrInDegC = value;
                        break;
                        }

                    case 31: // ytfDelayCompSlopeCorrRatio
                        {
                        m_ytfDelayCompTempCorrRatio = value;
                        break;
                        }

                    default:
                        {
                        // do nothing for the others.
                        break;
                        }
                    }
                }
            }

        /// <summary>
        /// Recomputes the delay-compensation slope whenever the SystemTemperature calibration data
        /// changes, using the live thermometer reading rather than the changed row.
        /// </summary>
        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
            {
            if (null != m_YtfTherm)
                {
                double currentTemp = m_YtfTherm.TemperatureReading;
                uint ytfDelayCompSlopeAdjusted = m_ytfDelayCompSlopeCalFileValue;
                // At or above the threshold the slope drops by the rounded excess: base 500,
                // threshold 40, ratio 0.7 and 50 degrees give 500 - round(7.0) = 493; below the
                // threshold the base is written unchanged.
                if (currentTemp >= m_ytfThresholdTempForDelayCompTempCorrInDegC)
                    {
                    ytfDelayCompSlopeAdjusted = ytfDelayCompSlopeAdjusted - (UInt32)Math.Round(this.m_ytfDelayCompTempCorrRatio *
                        (currentTemp - m_ytfThresholdTempForDelayCompTempCorrInDegC));
                    }

                // Goes through DelayCompSlopeReg, so an unchanged result is not rewritten unless
                // m_sync is set.
                this.DelayCompSlopeReg = ytfDelayCompSlopeAdjusted;
                }
            }

        /// <summary>
        /// For a given start frequency, determine the amount of delay being added to the sweep triggers to the 
        /// downconverter path. This value can then be used to sum with the YTF sweep time to
        /// finally arrive at the total system delay. 
        /// </summary>
        void YTFDelayParametersRowChanged(object sender, CalFileChangedEventArgs e)
            {
            // Row 1 sets the intercept and row 2 the slope that SystemDelay uses; other rows are
            // ignored.
            int index = (int)e.Index;
            if (index <= 0)
                {
                return; // Disregard the FileFormatId item - index locations are established as 1-relative.
                }
            double value = e.Value;

            switch (index)
                {
                case 1: // M_YTFDcIntercept
                    {
                    m_ytfDelayDcIntercept = value;
                    break;
                    }
                case 2: // M_YTFDelaySlope
                    {
                    m_ytfDelaySlope = value;
                    break;
                    }
                default:
                    {
                    break;
                    }
                }
            }

        #endregion

        #endregion YTF Specific Members
        }
    }
