/*
 * Drives a radiated preselector filter board through hardware latches and switches. It maps band
 * selections to a path latch, turns a step attenuation in 0.5 steps into a 5-bit latch code, and
 * switches the preamp pair. Bind must attach every latch and switch before Init. Init sets m_sync
 * so every setter rewrites hardware, then loads tuning slopes, tuning offsets and per-filter RAM
 * offset tables from calibration files. A calibration-file change event fills a per-band
 * attenuation table that BandSelect applies. The EEPROM section converts tuning and RAM offset
 * calibration files to and from checksummed, network-byte-order EEPROM records, choosing the
 * record by file number.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Radiated filter control for the board variant that adds a third tuning voltage (Tune3) and a
    /// step attenuator. Each setter compares against a cached field and writes hardware only on
    /// change, or always while m_sync is true.
    /// </summary>
    public class RadiatedFilterControlRev1 : RadiatedFilterControl
    {
        #region Private Data Members

        /// <summary>
        /// Plain int constants rather than an enum, so they can be used directly as case labels
        /// against the int file numbers and BasicCalFile indices. Tuning and RAM offset files share
        /// a header layout: index 0 is temperature and index 1 is date/time.
        /// </summary>
        private class EepromCalDataEnum
        {
            public const int TuneTemperatureIndex = 0;
            public const int TuneDateTimeIndex = 1;
            /// <summary>
            /// EEPROM calibration file numbers, one per tuning voltage (V1, V2, V3) for each of
            /// slope, offset and RAM offset. WriteCalFile and ReadCalFile dispatch on exactly these
            /// nine values.
            /// </summary>
            public const int V1TuningSlopeFileNum = 4870;
            public const int V2TuningSlopeFileNum = 4871;
            public const int V3TuningSlopeFileNum = 4872;
            public const int V1TuningOffsetFileNum = 4880;
            public const int V2TuningOffsetFileNum = 4881;
            public const int V3TuningOffsetFileNum = 4882;
            public const int V1RamOffsetFileNum = 4890;
            public const int V2RamOffsetFileNum = 4891;
            public const int V3RamOffsetFileNum = 4892;
            /// <summary>
            /// Tuning files carry seven coefficients at indices 2 through 8, one per filter. With
            /// the two header entries this makes the nine indices the tuning EEPROM methods
            /// require.
            /// </summary>
            public const int FirstTuningIndex = 2;
            public const int LastTuningIndex = 8;
            /// <summary>
            /// RAM offset files carry 140 values at indices 2 through 141, so a complete file has
            /// 142 indices, which the RAM EEPROM methods check.
            /// </summary>
            public const int FirstRamOffsetIndex = 2;
            public const int LastRamOffsetIndex = 141;
        }

        /// <summary>
        /// Number of filters, F1 through F7. It sizes the per-filter loops in
        /// InitializeFilterLatches and the coefficient count of each tuning EEPROM record.
        /// </summary>
        private const int MAX_FILTERS = 7;
        private const int VTUNINGCOEFFLEN = 14;
        /// <summary>
        /// Byte length passed to VTuningAlignEepromData for every tuning record, whatever its
        /// voltage or kind.
        /// </summary>
        private const int VTUNINGBYTELEN = 26;
        /// <summary>
        /// Halved where it is used, giving 140 coefficients for V1 and V2 RAM offset records, one
        /// per index 2 through 141.
        /// </summary>
        private const int VRAMOFFSETCOEFFLEN = 280;
        /// <summary>
        /// Byte length of a V1 or V2 RAM offset record: 4 plus 288, so 292.
        /// </summary>
        private const int VRAMOFFSETBYTELEN = 4+288;
        /// <summary>
        /// Halved where it is used, giving 60 coefficients for the V3 RAM offset record. The V3
        /// write and read paths store only part of the 140 file indices, mapped through this value.
        /// </summary>
        private const int VRAMOFFSETCOEFFLEN_TUNE3 = 120;
        /// <summary>
        /// Byte length of the V3 RAM offset record: 4 plus 128, so 132.
        /// </summary>
        private const int VRAMOFFSETBYTELEN_TUNE3 = 4+128;

        #region Filter Latches
        //V2 and V3 New Latches
        public ManagedLatch RadRampDacTune3Latch;
        /// <summary>
        /// The latch fields are public and assigned from outside this class. Bind calls Bind on
        /// each one without a null check, so every field must be set before Bind runs.
        /// </summary>
        public ManagedLatch RadRampDacTune3ReadbackLatch;

        // V1 Tuning Slope
        public ManagedLatch RadTuningSlopeTune1F7Latch;

        // V2 Tuning Slope
        public ManagedLatch RadTuningSlopeTune2F7Latch;

        // V1 Tuning Offset
        public ManagedLatch RadTuningOffsetTune1F7Latch;

        // V2 Tuning Offset
        public ManagedLatch RadTuningOffsetTune2F7Latch;

        //V3 Tuning Slope
        public ManagedLatch RadTuningSlopeTune3F1Latch;
        /// <summary>
        /// V3 tuning slope latches for F1 through F7, loaded from the VTune3 slope calibration file
        /// by InitializeFilterLatches.
        /// </summary>
        public ManagedLatch RadTuningSlopeTune3F2Latch;
        public ManagedLatch RadTuningSlopeTune3F3Latch;
        public ManagedLatch RadTuningSlopeTune3F4Latch;
        public ManagedLatch RadTuningSlopeTune3F5Latch;
        public ManagedLatch RadTuningSlopeTune3F6Latch;
        public ManagedLatch RadTuningSlopeTune3F7Latch;

        //V3 Tuning Offset
        public ManagedLatch RadTuningOffsetTune3F1Latch;
        /// <summary>
        /// V3 tuning offset latches for F1 through F7, loaded from the VTune3 offset calibration
        /// file.
        /// </summary>
        public ManagedLatch RadTuningOffsetTune3F2Latch;
        public ManagedLatch RadTuningOffsetTune3F3Latch;
        public ManagedLatch RadTuningOffsetTune3F4Latch;
        public ManagedLatch RadTuningOffsetTune3F5Latch;
        public ManagedLatch RadTuningOffsetTune3F6Latch;
        public ManagedLatch RadTuningOffsetTune3F7Latch;

        /// <summary>
        /// Per-filter, per-tune lookup table data latches in write/read pairs.
        /// InitializeFilterLatches sets RadOffsetLookupTableAddressLatch before each write-data
        /// latch so that each word goes to its intended address.
        /// </summary>
        public ManagedLatch RadF7T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF7T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF7T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF7T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF1T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF1T3OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF2T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF2T3OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF3T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF3T3OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF4T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF4T3OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF5T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF5T3OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF6T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF6T3OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF7T3OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF7T3OffsetLookupTableReadDataLatch;

        /// <summary>
        /// EEPROM latches for the V3 records only; the V1 and V2 EEPROM latches used by the EEPROM
        /// methods come from the base class. Each is wrapped by a VTuningAlignEepromData or
        /// VRamOffsetAlignEepromData object built per call.
        /// </summary>
        public ManagedEepromLatch RadV3TuningSlopeEEProm;
        public ManagedEepromLatch RadV3TuningOffsetEEProm;
        public ManagedEepromLatch RadV3RamOffsetEEProm;
        #endregion

        /// <summary>
        /// Receives the 5-bit code computed in the RadVarStepAtt setter.
        /// </summary>
        public ManagedLatch RadVarStepAttLatch;

        #region Private cached latch data
        /// <summary>
        /// Resolved in Bind through GetHardware with an "as" cast, so each stays null until Bind
        /// runs, or if the named hardware is not a BasicSwitch.
        /// </summary>
        private BasicSwitch m_preampHighSwitch;
        private BasicSwitch m_preampLowSwitch;

        /// <summary>
        /// Last values written by the tuning setters. They only decide whether a write can be
        /// skipped; the tuning getters read the latch instead. InitializeFilterLatches sets the
        /// latches directly and does not update these fields.
        /// </summary>
        protected int m_RadTuningSlopeTune1F7;
        protected int m_RadTuningSlopeTune2F7;
        protected int m_RadTuningOffsetTune1F7;
        protected int m_RadTuningOffsetTune2F7;
        protected int m_RadTuningSlopeTune3F1;
        protected int m_RadTuningSlopeTune3F2;
        protected int m_RadTuningSlopeTune3F3;
        protected int m_RadTuningSlopeTune3F4;
        protected int m_RadTuningSlopeTune3F5;
        protected int m_RadTuningSlopeTune3F6;
        protected int m_RadTuningSlopeTune3F7;
        protected int m_RadTuningOffsetTune3F1;
        protected int m_RadTuningOffsetTune3F2;
        protected int m_RadTuningOffsetTune3F3;
        protected int m_RadTuningOffsetTune3F4;
        protected int m_RadTuningOffsetTune3F5;
        protected int m_RadTuningOffsetTune3F6;
        protected int m_RadTuningOffsetTune3F7;

        /// <summary>
        /// Last values written through the write-only lookup table properties, kept only for the
        /// change check.
        /// </summary>
        protected int m_RadF7T1OffsetLookupTableWriteData;
        protected int m_RadF7T2OffsetLookupTableWriteData;
        protected int m_RadF1T3OffsetLookupTableWriteData;
        protected int m_RadF2T3OffsetLookupTableWriteData;
        protected int m_RadF3T3OffsetLookupTableWriteData;
        protected int m_RadF4T3OffsetLookupTableWriteData;
        protected int m_RadF5T3OffsetLookupTableWriteData;
        protected int m_RadF6T3OffsetLookupTableWriteData;
        protected int m_RadF7T3OffsetLookupTableWriteData;
        /// <summary>
        /// Last value written to RadRampDacTune3Latch. Unlike the tuning getters, the
        /// RadRampDacTune3 getter returns this cache.
        /// </summary>
        protected uint m_RadRampDacTune3;

        /// <summary>
        /// Holds the attenuation after clamping to 0.0 to 15.5, not the raw value passed to the
        /// setter.
        /// </summary>
        protected double m_RadVarStepAtt;
        #endregion
                 
        /// <summary>
        /// Shadow of the preamp switch state. Init sets it to false without moving the switches.
        /// </summary>
        private bool m_PreampState;
        
        /// <summary>
        /// Maps a band's integer value, as a decimal string, to a boxed double attenuation. It is
        /// filled only by RFPreselVarStepAttChanged and read only by BandSelect.
        /// </summary>
        private Hashtable m_RfPreselVarStepAtten;
        #endregion

        #region Constructors
        /// <summary>
        /// Only builds the attenuation table; latches, switches and calibration subscriptions are
        /// attached later in Bind.
        /// </summary>
        public RadiatedFilterControlRev1()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RadiatedFilterControlRev1 object");
            m_RfPreselVarStepAtten = new Hashtable();
        }
        #endregion

        #region Properties

        //Sets RadVarStepAtt when this property is updated.
        public override RFPresel_BandLockEnum BandSelect
        {
            // Returns the stored band, not a readback of RadPathSelectLatch.
            get
            {
                return m_FilterBandSelected;
            }

            set
            {
                // m_sync forces the path latch to be rewritten even when the band is unchanged,
                // which Init relies on.
                if ((m_FilterBandSelected != value) || m_sync)
                {
                    m_FilterBandSelected = value;
                    // F1 to F7 map to Presel1 to Presel7, F7Over to Presel8 and F8Over to Presel9.
                    // Any other enum value is stored in m_FilterBandSelected but leaves the path
                    // latch as it was.
                    switch (value)
                    {
                        case RFPresel_BandLockEnum.RFPresel_F1:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel1);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F2:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel2);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F3:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel3);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F4:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel4);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F5:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel5);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F6:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel6);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F7:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel7);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F7Over:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel8);
                            break;

                        case RFPresel_BandLockEnum.RFPresel_F8Over:
                            RadPathSelectLatch.Set((int)RFPresel_RadiatedBand.Presel9);
                            break;

                        default:
                            break;

                    }
                }

                // The attenuation lookup runs on every set, even when the band is unchanged and
                // nothing was latched. The key is the band's integer value as a string, matching
                // the keys stored by RFPreselVarStepAttChanged. A band with no stored entry keeps
                // the attenuation already set.
                String filter = ((int)value).ToString();
                object stepAtten = m_RfPreselVarStepAtten[filter];
                if (stepAtten != null)
                {
                    // The cast unboxes, so the event must have stored a boxed double. Setting
                    // RadVarStepAtt again passes through its own change check, so an unchanged
                    // attenuation is not relatched unless m_sync is set.
                    RadVarStepAtt = (double)stepAtten;
                }
            }
        }

        public double RadVarStepAtt
        {
            // Returns the clamped value last latched.
            get
            {
                return m_RadVarStepAtt;
            }

            set
            {
                // The incoming raw value is compared with the stored clamped one. If 15.5 is
                // stored and 20.0 is set, the check passes, the value clamps back to 15.5 and the
                // same code 31 is latched again.
                if ((m_RadVarStepAtt != value) || m_sync)
                {
                    // Rejects any value that is not a whole multiple of 0.5. For 1.25, 1.25/0.5 is
                    // 2.5 and its ceiling is 3, so it throws. The check runs before clamping, so
                    // 20.0 or -3.0 pass it and are clamped afterwards.
                    if (Math.Ceiling(value/0.5) != (value/0.5)) 
                    {
                        throw new ArgumentException("RadiatedFilterControlRev1::set_RadVarStepAtt(): Invalid input. It has to be in 0.5 precision");
                    }

                    if (value > 15.5)
                    {
                        value = 15.5;
                    }

                    if (value < 0.0)
                    {
                        value = 0.0;
                    }

                    // Weight of each code bit: bit 0 is 0.5, bit 1 is 1, bit 2 is 2, bit 3 is 4
                    // and bit 4 is 8. These sum to 15.5, the upper clamp.
                    double[] powerOf2_array = { 0.5, 1.0, 2.0, 4.0, 8.0 };

                    double rem = value;
                    int attenValueToLatch = 0;

                    // Greedy decomposition from the largest weight down, setting bit i when the
                    // remainder holds that weight. For 5.5: 8 does not fit; 4 fits (remainder 1.5,
                    // code 8); 2 does not; 1 fits (remainder 0.5, code 10); 0.5 fits (remainder 0,
                    // code 11). For any valid input the code equals value times 2.
                    for (int i = powerOf2_array.Length - 1; i > -1; i--)
                    {
                        if (Math.Floor(rem / powerOf2_array[i]) > 0)
                        {
                            rem -= (Math.Floor(rem / powerOf2_array[i]) * powerOf2_array[i]);
                            attenValueToLatch = attenValueToLatch + (int)Math.Pow(2, i);
                        }
                    }

                    // The cache is updated before the latch write, so if Set throws, the cache
                    // already holds the new value.
                    m_RadVarStepAtt = value;
                    RadVarStepAttLatch.Set((int)attenValueToLatch);
                    // Waits 0.1 ms after each attenuator change before returning.
                    SystemTimer.Tarry(0.0001);
                }
            }
        }

        public bool RadiatedPreampState
        {
            // Returns the shadow flag, not a hardware readback.
            get
            {
                return m_PreampState;
            }
            set
            {
                if ((value != m_PreampState) || m_sync)
                {
                    m_PreampState = value;
                    // Both preamp switches always take the same position. They are null until Bind
                    // has run, so setting this property earlier throws.
                    m_preampHighSwitch.SwitchPosition = m_PreampState ? BasicSwitch.PositionEnum.True : BasicSwitch.PositionEnum.False;
                    m_preampLowSwitch.SwitchPosition = m_PreampState ? BasicSwitch.PositionEnum.True : BasicSwitch.PositionEnum.False;

                    // Preamp switches take 20ms to settle before driver is allowed to toggle
                    SystemTimer.Tarry(20e-3);
                }
            }
        }

        public uint RadRampDacTune3
        {
            // Returns the cache, so it reflects the last value written, not a read of
            // RadRampDacTune3ReadbackLatch.
            get
            {
                return m_RadRampDacTune3;
            }
            set
            {
                if (m_RadRampDacTune3 != value || m_sync)
                {
                    // When the latch is null, the value is not cached either, so a later set of
                    // the same value still tries to write.
                    if (RadRampDacTune3Latch != null)
                    {
                        m_RadRampDacTune3 = value;
                        RadRampDacTune3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune1F7
        {
           // Every get reads the hardware latch, so it shows what the board holds, including
           // values that InitializeFilterLatches wrote directly. The getter has no null check,
           // unlike the setter.
           get
            {
                int latchValue = 0;
                RadTuningSlopeTune1F7Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                // Same pattern as every tuning setter below: write only on change or under m_sync,
                // and record the value only when the latch exists.
                if (m_RadTuningSlopeTune1F7 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F7Latch != null)
                    {
                        m_RadTuningSlopeTune1F7 = value;
                        RadTuningSlopeTune1F7Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune2F7
        {
            // V2 counterpart of the V1 F7 slope property; the getter reads the latch and the
            // setter is cache-gated.
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune2F7Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune2F7 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F7Latch != null)
                    {
                        m_RadTuningSlopeTune2F7 = value;
                        RadTuningSlopeTune2F7Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune1F7
        {
            // V1 F7 tuning offset; read from hardware on get, cache-gated on set.
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune1F7Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune1F7 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F7Latch != null)
                    {
                        m_RadTuningOffsetTune1F7 = value;
                        RadTuningOffsetTune1F7Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F7
        {
            // V2 F7 tuning offset; same read-from-latch getter and cache-gated setter.
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune2F7Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune2F7 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F7Latch != null)
                    {
                        m_RadTuningOffsetTune2F7 = value;
                        RadTuningOffsetTune2F7Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F1
        {
            // V3 slope properties for F1 through F7 follow; each wraps its own latch with the same
            // get and set behaviour.
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F1Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F1 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F1Latch != null)
                    {
                        m_RadTuningSlopeTune3F1 = value;
                        RadTuningSlopeTune3F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F2
        {
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F2Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F2 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F2Latch != null)
                    {
                        m_RadTuningSlopeTune3F2 = value;
                        RadTuningSlopeTune3F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F3
        {
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F3Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F3 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F3Latch != null)
                    {
                        m_RadTuningSlopeTune3F3 = value;
                        RadTuningSlopeTune3F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F4
        {
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F4Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F4 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F4Latch != null)
                    {
                        m_RadTuningSlopeTune3F4 = value;
                        RadTuningSlopeTune3F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F5
        {
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F5Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F5 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F5Latch != null)
                    {
                        m_RadTuningSlopeTune3F5 = value;
                        RadTuningSlopeTune3F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F6
        {
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F6Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F6 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F6Latch != null)
                    {
                        m_RadTuningSlopeTune3F6 = value;
                        RadTuningSlopeTune3F6Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F7
        {
            get
            {
                int latchValue = 0;
                RadTuningSlopeTune3F7Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningSlopeTune3F7 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F7Latch != null)
                    {
                        m_RadTuningSlopeTune3F7 = value;
                        RadTuningSlopeTune3F7Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F1
        {
            // V3 offset properties for F1 through F7 follow, with the same behaviour as the V3
            // slope properties.
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F1Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F1 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F1Latch != null)
                    {
                        m_RadTuningOffsetTune3F1 = value;
                        RadTuningOffsetTune3F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F2
        {
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F2Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F2 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F2Latch != null)
                    {
                        m_RadTuningOffsetTune3F2 = value;
                        RadTuningOffsetTune3F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F3
        {
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F3Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F3 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F3Latch != null)
                    {
                        m_RadTuningOffsetTune3F3 = value;
                        RadTuningOffsetTune3F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F4
        {
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F4Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F4 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F4Latch != null)
                    {
                        m_RadTuningOffsetTune3F4 = value;
                        RadTuningOffsetTune3F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F5
        {
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F5Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F5 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F5Latch != null)
                    {
                        m_RadTuningOffsetTune3F5 = value;
                        RadTuningOffsetTune3F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F6
        {
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F6Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F6 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F6Latch != null)
                    {
                        m_RadTuningOffsetTune3F6 = value;
                        RadTuningOffsetTune3F6Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F7
        {
            get
            {
                int latchValue = 0;
                RadTuningOffsetTune3F7Latch.Get(ref latchValue);
                return latchValue;
            }
            set
            {
                if (m_RadTuningOffsetTune3F7 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F7Latch != null)
                    {
                        m_RadTuningOffsetTune3F7 = value;
                        RadTuningOffsetTune3F7Latch.Set(value);
                    }
                }
            }
        }

        public int F7T1OffsetLookupTableWriteData
        {
            // Write-only: there is no getter, and the paired read-data latch is not wrapped by a
            // property here. The setter writes whatever address RadOffsetLookupTableAddressLatch
            // currently holds, so callers set that address first, as InitializeFilterLatches does.
            set
            {
                if ((m_RadF7T1OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF7T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF7T1OffsetLookupTableWriteData = value;
                        RadF7T1OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F7T2OffsetLookupTableWriteData
        {
            // Tune2 counterpart for F7, with the same write-only, cache-gated behaviour.
            set
            {
                if ((m_RadF7T2OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF7T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF7T2OffsetLookupTableWriteData = value;
                        RadF7T2OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        //V3 Offset Look up Table
        public int F1T3OffsetLookupTableWriteData
        {
            // Per-filter V3 lookup table data writers for F1 through F7, each cache-gated like the
            // F7 Tune1 and Tune2 writers.
            set
            {
                if ((m_RadF1T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF1T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF1T3OffsetLookupTableWriteData = value;
                        RadF1T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F2T3OffsetLookupTableWriteData
        {
            set
            {
                if ((m_RadF2T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF2T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF2T3OffsetLookupTableWriteData = value;
                        RadF2T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F3T3OffsetLookupTableWriteData
        {
            set
            {
                if ((m_RadF3T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF3T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF3T3OffsetLookupTableWriteData = value;
                        RadF3T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F4T3OffsetLookupTableWriteData
        {
            set
            {
                if ((m_RadF4T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF4T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF4T3OffsetLookupTableWriteData = value;
                        RadF4T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F5T3OffsetLookupTableWriteData
        {
            set
            {
                if ((m_RadF5T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF5T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF5T3OffsetLookupTableWriteData = value;
                        RadF5T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F6T3OffsetLookupTableWriteData
        {
            set
            {
                if ((m_RadF6T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF6T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF6T3OffsetLookupTableWriteData = value;
                        RadF6T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }

        public int F7T3OffsetLookupTableWriteData
        {
            set
            {
                if ((m_RadF7T3OffsetLookupTableWriteData != value) || m_sync)
                {
                    if (RadF7T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF7T3OffsetLookupTableWriteData = value;
                        RadF7T3OffsetLookupTableWriteDataLatch.Set(value);

                    }
                }
            }
        }
        #endregion

        #region Public Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // The base class binds its own latches first, including the V1 and V2 latches and the
            // EEPROM latches that the methods below use.
            base.Bind(hwMgr);

            // Any latch field still null here throws a NullReferenceException, so every public
            // latch must be assigned before Bind.
            RadRampDacTune3Latch.Bind(hwMgr);
            RadRampDacTune3ReadbackLatch.Bind(hwMgr);

            RadTuningSlopeTune1F7Latch.Bind(hwMgr);
            RadTuningSlopeTune2F7Latch.Bind(hwMgr);

            RadTuningOffsetTune1F7Latch.Bind(hwMgr);
            RadTuningOffsetTune2F7Latch.Bind(hwMgr);

            RadTuningSlopeTune3F1Latch.Bind(hwMgr);
            RadTuningSlopeTune3F2Latch.Bind(hwMgr);
            RadTuningSlopeTune3F3Latch.Bind(hwMgr);
            RadTuningSlopeTune3F4Latch.Bind(hwMgr);
            RadTuningSlopeTune3F5Latch.Bind(hwMgr);
            RadTuningSlopeTune3F6Latch.Bind(hwMgr);
            RadTuningSlopeTune3F7Latch.Bind(hwMgr);

            RadTuningOffsetTune3F1Latch.Bind(hwMgr);
            RadTuningOffsetTune3F2Latch.Bind(hwMgr);
            RadTuningOffsetTune3F3Latch.Bind(hwMgr);
            RadTuningOffsetTune3F4Latch.Bind(hwMgr);
            RadTuningOffsetTune3F5Latch.Bind(hwMgr);
            RadTuningOffsetTune3F6Latch.Bind(hwMgr);
            RadTuningOffsetTune3F7Latch.Bind(hwMgr);

            RadF7T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF7T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF7T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF7T2OffsetLookupTableReadDataLatch.Bind(hwMgr);

            RadF1T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF1T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF2T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF2T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF3T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF3T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF4T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF4T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF5T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF5T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF6T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF6T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF7T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF7T3OffsetLookupTableReadDataLatch.Bind(hwMgr);

            RadV3TuningSlopeEEProm.Bind(hwMgr);
            RadV3TuningOffsetEEProm.Bind(hwMgr);

            RadV3RamOffsetEEProm.Bind(hwMgr);

            RadVarStepAttLatch.Bind(hwMgr);

            // The "as" cast yields null if the named hardware is missing or is not a BasicSwitch,
            // and RadiatedPreampState would then throw on its next set.
            m_preampHighSwitch = hwMgr.GetHardware("RadiatedHiBandPreamp") as BasicSwitch;
            m_preampLowSwitch = hwMgr.GetHardware("RadiatedLoBandPreamp") as BasicSwitch;

            // Latch Rad. Preselector RF path attenuation values when the value gets updated.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("RFPreselStepAttenuator") as BasicCalFile;
            if (calFile != null)
            {
                // From here on, every item change in the step attenuator calibration file updates
                // the per-band table. If that file is absent, the table stays empty and BandSelect
                // never changes the attenuation.
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselVarStepAttChanged);
            }
        }

        public override void Init()
        {
            // While m_sync is true, every cache-gated setter writes hardware even when the new
            // value equals the cache, so the board is brought fully in line with software state.
            m_sync = true;

            // Loads tuning latches and RAM lookup tables from calibration data before the sweep
            // controls are set.
            InitializeFilterLatches();

            SweepEnable = false;
            UseRampDac = false;
            FastSweepEnable = false;

            // Only the shadow flag is cleared here; the preamp switches are not moved until
            // RadiatedPreampState is next set to a different value or set under m_sync.
            m_PreampState = false;

            ResetSweepStrobe();

            // Cleared last so that later setters go back to skipping unchanged values.
            m_sync = false;
        }

        public override void InitializeFilterLatches()
        {
            // Initialize Filter Tuning Slope and Offset
            BasicCalFile tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune1") as BasicCalFile;
            // Filter 1 takes calibration index 8, while filters 2 through 7 take indices 2 through
            // 7, so F1's coefficient sits at the end of the file. The same mapping applies to
            // every slope and offset file. The V1 and V2 files are used without a null check.
            RadTuningSlopeTune1F1Latch.Set((int)tmpBasicCalFile[8]);
            RadTuningSlopeTune1F2Latch.Set((int)tmpBasicCalFile[2]);
            RadTuningSlopeTune1F3Latch.Set((int)tmpBasicCalFile[3]);
            RadTuningSlopeTune1F4Latch.Set((int)tmpBasicCalFile[4]);
            RadTuningSlopeTune1F5Latch.Set((int)tmpBasicCalFile[5]);
            RadTuningSlopeTune1F6Latch.Set((int)tmpBasicCalFile[6]);
            RadTuningSlopeTune1F7Latch.Set((int)tmpBasicCalFile[7]);

            tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune2") as BasicCalFile;
            RadTuningSlopeTune2F1Latch.Set((int)tmpBasicCalFile[8]);
            RadTuningSlopeTune2F2Latch.Set((int)tmpBasicCalFile[2]);
            RadTuningSlopeTune2F3Latch.Set((int)tmpBasicCalFile[3]);
            RadTuningSlopeTune2F4Latch.Set((int)tmpBasicCalFile[4]);
            RadTuningSlopeTune2F5Latch.Set((int)tmpBasicCalFile[5]);
            RadTuningSlopeTune2F6Latch.Set((int)tmpBasicCalFile[6]);
            RadTuningSlopeTune2F7Latch.Set((int)tmpBasicCalFile[7]);

            tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune1") as BasicCalFile;
            RadTuningOffsetTune1F1Latch.Set((int)tmpBasicCalFile[8]);
            RadTuningOffsetTune1F2Latch.Set((int)tmpBasicCalFile[2]);
            RadTuningOffsetTune1F3Latch.Set((int)tmpBasicCalFile[3]);
            RadTuningOffsetTune1F4Latch.Set((int)tmpBasicCalFile[4]);
            RadTuningOffsetTune1F5Latch.Set((int)tmpBasicCalFile[5]);
            RadTuningOffsetTune1F6Latch.Set((int)tmpBasicCalFile[6]);
            RadTuningOffsetTune1F7Latch.Set((int)tmpBasicCalFile[7]);

            tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune2") as BasicCalFile;
            RadTuningOffsetTune2F1Latch.Set((int)tmpBasicCalFile[8]);
            RadTuningOffsetTune2F2Latch.Set((int)tmpBasicCalFile[2]);
            RadTuningOffsetTune2F3Latch.Set((int)tmpBasicCalFile[3]);
            RadTuningOffsetTune2F4Latch.Set((int)tmpBasicCalFile[4]);
            RadTuningOffsetTune2F5Latch.Set((int)tmpBasicCalFile[5]);
            RadTuningOffsetTune2F6Latch.Set((int)tmpBasicCalFile[6]);
            RadTuningOffsetTune2F7Latch.Set((int)tmpBasicCalFile[7]);

            //V3 Tuning Slope

            tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune3") as BasicCalFile;
            // The VTune3 slope file is optional; if it is absent, the V3 slope latches keep
            // whatever they held.
            if(tmpBasicCalFile != null)
            {
                RadTuningSlopeTune3F1Latch.Set((int)tmpBasicCalFile[8]);
                RadTuningSlopeTune3F2Latch.Set((int)tmpBasicCalFile[2]);
                RadTuningSlopeTune3F3Latch.Set((int)tmpBasicCalFile[3]);
                RadTuningSlopeTune3F4Latch.Set((int)tmpBasicCalFile[4]);
                RadTuningSlopeTune3F5Latch.Set((int)tmpBasicCalFile[5]);
                RadTuningSlopeTune3F6Latch.Set((int)tmpBasicCalFile[6]);
                RadTuningSlopeTune3F7Latch.Set((int)tmpBasicCalFile[7]);
            }

            tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune3") as BasicCalFile;
            // The VTune3 offset file is treated the same way: V3 offsets load only when the file
            // is present.
            if(tmpBasicCalFile != null)
            {
                RadTuningOffsetTune3F1Latch.Set((int)tmpBasicCalFile[8]);
                RadTuningOffsetTune3F2Latch.Set((int)tmpBasicCalFile[2]);
                RadTuningOffsetTune3F3Latch.Set((int)tmpBasicCalFile[3]);
                RadTuningOffsetTune3F4Latch.Set((int)tmpBasicCalFile[4]);
                RadTuningOffsetTune3F5Latch.Set((int)tmpBasicCalFile[5]);
                RadTuningOffsetTune3F6Latch.Set((int)tmpBasicCalFile[6]);
                RadTuningOffsetTune3F7Latch.Set((int)tmpBasicCalFile[7]);
            }

            // Initialize Filter Ram Lookup table offset values
            BasicCalFile ramOffsetAddr = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetAddressRev1") as BasicCalFile;

            // For each filter, how many lookup table words to write and the starting address.
            // These come from the address calibration file as pairs: filter i uses index 2(i+1)
            // for length and 2(i+1)+1 for address, so F1 uses 2 and 3 and F7 uses 14 and 15.
            double[] offsetLenArray = new double[7];
            double[] offsetAddrArray = new double[7];

            for (int i = 0; i < MAX_FILTERS; i++)
            {
                offsetLenArray[i] = ramOffsetAddr[2 * (i + 1)];
                offsetAddrArray[i] = ramOffsetAddr[2 * (i + 1) + 1];
            }

            // The RAM offset files for all three tunes are indexed without null checks, unlike the
            // optional V3 tuning files.
            BasicCalFile VTune1_tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune1") as BasicCalFile;
            BasicCalFile VTune2_tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune2") as BasicCalFile;
            BasicCalFile VTune3_tmpBasicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune3") as BasicCalFile;

            // Each array gives every filter a 20-entry slot: filter n uses positions 20n to
            // 20n+19, 140 positions in all.
            double[] vtune1OffsetArray = new double[20 * MAX_FILTERS];
            double[] vtune2OffsetArray = new double[20 * MAX_FILTERS];
            double[] vtune3OffsetArray = new double[20 * MAX_FILTERS];

            // Positions 0 to 19, filter 1's slot, come from calibration indices 122 to 141, the
            // end of the file. This matches the tuning files, where F1 is stored last.
            for (int j = 0; j < 20; j++)
            {
                vtune1OffsetArray[j] = VTune1_tmpBasicCalFile[j + 122];
                vtune2OffsetArray[j] = VTune2_tmpBasicCalFile[j + 122];
                vtune3OffsetArray[j] = VTune3_tmpBasicCalFile[j + 122];
            }

            // Positions 20 to 139 come from indices 2 to 121, since k minus 18 maps position 20 to
            // index 2 and position 139 to index 121. Filters 2 to 7 therefore keep their file
            // order.
            for (int k = 20; k < 20 * MAX_FILTERS; k++)
            {
                vtune1OffsetArray[k] = VTune1_tmpBasicCalFile[k - 18];
                vtune2OffsetArray[k] = VTune2_tmpBasicCalFile[k - 18];
                vtune3OffsetArray[k] = VTune3_tmpBasicCalFile[k - 18];
            }

            int offset = 0;

            for (int n = 0; n < MAX_FILTERS; n++)
            {
                // Writes as many words as the length entry gives, starting at the filter's slot.
                // If the length is 0, nothing is written for that filter.
                for (int m = 0; m < offsetLenArray[n]; m++)
                {
                    // The address is latched before the three write-data latches, so each set of
                    // Tune1, Tune2 and Tune3 words lands at the current address.
                    RadOffsetLookupTableAddressLatch.Set((int)offsetAddrArray[n]);

                    // Selects the filter's own write-data latches. The value at a given offset
                    // goes to the same address for all three tunes.
                    switch (n)
                    {
                        case 0:
                            RadF1T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF1T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF1T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        case 1:
                            RadF2T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF2T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF2T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        case 2:
                            RadF3T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF3T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF3T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        case 3:
                            RadF4T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF4T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF4T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        case 4:
                            RadF5T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF5T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF5T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        case 5:
                            RadF6T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF6T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF6T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        case 6:
                            RadF7T1OffsetLookupTableWriteDataLatch.Set((int)vtune1OffsetArray[offset]);
                            RadF7T2OffsetLookupTableWriteDataLatch.Set((int)vtune2OffsetArray[offset]);
                            RadF7T3OffsetLookupTableWriteDataLatch.Set((int)vtune3OffsetArray[offset]);
                            break;

                        default:
                            break;
                    }

                    // Advances through the slot and the board address together. For F1 at address
                    // A with length 3, positions 0 to 2 go to A, A+1 and A+2.
                    offset++;
                    offsetAddrArray[n]++;
                }

                // Jumps to the next filter's slot start, whatever length the previous filter used,
                // so a short table leaves the rest of its slot unused.
                offset = (n + 1) * 20;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Stores the changed value under the index as a string. BandSelect looks up the band's
        /// integer value as a string, so calibration index n applies to the band whose enum value
        /// is n. A repeated index overwrites the earlier entry.
        /// </summary>
        private void RFPreselVarStepAttChanged(object sender, CalFileChangedEventArgs e)
        {
            String filter = e.Index.ToString();
            m_RfPreselVarStepAtten[filter] = e.Value;
        }

        #endregion

        #region Eeprom File I/O
        //Writes RF/Radiated Filter Tuning File - Seperates v1 and v2 data to be latched into eprom 
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Tuning slope and tuning offset files share one record format and RAM offset files
            // another, so the six tuning numbers go to one writer and the three RAM numbers to the
            // other.
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    WriteTuningAlignEepromData(fileN, file);
                    break;
                case EepromCalDataEnum.V1RamOffsetFileNum:
                case EepromCalDataEnum.V2RamOffsetFileNum:
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    WriteRamAlignEepromData(fileN, file);
                    break;
                default:
                    // An unsupported file number is only traced; nothing is written and no
                    // exception is raised.
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("RadiatedFilterControlRev1::WriteCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        //Reads RF/Radiated Filter Tuning File - Seperates v1 and v2 data read from eprom
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Mirrors WriteCalFile's dispatch. An unsupported file number is traced and leaves the
            // file untouched.
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    ReadTuningAlignEepromData(fileN, file);
                    break;
                case EepromCalDataEnum.V1RamOffsetFileNum:
                case EepromCalDataEnum.V2RamOffsetFileNum:
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    ReadRamAlignEepromData(fileN, file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("RadiatedFilterControl::ReadCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        //Writes V1,V2 and V3 RF/Radiated Filter Tuning data to eprom
        protected override void WriteTuningAlignEepromData(int fileN, BasicCalFile file)
        {
            // Picks the EEPROM latch for the file number; every tuning record has MAX_FILTERS
            // coefficients and VTUNINGBYTELEN bytes. Any other number returns at once without
            // touching the file.
            VTuningAlignEepromData VTuningData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV1TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV2TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV3TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV1TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV2TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV3TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                default:
                    return;
            }

            // The file must have exactly nine indices (temperature, date/time and seven
            // coefficients), or an exception is thrown before anything is written.
            if ((file.Indices == null) || (file.Indices.Count != 9))
            {
                string errString = string.Format("RadiatedFilterControlRev1::WriteTuningAlignEepromData({0}): DataTable count error", file.FileName);
                throw new Exception(errString);
            }

            // Each index is filled into the record in memory. An out-of-range index throws before
            // Write, so the EEPROM is left unchanged.
            foreach (int index in file.Indices)
            {
                double val = file[index];

                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Stored as hundredths of a unit in a short, in network byte order. For
                        // 25.37, 2537.5 is truncated to 2537. The cast truncates toward zero, so
                        // the +0.5 rounds to nearest only for non-negative values; -10.004 becomes
                        // -999.
                        VTuningData.VTuningTemp = IPAddress.HostToNetworkOrder((short)(val * 100 + 0.5));
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        // The date/time value is converted through EepromConverter to a 64-bit
                        // EEPROM form.
                        VTuningData.VTuningDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        if ((index >= EepromCalDataEnum.FirstTuningIndex) && (index <= EepromCalDataEnum.LastTuningIndex))
                        {
                            // Index 2 goes to coefficient 0 and index 8 to coefficient 6, each
                            // cast to ushort, which keeps only the integer part.
                            VTuningData.VTuningCoefficients[index - EepromCalDataEnum.FirstTuningIndex] = (ushort)val;
                        }
                        else
                        {
                            // An index outside 0 to 8 throws, even when the total count of nine is
                            // right.
                            string errString = string.Format("RadiatedFilterControlRev1::WriteTuningAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw new Exception(errString);
                        }
                        break;
                }
            }

            // The checksum is computed after every field is set and stored in network byte order;
            // Write comes last, so a throw earlier leaves the EEPROM as it was.
            VTuningData.CheckSum = IPAddress.HostToNetworkOrder(VTuningData.ComputeCheckSum());
            VTuningData.Write();
        }

        //Reads V1,V2 and V3 RF/Radiated Filter Tuning data from eprom
        protected override void ReadTuningAlignEepromData(int fileN, BasicCalFile file)
        {
            // Uses the same latch selection as the writer, so a file number reads back the record
            // it wrote.
            VTuningAlignEepromData VTuningData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV1TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV2TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV3TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV1TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV2TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    VTuningData = new VTuningAlignEepromData(RadV3TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                default:
                    return;
            }

            // The count check happens before any EEPROM read.
            if ((file.Indices == null) || (file.Indices.Count != 9))
            {
                string errString = string.Format("RadiatedFilterControlRev1::ReadTuningAlignEepromData({0}): DataTable count error", file.FileName);
                throw new Exception(errString);
            }

            // The record is read and verified before the file is changed, so a checksum failure
            // leaves the file as it was.
            VTuningData.Read();

            // The stored checksum is in network order and is converted back before it is compared
            // with one computed over the fields just read.
            if (IPAddress.NetworkToHostOrder(VTuningData.CheckSum) != VTuningData.ComputeCheckSum())
            {
                string errString = string.Format("RadiatedFilterControlRev1::ReadTuningAlignEepromData(): {0} Checksum failure", VTuningData.EepromLatch.Name);
                throw new Exception(errString);
            }
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Undoes the write encoding: a stored 2537 becomes 25.37.
                        file[index] = IPAddress.NetworkToHostOrder(VTuningData.VTuningTemp) / 100.0;
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(VTuningData.VTuningDateTime);
                        break;
                    default:
                        if ((index >= EepromCalDataEnum.FirstTuningIndex) && (index <= EepromCalDataEnum.LastTuningIndex))
                        {
                            // Coefficient k goes back to index k plus 2, so index 2 receives
                            // coefficient 0.
                            file[index] = VTuningData.VTuningCoefficients[index - EepromCalDataEnum.FirstTuningIndex];
                        }
                        else
                        {
                            string errstring = string.Format("RadiatedFilterControlRev1::ReadTuningAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw new Exception(errstring);
                        }
                        break;
                }
            }
        }

        //Writes V1, V2 and V3 RF/Radiated Filter Ram Offset data to eprom
        protected override void WriteRamAlignEepromData(int fileN, BasicCalFile file)
        { 
            // Same structure as the tuning writer, but with RAM offset records and a 142-index
            // layout.
            VRamOffsetAlignEepromData VRamOffsetData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1RamOffsetFileNum:
                    // V1 and V2 records hold 140 coefficients in 292 bytes.
                    VRamOffsetData = new VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, VRAMOFFSETCOEFFLEN/2, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    VRamOffsetData = new VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, VRAMOFFSETCOEFFLEN/2, VRAMOFFSETBYTELEN);
                    break;  
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    // The V3 record holds 60 coefficients in 132 bytes, so only part of the file's
                    // values are stored.
                    VRamOffsetData = new VRamOffsetAlignEepromData(RadV3RamOffsetEEProm, VRAMOFFSETCOEFFLEN_TUNE3/2, VRAMOFFSETBYTELEN_TUNE3);
                    break;
                default:
                    return;
            }

            // The file must have exactly 142 indices, or nothing is written.
            if ((file.Indices == null) || (file.Indices.Count != 142))
            {
                string errString = string.Format("RadiatedFilterControlRev1::WriteRamAlignEepromData({0}): DataTable count error", file.FileName);
                throw new Exception(errString);
            }

            foreach (int index in file.Indices)
            {
                // Header indices 0 and 1 are encoded exactly as in the tuning records.
                double val = file.GetValue(index);

                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        VRamOffsetData.VRamOffsetTemp = IPAddress.HostToNetworkOrder((short)(val * 100 + 0.5));
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        VRamOffsetData.VRamOffsetDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        if ((index >= EepromCalDataEnum.FirstRamOffsetIndex) && (index <= EepromCalDataEnum.LastRamOffsetIndex))
                        {
                            // For V3 the file's index space is compressed into 60 coefficients.
                            // Indices 122 to 141 map to coefficients 0 to 19 and indices 82 to 121
                            // map to coefficients 20 to 59. Indices 2 to 81 are skipped and not
                            // stored.
                            if (fileN == EepromCalDataEnum.V3RamOffsetFileNum)
                            {
                                // For index 122, 122 minus (2 + 120) gives coefficient 0; for
                                // index 141 it gives 19.
                                if (index>= (EepromCalDataEnum.FirstRamOffsetIndex+VRAMOFFSETCOEFFLEN_TUNE3))
                                {
                                    VRamOffsetData.VRamOffsetCoefficients[index - (EepromCalDataEnum.FirstRamOffsetIndex+VRAMOFFSETCOEFFLEN_TUNE3)] = (ushort)val;
                                }
                                else if (index>= (EepromCalDataEnum.FirstRamOffsetIndex+80))
                                {
                                    // Index 82 minus (2 + 60) gives coefficient 20, and index 121
                                    // gives 59, following on from the 20 entries above.
                                    VRamOffsetData.VRamOffsetCoefficients[index - (EepromCalDataEnum.FirstRamOffsetIndex+VRAMOFFSETCOEFFLEN_TUNE3/2)] = (ushort)val;
                                }
                            }
                            else
                            {
                                // For V1 and V2, index 2 goes to coefficient 0 and index 141 to
                                // coefficient 139.
                                VRamOffsetData.VRamOffsetCoefficients[index - EepromCalDataEnum.FirstRamOffsetIndex] = (ushort)val;
                            }
                        }
                        else
                        {
                            string errString = string.Format("RadiatedFilterControlRev1::WriteRamAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw new Exception(errString);
                        }
                        break;
                }
            }

            // The checksum covers the filled fields and is stored in network order before the
            // single Write.
            VRamOffsetData.CheckSum = IPAddress.HostToNetworkOrder(VRamOffsetData.ComputeCheckSum());
            VRamOffsetData.Write();
        }
            
        //Reads V1, V2 and V3 RF/Radiated Filter Ram Offset data from eprom
        protected override void ReadRamAlignEepromData(int fileN, BasicCalFile file)
        { 
            // Selects the same latches and sizes as the RAM writer for each file number.
            VRamOffsetAlignEepromData VRamOffsetData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1RamOffsetFileNum:
                    VRamOffsetData = new VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, VRAMOFFSETCOEFFLEN/2, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    VRamOffsetData = new VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, VRAMOFFSETCOEFFLEN/2, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    VRamOffsetData = new VRamOffsetAlignEepromData(RadV3RamOffsetEEProm, VRAMOFFSETCOEFFLEN_TUNE3/2, VRAMOFFSETBYTELEN_TUNE3);    
                    break;
                default:
                    return;
            }

            if ((file.Indices == null) || (file.Indices.Count != 142))
            {
                string errString = string.Format("RadiatedFilterControlRev1::ReadRamAlignEepromData({0}): DataTable count error", file.FileName);
                throw new Exception(errString);
            }

            // The record is read and verified before any file index is changed.
            VRamOffsetData.Read();

            // A checksum mismatch throws and leaves the file as it was.
            if (IPAddress.NetworkToHostOrder(VRamOffsetData.CheckSum) != VRamOffsetData.ComputeCheckSum())
            {
                string errString = string.Format("RadiatedFilterControlRev1::ReadRamAlignEepromData(): {0} Checksum failure", VRamOffsetData.EepromLatch.Name);
                throw new Exception(errString);
            }
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Decodes the temperature from hundredths in network order; a stored 2537
                        // becomes 25.37.
                        file[index] = IPAddress.NetworkToHostOrder(VRamOffsetData.VRamOffsetTemp) / 100.0;
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(VRamOffsetData.VRamOffsetDateTime);
                        break;
                    default:
                        if ((index >= EepromCalDataEnum.FirstRamOffsetIndex) && (index <= EepromCalDataEnum.LastRamOffsetIndex))
                        {
                            // Reverses the V3 write mapping: coefficients 0 to 19 go back to
                            // indices 122 to 141, and coefficients 20 to 59 go back to indices 82
                            // to 121.
                            if (fileN == EepromCalDataEnum.V3RamOffsetFileNum)
                            {
                                if (index >= (EepromCalDataEnum.FirstRamOffsetIndex + VRAMOFFSETCOEFFLEN_TUNE3))
                                {
                                    file[index] = VRamOffsetData.VRamOffsetCoefficients[index - (EepromCalDataEnum.FirstRamOffsetIndex + VRAMOFFSETCOEFFLEN_TUNE3)];
                                }
                                else if (index >= (EepromCalDataEnum.FirstRamOffsetIndex + 80))
                                {
                                    file[index] = VRamOffsetData.VRamOffsetCoefficients[index - (EepromCalDataEnum.FirstRamOffsetIndex + VRAMOFFSETCOEFFLEN_TUNE3/2)];
                                }
                                else
                                {
                                    // Indices 2 to 81 have no V3 EEPROM storage, so they are set
                                    // to 0 on read.
                                    file.SetValue(index, 0, false);
                                }
                            }
                            else
                            {
                                // For V1 and V2, coefficient k goes back to index k plus 2.
                                file[index] = VRamOffsetData.VRamOffsetCoefficients[index - EepromCalDataEnum.FirstRamOffsetIndex];
                            }
                        }
                        else
                        {
                            // An index outside 0 to 141 throws partway through the loop, so
                            // earlier indices may already have been filled from the EEPROM.
                            string errString = string.Format("RadiatedFilterControlRev1::ReadRamAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw new Exception(errString);
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
