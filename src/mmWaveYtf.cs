/*
 * Drives the mmWave Ytf preselector through hardware latches. It turns frequencies, times and
 * sweep rates into register counts and writes each one only to a latch that is non-null and bound,
 * with a cached field holding the value last written. Bind looks up the thermometer and the bypass
 * switch, hooks handlers onto calibration files whose row-change events feed fields and latches,
 * builds the coefficient-index-to-latch map, and binds the latches unless the instance name marks
 * it as a prediction copy. Init must follow Bind: it loads the factory and aligned
 * delay-compensation tables and writes whichever set the aligned flag selects. For each sweep
 * segment ProgramPreselector writes the band select, scan-up rate, step-scan adjust and five ramp
 * coefficients, using step factors, band starts and ramp factors gathered by the handlers, then
 * hands the segment to the base class; a current-coefficient table mirrors the hardware so that an
 * unchanged coefficient is never rewritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalSourceDriver;
using Agilent.CommonBaseband.HWControl;
using System.Text;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.HardwareManagerWrapper;

namespace HADS
{
    /// <summary>
    /// mmWave ytf is 6.7 to 54Ghz. Uses mmWave bias board.
    /// </summary>
    public class mmWaveYtf : Ytf
    {
        // Specific Hardware Latches.
        public string DelayCoefficientTable;
        /// <summary>
        /// Written only through setBfcEnable, with 1 or 0. Like every latch declared here, it is
        /// bound in Bind unless the instance is a prediction copy. The property setters skip the
        /// write while a latch is null or unbound, and their cached field then keeps its old value.
        /// </summary>
        public ManagedLatch YtfBfcEnableLatch;
        
        // BFC Settling times
        public ManagedLatch YtfBfcSettlingAccuracyModeLatch;
        /// <summary>
        /// The three settling latches hold time in counts of 2.56e-5 s. The BfcSettling*Mode
        /// properties convert milliseconds to and from these counts.
        /// </summary>
        public ManagedLatch YtfBfcSettlingNormalModeLatch;
        public ManagedLatch YtfBfcSettlingAlignmentModeLatch;
        
        // Dehysteresis pulse control
        public ManagedLatch YtfDehysteresisPulseShapeLatch;
        /// <summary>
        /// This latch and the backup-frequency latches below take counts of 54e9 / 2^19 Hz, about
        /// 103 kHz per count. The dwell latch counts in 1.6e-6 s and the sweep-rate latches in
        /// 2.3981e-7 MHz per ms.
        /// </summary>
        public ManagedLatch YtfDehysteresisMaxFreqLatch;
        public ManagedLatch YtfMaxFreqDwellTimeLatch;
        public ManagedLatch YtfDehysteresisScanUpSweepRateLatch;
        public ManagedLatch YtfDehysteresisScanDownSweepRateLatch;
        
        // Scan Rates
        public ManagedLatch YtfScanDownSweepRateNormalLatch;
        /// <summary>
        /// The scan-down latches get their values through ComputeScanRate4Register, the same path
        /// as the scan-up latches set in this class.
        /// </summary>
        public ManagedLatch YtfScanDownSweepRateAccuracyLatch;
        public ManagedLatch YtfScanDownSweepRateAlignmentLatch;
        
        // Harmonic Band select
        public ManagedLatch YtfDelayCompBandSelectLatch;
        
        // Delay Comp ramps and timing
        public ManagedLatch YtfDelayCompBand1StepLatch;
        /// <summary>
        /// Coefficient indices 6 to 9 map to band 1's Step, Slope, Ramp and RampTime latches. Band
        /// 1 has only this one set, so FindDelayCompLatchIndex ignores the backed-up flag for it.
        /// </summary>
        public ManagedLatch YtfDelayCompBand1SlopeLatch;
        public ManagedLatch YtfDelayCompBand1RampLatch;
        public ManagedLatch YtfDelayCompBand1RampTimeLatch;
        
        /// <summary>
        /// Bands 2 to 6 of this set use indices 10 to 29, four per band. This set is chosen when a
        /// segment was backed up to its start.
        /// </summary>
        public ManagedLatch YtfDelayCompBand2StepLatch;
        public ManagedLatch YtfDelayCompBand2SlopeLatch;
        public ManagedLatch YtfDelayCompBand2RampLatch;
        public ManagedLatch YtfDelayCompBand2RampTimeLatch;
        
        public ManagedLatch YtfDelayCompBand3StepLatch;
        public ManagedLatch YtfDelayCompBand3SlopeLatch;
        public ManagedLatch YtfDelayCompBand3RampLatch;
        public ManagedLatch YtfDelayCompBand3RampTimeLatch;

        public ManagedLatch YtfDelayCompBand4StepLatch;
        public ManagedLatch YtfDelayCompBand4SlopeLatch;
        public ManagedLatch YtfDelayCompBand4RampLatch;
        public ManagedLatch YtfDelayCompBand4RampTimeLatch;

        public ManagedLatch YtfDelayCompBand5StepLatch;
        public ManagedLatch YtfDelayCompBand5SlopeLatch;
        public ManagedLatch YtfDelayCompBand5RampLatch;
        public ManagedLatch YtfDelayCompBand5RampTimeLatch;

        public ManagedLatch YtfDelayCompBand6StepLatch;
        public ManagedLatch YtfDelayCompBand6SlopeLatch;
        public ManagedLatch YtfDelayCompBand6RampLatch;
        public ManagedLatch YtfDelayCompBand6RampTimeLatch;

        /// <summary>
        /// The Scan set covers bands 2 to 6 at indices 30 to 49. It is chosen when a segment was
        /// not backed up to its start, which is the extra +20 in FindDelayCompLatchIndex.
        /// </summary>
        public ManagedLatch YtfDelayCompBand2StepScanLatch;
        public ManagedLatch YtfDelayCompBand2SlopeScanLatch;
        public ManagedLatch YtfDelayCompBand2RampScanLatch;
        public ManagedLatch YtfDelayCompBand2RampTimeScanLatch;
        
        public ManagedLatch YtfDelayCompBand3StepScanLatch;
        public ManagedLatch YtfDelayCompBand3SlopeScanLatch;
        public ManagedLatch YtfDelayCompBand3RampScanLatch;
        public ManagedLatch YtfDelayCompBand3RampTimeScanLatch;
        
        public ManagedLatch YtfDelayCompBand4StepScanLatch;
        public ManagedLatch YtfDelayCompBand4SlopeScanLatch;
        public ManagedLatch YtfDelayCompBand4RampScanLatch;
        public ManagedLatch YtfDelayCompBand4RampTimeScanLatch;

        public ManagedLatch YtfDelayCompBand5StepScanLatch;
        public ManagedLatch YtfDelayCompBand5SlopeScanLatch;
        public ManagedLatch YtfDelayCompBand5RampScanLatch;
        public ManagedLatch YtfDelayCompBand5RampTimeScanLatch;

        public ManagedLatch YtfDelayCompBand6StepScanLatch;
        public ManagedLatch YtfDelayCompBand6SlopeScanLatch;
        public ManagedLatch YtfDelayCompBand6RampScanLatch;
        public ManagedLatch YtfDelayCompBand6RampTimeScanLatch;

        /// <summary>
        /// Init writes 0 here. ProgramPreselector then writes, for each segment, the step-scan
        /// adjust plus the additional step adjust.
        /// </summary>
        public ManagedLatch YtfDelayCompStepScanAdjust;
        
        // Backup pulse control
        public ManagedLatch YtfMiniDehysteresisBackupFrequency;
        /// <summary>
        /// Together with the latch above and the next one, this is written from rows 12 to 14 of
        /// the dehysteresis pulse-width cal file, which gives these values in GHz.
        /// </summary>
        public ManagedLatch YtfDehysteresisBackupFreqThreshold;
        public ManagedLatch YtfDehysteresisBackupMaxFrequency;
        /// <summary>
        /// Init writes fixed counts into this latch and the next one; nothing else in this class
        /// changes them.
        /// </summary>
        public ManagedLatch YtfScanUpSettlingTimeAccuracy;
        public ManagedLatch YtfScanUpSettlingTimeAlignment;
        
        /// <summary>
        /// Looked up in Bind. When it is absent, the route is pinned to Presel and
        /// PreselectorBypassPresent reports false.
        /// </summary>
        protected mmWavePreselectorBypassSwitch m_YtfBypassSwitch = null;

        /// <summary>
        /// Declaration order gives each type its offset 0 to 3 inside a band's group of four
        /// coefficient indices.
        /// </summary>
        public enum DelayCoefficientType { Step, Slope, Ramp, RampTime };

        /// <summary>
        /// key = index of coefficient value (which define a specific timebase segment of a specific path)
        /// value = latch object
        /// </summary>
        protected Dictionary<int, ManagedLatch> m_DelayCoeffIndexLatchMapping;

        /// <summary>
        /// key = index of factory delay coefficient value (which define a specific timebase segment of a specific path)
        /// value = delay coefficient value
        /// </summary>
        protected Dictionary<int, int> m_OriginalDelayCoefficients;

        /// <summary>
        /// key = index of aligned delay coefficient value (which define a specific timebase segment of a specific path)
        /// value = delay coefficient value
        /// </summary>
        protected Dictionary<int, int> m_AlignedDelayCoefficients;

        /// <summary>
        /// key = index of current delay coefficient value (which define a specific timebase segment of a specific path)
        /// value = delay coefficient value
        /// </summary>
        protected Dictionary<int, int> m_CurrentDelayCoefficients;

        /// <summary>
        /// To indicate if delay coefficients shall be taken from aligned one
        /// </summary>
        protected bool m_UseAlignedDelayCoefficients;

        /// <summary>
        /// Set by ProgramPreselector for each segment. The Ramp2Value to Ramp6Value properties read
        /// it to pick between the backed-up set (indices 10 to 29) and the Scan set (30 to 49), so
        /// it must be current before those properties are used.
        /// </summary>
        protected bool m_BackedUpToStart;

        // Attributes
        private bool m_BfcEnable;
        /// <summary>
        /// Upper clamp, in GHz, on the start-frequency offset in CalculateDelayCompStepAdjustScan.
        /// It is set from row 0 of the step-scan adjust constants and is 0 until then, which clamps
        /// every offset to 0 apart from the two band-crossing floors.
        /// </summary>
        private double m_MaxStartDelta;
        /// <summary>
        /// Records only the cal file's BFC enable row. Hardware BFC turns on only when
        /// setupBfc(true) runs while this flag is set.
        /// </summary>
        private bool m_bfcCalFileEnabled;

        private int m_dehysteresisPulseShape;
        private double m_dehysteresisMaxFreqInHz;
        private double m_maxFreqDwellTimeInMilliSec;

        private double m_dehysteresisScanUpSweepRateInMHzPerMilliSec;
        private double m_dehysteresisScanDownSweepRateInMHzPerMilliSec;

        /// <summary>
        /// Cached rates in MHz per ms. Each is updated only after its latch was actually written.
        /// </summary>
        private double m_ScanDownRateNormalInMHzPerMilliSec;
        private double m_ScanDownRateAccuracyInMHzPerMilliSec;
        private double m_ScanDownRateAlignmentInMHzPerMilliSec;

        private double m_ScanUpRateNormalInMHzPerMilliSec;
        private double m_ScanUpRateAccuracyInMHzPerMilliSec;
        private double m_ScanUpRateAlignmentInMHzPerMilliSec;

        private double m_ytfMiniDehysteresisBackupFrequency;
        private double m_dehysteresisBackupFrequencyThreshold;
        private double m_dehysteresisBackupMaxFreq;

        /// <summary>
        /// Ramp adjust factors for bands 2 to 6. programRampAdjustRegisters scales them by the
        /// segment's sweep-rate factor, and they stay 0 until the ramp adjust cal file supplies
        /// them.
        /// </summary>
        private double m_Ramp2Adjust;
        private double m_Ramp3Adjust;
        private double m_Ramp4Adjust;
        private double m_Ramp5Adjust;
        private double m_Ramp6Adjust;

        /// <summary>
        /// The last band-select value written to hardware, including the 0x8 backed-up bit when
        /// ProgramPreselector set it.
        /// </summary>
        private int m_DelayCompBandSelect;
        /// <summary>
        /// Harmonic band start frequencies in Hz. Only entries 0 to 6 are fed by
        /// MixingBandBreaksRowChanged; the rest keep their 50e9 default, which
        /// MapUserStartFreqToHarmonicBand compares against as its upper limit.
        /// </summary>
        private double[] m_BandStartFrequencies;
        /// <summary>
        /// Extra step counts indexed by band, filled from the additional step adjust cal file.
        /// Entries no row has set stay 0.
        /// </summary>
        private int[] m_AdditionalStepAdjust;
        /// <summary>
        /// Thermometer reading saved by UpdateTwoPointCoilTemp. It is 0 until the first call, so
        /// YtfTempDeltaSinceAlign returns the raw reading before then.
        /// </summary>
        private double m_CoilTempAtLastAlign;

        /// <summary>
        /// Step factors keyed by ConstructHashKey(current band, start band) as boxed uint keys. A
        /// pair with no entry makes CalculateDelayCompStepAdjustScan return 0.
        /// </summary>
        private Hashtable m_stepFactors;

        /// <summary>
        /// Sets up only the containers that do not depend on latches. The current-coefficient table
        /// and the index-to-latch map are built later by SetupDelayCompLatchMapping in Bind, so the
        /// delay-comp members must not be used before Bind.
        /// </summary>
        public mmWaveYtf()
            : base()
        {
            // Both BFC flags start false, so BFC stays off until the cal file enables it and
            // setupBfc(true) runs.
            m_BfcEnable = false;
            m_bfcCalFileEnabled = false;
            
            // Both tables have 26 entries. With every start at 50e9,
            // MapUserStartFreqToHarmonicBand returns 0 for any start below 50 GHz and 6 at or
            // above it, until band breaks arrive from the cal file.
            m_BandStartFrequencies = new double[26];
            m_AdditionalStepAdjust = new int[26];
            m_stepFactors = new Hashtable();

            for (int k = 0; k < 26; k++)
            {
                m_BandStartFrequencies[k] = 50e9;
            }

            // Used both for the wideband scan-up settling time and for GetScanUpTimeForESCInSecs.
            // 30 ms becomes 18750 counts of 1.6 µs in one case and 0.03 s in the other.
            m_highBandScanUpTimeInMilliSecs = 30.0;


            // Filled with indices 6 to 49 by PullDelayCompCalFiles in Init, then updated by the
            // two coefficient row handlers.
            m_OriginalDelayCoefficients = new Dictionary<int, int>();
            m_AlignedDelayCoefficients = new Dictionary<int, int>();
            m_UseAlignedDelayCoefficients = false;
        }

        public override double PreselectorAdjustInHz
        {
            get
            {
                //the preselector adjust region is -500Mhz to +500Mhz
                return m_PreselectorAdjustInHz;
            }
            // The value is clamped first, so a request of 700e6 is handled as 500e6.
            set
            {
                //the preselector adjust region is -500Mhz to +500Mhz
                if (value > 500e6)
                {
                    value = 500e6;
                }
                else if (value < -500e6)
                {
                    value = -500e6;
                }

                // The offset latch is written only when both tuning latches are bound and the
                // value changed or m_sync forces a resync. Otherwise even the stored adjust keeps
                // its old value.
                if (((value != m_PreselectorAdjustInHz) || (m_sync == true)) && (YtfTuningSlopeLatch != null && YtfTuningSlopeLatch.Bound == true) &&
                    (YtfTuningOffsetLatch != null && YtfTuningOffsetLatch.Bound == true))
                {
                    // The adjust shifts the calibrated offset by adjust × slope / 4 / 27e9 and the
                    // sum is rounded. For example, offset 100, slope 1000 and adjust 500e6 give
                    // 100 + 4.63, written as 105.
                    m_PreselectorAdjustInHz = value;
                    //using Preselector Adjust to vary the TuningOffset
                    short v = (short)(System.Math.Round(m_TuningOffset + m_PreselectorAdjustInHz * m_TuningSlope / 4d / 27e9));

                    // Only the offset latch changes; m_TuningOffset keeps the calibrated value.
                    // Each adjust is therefore applied relative to calibration, not stacked on an
                    // earlier adjust.
                    YtfTuningOffsetLatch.Set((int)v);
                }
            }
        }
        public override Preselector.PreselectorRouteSelectEnum PreselectorRoute
        {
            // Refreshes the cached route from the bypass switch on every read. Closed maps to
            // Presel, Opened to PreselBypass, and any other position keeps the cached route;
            // without a switch the cached value is returned as is.
            get
            {
                // If a preselector bypass is present, the preselector route select bit of the Ytf
                // may determine the route through the ytf and preselector.
                if (null != m_YtfBypassSwitch)
                {
                    switch (m_YtfBypassSwitch.SwitchPosition)
                    {
                        case BasicSwitch.PositionEnum.Closed:
                            m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
                            break;
                        case BasicSwitch.PositionEnum.Opened:
                            m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.PreselBypass;
                            break;
                        default:
                            break;
                    }
                }
                return m_PreselectorRoute;
            }
            set
            {
                // Acts only on a change, or when m_sync forces the current route to be sent again.
                if ((value != m_PreselectorRoute) || (m_sync == true))
                {
                    // Switch commands go out only when a bypass switch exists. The statistics
                    // counter is bumped for every command, including one that repeats the current
                    // position under m_sync.
                    if (null != m_YtfBypassSwitch)
                    {
                        // Send the switch position to the switch and record the position here.
                        switch (value)
                        {
                            case Preselector.PreselectorRouteSelectEnum.PreselBypass:
                                m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_hardwareStatistics.IncrementPreselectorBypassSwith();
                                break;
                            case Preselector.PreselectorRouteSelectEnum.Presel:
                            // Any route other than PreselBypass closes the switch, so unknown
                            // values fall back to the preselector path.
                            default:
                                m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_hardwareStatistics.IncrementPreselectorBypassSwith();
                                break;
                        }
                        m_PreselectorRoute = value;
                    }
                    else
                    {
                        // Without a bypass switch the requested route is ignored and the route is
                        // pinned to Presel.
                        m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
                    }

                }
            }
        }
        /// <summary>
        /// True only when Bind found a bypass switch and that switch itself reports bypass present.
        /// </summary>
        public override bool PreselectorBypassPresent
        {
            get
            {
                bool PreselectorBypass = false;
                if ((null != m_YtfBypassSwitch) && (m_YtfBypassSwitch.PreselectorBypass == true))
                    PreselectorBypass = true;

                return PreselectorBypass;
            }
        }

        /// <summary>
        /// The getter returns the last value written to the latch. While the latch is unbound the
        /// setter does nothing, so the cached value is not updated either.
        /// </summary>
        public virtual int PreselectorDelayCompBandSelect
        {
            get
            {
                return m_DelayCompBandSelect;
            }
            set
            {
                // Values from ProgramPreselector or from row 5 of the factory coefficient table go
                // to the latch with no range check.
                if (YtfDelayCompBandSelectLatch != null && YtfDelayCompBandSelectLatch.Bound == true)
                {
                    m_DelayCompBandSelect = value;
                    YtfDelayCompBandSelectLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// Coil temperature change since UpdateTwoPointCoilTemp last ran. It needs the thermometer
        /// found in Bind.
        /// </summary>
        public override double YtfTempDeltaSinceAlign
        {
            get
            {
                return (m_YtfTherm.TemperatureReading - m_CoilTempAtLastAlign);
            }
        }

        /// <summary>
        /// The value is in milliseconds and the latch counts in 2.56e-5 s. For example, 10 ms
        /// becomes 10 × 0.001 / 2.56e-5 = 390.625, which Convert.ToUInt32 rounds to 391; reading
        /// back gives 391 × 0.0256 = 10.0096, truncated by the int cast to 10.
        /// </summary>
        public override int BfcSettlingAccuracyMode
        {
            get
            {
                // Hardware is read only when ReadLatchValue is set and the latch is bound.
                // Otherwise the cached value from the last successful write is returned.
                if (ReadLatchValue && YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound == true)
                {
                    uint actualSetting = 0;
                    YtfBfcSettlingAccuracyModeLatch.Get(ref actualSetting);
                    m_YtfBfcSettlingAccuracyMode = (int)(Convert.ToInt32(actualSetting) * 2.56e-5 / .001);
                }
                return m_YtfBfcSettlingAccuracyMode;
            }
            set
            {
                // A write happens on a change or when m_sync forces a resync. An unbound latch
                // leaves the cached value untouched, so a later call with the same value tries
                // again.
                if ((value != m_YtfBfcSettlingAccuracyMode) || (m_sync == true))
                {
                    if (YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound == true)
                    {
                        // The write rounds while the read-back truncates, so small values can read
                        // back lower. For example, 1 ms is written as 39 counts, reads back as
                        // 0.9984 and is truncated to 0.
                        uint newValue = Convert.ToUInt32(value * .001 / 2.56e-5);
                        YtfBfcSettlingAccuracyModeLatch.Set(newValue);
                        m_YtfBfcSettlingAccuracyMode = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same conversion, caching and resync rule as BfcSettlingAccuracyMode, applied to the
        /// normal-mode latch.
        /// </summary>
        public override int BfcSettlingNormalMode
        {
            get
            {
                if (ReadLatchValue && YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound == true)
                {
                    uint actualSetting = 0;
                    YtfBfcSettlingNormalModeLatch.Get(ref actualSetting);
                    m_YtfBfcSettlingNormalMode = (int)(Convert.ToInt32(actualSetting) * 2.56e-5 / .001);
                }
                return m_YtfBfcSettlingNormalMode;
            }
            set
            {
                if ((value != m_YtfBfcSettlingNormalMode) || (m_sync == true))
                {
                    if (YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound == true)
                    {
                        uint newValue = Convert.ToUInt32(value * .001 / 2.56e-5);
                        YtfBfcSettlingNormalModeLatch.Set(newValue);
                        m_YtfBfcSettlingNormalMode = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same conversion, caching and resync rule as BfcSettlingAccuracyMode, applied to the
        /// alignment-mode latch.
        /// </summary>
        public override int BfcSettlingAlignmentMode
        {
            get
            {
                if (ReadLatchValue && YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound == true)
                {
                    uint actualSetting = 0;
                    YtfBfcSettlingAlignmentModeLatch.Get(ref actualSetting);
                    m_YtfBfcSettlingAlignmentMode = (int)(Convert.ToInt32(actualSetting) * 2.56e-5 / .001);
                }
                return m_YtfBfcSettlingAlignmentMode;
            }
            set
            {
                if ((value != m_YtfBfcSettlingAlignmentMode) || (m_sync == true))
                {
                    if (YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound == true)
                    {
                        uint newValue = Convert.ToUInt32(value * .001 / 2.56e-5);
                        YtfBfcSettlingAlignmentModeLatch.Set(newValue);
                        m_YtfBfcSettlingAlignmentMode = value;
                    }
                }
            }
        }

        /// <summary>
        /// The shape value, taken from row 6 of the dehysteresis pulse-width cal file, is written
        /// to the latch unchanged.
        /// </summary>
        protected virtual int DehysteresisPulseShape
        {
            get
            {
                return m_dehysteresisPulseShape;
            }
            set
            {
                if (YtfDehysteresisPulseShapeLatch != null && YtfDehysteresisPulseShapeLatch.Bound == true)
                {
                    YtfDehysteresisPulseShapeLatch.Set((int)(value));
                    m_dehysteresisPulseShape = value;
                }
            }
        }

        /// <summary>
        /// Both accessors do nothing, so row 7 of the dehysteresis cal file has no effect in this
        /// class.
        /// </summary>
        protected virtual double ZeroFrequencyDwellTimeInMilliSec
        {
            get
            {
                // This feature is not supported with mmWaveYtf.
                return 0.0;
            }
            set
            {
            }
        }

        protected virtual double DehysteresisMaxFreqInHz
        {
            get
            {
                return m_dehysteresisMaxFreqInHz;
            }
            set
            {
                if (YtfDehysteresisMaxFreqLatch != null && YtfDehysteresisMaxFreqLatch.Bound == true)
                {
                    // The value in Hz is converted to counts of 54e9 / 2^19 Hz and truncated. For
                    // example, 27e9 Hz gives 27e9 × 524288 / 54e9 = 262144.
                    uint dehysteresisMaxFreqRegisterValue = (uint)(value * Math.Pow(2, 19) / 54e9);
                    YtfDehysteresisMaxFreqLatch.Set(dehysteresisMaxFreqRegisterValue);
                    m_dehysteresisMaxFreqInHz = value;

                }
            }
        }

        protected virtual double MaxFreqDwellTimeInMilliSec
        {
            get
            {
                return m_maxFreqDwellTimeInMilliSec;
            }
            set
            {
                if (YtfMaxFreqDwellTimeLatch != null && YtfMaxFreqDwellTimeLatch.Bound == true)
                {
                    // The value in ms is converted to counts of 1.6e-6 s and truncated. For
                    // example, 1 ms gives 0.001 / 1.6e-6 = 625.
                    uint maxFreqDwellTimeRegisterValue = (uint)(value * .001 / 1.6e-6);
                    YtfMaxFreqDwellTimeLatch.Set(maxFreqDwellTimeRegisterValue);
                    m_maxFreqDwellTimeInMilliSec = value;
                }
            }
        }

        protected virtual double DehysteresisScanUpSweepRateInMHzPerMilliSec
        {
            get
            {
                return m_dehysteresisScanUpSweepRateInMHzPerMilliSec;
            }
            set
            {
                if (YtfDehysteresisScanUpSweepRateLatch != null && YtfDehysteresisScanUpSweepRateLatch.Bound == true)
                {
                    // The rate in MHz per ms is divided by 2.3981e-7, the same scaling as
                    // ComputeScanRate4Register. For example, 1 MHz per ms gives 4169967 counts.
                    uint dehysteresisScanUpSweepRateRegisterValue = (uint)(value / 2.3981e-7);
                    YtfDehysteresisScanUpSweepRateLatch.Set(dehysteresisScanUpSweepRateRegisterValue);
                    m_dehysteresisScanUpSweepRateInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual double DehysteresisScanDownSweepRateInMHzPerMilliSec
        {
            get
            {
                return m_dehysteresisScanDownSweepRateInMHzPerMilliSec;
            }
            set
            {
                if (YtfDehysteresisScanDownSweepRateLatch != null && YtfDehysteresisScanDownSweepRateLatch.Bound == true)
                {
                    uint dehysteresisScanDownSweepRateRegisterValue = (uint)(value / 2.3981e-7);
                    YtfDehysteresisScanDownSweepRateLatch.Set(dehysteresisScanDownSweepRateRegisterValue);
                    m_dehysteresisScanDownSweepRateInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual double MiniDehysteresisBackupFrequency
        {
            get
            {
                return m_ytfMiniDehysteresisBackupFrequency;
            }
            set
            {
                if (YtfMiniDehysteresisBackupFrequency != null && YtfMiniDehysteresisBackupFrequency.Bound == true)
                {
                    // Same 54e9 / 2^19 Hz count scaling as DehysteresisMaxFreqInHz, with the
                    // division done before the multiply. The handler turns the GHz cal value into
                    // Hz before it arrives here.
                    uint miniDehysteresisBackupFrequencyRegisterValue = (uint)(value / 54e9 * Math.Pow(2, 19));
                    YtfMiniDehysteresisBackupFrequency.Set(miniDehysteresisBackupFrequencyRegisterValue);
                    m_ytfMiniDehysteresisBackupFrequency = value;

                }
            }
        }

        /// <summary>
        /// Same scaling as MiniDehysteresisBackupFrequency; it is fed from row 13.
        /// </summary>
        protected virtual double DehysteresisBackupFrequencyThreshold
        {
            get
            {
                return m_dehysteresisBackupFrequencyThreshold;
            }
            set
            {
                if (YtfDehysteresisBackupFreqThreshold != null && YtfDehysteresisBackupFreqThreshold.Bound == true)
                {
                    uint dehysteresisBackupFreqThresholdRegisterValue = (uint)(value / 54e9 * Math.Pow(2, 19));
                    YtfDehysteresisBackupFreqThreshold.Set(dehysteresisBackupFreqThresholdRegisterValue);
                    m_dehysteresisBackupFrequencyThreshold = value;

                }
            }
        }

        /// <summary>
        /// Same scaling as MiniDehysteresisBackupFrequency; it is fed from row 14.
        /// </summary>
        protected virtual double DehysteresisBackupMaxFreq
        {
            get
            {
                return m_dehysteresisBackupMaxFreq;
            }
            set
            {

                if (YtfDehysteresisBackupMaxFrequency != null && YtfDehysteresisBackupMaxFrequency.Bound == true)
                {
                    uint dehysteresisBackupMaxFreqRegisterValue = (uint)(value / 54e9 * Math.Pow(2, 19));
                    YtfDehysteresisBackupMaxFrequency.Set(dehysteresisBackupMaxFreqRegisterValue);
                    m_dehysteresisBackupMaxFreq = value;

                }

            }
        }

        protected virtual double ScanUpRateNormal
        {
            get
            {
                return m_ScanUpRateNormalInMHzPerMilliSec;
            }
            set
            {
                // Unlike the other scan-rate setters, this one skips the write when the value
                // equals the cached rate, and it does not honour m_sync. ProgramPreselector calls
                // it for every segment, so segments with the same rate cost no latch write.
                if (value != m_ScanUpRateNormalInMHzPerMilliSec)
                {
                    uint scanUpRateNormalRegisterValue = ComputeScanRate4Register(value);
                    
                    if (YtfScanUpSweepRateNormalLatch != null && YtfScanUpSweepRateNormalLatch.Bound == true)
                    {
                        YtfScanUpSweepRateNormalLatch.Set(scanUpRateNormalRegisterValue);
                        m_ScanUpRateNormalInMHzPerMilliSec = value;
                    }
                }
            }
        }

        protected virtual double ScanUpRateAccuracy
        {
            get
            {
                return m_ScanUpRateAccuracyInMHzPerMilliSec;
            }
            set
            {
                // There is no change check here, so every call recomputes and writes the latch.
                uint scanUpRateAccuracyRegisterValue = ComputeScanRate4Register(value);

                if (YtfScanUpSweepRateAccuracyLatch != null && YtfScanUpSweepRateAccuracyLatch.Bound == true)
                {
                    YtfScanUpSweepRateAccuracyLatch.Set(scanUpRateAccuracyRegisterValue);
                    m_ScanUpRateAccuracyInMHzPerMilliSec = value;
                }

            }
        }

        protected virtual double ScanUpRateAlignment
        {
            get
            {
                return m_ScanUpRateAlignmentInMHzPerMilliSec;
            }
            set
            {
                uint scanUpRateAlignmentRegisterValue = ComputeScanRate4Register(value);

                if (YtfScanUpSweepRateAlignmentLatch != null && YtfScanUpSweepRateAlignmentLatch.Bound == true)
                {
                    YtfScanUpSweepRateAlignmentLatch.Set(scanUpRateAlignmentRegisterValue);
                    m_ScanUpRateAlignmentInMHzPerMilliSec = value;
                }

            }
        }

        protected virtual double ScanDownRateNormal
        {
            get
            {
                return m_ScanDownRateNormalInMHzPerMilliSec;
            }
            set
            {
                uint scanDownRateNormalRegisterValue = ComputeScanRate4Register(value);

                if (YtfScanDownSweepRateNormalLatch != null && YtfScanDownSweepRateNormalLatch.Bound == true)
                {
                    YtfScanDownSweepRateNormalLatch.Set(scanDownRateNormalRegisterValue);
                    m_ScanDownRateNormalInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual double ScanDownRateAccuracy
        {
            get
            {
                return m_ScanDownRateAccuracyInMHzPerMilliSec;
            }
            set
            {
                uint scanDownRateAccuracyRegisterValue = ComputeScanRate4Register(value);

                if (YtfScanDownSweepRateAccuracyLatch != null && YtfScanDownSweepRateAccuracyLatch.Bound == true)
                {
                    YtfScanDownSweepRateAccuracyLatch.Set(scanDownRateAccuracyRegisterValue);
                    m_ScanDownRateAccuracyInMHzPerMilliSec = value;
                }
            }
        }

        protected virtual double ScanDownRateAlignment
        {
            get
            {
                return m_ScanDownRateAlignmentInMHzPerMilliSec;
            }
            set
            {
                uint scanDownRateAlignmentRegisterValue = ComputeScanRate4Register(value);

                if (YtfScanDownSweepRateAlignmentLatch != null && YtfScanDownSweepRateAlignmentLatch.Bound == true)
                {
                    YtfScanDownSweepRateAlignmentLatch.Set(scanDownRateAlignmentRegisterValue);
                    m_ScanDownRateAlignmentInMHzPerMilliSec = value;
                }
            }
        }

        /// <summary>
        /// The RampN properties address band N's Ramp coefficient in the set picked by
        /// m_BackedUpToStart. Reading returns the value last written to hardware, or -1 if none has
        /// been, and needs the table built in Bind.
        /// </summary>
        protected virtual int Ramp2Value
        {
            get
            {

                return (m_CurrentDelayCoefficients[FindDelayCompLatchIndex(2, DelayCoefficientType.Ramp, m_BackedUpToStart)]);

            }
            // Writes go through SetDelayCompLatch, which caps the value and skips unchanged
            // values, so the target latch follows m_BackedUpToStart.
            set
            {
                SetDelayCompLatch(value, 2, DelayCoefficientType.Ramp, m_BackedUpToStart);
            }
        }

        protected virtual int Ramp3Value
        {
            get
            {
                return (m_CurrentDelayCoefficients[FindDelayCompLatchIndex(3, DelayCoefficientType.Ramp, m_BackedUpToStart)]);
            }
            set
            {
                SetDelayCompLatch(value, 3, DelayCoefficientType.Ramp, m_BackedUpToStart);
            }
        }

        protected virtual int Ramp4Value
        {
            get
            {
                return (m_CurrentDelayCoefficients[FindDelayCompLatchIndex(4, DelayCoefficientType.Ramp, m_BackedUpToStart)]);
            }
            set
            {
                SetDelayCompLatch(value, 4, DelayCoefficientType.Ramp, m_BackedUpToStart);
            }
        }

        protected virtual int Ramp5Value
        {
            get
            {
                return (m_CurrentDelayCoefficients[FindDelayCompLatchIndex(5, DelayCoefficientType.Ramp, m_BackedUpToStart)]);
            }
            set
            {
                SetDelayCompLatch(value, 5, DelayCoefficientType.Ramp, m_BackedUpToStart);
            }
        }

        protected virtual int Ramp6Value
        {
            get
            {
                return (m_CurrentDelayCoefficients[FindDelayCompLatchIndex(6, DelayCoefficientType.Ramp, m_BackedUpToStart)]);
            }
            set
            {
                SetDelayCompLatch(value, 6, DelayCoefficientType.Ramp, m_BackedUpToStart);
            }
        }

        /// <summary>
        /// For a prediction copy, whose name contains PredictSettings, the cal-file handlers and
        /// the index-to-latch map are still set up but every latch stays unbound. Setters that
        /// check Bound then write nothing and leave their cached fields alone.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Both lookups use as, so a missing or differently typed device leaves the field null.
            // The bypass switch is optional, while YtfTempDeltaSinceAlign and
            // UpdateTwoPointCoilTemp need the thermometer to be present.
            m_YtfTherm = hwMgr.GetHardware("CobaltYtfThermistor") as Thermometer;
            m_YtfBypassSwitch = hwMgr.GetHardware("YtfBypassSwitch") as mmWavePreselectorBypassSwitch;

            // Each of these cal files is optional. If the factory returns nothing of type
            // BasicCalFile, its handler is not attached and the matching fields keep their
            // defaults.
            BasicCalFile ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfDehysteresisPulseWidth") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(CobaltYtfDehysteresisPulseWidthRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfTuningCoefficients") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(YtfTuningCoefficientsRowChanged);
            }
            // Create CobaltYtfBandwidthModel calFile changed monitor
            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfBandwidthModel") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(CobaltYtfBandwidthModelRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("MaximumSweepRateMMWave") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(MaximumSweepRateMMWaveRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfBfcSettleTimes") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(mmWaveYtfBfcSettleTimesRowChanged);
            }
            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfOffFrequency") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(mmWaveYtfOffFrequencyRowChanged);
            }
            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltYtfScanRates") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(CobaltYtfScanRatesRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltBiasBoardConfig") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(CobaltBiasBoardConfigRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("MixingBandBreaks") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(MixingBandBreaksRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("DelayCompStepScanAdjustConstants") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(DelayCompStepScanAdjustConstantsRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("DelayCompRampAdjustConstants") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(DelayCompRampAdjustConstantsRowChanged);
            }

            ccalFile = AlignDataFactory.Instance.GetCalFile("CobaltAdditionalStepAdjust") as BasicCalFile;
            if (ccalFile != null)
            {
                ccalFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(CobaltAdditionalStepAdjustRowChanged);
            }

            // Runs before the early return, so the map and the -1 current-coefficient table exist
            // even for a prediction copy. Init and the coefficient handlers index into both.
            SetupDelayCompLatchMapping();
            // If binding to a predict hardware, don't bind the latches.  Otherwise, it will overwrite
            // the settings of the real hardware.
            if(this.Name.IndexOf("PredictSettings") >= 0)
            {
                // Returns before any latch is bound.
                return;
            }

            // From here on each latch is bound with no null check, so every latch field must
            // already be assigned when Bind runs.
            YtfBfcEnableLatch.Bind(hwMgr);

            YtfBfcSettlingAccuracyModeLatch.Bind(hwMgr);
            YtfBfcSettlingNormalModeLatch.Bind(hwMgr);
            YtfBfcSettlingAlignmentModeLatch.Bind(hwMgr);

            YtfDehysteresisPulseShapeLatch.Bind(hwMgr);
            YtfDehysteresisMaxFreqLatch.Bind(hwMgr);
            YtfMaxFreqDwellTimeLatch.Bind(hwMgr);
            YtfDehysteresisScanUpSweepRateLatch.Bind(hwMgr);
            YtfDehysteresisScanDownSweepRateLatch.Bind(hwMgr);
            
            YtfScanDownSweepRateNormalLatch.Bind(hwMgr);
            YtfScanDownSweepRateAccuracyLatch.Bind(hwMgr);
            YtfScanDownSweepRateAlignmentLatch.Bind(hwMgr);

            YtfDelayCompBandSelectLatch.Bind(hwMgr);
            
            YtfDelayCompBand1StepLatch.Bind(hwMgr);
            YtfDelayCompBand1SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand1RampLatch.Bind(hwMgr);
            YtfDelayCompBand1RampTimeLatch.Bind(hwMgr);
            
            YtfDelayCompBand2StepLatch.Bind(hwMgr);
            YtfDelayCompBand2SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand2RampLatch.Bind(hwMgr);
            YtfDelayCompBand2RampTimeLatch.Bind(hwMgr);
            
            YtfDelayCompBand3StepLatch.Bind(hwMgr);
            YtfDelayCompBand3SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand3RampLatch.Bind(hwMgr);
            YtfDelayCompBand3RampTimeLatch.Bind(hwMgr);

            YtfDelayCompBand4StepLatch.Bind(hwMgr);
            YtfDelayCompBand4SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand4RampLatch.Bind(hwMgr);
            YtfDelayCompBand4RampTimeLatch.Bind(hwMgr);

            YtfDelayCompBand5StepLatch.Bind(hwMgr);
            YtfDelayCompBand5SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand5RampLatch.Bind(hwMgr);
            YtfDelayCompBand5RampTimeLatch.Bind(hwMgr);

            YtfDelayCompBand6StepLatch.Bind(hwMgr);
            YtfDelayCompBand6SlopeLatch.Bind(hwMgr);
            YtfDelayCompBand6RampLatch.Bind(hwMgr);
            YtfDelayCompBand6RampTimeLatch.Bind(hwMgr);

            YtfMiniDehysteresisBackupFrequency.Bind(hwMgr);
            YtfDehysteresisBackupFreqThreshold.Bind(hwMgr);
            YtfDehysteresisBackupMaxFrequency.Bind(hwMgr);
            YtfScanUpSettlingTimeAccuracy.Bind(hwMgr);
            YtfScanUpSettlingTimeAlignment.Bind(hwMgr);

            YtfDelayCompBand2StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand2SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand2RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand2RampTimeScanLatch.Bind(hwMgr);

            YtfDelayCompBand3StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand3SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand3RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand3RampTimeScanLatch.Bind(hwMgr);

            YtfDelayCompBand4StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand4SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand4RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand4RampTimeScanLatch.Bind(hwMgr);

            YtfDelayCompBand5StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand5SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand5RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand5RampTimeScanLatch.Bind(hwMgr);

            YtfDelayCompBand6StepScanLatch.Bind(hwMgr);
            YtfDelayCompBand6SlopeScanLatch.Bind(hwMgr);
            YtfDelayCompBand6RampScanLatch.Bind(hwMgr);
            YtfDelayCompBand6RampTimeScanLatch.Bind(hwMgr);

            YtfDelayCompStepScanAdjust.Bind(hwMgr);
           
        }

        /// <summary>
        /// Order matters. The base init runs first, then BFC is forced off, fixed scan-up settling
        /// counts and a zero step-scan adjust are written, and the delay-comp tables are read and
        /// pushed. Only after that are the two coefficient handlers attached, so later row changes
        /// land on top of the initial load.
        /// </summary>
        public override void Init()
        {
            base.Init(); // Initialize ytf hardware and latches

            // Row 9 of the bias board config cal file can turn this off again later.
            TemperatureCompensationEnable = true; // SA solely use the ytf coil temperature sensor for coil temperature compensation

            // BFC starts disabled whatever the cal-file flag says; only a later setupBfc(true) can
            // enable it.
            setupBfc(false);

            uint u;

            // The accuracy and alignment scan-up settling latches get fixed counts once here.
            if (YtfScanUpSettlingTimeAccuracy != null && YtfScanUpSettlingTimeAccuracy.Bound == true)
            {
                u = 31250;
                YtfScanUpSettlingTimeAccuracy.Set(u);
            }

            if (YtfScanUpSettlingTimeAlignment != null && YtfScanUpSettlingTimeAlignment.Bound == true)
            {
                u = 43750;
                YtfScanUpSettlingTimeAlignment.Set(u);
            }

            // Starts with no step-scan adjust; ProgramPreselector rewrites it for each segment.
            if (YtfDelayCompStepScanAdjust != null && YtfDelayCompStepScanAdjust.Bound == true)
            {
                YtfDelayCompStepScanAdjust.Set(0);
            }

            // Requires Bind to have run. The pull fills the factory and aligned tables, and the
            // update compares against the current table and uses the latch map, both created by
            // SetupDelayCompLatchMapping.
            PullDelayCompCalFiles();

            UpdateDelayCompLatches();

            // Both coefficient cal files must exist by now, because the returned objects are used
            // directly.
            BasicCalFile mycf = AlignDataFactory.Instance.GetCalFile(DelayCoefficientTable) as BasicCalFile;
            mycf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCoefficientsRowChanged);

            mycf = AlignDataFactory.Instance.GetCalFile("CobaltYtfAlignedDelayComp") as BasicCalFile;
            mycf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfAlignedDelayCoefficientsRowChanged);

        }

        /// <summary>
        /// Returns the fixed high-band scan-up time in seconds for any non-zero span, e.g. 30 ms
        /// gives 0.03, and 0 when start equals stop. The frequencies are not used otherwise.
        /// </summary>
        public override double GetScanUpTimeForESCInSecs(double tgStartFreq, double tgStopFreq)
        {
            double t = 0;

            if (tgStartFreq != tgStopFreq)
                t = m_highBandScanUpTimeInMilliSecs;

            return t / 1000d;
        }

        /// override base class to record coil temperature at the time of two point sweep
        public override void UpdateTwoPointCoilTemp()
        {
            m_CoilTempAtLastAlign = m_YtfTherm.TemperatureReading;
        }

        /// <summary>
        /// The result is the step factor times the start offset in GHz. For example, with factor
        /// 10, start band 3 beginning at 20e9, user start 20.5e9 and m_MaxStartDelta 2, the offset
        /// is 0.5 GHz; moving into band 4 lifts it to 1.5, giving 15.
        /// </summary>
        protected override double CalculateDelayCompStepAdjustScan(double userStartFreq, int userStartBand, int band)
        {
            double delayCompStepAdjustScanValue = 0.0;

            double deltaFreqInGHz = 0.0;
            double stepFactor = 0.0;


            // The key packs the band being programmed above the band the sweep started in, the
            // same layout DelayCompStepScanAdjustConstantsRowChanged uses when storing.
            object key = ConstructHashKey(band, userStartBand);
            if ((null != m_stepFactors) && (true == m_stepFactors.ContainsKey(key)))
            {
                stepFactor = Convert.ToDouble(m_stepFactors[key]);
            }
            else
            {
                stepFactor = 0.0;
            }

            // Offset of the user start from the start of its band, clamped to 0 below and to
            // m_MaxStartDelta above.
            deltaFreqInGHz = (userStartFreq / 1e9) - (m_BandStartFrequencies[userStartBand] / 1e9);
            if (deltaFreqInGHz < 0.0)
            {
                deltaFreqInGHz = 0.0;
            }
            if (deltaFreqInGHz > m_MaxStartDelta)
            {
                deltaFreqInGHz = m_MaxStartDelta;
            }

            // These two band crossings raise the offset to a floor of 1.5 or 4 GHz after the
            // clamp. For them the result can exceed what m_MaxStartDelta alone would allow.
            if ((userStartBand == 3) && (band == 4)) // uses max 1.5 Ghz
            {
                if (deltaFreqInGHz <= 1.5)
                {
                    deltaFreqInGHz = 1.5;
                }
            }

            if ((userStartBand == 5) && (band == 6)) // uses max 4 Ghz
            {
                if (deltaFreqInGHz <= 4.0)
                {
                    deltaFreqInGHz = 4.0;
                }
            }

            delayCompStepAdjustScanValue = stepFactor * deltaFreqInGHz;

            return delayCompStepAdjustScanValue;
        }

        /// <summary>
        /// The band must be 0 to 25, the size of the table. Entries no cal row has set return 0.
        /// </summary>
        protected override int RetrieveAdditionalStepAdjust(int band)
        {
            int retrieveAdditionalStepAdjust = 0;

            retrieveAdditionalStepAdjust = m_AdditionalStepAdjust[band];

            return retrieveAdditionalStepAdjust;
        }

        /// <summary>
        /// Returns the band just before the first band start above startFreq, assuming the starts
        /// ascend. For example, with 10e9 at index 2 and 20e9 at index 3, a 15e9 start stops at k =
        /// 3 and returns 2; anything below index 1's start returns 0.
        /// </summary>
        protected override int MapUserStartFreqToHarmonicBand(double startFreq)
        {
            int harmonic = 0;

            // At or above the last entry (50e9 by default) the answer is 6. Starts between entry 6
            // and the 50e9 defaults also return 6, because k = 7 is then the first larger entry.
            if (startFreq >= m_BandStartFrequencies[m_BandStartFrequencies.Length - 1])
            {
                harmonic = 6; //6 is the last one.
            }
            else
            {
                for (int k = 1; k < m_BandStartFrequencies.Length; k++)
                {
                    if (startFreq < m_BandStartFrequencies[k])
                    {
                        harmonic = k - 1;
                        break;
                    }
                }
            }

            return harmonic;
        }

        /// <summary>
        /// Outside accuracy mode, any sweep stopping above 49 GHz gets the fixed rate 300e9
        /// whatever was requested, which may raise or lower it. In accuracy mode, or with a lower
        /// stop, the rate passes through unchanged.
        /// </summary>
        protected override double clampPreselectorSweepRate(double sweepRate, bool accyMode, bool gatedMode, double stopFrequency)
        {
            double clampedScanRate = sweepRate;

            // Lockdown lowest sweep rate so long as the signal path passes
            // through high bands and the low band filter.
            if (!accyMode && stopFrequency > 49e9)
            {
                clampedScanRate = 300e9;
            }

            return clampedScanRate;
        }

        /// <summary>
        /// BFC is enabled only when it is requested and the cal file's enable row was non-zero.
        /// Every other case writes 0.
        /// </summary>
        protected override void setupBfc(bool bfcRequested)
        {
            if (true == bfcRequested)
            {
                if (true == m_bfcCalFileEnabled)
                {
                    setBfcEnable(true);
                }
                else
                {
                    setBfcEnable(false);
                }
            }
            else
            {
                setBfcEnable(false);
            }
        }

        /// <summary>
        /// Order matters. m_BackedUpToStart is set before programRampAdjustRegisters so that the
        /// RampN properties target the same coefficient set as its base index, and the base class
        /// programming runs last.
        /// </summary>
        protected override void ProgramPreselector(PreselectorSegment preselectorSegment, int preselectorSegmentCount)
        {
            int bandSelect = preselectorSegment.Band;

            if (preselectorSegment.BackedUpToStart == true)
            {
                // Bit 0x8 marks a backed-up segment in the band select; band 3 backed up is
                // written as 11.
                bandSelect = bandSelect | 0x8;
                m_BackedUpToStart = true;
            }
            else
            {
                m_BackedUpToStart = false;
            }

            // Written through the property, so it takes effect only while the band-select latch is
            // bound.
            PreselectorDelayCompBandSelect = bandSelect;

            // Goes through the change-checking setter, so consecutive segments with the same rate
            // cause no latch write.
            ScanUpRateNormal = preselectorSegment.ScanUpSweepRateNormal;

            if (EnableDebugOutput == true)
            {
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("Additional Step Adjust: ");
                strBuilder.Append(preselectorSegment.AdditionalStepAdjust.ToString());
                strBuilder.Append("\n\n");
            }

            // The step-scan adjust and the additional step adjust computed for this segment are
            // summed into one latch value.
            YtfDelayCompStepScanAdjust.Set(preselectorSegment.DelayCompStepAdjustScan + preselectorSegment.AdditionalStepAdjust);
            // The same step-scan adjust also decides whether the ramps get adjusted or restored to
            // their table values.
            programRampAdjustRegisters(preselectorSegment.DelayCompStepAdjustScan, preselectorSegment.SweepRateFactor, preselectorSegment.BackedUpToStart);

            base.ProgramPreselector(preselectorSegment, preselectorSegmentCount);
        }

        /// <summary>
        /// Step mode leaves the time at 0 counts. In scan mode the six UW bands get the high-band
        /// time, e.g. 30 ms / 0.0016 = 18750 counts, and every other route gets the default scan-up
        /// time.
        /// </summary>
        protected override uint ComputeScanUpSettlingTime(MixFreqBandRouteSelectEnum mixFreqBandRoute, bool stepMode)
        {
            uint settlingTimeRegisterValue = 0;

            double settleTimeMilliSecs = 0.0;
            
            // Each time base segment has different scanup settling time requirement.  Break them up to 3 groups and assing 
            // static values accordingly.  
            if (false == stepMode)
            {
                if ((mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand6) ||
                    (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand5) ||
                    (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand4) ||
                    (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand3) ||
                    (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand2) ||
                    (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand1))
                {
                    // For mmwave Ytf, risk of wideband band crossing during settling time is not as severe as 26G and below. 
                    // Assign the same scan up time as half of the ramp time for any time segment in Cobalt - a small value (AR-000091878)
                    // So if backup route was utilized, it takes the generic value as wideband. Turn off scanup, corase scan rate,   
                    // forcasted scan rate, dr, offset, dither and main.
                    // Characterization file : SpecificInformation/mmWave/YtfScanUpTime/BandCrossingScanUpSettlingTime.cal
                    settleTimeMilliSecs = m_highBandScanUpTimeInMilliSecs;
                }
                else // This covers 26 GHz bands
                {
                    settleTimeMilliSecs = m_defaultScanUpTimeInMilliSecs;
                }
            }

            // This computes to the equivalent # of 1.6us YTF clock cycles in the given timebase of cycle time
            settlingTimeRegisterValue = (uint)(settleTimeMilliSecs / 0.0016);

            return settlingTimeRegisterValue;
        }

        /// <summary>
        /// Caps the count at 0x7ffff, the largest 19-bit value, so a full-scale 54e9 Hz request of
        /// 2^19 counts becomes 524287.
        /// </summary>
        protected override void LimitFreq(ref uint freq)
        {
            if (freq > 0x7ffff)
            {
                freq = 0x7ffff;
            }

            if (freq < 0)
            {
                freq = 0;
            }

        }

        /// <summary>
        /// Unlike the other frequency conversions here, this one rounds. For example, 6.75e9 Hz
        /// gives 6.75 / 54 × 524288 = 65536.
        /// </summary>
        protected override uint ComputeFreqCount4Register(double freqInHz)
        {
            uint freqCountRegisterValue;

            freqCountRegisterValue = (uint)(Math.Round((freqInHz / 54e9 * Math.Pow(2, 19))));

            return freqCountRegisterValue;

        }
        

        /// <summary>
        /// Truncates rather than rounds; 0.5 MHz per ms gives 2084983.95, stored as 2084983.
        /// </summary>
        protected uint ComputeScanRate4Register(double scanRateInMHzPerMilliSec)
        {
            uint scanRateRegisterValuePerSlowScanClockCycle;
            scanRateRegisterValuePerSlowScanClockCycle = (uint)(scanRateInMHzPerMilliSec / 2.3981e-7);
            return scanRateRegisterValuePerSlowScanClockCycle;
        }

        /// <summary>
        /// Both tables must hold keys 2, 4 and 6 to 49, or the indexer throws. Nothing is written
        /// to the coefficient latches here; UpdateDelayCompLatches does that afterwards.
        /// </summary>
        protected void PullDelayCompCalFiles()
        {
            BasicCalFile mycf = m_AlignDataFactory.GetCalFile(DelayCoefficientTable) as BasicCalFile;
            Dictionary<int, double> original = mycf.GetTable();

            mycf = m_AlignDataFactory.GetCalFile("CobaltYtfAlignedDelayComp") as BasicCalFile;
            Dictionary<int, double> aligned = mycf.GetTable();

            // Factory row 4 is truncated to uint and sent straight to the slow sweep-rate latch.
            if (YtfDelayCompSlowSweepRateLatch != null && YtfDelayCompSlowSweepRateLatch.Bound == true)
                YtfDelayCompSlowSweepRateLatch.Set((uint)original[4]);
            // The aligned set is chosen only when aligned row 2 is exactly 1.0.
            if (aligned[2] == 1.0)
                m_UseAlignedDelayCoefficients = true;
            else
                m_UseAlignedDelayCoefficients = false;

            // Rows 6 to 49 of both tables are truncated to int and overwrite whatever the row
            // handlers had stored.
            for (int i = 6; i < 50; i++)
            {
                m_OriginalDelayCoefficients[i] = (int)original[i];
                m_AlignedDelayCoefficients[i] = (int)aligned[i];
            }
        }

        /// <summary>
        /// Caps the value by index % 4, then writes it only if it differs from what hardware holds
        /// and the latch is bound. For example, band 3 Ramp not backed up maps to 36, and 36 % 4 =
        /// 0, so 300 is capped to 255; remainder 1 allows up to 0x4000, and there is no lower cap.
        /// </summary>
        protected void SetDelayCompLatch(int value, int band, DelayCoefficientType type, bool backedUpToStart)
        {
            int index = FindDelayCompLatchIndex(band, type, backedUpToStart);
            int maxValue = 0x7fff;
            switch (index % 4)
            {
                case 0: // spare
                case 2: // ramp time
                case 3: // ramp
                    maxValue = 0xff;
                    break;
                case 1: // step
                    maxValue = 0x4000;
                    break;
            }
            if (value > maxValue)
                value = maxValue;
            // Looking up an index outside 6 to 49 throws KeyNotFoundException.
            ManagedLatch latch = m_DelayCoeffIndexLatchMapping[index];
            // The current table changes only together with a latch write, so it holds the last
            // value actually sent.
            if ((m_CurrentDelayCoefficients[index] != value) && (latch != null && latch.Bound == true))
            {
                m_CurrentDelayCoefficients[index] = value;
                latch.Set(value);
            }
        }

        /// <summary>
        /// For band 1 the index is 6 plus the type offset. For bands 2 to 6, add 4, plus 20 if not
        /// backed up, plus 4 per band above 2; e.g. band 6 RampTime not backed up gives 6 + 3 + 4 +
        /// 20 + 16 = 49, and band 2 Ramp backed up gives 6 + 2 + 4 = 12.
        /// </summary>
        protected int FindDelayCompLatchIndex(int band, DelayCoefficientType type, bool backedUpToStart)
        {
            int index = 6; //base index 

            switch (type)
            {
                case DelayCoefficientType.Step:
                    break;
                case DelayCoefficientType.Slope:
                    index++;
                    break;
                case DelayCoefficientType.Ramp:
                    index += 2;
                    break;
                case DelayCoefficientType.RampTime: //ramp time;
                    index += 3;
                    break;
            }

            // Band 1 and anything below use the base group 6 to 9 for either set.
            if (band > 1)
            {
                index += 4; // collection
                if (backedUpToStart == false)
                {
                    index += 20; // it was not backed-up at start, so step or ramp come from a different collection
                }
                index += (band - 2) * 4; // add band offset
            }

            return index;
        }

        /// <summary>
        /// Picks the active set by the aligned flag and writes only values that differ from what
        /// hardware holds. Switching sets therefore rewrites just the coefficients that differ
        /// between the two sets.
        /// </summary>
        protected void UpdateDelayCompLatches()
        {
            ManagedLatch latch;

            Dictionary<int, int> src;

            if (m_UseAlignedDelayCoefficients == true)
                src = m_AlignedDelayCoefficients;
            else
                src = m_OriginalDelayCoefficients;

            foreach (int coefficientIndex in src.Keys)
            {
                latch = m_DelayCoeffIndexLatchMapping[coefficientIndex];
                if ((m_CurrentDelayCoefficients[coefficientIndex] != src[coefficientIndex]) &&
                    (latch != null) && (latch.Bound == true))
                {
                    m_CurrentDelayCoefficients[coefficientIndex] = src[coefficientIndex];
                    latch.Set(src[coefficientIndex]);
                }
            }
        }

        /// <summary>
        /// Pairs each of the 44 coefficient indices 6 to 49 with its latch field. The fields are
        /// read at this point, so a latch object assigned afterwards would not be seen by the map.
        /// </summary>
        private void SetupDelayCompLatchMapping()
        {
            m_DelayCoeffIndexLatchMapping = new Dictionary<int, ManagedLatch>(44);

            m_DelayCoeffIndexLatchMapping[6] = YtfDelayCompBand1StepLatch;
            m_DelayCoeffIndexLatchMapping[7] = YtfDelayCompBand1SlopeLatch;
            m_DelayCoeffIndexLatchMapping[8] = YtfDelayCompBand1RampLatch;
            m_DelayCoeffIndexLatchMapping[9] = YtfDelayCompBand1RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[10] = YtfDelayCompBand2StepLatch;
            m_DelayCoeffIndexLatchMapping[11] = YtfDelayCompBand2SlopeLatch;
            m_DelayCoeffIndexLatchMapping[12] = YtfDelayCompBand2RampLatch;
            m_DelayCoeffIndexLatchMapping[13] = YtfDelayCompBand2RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[14] = YtfDelayCompBand3StepLatch;
            m_DelayCoeffIndexLatchMapping[15] = YtfDelayCompBand3SlopeLatch;
            m_DelayCoeffIndexLatchMapping[16] = YtfDelayCompBand3RampLatch;
            m_DelayCoeffIndexLatchMapping[17] = YtfDelayCompBand3RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[18] = YtfDelayCompBand4StepLatch;
            m_DelayCoeffIndexLatchMapping[19] = YtfDelayCompBand4SlopeLatch;
            m_DelayCoeffIndexLatchMapping[20] = YtfDelayCompBand4RampLatch;
            m_DelayCoeffIndexLatchMapping[21] = YtfDelayCompBand4RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[22] = YtfDelayCompBand5StepLatch;
            m_DelayCoeffIndexLatchMapping[23] = YtfDelayCompBand5SlopeLatch;
            m_DelayCoeffIndexLatchMapping[24] = YtfDelayCompBand5RampLatch;
            m_DelayCoeffIndexLatchMapping[25] = YtfDelayCompBand5RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[26] = YtfDelayCompBand6StepLatch;
            m_DelayCoeffIndexLatchMapping[27] = YtfDelayCompBand6SlopeLatch;
            m_DelayCoeffIndexLatchMapping[28] = YtfDelayCompBand6RampLatch;
            m_DelayCoeffIndexLatchMapping[29] = YtfDelayCompBand6RampTimeLatch;

            m_DelayCoeffIndexLatchMapping[30] = YtfDelayCompBand2StepScanLatch;
            m_DelayCoeffIndexLatchMapping[31] = YtfDelayCompBand2SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[32] = YtfDelayCompBand2RampScanLatch;
            m_DelayCoeffIndexLatchMapping[33] = YtfDelayCompBand2RampTimeScanLatch;

            m_DelayCoeffIndexLatchMapping[34] = YtfDelayCompBand3StepScanLatch;
            m_DelayCoeffIndexLatchMapping[35] = YtfDelayCompBand3SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[36] = YtfDelayCompBand3RampScanLatch;
            m_DelayCoeffIndexLatchMapping[37] = YtfDelayCompBand3RampTimeScanLatch;

            m_DelayCoeffIndexLatchMapping[38] = YtfDelayCompBand4StepScanLatch;
            m_DelayCoeffIndexLatchMapping[39] = YtfDelayCompBand4SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[40] = YtfDelayCompBand4RampScanLatch;
            m_DelayCoeffIndexLatchMapping[41] = YtfDelayCompBand4RampTimeScanLatch;

            m_DelayCoeffIndexLatchMapping[42] = YtfDelayCompBand5StepScanLatch;
            m_DelayCoeffIndexLatchMapping[43] = YtfDelayCompBand5SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[44] = YtfDelayCompBand5RampScanLatch;
            m_DelayCoeffIndexLatchMapping[45] = YtfDelayCompBand5RampTimeScanLatch;

            m_DelayCoeffIndexLatchMapping[46] = YtfDelayCompBand6StepScanLatch;
            m_DelayCoeffIndexLatchMapping[47] = YtfDelayCompBand6SlopeScanLatch;
            m_DelayCoeffIndexLatchMapping[48] = YtfDelayCompBand6RampScanLatch;
            m_DelayCoeffIndexLatchMapping[49] = YtfDelayCompBand6RampTimeScanLatch;

            // -1 marks a coefficient as never written, so the first write of any non-negative
            // value goes through.
            m_CurrentDelayCoefficients = new Dictionary<int, int>(44);
            for (int i = 6; i < 50; i++)
            {
                m_CurrentDelayCoefficients[i] = -1;
            }
        }

        private void setBfcEnable(bool arg)
        {
            if (YtfBfcEnableLatch != null && YtfBfcEnableLatch.Bound == true)
            {
                int registerValue = 0;
                if (arg == true)
                    registerValue = 1;

                YtfBfcEnableLatch.Set(registerValue);

                // m_BfcEnable follows the argument only when the latch was actually written.
                m_BfcEnable = arg;
            }
        }
        
        /// <summary>
        /// Shifts the current band 4 bits up and ORs in the start band: (4, 3) gives 0x43 = 67.
        /// Bands below 16 keep the keys distinct.
        /// </summary>
        private uint ConstructHashKey(int currentlyInBand, int startedInBand)
        {
            uint key = (uint)0;

            key |= (uint)currentlyInBand;
            key <<= 4;
            key |= (uint)startedInBand;

            return key;
        }

        /// <summary>
        /// With a positive step adjust, each ramp is the table value plus its band's ramp factor ×
        /// sweepRateFactor plus the step adjust, truncated to int. For example, table 100, factor
        /// 2, sweepRateFactor 1.5 and step 5 give 108; SetDelayCompLatch then caps the value and
        /// skips unchanged ones.
        /// </summary>
        private void programRampAdjustRegisters(int stepAdjust, double sweepRateFactor, bool backedUp)
        {
            // These base indices match FindDelayCompLatchIndex for band 2 Ramp, and each +4 moves
            // up one band.
            int index = 12; // Base: ramp of band 2 in the backed up set
            if (backedUp == false)
            {
                index = 32; // Base: ramp of band 2 in the not backed up set
            }

            // The table is chosen by the same aligned flag UpdateDelayCompLatches uses, so
            // adjusted ramps start from the active set.
            Dictionary<int, int> src = m_OriginalDelayCoefficients;

            if (m_UseAlignedDelayCoefficients == true)
                src = m_AlignedDelayCoefficients;

            // A step adjust of 0 or less restores the unadjusted ramps, undoing the adjustments of
            // an earlier segment.
            if (stepAdjust > 0)
            {
                Ramp2Value = (int)(src[index] + m_Ramp2Adjust * sweepRateFactor + (stepAdjust));  // Band 2
                Ramp3Value = (int)(src[index + 4] + m_Ramp3Adjust * sweepRateFactor + (stepAdjust)); // Band 3
                Ramp4Value = (int)(src[index + 8] + m_Ramp4Adjust * sweepRateFactor + (stepAdjust)); // Band 4
                Ramp5Value = (int)(src[index + (12)] + m_Ramp5Adjust * sweepRateFactor + (stepAdjust)); // Band 5
                Ramp6Value = (int)(src[index + (16)] + m_Ramp6Adjust * sweepRateFactor + (stepAdjust)); // Band 6
            }
            else
            {
                Ramp2Value = src[index];
                Ramp3Value = src[index + (4)];
                Ramp4Value = src[index + (8)];
                Ramp5Value = src[index + (12)];
                Ramp6Value = src[index + (16)];
            }
        }
        /// <summary>
        /// Rows 1 to 5 only set base-class fields; rows 6 to 14 go through properties that write
        /// latches. Frequencies arrive in MHz for rows 2, 4, 5 and 8 and in GHz for rows 12 to 14,
        /// hence the ×1e6 or ×1e9, and row 3 is scaled by 1e9.
        /// </summary>
        private void CobaltYtfDehysteresisPulseWidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            // Row 0 and negative rows are ignored.
            if (index <= 0)
                return;

            double value = e.Value;

            switch (index)
            {
                case 1:
                    m_dehysteresisPulseWidthInMilliSecs = value;
                    break;

                case 2:
                    m_dehysteresisPulseMinSpanInHz = (value * 1.0e6);
                    break;

                case 3:
                    m_sweepRateInHzPerSecDehysterisisThreshold = (value * 1.0e9);
                    break;

                case 4:
                    m_backupPresweepFrequencyInHzDehysterisisThreshold = (value * 1.0e6);
                    break;

                case 5:
                    m_retraceFrequencyDeltaInHzDehysterisisThreshold = (value * 1.0e6);
                    break;

                case 6:
                    DehysteresisPulseShape = (int)value;
                    break;

                case 7:
                    ZeroFrequencyDwellTimeInMilliSec = value;
                    break;

                case 8:
                    DehysteresisMaxFreqInHz = (value * 1.0e6);
                    break;

                case 9:
                    MaxFreqDwellTimeInMilliSec = value;
                    break;

                case 10:
                    DehysteresisScanUpSweepRateInMHzPerMilliSec = value;
                    break;

                case 11:
                    DehysteresisScanDownSweepRateInMHzPerMilliSec = value;
                    break;

                case 12:
                    MiniDehysteresisBackupFrequency = (value * 1.0e9);
                    break;

                case 13:
                    DehysteresisBackupFrequencyThreshold = (value * 1.0e9);
                    break;

                case 14:
                    DehysteresisBackupMaxFreq = (value * 1.0e9);
                    break;

            }
        }

        /// <summary>
        /// Rows 0 to 5 go to the six scan-rate properties, and row 0 is also copied into the base
        /// field m_scanUpRateNormal. Row 6, the clamped rate, is only stored.
        /// </summary>
        private void CobaltYtfScanRatesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index)
            {
                case 0:
                    ScanUpRateNormal = value;
                    m_scanUpRateNormal = value;
                    break;

                case 1:
                    ScanUpRateAccuracy = value;
                    break;

                case 2:
                    ScanUpRateAlignment = value;
                    break;

                case 3:
                    ScanDownRateNormal = value;
                    break;

                case 4:
                    ScanDownRateAccuracy = value;
                    break;

                case 5:
                    ScanDownRateAlignment = value;
                    break;

                case 6:
                    m_scanUpRateNormalClampedRate = value;
                    break;
            }

        }

        /// <summary>
        /// Row 4 writes the slow sweep-rate latch; if that latch is unbound, the row falls through
        /// and is dropped. Row 5 sets the band select, and values are truncated to int.
        /// </summary>
        private void YtfDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
                return;

            int value = (int)e.Value;
            if (index == 4)
            {
                if (YtfDelayCompSlowSweepRateLatch != null && YtfDelayCompSlowSweepRateLatch.Bound == true)
                {
                    YtfDelayCompSlowSweepRateLatch.Set((uint)value);
                    return;
                }
            }
            if (index == 5)
            {
                PreselectorDelayCompBandSelect = (int)value;
                return;
            }
            // Rows 6 to 49 update the factory table and reach hardware only while the factory set
            // is active.
            if (index > 5 && index < 50)
            {
                m_OriginalDelayCoefficients[index] = value;

                if (m_UseAlignedDelayCoefficients == false)
                {
                    ManagedLatch latch = m_DelayCoeffIndexLatchMapping[index];
                    if ((m_CurrentDelayCoefficients[index] != value) && (latch != null && latch.Bound == true))
                    {
                        m_CurrentDelayCoefficients[index] = value;
                        latch.Set(value);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Row 2 switches sets, and only an actual switch triggers UpdateDelayCompLatches. Rows 6
        /// to 49 update the aligned table and reach hardware only while the aligned set is active.
        /// </summary>
        private void YtfAlignedDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = (int)e.Value;

            if (index <= 0)
                return;

            // e.Value is cast to int first, so 0.5 counts as 0 here. Any non-zero integer turns
            // the aligned set on, while PullDelayCompCalFiles requires exactly 1.0.
            if (index == 2)   // Use aligned delay coefficients
            {
                bool tmp = m_UseAlignedDelayCoefficients;

                if (value == 0)
                    m_UseAlignedDelayCoefficients = false;
                else
                    m_UseAlignedDelayCoefficients = true;

                if (tmp != m_UseAlignedDelayCoefficients)
                    UpdateDelayCompLatches();

                return;
            }
            else if (index > 5 && index < 50)
            {
                m_AlignedDelayCoefficients[index] = value;

                if (m_UseAlignedDelayCoefficients == true)
                {
                    ManagedLatch latch = m_DelayCoeffIndexLatchMapping[index];
                    if ((m_CurrentDelayCoefficients[index] != value) && (latch != null && latch.Bound == true))
                    {
                        m_CurrentDelayCoefficients[index] = value;
                        latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Rows 0 to 3 set the characterization temperature and time, the tuning slope and the
        /// tuning offset. Rows from 4 up fill the offset lookup table at row - 4, e.g. row 10 sets
        /// entry 6.
        /// </summary>
        private void YtfTuningCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index)
            {
                case 0:
                    TemperatureOfCharacterization = value;
                    break;
                case 1:
                    DateTimeOfCharacterization = value;
                    break;
                case 2:
                    TuningSlope = (int)value;
                    break;
                case 3:
                    TuningOffset = (short)value;
                    break;
                default:
                    index =  index-4;
                    SetArrTuningOffsetLookupTableData((uint)index, (int)value);
                    break;
            }
        }

        /// <summary>
        /// Rows 1 to 3 are the zero-, first- and second-order coefficients of the bandwidth model;
        /// other rows are ignored.
        /// </summary>
        private void CobaltYtfBandwidthModelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
                return;

            double value = e.Value;
            switch (index)
            {
                case 1:
                    m_zeroOrderCoeff = value;
                    break;
                case 2:
                    m_firstOrderCoeff = value;
                    break;
                case 3:
                    m_secondOrderCoeff = value;
                    break;
            }
        }

        /// <summary>
        /// The 32 rows come in four blocks of eight, and each row's position in its block (0 to 7)
        /// plus the block's two flags form the key. Rows 1-8 give (false, false), 9-16 (true,
        /// false), 17-24 (false, true) and 25-32 (true, true); e.g. row 11 becomes position 2 with
        /// (true, false).
        /// </summary>
        private void MaximumSweepRateMMWaveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
                return;

            int key = 0;

            switch (index)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    key = this.AssembleMaximumSweepRatesHashKey(index - 1, false, false);
                    break;

                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                    key = this.AssembleMaximumSweepRatesHashKey(index - 9, true, false);
                    break;

                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    key = this.AssembleMaximumSweepRatesHashKey(index - 17, false, true);
                    break;

                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                    key = this.AssembleMaximumSweepRatesHashKey(index - 25, true, true);
                    break;

                default:
                    break;
            }

            // The cal value is scaled by 1e9 before storage.
            double value = e.Value;
            value *= 1.0e9;

            // Overwrites any rate stored earlier under the same key.
            this.m_SavedMaxSweepRates[key] = value;
        }

        /// <summary>
        /// Row 1 is the enable flag, true for any non-zero value, and takes effect only at the next
        /// setupBfc call. Rows 2 to 4 are rounded to int and set the normal, accuracy and alignment
        /// settling times in ms through their latch-writing properties.
        /// </summary>
        private void mmWaveYtfBfcSettleTimesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index < 1)
                return;

            double value = e.Value;

            switch (index)
            {
                case 1:
                    // For setting the status, do not get from hardware: it messes with
                    // things, since in port mode the board is always "service disable"
                    m_bfcCalFileEnabled = Convert.ToBoolean(value);
                    break;

                case 2:
                    BfcSettlingNormalMode = Convert.ToInt32(value);
                    break;

                case 3:
                    BfcSettlingAccuracyMode = Convert.ToInt32(value);
                    break;

                case 4:
                    BfcSettlingAlignmentMode = Convert.ToInt32(value);
                    break;
            }
        }

        /// <summary>
        /// Only row 1 is used; it is stored unchanged in the base off-frequency field.
        /// </summary>
        private void mmWaveYtfOffFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                m_ytfOffFrequency = e.Value;
            }
        }

        /// <summary>
        /// Row 9 sets temperature compensation: exactly 1 after truncation to int enables it, and
        /// any other value disables it. This can override the enable done in Init.
        /// </summary>
        private void CobaltBiasBoardConfigRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 9)
            {

                int temperatureCompensationEnable = (int)e.Value;
                if (temperatureCompensationEnable == 1)
                {
                    TemperatureCompensationEnable = true;
                }
                else
                {
                    TemperatureCompensationEnable = false;
                }
            }
        }

        /// <summary>
        /// Only rows 0, 3, 6 and so on up to 18 are used, each setting the start frequency of band
        /// row / 3; e.g. row 9 sets band 3. Entries 7 to 25 keep their 50e9 default.
        /// </summary>
        private void MixingBandBreaksRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            int harmonicBand = 0;
            double value;

            switch (index)
            {
                case 0:
                    value = e.Value;
                    // row / 3 is exact because only multiples of 3 reach these cases.
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                case 3:
                    value = e.Value;
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                case 6:
                    value = e.Value;
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                case 9:
                    value = e.Value;
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                case 12:
                    value = e.Value;
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                case 15:
                    value = e.Value;
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                case 18:
                    value = e.Value;
                    harmonicBand = index / 3;
                    this.m_BandStartFrequencies[harmonicBand] = value;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Row 0 sets m_MaxStartDelta. Rows 1 to 13 each name a (current band, start band) pair,
        /// either staying in one band or crossing up from a lower one, and store their factor under
        /// that pair's key.
        /// </summary>
        private void DelayCompStepScanAdjustConstantsRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            int currentlyInBand = 0;
            int startedInBand = 0;
            uint key = 0;

            // Row 0 and unknown rows leave both bands at 0, so their value also lands under key 0,
            // a key only a (0, 0) lookup would read.
            switch (index)
            {
                case 0:
                    m_MaxStartDelta = value;
                    break;

                case 1:
                    currentlyInBand = 1;
                    startedInBand = 1;
                    break;

                case 2:
                    currentlyInBand = 2;
                    startedInBand = 2;
                    break;

                case 3:
                    currentlyInBand = 2;
                    startedInBand = 1;
                    break;

                case 4:
                    currentlyInBand = 3;
                    startedInBand = 3;
                    break;

                case 5:
                    currentlyInBand = 3;
                    startedInBand = 2;
                    break;

                case 6:
                    currentlyInBand = 4;
                    startedInBand = 4;
                    break;

                case 7:
                    currentlyInBand = 4;
                    startedInBand = 3;
                    break;

                case 8:
                    currentlyInBand = 4;
                    startedInBand = 2;
                    break;

                case 9:
                    currentlyInBand = 5;
                    startedInBand = 5;
                    break;

                case 10:
                    currentlyInBand = 5;
                    startedInBand = 4;
                    break;

                case 11:
                    currentlyInBand = 6;
                    startedInBand = 6;
                    break;

                case 12:
                    currentlyInBand = 6;
                    startedInBand = 5;
                    break;

                case 13:
                    currentlyInBand = 6;
                    startedInBand = 4;
                    break;

                default:
                    currentlyInBand = startedInBand = 0;
                    break;
            }

            // The key has the same shape as the lookup in CalculateDelayCompStepAdjustScan, where
            // the current band is the band being programmed and the start band is the user start
            // band.
            key = ConstructHashKey(currentlyInBand, startedInBand);

            if (false == m_stepFactors.ContainsKey(key.ToString()))
            {
                m_stepFactors[key] = value;
            }
        }

        /// <summary>
        /// Rows 0 to 4 give the ramp factors for bands 2 to 6 used by programRampAdjustRegisters;
        /// other rows are ignored.
        /// </summary>
        private void DelayCompRampAdjustConstantsRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index) // Get these directly from cal files.
            {
                case 0:
                    m_Ramp2Adjust = value;
                    break;

                case 1:
                    m_Ramp3Adjust = value;
                    break;

                case 2:
                    m_Ramp4Adjust = value;
                    break;

                case 3:
                    m_Ramp5Adjust = value;
                    break;

                case 4:
                    m_Ramp6Adjust = value;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Rows below 26 set the extra step count for that band, truncated to int; rows 26 and up
        /// are ignored.
        /// </summary>
        private void CobaltAdditionalStepAdjustRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = (int)e.Value;

            if (index < 26)
            {
                m_AdditionalStepAdjust[index] = value;
            }
        }
    }
}
