/*
 * Measures the front-end switching gain with the CAL source switched into the input, and keeps the
 * calibration tables in the cal-file database and in the CAL source flash in step. Bind resolves
 * the hardware. Init then loads the PAACalibrationData records, the default settings and a
 * temperature baseline, and builds one zero-span sweep segment per record. getGainError caches
 * results by preamp route, gain and temperature step; when an entry has expired it saves hardware
 * state, measures each record's frequency, writes deltas to PAAAlignmentData and restores state.
 * WriteCalFile stores a cal file and its MD5-derived checksum in flash, and ReadCalFile copies
 * flash back into the database when only flash passes its checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
    /// <summary>
    /// Overrides Bind, Init, WriteCalFile and ReadCalFile of SnapshotAlignment. Bind must run
    /// before Init, because Init reads the thermometer and the synthesizer and buildSegments calls
    /// into the signal route. Init must run before getGainError, which relies on m_PAACalDataList,
    /// m_DefaultSetting, m_SystemTemperature and m_Segments. The saved hardware state lives in
    /// single fields, so two overlapping alignments on one instance would overwrite each other's
    /// snapshot.
    /// </summary>
    public class PAASwitchingGain : SnapshotAlignment
    {
        #region PAA Entities

        /// <summary>
        /// Holds four tuning values that GetPAADefaultSettings reads from entries 0 to 3 of the
        /// PAADefaultSettings file. getGainError uses TemperatureDelta as the size of one
        /// temperature step in the cache key and TimeDeltaInSecond as the lifetime of a cache
        /// entry. RBWReferenceInHz serves as both the IF bandwidth and the first video bandwidth of
        /// the measurement, and SleepTimeInMilliSecond is the pause after each point's hardware
        /// setup.
        /// </summary>
        public class PAADefaultSetting
        {
            /// <summary>
            /// Size of one temperature step, in the thermometer's units. GetTemperatureFactor
            /// divides the drift from the Init baseline by this value.
            /// </summary>
            private double m_TemperatureDelta;
            /// <summary>
            /// Truncated to whole seconds when getGainError builds the TimeSpan for a new
            /// BandwidthInfo, so 90.9 becomes 90 seconds.
            /// </summary>
            private double m_TimeDeltaInSecond;
            /// <summary>
            /// Copied into both IfBw and VideoBandwidths[0] of the measurement config, and from
            /// there into GetCompLeadDelay.
            /// </summary>
            private double m_RBWReferenceInHz;
            /// <summary>
            /// Cast to int for Thread.Sleep, so fractions are dropped. A value of 0 gives
            /// Thread.Sleep(0), which only yields the rest of the time slice.
            /// </summary>
            private double m_SleepTimeInMilliSecond;

            public PAADefaultSetting()
            {
                // Every value starts at zero, and GetPAADefaultSettings overwrites all four
                // through its object initializer.
                m_TemperatureDelta = 0.0;
                m_TimeDeltaInSecond = 0.0;
                m_RBWReferenceInHz = 0.0;
                m_SleepTimeInMilliSecond = 0.0;
            }

            public double TemperatureDelta
            {
                get { return m_TemperatureDelta; }
                set { m_TemperatureDelta = value; }
            }

            public double TimeDeltaInSecond
            {
                get { return m_TimeDeltaInSecond; }
                set { m_TimeDeltaInSecond = value; }
            }

            public double RBWReferenceInHz
            {
                get { return m_RBWReferenceInHz; }
                set { m_RBWReferenceInHz = value; }
            }

            public double SleepTimeInMilliSecond
            {
                get { return m_SleepTimeInMilliSecond; }
                set { m_SleepTimeInMilliSecond = value; }
            }
        }

        // "PAACalibrationData"
        public enum PAACalDataInformationEnum
        {
            /// <summary>
            /// Each member is the position of a value inside one calibration record, and the cal
            /// file, the flash byte image and every switch in this class index records by these
            /// numbers. Frequency, FrequencyBand and DACValue occupy 0 to 2 and PreampOn_30dB is 3.
            /// PreampOff_0dB through PreampOff_70dB run from 4 to 39 in 2 dB steps, so
            /// PreampOff_NdB sits at 4 + N/2; for example PreampOff_10dB is 9.
            /// </summary>
            Frequency = 0,
            FrequencyBand,
            DACValue,
            PreampOn_30dB, // PreampOn & ElecAttenuator(-10 to 70), 8 Record
            PreampOff_0dB, // PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator( 0 to  2), 8 Record
            PreampOff_2dB, // PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator( 2 to  4), 8 Record
            PreampOff_4dB, // PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator( 4 to  6), 8 Record
            PreampOff_6dB, // PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator( 6 to  8), 8 Record
            PreampOff_8dB, // PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator( 8 to 10), 8 Record
            PreampOff_10dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(10 to 12), 8 Record
            PreampOff_12dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(12 to 14), 8 Record
            PreampOff_14dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(14 to 16), 8 Record
            PreampOff_16dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(16 to 18), 8 Record
            PreampOff_18dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(18 to 20), 8 Record
            PreampOff_20dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(20 to 22), 8 Record
            PreampOff_22dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(22 to 24), 8 Record
            PreampOff_24dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(24 to 26), 8 Record
            PreampOff_26dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(26 to 28), 8 Record
            PreampOff_28dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(28 to 30), 8 Record
            PreampOff_30dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(30 to 32), 8 Record
            PreampOff_32dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(32 to 34), 8 Record
            PreampOff_34dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(34 to 36), 8 Record
            PreampOff_36dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(36 to 38), 8 Record
            PreampOff_38dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(38 to 40), 8 Record
            PreampOff_40dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(40 to 42), 8 Record
            PreampOff_42dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(42 to 44), 8 Record
            PreampOff_44dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(44 to 46), 8 Record
            PreampOff_46dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(46 to 48), 8 Record
            PreampOff_48dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(48 to 50), 8 Record
            PreampOff_50dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(50 to 52), 8 Record
            PreampOff_52dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(52 to 54), 8 Record
            PreampOff_54dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(54 to 56), 8 Record
            PreampOff_56dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(56 to 58), 8 Record
            PreampOff_58dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(58 to 60), 8 Record
            PreampOff_60dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(60 to 62), 8 Record
            PreampOff_62dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(62 to 64), 8 Record
            PreampOff_64dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(64 to 66), 8 Record
            PreampOff_66dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(66 to 68), 8 Record
            PreampOff_68dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(68 to 70), 8 Record
            PreampOff_70dB,// PreampOff & ElecAttenuator( 0 to 70) ~ ElecAttenuator(  70    ), 8 Record
            /// <summary>
            /// Equals 40, the number of doubles in one record. File and byte-image lengths are
            /// checked and split by this value, so adding a member changes the stored layout and
            /// needs a matching case in each switch that reads or writes records.
            /// </summary>
            ElementCount
        }

        /// <summary>
        /// One 40-value record from PAACalibrationData or from the flash image: a frequency, its
        /// mix band, a CAL source DAC setting and 37 amplitude columns. GetAlignmentPoints picks
        /// one column per record as the calibrated amplitude. GetCalDataFromFile,
        /// ByteArrayToCalDataList, CalDataListToByteArray and UpdateDataFileFromFlash read or write
        /// the fields in enum order.
        /// </summary>
        public class PAACalibrationDataInformation
        {
            /// <summary>
            /// In Hz. SetAlignmentDataToFile compares it exactly against 50.0E6, and buildSegments
            /// uses it as both start and stop of the record's sweep segment.
            /// </summary>
            private double m_Frequency;
            /// <summary>
            /// Stored in files and in flash as a double and read back through an int cast, so the
            /// stored value must be an exact integer member of the enum.
            /// </summary>
            private MixFreqBandRouteSelectEnum m_FrequencyBand;
            /// <summary>
            /// Stored as a double and truncated by an int cast on read. CurrentGroupSetting loads
            /// it into the CAL source before it sets the output frequency.
            /// </summary>
            private int m_DACValue;
            /// <summary>
            /// The column used whenever the front end is not in PreampBypass, because GetIndex maps
            /// every non-bypass route to this column.
            /// </summary>
            private double m_PreampOn_30dB;
            /// <summary>
            /// First of 36 bypass columns. GetIndex picks the column at offset (int)(attenuation /
            /// 2) from this one, so both 10 dB and 11 dB select PreampOff_10dB.
            /// </summary>
            private double m_PreampOff_0dB;
            private double m_PreampOff_2dB;
            private double m_PreampOff_4dB;
            private double m_PreampOff_6dB;
            private double m_PreampOff_8dB;
            private double m_PreampOff_10dB;
            private double m_PreampOff_12dB;
            private double m_PreampOff_14dB;
            private double m_PreampOff_16dB;
            private double m_PreampOff_18dB;
            private double m_PreampOff_20dB;
            private double m_PreampOff_22dB;
            private double m_PreampOff_24dB;
            private double m_PreampOff_26dB;
            private double m_PreampOff_28dB;
            private double m_PreampOff_30dB;
            private double m_PreampOff_32dB;
            private double m_PreampOff_34dB;
            private double m_PreampOff_36dB;
            private double m_PreampOff_38dB;
            private double m_PreampOff_40dB;
            private double m_PreampOff_42dB;
            private double m_PreampOff_44dB;
            private double m_PreampOff_46dB;
            private double m_PreampOff_48dB;
            private double m_PreampOff_50dB;
            private double m_PreampOff_52dB;
            private double m_PreampOff_54dB;
            private double m_PreampOff_56dB;
            private double m_PreampOff_58dB;
            private double m_PreampOff_60dB;
            private double m_PreampOff_62dB;
            private double m_PreampOff_64dB;
            private double m_PreampOff_66dB;
            private double m_PreampOff_68dB;
            private double m_PreampOff_70dB;

            /// <summary>
            /// The band defaults to RFBand0 and every number to zero. Fields that are absent from a
            /// short trailing group in a flash image keep these defaults when
            /// ByteArrayToCalDataList fills the record.
            /// </summary>
            public PAACalibrationDataInformation()
            {
                m_Frequency = 0.0;
                m_FrequencyBand = MixFreqBandRouteSelectEnum.RFBand0;
                m_DACValue = 0;
                m_PreampOn_30dB = 0.0;
                m_PreampOff_0dB = 0.0;
                m_PreampOff_2dB = 0.0;
                m_PreampOff_4dB = 0.0;
                m_PreampOff_6dB = 0.0;
                m_PreampOff_8dB = 0.0;
                m_PreampOff_10dB = 0.0;
                m_PreampOff_12dB = 0.0;
                m_PreampOff_14dB = 0.0;
                m_PreampOff_16dB = 0.0;
                m_PreampOff_18dB = 0.0;
                m_PreampOff_20dB = 0.0;
                m_PreampOff_22dB = 0.0;
                m_PreampOff_24dB = 0.0;
                m_PreampOff_26dB = 0.0;
                m_PreampOff_28dB = 0.0;
                m_PreampOff_30dB = 0.0;
                m_PreampOff_32dB = 0.0;
                m_PreampOff_34dB = 0.0;
                m_PreampOff_36dB = 0.0;
                m_PreampOff_38dB = 0.0;
                m_PreampOff_40dB = 0.0;
                m_PreampOff_42dB = 0.0;
                m_PreampOff_44dB = 0.0;
                m_PreampOff_46dB = 0.0;
                m_PreampOff_48dB = 0.0;
                m_PreampOff_50dB = 0.0;
                m_PreampOff_52dB = 0.0;
                m_PreampOff_54dB = 0.0;
                m_PreampOff_56dB = 0.0;
                m_PreampOff_58dB = 0.0;
                m_PreampOff_60dB = 0.0;
                m_PreampOff_62dB = 0.0;
                m_PreampOff_64dB = 0.0;
                m_PreampOff_66dB = 0.0;
                m_PreampOff_68dB = 0.0;
                m_PreampOff_70dB = 0.0;
            }

            public double Frequency
            {
                get { return m_Frequency; }
                set { m_Frequency = value; }
            }
            public MixFreqBandRouteSelectEnum FrequencyBand
            {
                get { return m_FrequencyBand; }
                set { m_FrequencyBand = value; }
            }
            public int DACValue
            {
                get { return m_DACValue; }
                set { m_DACValue = value; }
            }
            public double PreampOn_30dB
            {
                get { return m_PreampOn_30dB; }
                set { m_PreampOn_30dB = value; }
            }
            public double PreampOff_0dB
            {
                get { return m_PreampOff_0dB; }
                set { m_PreampOff_0dB = value; }
            }
            public double PreampOff_2dB
            {
                get { return m_PreampOff_2dB; }
                set { m_PreampOff_2dB = value; }
            }
            public double PreampOff_4dB
            {
                get { return m_PreampOff_4dB; }
                set { m_PreampOff_4dB = value; }
            }
            public double PreampOff_6dB
            {
                get { return m_PreampOff_6dB; }
                set { m_PreampOff_6dB = value; }
            }
            public double PreampOff_8dB
            {
                get { return m_PreampOff_8dB; }
                set { m_PreampOff_8dB = value; }
            }
            public double PreampOff_10dB
            {
                get { return m_PreampOff_10dB; }
                set { m_PreampOff_10dB = value; }
            }
            public double PreampOff_12dB
            {
                get { return m_PreampOff_12dB; }
                set { m_PreampOff_12dB = value; }
            }
            public double PreampOff_14dB
            {
                get { return m_PreampOff_14dB; }
                set { m_PreampOff_14dB = value; }
            }
            public double PreampOff_16dB
            {
                get { return m_PreampOff_16dB; }
                set { m_PreampOff_16dB = value; }
            }
            public double PreampOff_18dB
            {
                get { return m_PreampOff_18dB; }
                set { m_PreampOff_18dB = value; }
            }
            public double PreampOff_20dB
            {
                get { return m_PreampOff_20dB; }
                set { m_PreampOff_20dB = value; }
            }
            public double PreampOff_22dB
            {
                get { return m_PreampOff_22dB; }
                set { m_PreampOff_22dB = value; }
            }
            public double PreampOff_24dB
            {
                get { return m_PreampOff_24dB; }
                set { m_PreampOff_24dB = value; }
            }
            public double PreampOff_26dB
            {
                get { return m_PreampOff_26dB; }
                set { m_PreampOff_26dB = value; }
            }
            public double PreampOff_28dB
            {
                get { return m_PreampOff_28dB; }
                set { m_PreampOff_28dB = value; }
            }
            public double PreampOff_30dB
            {
                get { return m_PreampOff_30dB; }
                set { m_PreampOff_30dB = value; }
            }
            public double PreampOff_32dB
            {
                get { return m_PreampOff_32dB; }
                set { m_PreampOff_32dB = value; }
            }
            public double PreampOff_34dB
            {
                get { return m_PreampOff_34dB; }
                set { m_PreampOff_34dB = value; }
            }
            public double PreampOff_36dB
            {
                get { return m_PreampOff_36dB; }
                set { m_PreampOff_36dB = value; }
            }
            public double PreampOff_38dB
            {
                get { return m_PreampOff_38dB; }
                set { m_PreampOff_38dB = value; }
            }
            public double PreampOff_40dB
            {
                get { return m_PreampOff_40dB; }
                set { m_PreampOff_40dB = value; }
            }
            public double PreampOff_42dB
            {
                get { return m_PreampOff_42dB; }
                set { m_PreampOff_42dB = value; }
            }
            public double PreampOff_44dB
            {
                get { return m_PreampOff_44dB; }
                set { m_PreampOff_44dB = value; }
            }
            public double PreampOff_46dB
            {
                get { return m_PreampOff_46dB; }
                set { m_PreampOff_46dB = value; }
            }
            public double PreampOff_48dB
            {
                get { return m_PreampOff_48dB; }
                set { m_PreampOff_48dB = value; }
            }
            public double PreampOff_50dB
            {
                get { return m_PreampOff_50dB; }
                set { m_PreampOff_50dB = value; }
            }
            public double PreampOff_52dB
            {
                get { return m_PreampOff_52dB; }
                set { m_PreampOff_52dB = value; }
            }
            public double PreampOff_54dB
            {
                get { return m_PreampOff_54dB; }
                set { m_PreampOff_54dB = value; }
            }
            public double PreampOff_56dB
            {
                get { return m_PreampOff_56dB; }
                set { m_PreampOff_56dB = value; }
            }
            public double PreampOff_58dB
            {
                get { return m_PreampOff_58dB; }
                set { m_PreampOff_58dB = value; }
            }
            public double PreampOff_60dB
            {
                get { return m_PreampOff_60dB; }
                set { m_PreampOff_60dB = value; }
            }
            public double PreampOff_62dB
            {
                get { return m_PreampOff_62dB; }
                set { m_PreampOff_62dB = value; }
            }
            public double PreampOff_64dB
            {
                get { return m_PreampOff_64dB; }
                set { m_PreampOff_64dB = value; }
            }
            public double PreampOff_66dB
            {
                get { return m_PreampOff_66dB; }
                set { m_PreampOff_66dB = value; }
            }
            public double PreampOff_68dB
            {
                get { return m_PreampOff_68dB; }
                set { m_PreampOff_68dB = value; }
            }
            public double PreampOff_70dB
            {
                get { return m_PreampOff_70dB; }
                set { m_PreampOff_70dB = value; }
            }
        }

        /// <summary>
        /// One measurement point, built by GetAlignmentPoints for each calibration record in the
        /// same order as m_Segments, so getGainError can pair point i with segment i.
        /// CurrentGroupSetting applies the point's route, band, attenuators, frequency and DAC
        /// value. The measurement loop fills AmplitudeMeasured, and SetAlignmentDataToFile writes
        /// calibrated minus measured minus the reference delta.
        /// </summary>
        public class PAAAlignmentPointInformation
        {
            /// <summary>
            /// Column offset from GetIndex, shared by every point of one run.
            /// SetAlignmentDataToFile adds i * 40 to it to find record i's cell in
            /// PAAAlignmentData.
            /// </summary>
            private int m_Index;
            /// <summary>
            /// Copied from the record. CurrentGroupSetting writes it to the CAL source before the
            /// output frequency.
            /// </summary>
            private int m_DACValue;
            /// <summary>
            /// Selects the mix band route on the front end, and selects the 4 GHz or 8 GHz second
            /// LO in CurrentGroupSetting.
            /// </summary>
            private MixFreqBandRouteSelectEnum m_FrequencyBand;
            /// <summary>
            /// Set by GetAlignmentPoints to the front end's current route. CurrentGroupSetting
            /// applies it and forces the synthesizer's preamp mode when it is Preamp.
            /// </summary>
            private FESignalRoute.PreampRouteSelectEnum m_PreampRoute;
            private double m_Frequency;
            /// <summary>
            /// Taken from the gain argument of GetAlignmentPoints; getGainError passes 30 or 10
            /// here, and CurrentGroupSetting writes it to the mechanical attenuator.
            /// </summary>
            private double m_MechAttenuator;
            /// <summary>
            /// getGainError passes FELossAfterSwitch here, which is 0.0, so the electronic
            /// attenuator value is set to 0 dB for every point.
            /// </summary>
            private double m_ElecAttenuator;
            /// <summary>
            /// The average from DoCalculateResult over sm_AcqCount samples. It stays 0.0 for points
            /// that are skipped.
            /// </summary>
            private double m_AmplitudeMeasured;
            /// <summary>
            /// The column value from the calibration record. Exactly 999.0 makes getGainError skip
            /// the point and SetAlignmentDataToFile leave its cell unwritten.
            /// </summary>
            private double m_AmplitudeCalibrated;

            public PAAAlignmentPointInformation()
            {
                m_Index = 0;
                m_DACValue = 0;
                m_FrequencyBand = MixFreqBandRouteSelectEnum.RFBand0;
                // The default route is PreampBypass, but GetAlignmentPoints always overwrites it
                // with the caller's route.
                m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                m_Frequency = 0.0;
                m_MechAttenuator = 0.0;
                m_ElecAttenuator = 0.0;
                m_AmplitudeMeasured = 0.0;
                m_AmplitudeCalibrated = 0.0;
            }

            public int Index
            {
                get { return m_Index; }
                set { m_Index = value; }
            }
            public int DACValue
            {
                get { return m_DACValue; }
                set { m_DACValue = value; }
            }
            public MixFreqBandRouteSelectEnum FrequencyBand
            {
                get { return m_FrequencyBand; }
                set { m_FrequencyBand = value; }
            }
            public FESignalRoute.PreampRouteSelectEnum PreampRoute
            {
                get { return m_PreampRoute; }
                set { m_PreampRoute = value; }
            }
            public double Frequency
            {
                get { return m_Frequency; }
                set { m_Frequency = value; }
            }
            public double MechAttenuator
            {
                get { return m_MechAttenuator; }
                set { m_MechAttenuator = value; }
            }
            public double ElecAttenuator
            {
                get { return m_ElecAttenuator; }
                set { m_ElecAttenuator = value; }
            }
            public double AmplitudeMeasured
            {
                get { return m_AmplitudeMeasured; }
                set { m_AmplitudeMeasured = value; }
            }
            public double AmplitudeCalibrated
            {
                get { return m_AmplitudeCalibrated; }
                set { m_AmplitudeCalibrated = value; }
            }
        }

        // "CALSourceCalibratorLevel50MHz"
        public class CALSourceCalibratorLevel50MHzInformation
        {
            /// <summary>
            /// These four fields hold cal file 630 in file order: adjustment time, DAC value,
            /// target amplitude and adjustment temperature. GetCalDataFromFile fills them only when
            /// the file has exactly four entries, truncating the first two to int. UpdateFlash
            /// packs them back into four doubles, 32 bytes, for the CAL source.
            /// </summary>
            private int m_AdjustmentTime;
            private int m_DACValue;
            private double m_TargetAmplitude;
            private double m_AdjustmentTemperature;

            public CALSourceCalibratorLevel50MHzInformation()
            {
                m_AdjustmentTime = 0;
                m_DACValue = 0;
                m_TargetAmplitude = 0.0;
                m_AdjustmentTemperature = 0.0;
            }

            public int AdjustmentTime
            {
                get { return m_AdjustmentTime; }
                set { m_AdjustmentTime = value; }
            }
            public int DACValue
            {
                get { return m_DACValue; }
                set { m_DACValue = value; }
            }
            public double TargetAmplitude
            {
                get { return m_TargetAmplitude; }
                set { m_TargetAmplitude = value; }
            }
            public double AdjustmentTemperature
            {
                get { return m_AdjustmentTemperature; }
                set { m_AdjustmentTemperature = value; }
            }
        }

        /// <summary>
        /// Cache key for m_SavedKeys. The constructor truncates each part to Int16, so gains of
        /// 10.0 and 10.9 give equal keys. Two keys match only when route, truncated gain and
        /// temperature factor all agree.
        /// </summary>
        public class HashtableKey
        {
            private Int16 m_PreampRouteIndex;
            private Int16 m_AttenuatorValueIndex;
            private Int16 m_TemperatureFactorIndex;

            /// <summary>
            /// Each argument is converted with a plain cast. The route's enum value, the gain in dB
            /// and the temperature step have to fit in Int16 for keys to stay distinct.
            /// </summary>
            public HashtableKey(FESignalRoute.PreampRouteSelectEnum PreampRoute, double AttenuatorValue, int TemperatureFactor)
            {
                m_PreampRouteIndex = (Int16)PreampRoute;
                m_AttenuatorValueIndex = (Int16)AttenuatorValue;
                m_TemperatureFactorIndex = (Int16)TemperatureFactor;
            }

            public override Int32 GetHashCode()
            {
                return (ushort)(m_PreampRouteIndex << 16) | (ushort)(m_AttenuatorValueIndex << 8) | (ushort)m_TemperatureFactorIndex;
            }

            /// <summary>
            /// Compares the three truncated fields. Hashtable calls it to confirm a match after a
            /// hash lookup.
            /// </summary>
            public override bool Equals(Object arg)
            {
                HashtableKey key = (HashtableKey)arg;
                return (m_PreampRouteIndex == key.m_PreampRouteIndex)
                    && (m_AttenuatorValueIndex == key.m_AttenuatorValueIndex)
                    && (m_TemperatureFactorIndex == key.m_TemperatureFactorIndex);
            }
        }

        #endregion

        /// <summary>
        /// Samples per acquisition. It is set as AcquisitionPoints of the measurement config, used
        /// as the BucketSignal size, and passed to DoCalculateResult as the number of samples to
        /// average, so these three must stay equal.
        /// </summary>
        private const int sm_AcqCount = 20;

        /// <summary>
        /// Init sets this to false. It becomes true only after a complete alignment run has written
        /// PAAAlignmentData; a run that throws leaves the previous value.
        /// </summary>
        private bool m_PAAAlignmentFinished;
        public bool PAAAlignmentFinished
        {
            get { return m_PAAAlignmentFinished; }
            set { m_PAAAlignmentFinished = value; }
        }

        /// <summary>
        /// This field and the ones that follow hold hardware settings captured by saveCurrentState
        /// and written back by RecallCurrentState.
        /// </summary>
        private int currentSegIndex;
        /// <summary>
        /// Read from the synthesizer in harmonic LO mode. GetBandBreakIndex treats capability[i]
        /// and capability[i + 1] as the bounds of interval i, and buildSegments uses its length as
        /// SegmentCount.
        /// </summary>
        private double[] capability;
        /// <summary>
        /// True from the constructor and not changed in this class. While it is true, getGainError
        /// returns the raw gain without measuring unless the caller's config has StartSegment set.
        /// </summary>
        protected bool needFirSegCheck;

        private double currentMachAtt;
        private double currentElecAtt;
        private double currentAifVarAtt;
        private FESignalRoute.ElecAttenRouteSelectEnum currentElecAttRoute;

        /// <summary>
        /// Thermometer reading taken in Init. Each getGainError call measures drift from it, so the
        /// temperature factor stays 0 until the reading has moved by a full TemperatureDelta.
        /// </summary>
        private double m_SystemTemperature;
        /// <summary>
        /// Maps HashtableKey to BandwidthInfo. An entry is stored only after an alignment run, and
        /// Clear empties the table.
        /// </summary>
        private Hashtable m_SavedKeys;
        /// <summary>
        /// Sweep segments from buildSegments in m_PAACalDataList order. getGainError indexes it
        /// with the same i as the alignment points, so both must come from the same calibration
        /// data.
        /// </summary>
        private ArrayList m_Segments;
        /// <summary>
        /// Records loaded from PAACalibrationData in Init. Each getGainError alignment turns them
        /// into alignment points.
        /// </summary>
        private ArrayList m_PAACalDataList;

        private PAADefaultSetting m_DefaultSetting;

        /// <summary>
        /// Hardware fields resolved by name in Bind. Most are dereferenced without a null check.
        /// </summary>
        private SacqBucketGenerator m_BucketGenerator;
        private SecondLO m_SecondLO;
        private Gain m_AifVarAttenuator;
        private CALSourceRev1 m_CALSource;
        private CalSignalsLiteP2 m_CalSignal;
        private DoubleVCOSynthesizer m_Synth;
        private FESignalRoute m_SAFecSignalRoute;
        private GainCompensator m_GainCompensator;
        private CompensatorList m_CompensatorList;
        private RFCalInputSwitch m_RFCalInputSwitch;
        private LOFilterOnFrontEnd m_LOFilterOnFrontEnd;
        private EconomyUWaveSAFrontEndRev3 m_UWFrontEnd;
        private AnalogThermometerLite1 m_AnalogThermometer;
        private IFFreqRespCompensator m_IFFreqRespCompensator;
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl;
        /// <summary>
        /// Public and not created in this class, so it must be assigned before Bind, which calls
        /// its Bind. getGainError writes 0 to it before an alignment and 1 afterwards, unless the
        /// caller asks to keep internal sweep on.
        /// </summary>
        public ManagedLatch ml_IntSwpEnable;
        /// <summary>
        /// Supplies the double buffers for the BucketSignal created on each alignment run;
        /// DoCalculateResult reads them back as double[].
        /// </summary>
        private SegmentedMemoryPool<Double> m_SegmentedMemoryPool;
        /// <summary>
        /// RF input switch position, mix band and preamp route captured by saveCurrentState.
        /// </summary>
        BasicSwitch.PositionEnum currentRfinput;
        MixFreqBandRouteSelectEnum currentMixFreqBand;
        FESignalRoute.PreampRouteSelectEnum currentPreampRoute;

        #region public methods

        /// <summary>
        /// Creates the empty cache, segment list and memory pool. Hardware fields stay null until
        /// Bind, and Init replaces m_Segments.
        /// </summary>
        public PAASwitchingGain()
        {
            needFirSegCheck = true;
            m_Segments = new ArrayList();
            m_SavedKeys = new Hashtable();
            m_SegmentedMemoryPool = new SegmentedMemoryPool<double>(MemoryManager.ArrayManagerDouble);
        }

        /// <summary>
        /// Looks up each device by name and casts it with as, so a missing device, or one of
        /// another type, leaves the field null. Only m_SecondLO and m_ToronadoAnalogDemodControl
        /// are null-checked later; the others must resolve for Init and getGainError to work.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_CALSource = hwMgr.GetHardware("CALSource") as CALSourceRev1;
            m_SAFecSignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
            m_UWFrontEnd = hwMgr.GetHardware("FrontEnd") as EconomyUWaveSAFrontEndRev3;
            m_AnalogThermometer = hwMgr.GetHardware("SafeLiteThermometer") as AnalogThermometerLite1;
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
            m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLiteP2;
            m_Synth = hwMgr.GetHardware("Synthesizer") as DoubleVCOSynthesizer;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd") as LOFilterOnFrontEnd;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_CompensatorList = hwMgr.GetHardware("CompensatorList") as CompensatorList;
            m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;
            m_IFFreqRespCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            m_ToronadoAnalogDemodControl = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            ml_IntSwpEnable.Bind(hwMgr);
        }

        /// <summary>
        /// Order matters here. The cal data and capability must exist before buildSegments, which
        /// makes one segment per record. Reading the temperature sets a new baseline for the
        /// temperature factor, but m_SavedKeys is left untouched; only Clear empties it.
        /// </summary>
        public override void Init()
        {
            // Parsed by the number-2012 path whatever the file name. A file whose entry count is
            // not a multiple of 40 yields an empty list, and so no segments and no alignment
            // points.
            m_PAACalDataList = GetCalDataFromFile("PAACalibrationData");
            // GetPAADefaultSettings reads entries 0 to 3 of this file.
            m_DefaultSetting = GetPAADefaultSettings("PAADefaultSettings");

            m_SystemTemperature = m_AnalogThermometer.TemperatureReading;
            // Uses harmonic LO mode with normal preamp mode. Band-break lookup uses only this
            // capability.
            capability = m_Synth.CalculateCapability(LOMode.Harmonic, PreAmpMode.Normal);

            m_Segments = buildSegments(capability, m_PAACalDataList);

            // Cleared on every Init, so the flag reports only alignments completed since the
            // latest load.
            PAAAlignmentFinished = false;
        }

        /// <summary>
        /// Empties the result cache, so the next getGainError call for any key starts from a new
        /// BandwidthInfo.
        /// </summary>
        public virtual void Clear()
        {
            m_SavedKeys.Clear();
        }

        /// <summary>
        /// Convenience overload. It uses the bucket generator resolved in Bind and turns internal
        /// sweep off during the alignment.
        /// </summary>
        public virtual double getGainError(AbortHandler abortHandler)
        {
            double PAAGainError = 0.0;

            PAAGainError = getGainError(m_BucketGenerator, abortHandler, false);

            return PAAGainError;
        }

        /// <summary>
        /// Returns the gain delta for the current preamp route, first running a CAL-source
        /// alignment when the cache entry for that route, gain and temperature step has expired.
        /// The caller's config and result are captured at entry and re-applied in the finally
        /// block, so the caller's acquisition resumes on its own settings. An exception from the
        /// alignment propagates only after the hardware state has been restored.
        /// </summary>
        public virtual double getGainError(SacqBucketGenerator generator, AbortHandler abortHandler, bool intSweepOnDuringAlignment)
        {
            // The caller's configuration, re-applied after the alignment. The cast throws unless
            // it is a SacqBucketConfig.
            SacqBucketConfig config = (SacqBucketConfig)generator.CurrentConfig;
            SacqBucketResult result = (SacqBucketResult)generator.CurrentResult;

            /* Earned gains */
            double FELossAfterSwitch = 0.0;
            // Both values start at zero. FELossAfterSwitch stays 0.0 throughout this method, so
            // the raw gain always equals earnedGains.
            double earnedGains = 0.0;

            // The Preamp route gives 30 and any other route gives 10. This number becomes the
            // cached delta and is also the mechanical attenuation passed to GetAlignmentPoints.
            if (m_UWFrontEnd.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
            {
                earnedGains = 30;
            }
            else
            {
                earnedGains = 10;
            }

            double RawGain = earnedGains + FELossAfterSwitch;

            // Example: a reading of 31.2, a baseline of 25.0 and a TemperatureDelta of 2.0 give
            // (int)(6.2 / 2.0) = 3. A drift of -1.5 gives (int)(-0.75) = 0, because the cast
            // truncates toward zero.
            int TemperatureFactor = GetTemperatureFactor(m_AnalogThermometer.TemperatureReading,
                                                         m_SystemTemperature,
                                                         m_DefaultSetting.TemperatureDelta);

            // Built from the route, the raw gain truncated to Int16 and the temperature step. Each
            // distinct combination has its own cache entry and its own expiry.
            HashtableKey key = new HashtableKey(m_UWFrontEnd.PreampRoute, RawGain, TemperatureFactor);

            // The Hashtable indexer returns null for an unknown key, which triggers a fresh entry
            // here. That entry is stored only if an alignment run follows.
            BandwidthInfo info = (BandwidthInfo)m_SavedKeys[key];
            if (info == null)
            {
                // TimeSpan(0, 0, seconds) built from the truncated setting; for example, 3600.5
                // gives one hour.
                TimeSpan timeDelta = new TimeSpan(0, 0, (int)m_DefaultSetting.TimeDeltaInSecond);

                info = new BandwidthInfo(timeDelta);
            }

            /* if it is first data acquisition */
            if (needFirSegCheck)
            {
                // Returns the raw gain, 30 or 10, before expiry is checked whenever the flag is
                // set and the caller is not at a start segment.
                if (!config.StartSegment)
                {
                    return earnedGains + FELossAfterSwitch;
                }
            }

            // Only an expired entry triggers measurement. Otherwise the entry's stored Delta is
            // returned unchanged.
            if (info.Expired)
            {
                double rbwSettlingTime = 0.0;
                // The argument order passes earnedGains as the mechanical attenuator and
                // FELossAfterSwitch (0.0) as the electronic one. GetIndex then sees 30 with the
                // preamp or 10 without it, which selects PreampOn_30dB or PreampOff_10dB.
                ArrayList calDataList = GetAlignmentPoints(m_PAACalDataList,
                                                           m_UWFrontEnd.PreampRoute,
                                                           earnedGains,
                                                           FELossAfterSwitch);

                // One point per calibration record, in the same order as m_Segments.
                PAAAlignmentPointInformation[] pointInformation = (PAAAlignmentPointInformation[])calDataList.ToArray(typeof(PAAAlignmentPointInformation));

                try
                {
                    // Collects results with &= through every step, so a failing step does not stop
                    // the remaining points. The failure is reported only after all points have
                    // been measured.
                    bool Status = true; 
                    
                    if (!intSweepOnDuringAlignment)
                    {
                        // Internal sweep stays off for the whole alignment unless the caller asked
                        // to keep it on. The finally block writes 1 under the same condition.
                        ml_IntSwpEnable.Set(0);
                    }

                    // Saved so the finally block can put back the global settling time that
                    // DoMeasurement overwrites for each point.
                    rbwSettlingTime = HadsHardwareSettling.Instance.RBWSettlingTimeSec;

                    // Must come before any hardware change below, because RecallCurrentState in
                    // the finally block restores exactly the values captured here.
                    saveCurrentState();

                    // A fresh config for a narrow measurement at each point: sm_AcqCount points, a
                    // bucket length of 2, one discarded bucket, a Gaussian IF of RBWReferenceInHz,
                    // corrections off and no trigger. Only the analog-out settings are copied from
                    // the caller's config.
                    SacqBucketConfig currentConfig = new SacqBucketConfig();

                    // Must equal the BucketSignal size below and the count that DoCalculateResult
                    // averages.
                    currentConfig.AcquisitionPoints = sm_AcqCount;
                    currentConfig.BucketLengthCount = 2;
                    currentConfig.PostSweepCapture = 0;
                    currentConfig.CompLagDelay = 0;
                    currentConfig.DetectionMode = DetectorMode.Normal;
                    currentConfig.DiscardBuckets = 1;
                    currentConfig.IfBw = m_DefaultSetting.RBWReferenceInHz;
                    currentConfig.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
                    currentConfig.IfWideMax = false;
                    currentConfig.Interpolating = false;
                    currentConfig.SegSweeptime = 1.5E-6;
                    currentConfig.SweepLength = 97;
                    currentConfig.VideoBandwidths[0] = m_DefaultSetting.RBWReferenceInHz;
                    currentConfig.VideoBandwidths[1] = 0.0;
                    currentConfig.VideoBandwidths[2] = 0.0;
                    currentConfig.VideoDecimation = 1;
                    currentConfig.VideoDecimationMode = AutoManual.Manual;
                    currentConfig.UseCorrections = false;
                    currentConfig.UsePAACorrections = false;
                    currentConfig.TriggerDelaySec = 0.0;
                    currentConfig.TriggerConfig.TriggerType = TriggerSource.None;
                    currentConfig.TriggerConfig.UseSettled = false;
                    currentConfig.TriggerConfig.AutoTrigger = 0.0;
                    currentConfig.AnalogOutType = config.AnalogOutType;
                    currentConfig.AnalogOutZeroSpanState = config.AnalogOutZeroSpanState;
                    // Uses the gain compensator's current dither fraction as the front-end gain
                    // for the measurement.
                    currentConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;
                    // Reads IfBw, VideoBandwidth and BucketLengthCount, so it has to stay after
                    // those assignments.
                    currentConfig.CompLeadDelay = GetCompLeadDelay(currentConfig.IfBw, 
                                                                   currentConfig.VideoBandwidth, 
                                                                   currentConfig.BucketLengthCount);

                    // Per-point settling time: the larger of the saved global value and the
                    // reference IF-bandwidth settling time. DoMeasurement installs it before every
                    // point.
                    double timeToWait = Math.Max(rbwSettlingTime, ToronadoDigitalIf.ReferenceIFBWSettlingInSecs);

                    SacqBucketResult currentResult = new SacqBucketResult();
                    // A result buffer of sm_AcqCount doubles from the pool. DoCalculateResult
                    // reads it right after each point's measurement, before the next point is
                    // acquired.
                    currentResult.Signal = new BucketSignal(currentConfig.AcquisitionPoints, m_SegmentedMemoryPool);

                    // Configures the generator with the measurement config once. Each point then
                    // calls LateConfigure through DoMeasurement.
                    Status &= generator.EarlyConfigure(currentConfig, currentResult);

                    // Runs after EarlyConfigure and before the loop, so the CAL source path is set
                    // up before any point is tuned.
                    EnablePAAAlingment();

                    // Same length and order as pointInformation, because both come from
                    // m_PAACalDataList; SweepSegments[i] depends on that.
                    SweepSegmentInfo[] SweepSegments = (SweepSegmentInfo[])m_Segments.ToArray(typeof(SweepSegmentInfo));

                    for (int i = 0; i < pointInformation.Length; i++)
                    {
                        // Exactly 999.0 marks a point to skip. Its AmplitudeMeasured stays 0.0 and
                        // its cell is not written.
                        if (pointInformation[i].AmplitudeCalibrated != 999.0)
                        {
                            // Tunes the CAL source, the routes and the synthesizer for this
                            // point's frequency and band before the pause and the measurement.
                            CurrentGroupSetting(pointInformation[i], SweepSegments[i]);

                            // A pause after retuning, taken from SleepTimeInMilliSecond. It blocks
                            // the calling thread.
                            Thread.Sleep((int)(m_DefaultSetting.SleepTimeInMilliSecond));

                            Status = DoMeasurement(Status, generator, abortHandler, timeToWait);

                            // Reads from the buffer offset, so the result belongs to the point
                            // just measured. Example for the IQ generator: 20 pairs, each with I =
                            // 0.1 and Q = 0, give 10*log10(0.01) + 10 = -10 per sample and an
                            // average of -10.
                            pointInformation[i].AmplitudeMeasured = DoCalculateResult(sm_AcqCount,
                                                                                      generator, 
                                                                                      currentResult.Signal.Data.Buffer, 
                                                                                      currentResult.Signal.Data.Offset);
                        }
                    }

                    // Turns the CAL source off right after the last point. The finally block calls
                    // it again, so the same happens when the loop throws.
                    DisablePAAAlignment();

                    // Stores the raw gain, 30 or 10, as the cached delta. The measured amplitudes
                    // reach only the PAAAlignmentData file, not this return value.
                    info.Delta = earnedGains + FELossAfterSwitch;
                    m_SavedKeys[key] = info;
                    // The entry is stored and stamped before Status is checked, so even a run with
                    // a failed step starts a new expiry period for this key.
                    info.StampTime();

                    // Any false step becomes an exception here, which skips the file write and
                    // leaves the finished flag unchanged.
                    if (!Status)
                    {
                        throw new Exception();
                    }
                    
                    // Writes deltas relative to the 50 MHz point into the record cells chosen by
                    // each point's Index.
                    SetAlignmentDataToFile("PAAAlignmentData", pointInformation);

                    PAAAlignmentFinished = true;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Runs on success and on failure. It puts back the global settling time, turns
                    // the CAL path off, restores the saved routes and synthesizer, and then
                    // re-applies the caller's config with IsFirstAcquisition set and the user
                    // trigger delay restored.
                    HadsHardwareSettling.Instance.RBWSettlingTimeSec = rbwSettlingTime;
                    DisablePAAAlignment();
                    RecallCurrentState();
                    // Marks the caller's next acquisition as a first acquisition, since the
                    // hardware was retuned underneath it.
                    config.IsFirstAcquisition = true;
                    config.TriggerDelaySec = config.UserTriggerDelay;
                    // Early and then late configure with the caller's own config and result. Their
                    // return values are not checked here.
                    generator.EarlyConfigure(config, result);
                    generator.LateConfigure(abortHandler);

                    // Turns internal sweep back on only if this method turned it off.
                    if (!intSweepOnDuringAlignment)
                    {
                        ml_IntSwpEnable.Set(1);
                    }

                    // Resyncs the analog demodulator only when that hardware was bound and reports
                    // that demodulation is active.
                    if ((m_ToronadoAnalogDemodControl != null) && (m_ToronadoAnalogDemodControl.GetDemodStatus()))
                    {
                        m_ToronadoAnalogDemodControl.ADemodSync = true;
                    }
                }
            }

            // For an entry that has not expired, this is the value stored by an earlier run.
            return info.Delta;
        }

        /// <summary>
        /// Captures the front-end routes, the RF input switch, the LO filter segment, the
        /// attenuator values and the AIF attenuator, and asks the synthesizer and CAL source to
        /// save their own state. It must run before EnablePAAAlingment and CurrentGroupSetting
        /// change these, and each call overwrites the previous snapshot.
        /// </summary>
        public virtual void saveCurrentState()
        {
            currentMixFreqBand = m_UWFrontEnd.MixFreqBandRoute;
            currentPreampRoute = m_UWFrontEnd.PreampRoute;
            currentRfinput = m_RFCalInputSwitch.SwitchPosition;
            currentSegIndex = m_LOFilterOnFrontEnd.CurrentSegIndex;
            currentMachAtt = m_SAFecSignalRoute.MechAttenValueInDB;
            currentElecAttRoute = m_UWFrontEnd.ElecAttenRoute;
            currentElecAtt = m_SAFecSignalRoute.ElecAttenValueInDB;
            currentAifVarAtt = m_AifVarAttenuator.CurrentValueInDB;

            m_Synth.SaveSynthesizerState();
            m_CALSource.SaveCurrentState();
        }

        /// <summary>
        /// Writes back every value from saveCurrentState in the order it was captured, then recalls
        /// the synthesizer and CAL source state. If a second LO is present it is retuned from the
        /// synthesizer's first segment, and a short fixed Tarry lets the hardware settle before the
        /// caller reconfigures.
        /// </summary>
        public virtual void RecallCurrentState()
        {
            m_UWFrontEnd.MixFreqBandRoute = currentMixFreqBand;
            m_UWFrontEnd.PreampRoute = currentPreampRoute;
            m_RFCalInputSwitch.SwitchPosition = currentRfinput;
            m_LOFilterOnFrontEnd.RouteLOFilter(currentSegIndex);
            m_SAFecSignalRoute.MechAttenValueInDB = currentMachAtt;
            m_UWFrontEnd.ElecAttenRoute = currentElecAttRoute;
            m_SAFecSignalRoute.ElecAttenValueInDB = currentElecAtt;
            m_AifVarAttenuator.CurrentValueInDB = currentAifVarAtt;

            m_Synth.RecallSynthesizerState();
            m_CALSource.RecallCurrentState();

            if (m_SecondLO != null)
            {
                // Uses segment 0's variable second LO frequency after the synthesizer recall,
                // replacing the fixed 4 GHz or 8 GHz that CurrentGroupSetting set.
                m_SecondLO.SetupSecondLOFreq(m_Synth.m_SegmentsInfo[0].VariableSecondLOFreq);
            }

            SystemTimer.Tarry(0.002);
        }

        /// <summary>
        /// Accepts file 630 or 2012 and programs the matching flash area through UpdateFlash. Any
        /// other number parses to an empty list and is rejected, as is a 2012 file whose entry
        /// count is not a multiple of 40. Every failure is rethrown with the "PAA WriteCalFile()
        /// Error" prefix.
        /// </summary>
        public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        {
            try
            {
                // The number argument selects the parser, so it must match the file's own number.
                if ( calFileNumber != calFile.FileNumber )
                {
                    throw new Exception("Different file number - " 
                        + calFileNumber.ToString() + 
                        ": " + calFile.FileNumber.ToString());
                }

                ArrayList calDataList = GetCalDataFromFile(calFileNumber, calFile);
                // An empty list means the number was unknown, the 2012 length check failed, or the
                // file had no entries.
                if ( calDataList.Count == 0 )
                {
                    throw new Exception("Cal data is empty in" + calFile.ToString());
                }

                UpdateFlash(calFileNumber, calDataList);
            }
            catch (Exception e)
            {
                throw new Exception("PAA WriteCalFile() Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Restores database files from flash only when the database check fails and the flash
        /// check passes. When the database check passes, or flash fails its check, nothing is
        /// written. Errors are rethrown with a prefix.
        /// </summary>
        public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        {
            try
            {
                if (calFileNumber != calFile.FileNumber)
                {
                    throw new Exception("Different file number - " + calFileNumber.ToString() + ": " + calFile.FileNumber.ToString());
                }

                // The && short-circuits: when DoCheckDataBase returns true, DoCheckFlash is not
                // called. The database check needs the flag, the serial-number/checksum pair and
                // correct lengths for three files. The flash check needs the flag, a matching
                // length and a matching MD5 checksum.
                if (!DoCheckDataBase() && DoCheckFlash())
                {
                    // Rebuilds the alignment file, then the calibration file, then the 50 MHz file
                    // from flash. The last call writes the serial-number/checksum pair that
                    // DoCheckDataBase searches for.
                    UpdateDataFileFromFlash("PAAAlignmentData");
                    UpdateDataFileFromFlash("PAACalibrationData");
                    UpdateDataFileFromFlash("CALSourceCalibratorLevel50MHz");
                    UpdateSNandCheckSumFromFlash("CS_SerialNumber");
                }
            }
            catch (Exception e)
            {
                throw new Exception("PAA ReadCalFile() Error: " + e.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Runs one point's acquisition steps in order: late configure, settling time, trigger
        /// setup, arm, verify, retrieval, hardware release and post-processing. Each compound
        /// &amp;= evaluates its call even after an earlier step returned false, and the combined
        /// status goes back to the loop.
        /// </summary>
        private bool DoMeasurement(bool status, SacqGenerator generator, AbortHandler abortHandler, double settlingTime)
        {
            status &= generator.LateConfigure(abortHandler);
            // Written after LateConfigure and before the trigger steps. getGainError's finally
            // block restores the earlier value.
            HadsHardwareSettling.Instance.RBWSettlingTimeSec = settlingTime;
            status &= generator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
            status &= generator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
            status &= generator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
            status &= generator.AutoRetrieval(abortHandler);
            status &= generator.DoneWithHw();
            status &= generator.FinalPostProcess();

            return status;
        }

        /// <summary>
        /// Prepares the shared path for CAL-source measurements. It selects LO filter segment 0,
        /// fixes the AIF attenuator at the compensator's reference and locks it, releases both
        /// synthesizer band locks with -1, clears TGState, sets the 50 MHz cal output latch, turns
        /// CAL source RF on, closes the RF cal input switch and bypasses the electronic attenuator,
        /// then waits briefly. CurrentGroupSetting applies the per-point settings afterwards.
        /// </summary>
        private void EnablePAAAlingment()
        {
            m_LOFilterOnFrontEnd.RouteLOFilter(0);
            m_AifVarAttenuator.CurrentValueInDB = m_GainCompensator.ReferenceAifAttenValueInDB;
            m_AifVarAttenuator.Locked = true;
            m_Synth.BandLock = -1;
            m_Synth.LOBandLock = -1;
            m_Synth.TGState = false;
            m_CalSignal.Cal50OutputLatch.Set(1);
            m_CALSource.CALSourceRFOn = true;
            m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            m_UWFrontEnd.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;

            SystemTimer.Tarry(0.002);
        }

        /// <summary>
        /// Only unlocks the AIF attenuator and turns the CAL source RF and its output latch off.
        /// RecallCurrentState puts back the switch, LO filter and routes that EnablePAAAlingment
        /// changed.
        /// </summary>
        private void DisablePAAAlignment()
        {
            m_AifVarAttenuator.Locked = false;
            m_CALSource.CALSourceRFOn = false;
            m_CalSignal.Cal50OutputLatch.Set(0);
        }

        /// <summary>
        /// Applies one alignment point: CAL source DAC and frequency, second LO, front-end routes
        /// and attenuators, then a single-segment synthesizer sweep for the point's segment.
        /// Preview, post-preview and initialise all run on a one-element list, so only this point's
        /// frequency is set up. The preamp mode is forced when the point uses the preamp.
        /// </summary>
        private void CurrentGroupSetting(PAAAlignmentPointInformation alignPoint,
                                         SweepSegmentInfo segmentInfo)
        {
            // *********** Preset hardware for data acquisition ***********
            m_CALSource.DACValue = alignPoint.DACValue;
            // Both values come from the same record, and the DAC value is written first.
            m_CALSource.OutputFrequency = alignPoint.Frequency;

            if (m_SecondLO != null)
            {
                // UWBand1 gets an 8 GHz second LO and every other band 4 GHz. The step is skipped
                // when no SecondLO was bound.
                if (alignPoint.FrequencyBand != MixFreqBandRouteSelectEnum.UWBand1)
                {
                    m_SecondLO.SetupSecondLOFreq(4.0E9);
                }
                else
                {
                    m_SecondLO.SetupSecondLOFreq(8.0E9);
                }
            }

            // Route and band are set before the synthesizer setup below, which reads the segment
            // that carries the same band.
            m_UWFrontEnd.PreampRoute = alignPoint.PreampRoute;
            m_UWFrontEnd.MixFreqBandRoute = alignPoint.FrequencyBand;
            m_SAFecSignalRoute.MechAttenValueInDB = alignPoint.MechAttenuator;
            m_SAFecSignalRoute.ElecAttenValueInDB = alignPoint.ElecAttenuator;

            // A one-element list, so the synthesizer previews only this point's segment.
            ArrayList trimedSegments = new ArrayList();
            trimedSegments.Add(segmentInfo);

            // *** Create Configuration for data acquistion in current marker index ***
            m_Synth.PreviewFullSweep(trimedSegments);

            // Converted after the preview, so the array holds whatever the preview left in the
            // list.
            SweepSegmentInfo[] synthSegments = (SweepSegmentInfo[])trimedSegments.ToArray(typeof(SweepSegmentInfo));

            // Forced preamp mode for the Preamp route and Normal otherwise, matching the route set
            // on the front end above.
            if (alignPoint.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
            {
                synthSegments[0].PreAmpModeSetting = PreAmpMode.Forced;
            }
            else
            {
                synthSegments[0].PreAmpModeSetting = PreAmpMode.Normal;
            }

            m_Synth.PostPreviewFullSweep(synthSegments);
            m_Synth.InitializeFullSweep(synthSegments);

            // The signal route, the gain compensator and the synthesizer are all set up from the
            // same segment. The compensator gets a fixed IF type and single acquisition before its
            // SetupSweep.
            m_SAFecSignalRoute.SetupSweep(synthSegments[0]);
            m_GainCompensator.IFType = IFTypes.NO4NOR;
            m_GainCompensator.IsDualAcquisition = false;
            m_GainCompensator.SetupSweep(synthSegments[0]);
            m_Synth.InitNewSweep(synthSegments[0]);

        }

        /// <summary>
        /// Reads entries 0 to 3 of the named file into a new settings object. If no file of that
        /// name exists, the as cast leaves file null and the first indexer access throws a
        /// NullReferenceException.
        /// </summary>
        private PAADefaultSetting GetPAADefaultSettings(string calFileName)
        {
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;

            return new PAADefaultSetting() { TemperatureDelta           = file[0],
                                             TimeDeltaInSecond          = file[1],
                                             RBWReferenceInHz           = file[2],
                                             SleepTimeInMilliSecond     = file[3] };
        }

        /// <summary>
        /// Writes calibrated minus measured minus a reference delta into PAAAlignmentData. The
        /// reference is calibrated minus measured at the point whose frequency is exactly 50 MHz,
        /// so that point writes 0; points earlier in the array use the reference as it stood then,
        /// starting at 0. Example: a reference point with calibrated -10.0 and measured -10.4 gives
        /// 0.4, and a later point with -12.0 and -12.9 writes 0.9 - 0.4 = 0.5.
        /// </summary>
        private void SetAlignmentDataToFile(string calFileName, PAAAlignmentPointInformation[] alignData)
        {
            int index = 0;
            double ReferenceDelta = 0.0;
            double cputedDelta = 0.0;

            BasicCalFile file = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;

            for (int i = 0; i < alignData.Length; i++)
            {
                // An exact double comparison, so the reference record must store exactly 50.0E6.
                if (alignData[i].Frequency == 50.0E6)
                {
                    ReferenceDelta = alignData[i].AmplitudeCalibrated - alignData[i].AmplitudeMeasured;
                }

                // The cell index is record i's base, i * 40, plus the column from GetIndex. With
                // Index 9, record 2 lands at 89.
                index = alignData[i].Index + i * (int)PAACalDataInformationEnum.ElementCount;

                if (alignData[i].AmplitudeCalibrated != 999.0)
                {
                    cputedDelta = alignData[i].AmplitudeCalibrated - alignData[i].AmplitudeMeasured - ReferenceDelta;

                    // Written with SetValue and the flag true, as in the other writers of this
                    // class.
                    file.SetValue(index, cputedDelta, true);
                }
            }
        }

        /// <summary>
        /// Always parses with number 2012 whatever the name, so the named file must use the
        /// 40-value record layout.
        /// </summary>
        private ArrayList GetCalDataFromFile(string calFileName)
        {
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;
            ArrayList calDataList = GetCalDataFromFile(2012, file);

            return calDataList;
        }

        /// <summary>
        /// Parses file 630 into one 50 MHz CAL source record, or file 2012 into a list of 40-value
        /// records. A wrong length throws for 630 but gives an empty list for 2012, and any other
        /// number gives an empty list. Exceptions, including those caused by a null file, are
        /// rethrown with a prefix.
        /// </summary>
        private ArrayList GetCalDataFromFile(int calFileNumber, BasicCalFile file)
        {
            ArrayList calDataList = new ArrayList();

            try
            {
                if (calFileNumber == 630)
                {
                    CALSourceCalibratorLevel50MHzInformation CSCalibratorLevel50MHzInformation = new CALSourceCalibratorLevel50MHzInformation();

                    // Requires exactly four entries. The first two are truncated to int.
                    if (file.Indices.Count == 4)
                    {
                        CSCalibratorLevel50MHzInformation.AdjustmentTime = (Int32)file[0];
                        CSCalibratorLevel50MHzInformation.DACValue = (Int32)file[1];
                        CSCalibratorLevel50MHzInformation.TargetAmplitude = file[2];
                        CSCalibratorLevel50MHzInformation.AdjustmentTemperature = file[3];
                        calDataList.Add(CSCalibratorLevel50MHzInformation);
                    }
                    else
                    {
                        // The wrapped message joins the number directly to the text with no
                        // separator.
                        throw new Exception("GetCalDataFromFile() length check failed" + calFileNumber.ToString());
                    }
                }
                else if (calFileNumber == 2012)
                {
                    // A count that is not a multiple of 40, which includes a partial last record,
                    // returns an empty list without an error. An empty file passes the test and
                    // also gives an empty list.
                    if ((file.Indices.Count % (int)PAACalDataInformationEnum.ElementCount) == 0)
                    {
                        PAACalibrationDataInformation information;

                        for (int i = 0; i < file.Indices.Count; i++)
                        {
                            // Example: with 80 entries, i = 43 gives group 1 and offset 3, so the
                            // entry sets record 1's PreampOn_30dB.
                            int groupIndex = i / (int)PAACalDataInformationEnum.ElementCount;
                            int indexOffset = i % (int)PAACalDataInformationEnum.ElementCount;

                            // A new record starts at every offset 0, which keeps groupIndex equal
                            // to the list position for the later offsets of the same group.
                            if (indexOffset == (int)PAACalDataInformationEnum.Frequency)
                            {
                                information = new PAACalibrationDataInformation();
                                calDataList.Add(information);
                            }
                            else
                            {
                                // Valid because offset 0 of this group has already added the
                                // record at position groupIndex.
                                information = (PAACalibrationDataInformation)calDataList[groupIndex];
                            }

                            switch (indexOffset)
                            {
                                case (int)PAACalDataInformationEnum.Frequency:
                                    {
                                        information.Frequency = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.FrequencyBand:
                                    {
                                        // Converted double to int to enum; a value of 2.0 becomes
                                        // enum member 2.
                                        information.FrequencyBand = (MixFreqBandRouteSelectEnum)(int)file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.DACValue:
                                    {
                                        information.DACValue = (int)file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOn_30dB:
                                    {
                                        information.PreampOn_30dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_0dB:
                                    {
                                        information.PreampOff_0dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_2dB:
                                    {
                                        information.PreampOff_2dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_4dB:
                                    {
                                        information.PreampOff_4dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_6dB:
                                    {
                                        information.PreampOff_6dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_8dB:
                                    {
                                        information.PreampOff_8dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_10dB:
                                    {
                                        information.PreampOff_10dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_12dB:
                                    {
                                        information.PreampOff_12dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_14dB:
                                    {
                                        information.PreampOff_14dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_16dB:
                                    {
                                        information.PreampOff_16dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_18dB:
                                    {
                                        information.PreampOff_18dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_20dB:
                                    {
                                        information.PreampOff_20dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_22dB:
                                    {
                                        information.PreampOff_22dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_24dB:
                                    {
                                        information.PreampOff_24dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_26dB:
                                    {
                                        information.PreampOff_26dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_28dB:
                                    {
                                        information.PreampOff_28dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_30dB:
                                    {
                                        information.PreampOff_30dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_32dB:
                                    {
                                        information.PreampOff_32dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_34dB:
                                    {
                                        information.PreampOff_34dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_36dB:
                                    {
                                        information.PreampOff_36dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_38dB:
                                    {
                                        information.PreampOff_38dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_40dB:
                                    {
                                        information.PreampOff_40dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_42dB:
                                    {
                                        information.PreampOff_42dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_44dB:
                                    {
                                        information.PreampOff_44dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_46dB:
                                    {
                                        information.PreampOff_46dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_48dB:
                                    {
                                        information.PreampOff_48dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_50dB:
                                    {
                                        information.PreampOff_50dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_52dB:
                                    {
                                        information.PreampOff_52dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_54dB:
                                    {
                                        information.PreampOff_54dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_56dB:
                                    {
                                        information.PreampOff_56dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_58dB:
                                    {
                                        information.PreampOff_58dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_60dB:
                                    {
                                        information.PreampOff_60dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_62dB:
                                    {
                                        information.PreampOff_62dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_64dB:
                                    {
                                        information.PreampOff_64dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_66dB:
                                    {
                                        information.PreampOff_66dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_68dB:
                                    {
                                        information.PreampOff_68dB = file[i];
                                        break;
                                    }
                                case (int)PAACalDataInformationEnum.PreampOff_70dB:
                                    {
                                        information.PreampOff_70dB = file[i];
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("PAA GetCalDataFromFile() Error: " + e.ToString());
            }

            return calDataList;
        }

        /// <summary>
        /// Builds one alignment point per calibration record. All points share the given route, the
        /// attenuator values and one column index from GetIndex, and each takes its record's
        /// frequency, band and DAC value. The calibrated amplitude comes from that column. An index
        /// with no matching case, such as 40 or above, leaves it at 0.0, so such points are
        /// measured rather than skipped.
        /// </summary>
        private ArrayList GetAlignmentPoints(ArrayList calData,
                                             FESignalRoute.PreampRouteSelectEnum PreampRoute,
                                             double mechAttenuator,
                                             double elecAttenuator)
        {
            ArrayList alignmentPoints = new ArrayList();

            // The index uses the sum of both attenuations; getGainError passes 30 + 0 or 10 + 0.
            int index = GetIndex(PreampRoute, mechAttenuator + elecAttenuator);

            PAACalibrationDataInformation[] informations = (PAACalibrationDataInformation[])calData.ToArray(typeof(PAACalibrationDataInformation));

            for (int i = 0; i < informations.Length; i++)
            {
                PAAAlignmentPointInformation alignPointInformation = new PAAAlignmentPointInformation();

                alignPointInformation.MechAttenuator = mechAttenuator;
                alignPointInformation.ElecAttenuator = elecAttenuator;
                alignPointInformation.PreampRoute = PreampRoute;
                alignPointInformation.Frequency = informations[i].Frequency;
                alignPointInformation.FrequencyBand = informations[i].FrequencyBand;
                alignPointInformation.DACValue = informations[i].DACValue;

                // Every point of the run gets the same column, so SetAlignmentDataToFile writes a
                // single column across all records.
                alignPointInformation.Index = index;

                // Copies the record's value for the chosen column; for example, index 9 reads
                // PreampOff_10dB.
                switch (index)
                {
                    case (int)PAACalDataInformationEnum.PreampOn_30dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOn_30dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_0dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_0dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_2dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_2dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_4dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_4dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_6dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_6dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_8dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_8dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_10dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_10dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_12dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_12dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_14dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_14dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_16dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_16dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_18dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_18dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_20dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_20dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_22dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_22dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_24dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_24dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_26dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_26dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_28dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_28dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_30dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_30dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_32dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_32dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_34dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_34dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_36dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_36dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_38dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_38dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_40dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_40dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_42dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_42dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_44dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_44dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_46dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_46dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_48dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_48dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_50dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_50dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_52dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_52dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_54dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_54dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_56dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_56dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_58dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_58dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_60dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_60dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_62dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_62dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_64dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_64dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_66dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_66dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_68dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_68dB; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_70dB: { alignPointInformation.AmplitudeCalibrated = informations[i].PreampOff_70dB; break; }
                }

                alignmentPoints.Add(alignPointInformation);
            }

            return alignmentPoints;
        }

        /// <summary>
        /// Counts whole steps of TemperatureDelta between the current and the baseline temperature,
        /// truncated toward zero. Example: current 20.0, baseline 25.0 and delta 2.0 give
        /// (int)(-2.5) = -2.
        /// </summary>
        private int GetTemperatureFactor(double CurrentTemperature,
                                         double SystemTemperature,
                                         double TemperatureDelta)
        {
            int factor = (int)((CurrentTemperature - SystemTemperature) / TemperatureDelta);

            return factor;
        }

        /// <summary>
        /// Any route other than PreampBypass maps to PreampOn_30dB, whatever the attenuation.
        /// PreampBypass maps to PreampOff_0dB plus half the attenuation, truncated, so 0 gives 4,
        /// 10 gives 9 and 70 gives 39, the last column.
        /// </summary>
        private int GetIndex(FESignalRoute.PreampRouteSelectEnum PreampRoute,
                             double AttenuatorValue)
        {
            int index = (int)PAACalDataInformationEnum.PreampOn_30dB;

            if (PreampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
            {
                index = (int)PAACalDataInformationEnum.PreampOff_0dB + (int)(AttenuatorValue / 2);
            }

            return index;
        }

        /// <summary>
        /// Returns the lead delay in sample-clock counts. The settling time t = 1.2806 / IfBw + 1 /
        /// (pi * VideoBandwidth) is converted to counts, two counts per unit of bucket length are
        /// taken off, and the result is held at 3 or more. Example: if t times the clock rate is 10
        /// and BucketLengthCount is 2, the result is 10 - 4 = 6; at 5 it would be 1 and is raised
        /// to 3.
        /// </summary>
        private int GetCompLeadDelay(double IfBw,
                                     double VideoBandwidth,
                                     uint BucketLengthCount)
        {
            int lagCount, compLeadDelay;

            const double multiplier = 1.2806;

            double t = (multiplier / IfBw) + (1 / (Math.PI * VideoBandwidth));

            // The cast truncates toward zero. A negative count is clamped to 0 next, and the final
            // floor of 3 still applies.
            lagCount = (int)(t * ToronadoDigitalIf.SampleClockRate);

            if (lagCount < 0)
            {
                lagCount = 0;
            }

            if (lagCount > int.MaxValue)
            {
                lagCount = int.MaxValue;
            }

            compLeadDelay = lagCount - (2 * (int)BucketLengthCount);

            if (compLeadDelay < 3)
            {
                compLeadDelay = 3;
            }

            return compLeadDelay;
        }

        /// <summary>
        /// Reduces account samples, starting at offset in the buffer, to one averaged amplitude.
        /// For SacqToronadoBucketGenerator the samples are summed as they are. For
        /// SacqToronadoIQGenerator each sample is an I/Q pair converted to 10*log10(I*I + Q*Q) +
        /// 10, with -174 used when both parts are zero. Any other generator type leaves the sum at
        /// 0, so the result is 0.
        /// </summary>
        private double DoCalculateResult(int account,
                                         SacqGenerator generator,
                                         Array buffer,
                                         int offset)
        {
            double resultPower = 0.0;

            // The buffer comes from a pool of doubles, so the cast matches. The IQ branch reads 2
            // * account values and the bucket branch reads account values.
            double[] BufferArray = (double[])buffer;

            int BucketOffset = offset;

            if (generator is SacqToronadoBucketGenerator)
            {
                for (int i = 0; i < account; i++)
                {
                    resultPower += BufferArray[BucketOffset + i];
                }
            }

            if (generator is SacqToronadoIQGenerator)
            {
                double[] tempPower = new double[account];

                for (int i = 0; i < account; i++)
                {
                    double r = BufferArray[BucketOffset + i * 2];
                    double i1 = BufferArray[BucketOffset + i * 2 + 1];
                    double mag2rms = r * r + i1 * i1;

                    if (mag2rms != 0)
                    {
                        tempPower[i] = 10 * Math.Log10(mag2rms) + 10;
                        resultPower += tempPower[i];
                    }
                    else
                    {
                        // A zero magnitude would make Log10 return negative infinity, so a fixed
                        // value takes its place and keeps the average finite.
                        tempPower[i] = -174;
                        resultPower += -174;
                    }
                }
            }

            // account is sm_AcqCount, 20, at the only call site, so the division never sees zero
            // there.
            resultPower /= account;

            return resultPower;
        }

        /// <summary>
        /// Creates one zero-span segment per calibration record, with start and stop both at the
        /// record's frequency, in record order. Each segment gets the record's mix band, a
        /// band-break index from GetBandBreakIndex, a SegmentCount equal to the capability length,
        /// I/Q pairs, an odd first bucket, AutoFEGain -10 and ResBw 1000.
        /// </summary>
        private ArrayList buildSegments(double[] capability, ArrayList calData)
        {
            ArrayList segments = new ArrayList();

            PAACalibrationDataInformation[] informations = (PAACalibrationDataInformation[])(calData.ToArray(typeof(PAACalibrationDataInformation)));

            for (int i = 0; i < informations.Length; i++)
            {
                SweepSegmentInfo segment = new SweepSegmentInfo();

                segment.StartFreq = informations[i].Frequency;
                segment.StopFreq = informations[i].Frequency;
                segment.RequestedStartFreq = informations[i].Frequency;
                segment.RequestedStopFreq = informations[i].Frequency;
                segment.FirstBucketOdd = true;
                segment.IQPairs = true;
                segment.SegmentCount = capability.Length;
                segment.MixFreqBandRoute = informations[i].FrequencyBand;
                // Needs Bind to have run, because GetBandBreakIndex calls the signal route and the
                // synthesizer.
                segment.BandBreakIndex = GetBandBreakIndex(informations[i].Frequency, capability, segment.MixFreqBandRoute);
                segment.AutoFEGain = -10.0;
                segment.ResBw = 1000;

                segments.Add(segment);
            }

            return segments;
        }

        /// <summary>
        /// Returns the larger of two indexes: the first interval i whose harmonic band maps to the
        /// requested mix band, and the interval where capability[i] &lt; frequency &lt;=
        /// capability[i + 1]. A search that finds nothing counts as 0. Example: with capability {0,
        /// 3e9, 8e9, 13e9}, a 5e9 frequency gives freqIndex 1, and a band first found at i = 2
        /// makes the result 2.
        /// </summary>
        private int GetBandBreakIndex(double frequency, double[] capability, MixFreqBandRouteSelectEnum frequencyBand)
        {
            int maxIndex = 0;
            int temIndex = 0;
            int bandIndex = 0;
            int freqIndex = 0;
            MixFreqBandRouteSelectEnum TemMixFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;

            // Tests only indexes 0 to Length - 2, the same range as the interval search below.
            for (int i = 0; i < (capability.Length - 1); i++)
            {
                TemMixFreqBand = m_SAFecSignalRoute.GetMixFreqBandRoute(m_Synth.MapLOBandToHarmonicBand(i));

                if (TemMixFreqBand == frequencyBand)
                {
                    bandIndex = i;
                    break;
                }
            }

            for (int i = 0; i < (capability.Length - 1); i++)
            {
                double TemStartFreq = capability[i];
                double TemStopFreq = capability[i + 1];

                // The lower bound is exclusive and the upper inclusive: a frequency equal to
                // capability[i + 1] falls in interval i, and one equal to capability[0] falls in
                // none.
                if ((frequency > TemStartFreq) && (frequency <= TemStopFreq))
                {
                    freqIndex = i;
                    break;
                }
            }

            maxIndex = Math.Max(bandIndex, freqIndex);

            return maxIndex;
        }

        /// <summary>
        /// Returns false when the file's entry count differs from dataLength. A missing file throws
        /// instead of returning false, and the exception is rethrown with a prefix.
        /// </summary>
        private bool CheckDataFile(string calDataFile,
                                   int dataLength)
        {
            bool Status = true;

            BasicCalFile file = AlignDataFactory.Instance.GetCalFile(calDataFile) as BasicCalFile;

            try
            {
                if (file == null)
                {
                    Status = false;
                    throw new Exception("No cal data file in database - " + calDataFile);
                }

                if (file.Indices.Count != dataLength)
                {
                    Status = false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("PAA DoCheck() Error: " + e.ToString());
            }

            return Status;
        }

        /// <summary>
        /// Returns true only when the flash flag is set, the stored byte count equals the real data
        /// length, and the checksum recomputed from the data with MD5 and CalculateCheckSum equals
        /// the one held in flash. Nothing is written.
        /// </summary>
        private bool DoCheckFlash()
        {
            bool Status = false;

            if (m_CALSource.FlashWriteDataFlag)
            {
                byte[] bPAACalData = m_CALSource.PAACalData;
                int PAACalDataLegth = m_CALSource.PAACalDataLength;

                if (bPAACalData.Length == PAACalDataLegth)
                {
                    MD5 md5var = new MD5CryptoServiceProvider();
                    byte[] CheckHash = md5var.ComputeHash(bPAACalData);

                    string CheckSum = CalculateCheckSum(CheckHash);
                    string CheckSumUsinFlash = m_CALSource.PAACheckSum;

                    if (CheckSum.Equals(CheckSumUsinFlash))
                    {
                        Status = true;
                    }
                }
            }

            return Status;
        }

        /// <summary>
        /// Returns true only when the flash flag is set, CS_SerialNumber holds an entry keyed by
        /// the CAL source header whose value is the flash checksum, both PAA files have
        /// PAACalDataLength / 8 entries, and the 50 MHz file has the latch byte count / 8 entries.
        /// With the flag clear every check stays false. Example: 3200 bytes of PAA data need 400
        /// entries in each PAA file.
        /// </summary>
        private bool DoCheckDataBase()
        {
            bool Status = false;
            bool DatabaseCheck = false;
            bool PAACalDataCheck = false;
            bool PAAAlignmentDataCheck = false;
            bool CALSourceCalibratorLevel50MHzCheck = false;

            try
            {
                if (m_CALSource.FlashWriteDataFlag)
                {
                    string CheckSumInFlash = m_CALSource.PAACheckSum;
                    string CalSourceSN = m_CALSource.CALSourceHeader;

                    StringCalFile file = AlignDataFactory.Instance.GetCalFile("CS_SerialNumber") as StringCalFile;

                    if (file == null)
                    {
                        throw new Exception("No cal data file in database - " + file);
                    }

                    Dictionary<string, string> table = file.GetTable();

                    // Scans every entry. Any single entry whose key and value both match exactly
                    // sets the check.
                    foreach (KeyValuePair<string, string> item in table)
                    {
                        if ((CalSourceSN.Equals(item.Key) && CheckSumInFlash.Equals(item.Value)))
                        {
                            DatabaseCheck = true;
                        }
                    }

                    // Dividing by 8 turns bytes of the flash image into a count of doubles. Both
                    // PAA files are checked against the same PAA image length.
                    PAACalDataCheck = CheckDataFile("PAACalibrationData", m_CALSource.PAACalDataLength / 8);

                    PAAAlignmentDataCheck = CheckDataFile("PAAAlignmentData", m_CALSource.PAACalDataLength / 8);

                    CALSourceCalibratorLevel50MHzCheck = CheckDataFile("CALSourceCalibratorLevel50MHz", m_CALSource.CSCalibratorLevel50MHzLatch.NumberOfBytes / 8);
                }
            }
            catch (Exception e)
            {
                throw new Exception("PAA DoCheck() Error: " + e.ToString());
            }

            // All four checks must pass, and a missing file has already thrown instead of reaching
            // this point.
            Status = (DatabaseCheck && PAACalDataCheck && PAAAlignmentDataCheck && CALSourceCalibratorLevel50MHzCheck);

            return Status;
        }

        /// <summary>
        /// Rewrites one database file from flash and then calls Update. Both PAA files are filled
        /// from the same PAA image; the alignment file gets all 40 columns with its amplitude
        /// columns zeroed as below. The 50 MHz file receives the 50 MHz flash bytes as doubles. The
        /// method throws, wrapped, when the flag is clear or the file is missing.
        /// </summary>
        private void UpdateDataFileFromFlash(string dataFile)
        {
            bool Status = m_CALSource.FlashWriteDataFlag;

            BasicCalFile file = AlignDataFactory.Instance.GetCalFile(dataFile) as BasicCalFile;

            try
            {
                if (!Status || (file == null))
                {
                    throw new Exception("No cal data in flash or database - " + dataFile);
                }

                if(dataFile.Equals("PAAAlignmentData") || dataFile.Equals("PAACalibrationData"))
                {
                    byte[] PAACalData = m_CALSource.PAACalData;

                    ArrayList calDataList = ByteArrayToCalDataList(PAACalData);
                    PAACalibrationDataInformation[] informations = (PAACalibrationDataInformation[])calDataList.ToArray(typeof(PAACalibrationDataInformation));

                    if (dataFile.Equals("PAAAlignmentData"))
                    {
                        // For the alignment file, the preamp-on column and the 0, 10, 20 ... 70 dB
                        // bypass columns are zeroed in every record. RFBand0 and UWBand1 records
                        // also have every other bypass column zeroed, so only records of other
                        // bands keep flash values in those columns.
                        foreach (PAACalibrationDataInformation item in informations)
                        {
                            item.PreampOn_30dB = 0.0;
                            item.PreampOff_0dB = 0.0;
                            item.PreampOff_10dB = 0.0;
                            item.PreampOff_20dB = 0.0;
                            item.PreampOff_30dB = 0.0;
                            item.PreampOff_40dB = 0.0;
                            item.PreampOff_50dB = 0.0;
                            item.PreampOff_60dB = 0.0;
                            item.PreampOff_70dB = 0.0;

                            if ((item.FrequencyBand == MixFreqBandRouteSelectEnum.RFBand0) ||
                                (item.FrequencyBand == MixFreqBandRouteSelectEnum.UWBand1))
                            {
                                item.PreampOff_2dB = 0.0;
                                item.PreampOff_4dB = 0.0;
                                item.PreampOff_6dB = 0.0;
                                item.PreampOff_8dB = 0.0;
                                item.PreampOff_12dB = 0.0;
                                item.PreampOff_14dB = 0.0;
                                item.PreampOff_16dB = 0.0;
                                item.PreampOff_18dB = 0.0;
                                item.PreampOff_22dB = 0.0;
                                item.PreampOff_24dB = 0.0;
                                item.PreampOff_26dB = 0.0;
                                item.PreampOff_28dB = 0.0;
                                item.PreampOff_32dB = 0.0;
                                item.PreampOff_34dB = 0.0;
                                item.PreampOff_36dB = 0.0;
                                item.PreampOff_38dB = 0.0;
                                item.PreampOff_42dB = 0.0;
                                item.PreampOff_44dB = 0.0;
                                item.PreampOff_46dB = 0.0;
                                item.PreampOff_48dB = 0.0;
                                item.PreampOff_52dB = 0.0;
                                item.PreampOff_54dB = 0.0;
                                item.PreampOff_56dB = 0.0;
                                item.PreampOff_58dB = 0.0;
                                item.PreampOff_62dB = 0.0;
                                item.PreampOff_64dB = 0.0;
                                item.PreampOff_66dB = 0.0;
                                item.PreampOff_68dB = 0.0;
                            }
                        }
                    }

                    // Loops over 40 times the record count, writing cell i from record i / 40 and
                    // column i % 40; for example, three records write cells 0 to 119.
                    for (int i = 0; i <= ((int)PAACalDataInformationEnum.ElementCount * informations.Length - 1); i++)
                    {
                        int groupIndex = i / (int)PAACalDataInformationEnum.ElementCount;
                        int indexOffset = i % (int)PAACalDataInformationEnum.ElementCount;

                        switch (indexOffset)
                        {
                            case (int)PAACalDataInformationEnum.Frequency: { file.SetValue(i, informations[groupIndex].Frequency, true); break; }
                            case (int)PAACalDataInformationEnum.FrequencyBand: { file.SetValue(i, (double)informations[groupIndex].FrequencyBand, true); break; }
                            case (int)PAACalDataInformationEnum.DACValue: { file.SetValue(i, (double)informations[groupIndex].DACValue, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOn_30dB: { file.SetValue(i, informations[groupIndex].PreampOn_30dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_0dB: { file.SetValue(i, informations[groupIndex].PreampOff_0dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_2dB: { file.SetValue(i, informations[groupIndex].PreampOff_2dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_4dB: { file.SetValue(i, informations[groupIndex].PreampOff_4dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_6dB: { file.SetValue(i, informations[groupIndex].PreampOff_6dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_8dB: { file.SetValue(i, informations[groupIndex].PreampOff_8dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_10dB: { file.SetValue(i, informations[groupIndex].PreampOff_10dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_12dB: { file.SetValue(i, informations[groupIndex].PreampOff_12dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_14dB: { file.SetValue(i, informations[groupIndex].PreampOff_14dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_16dB: { file.SetValue(i, informations[groupIndex].PreampOff_16dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_18dB: { file.SetValue(i, informations[groupIndex].PreampOff_18dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_20dB: { file.SetValue(i, informations[groupIndex].PreampOff_20dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_22dB: { file.SetValue(i, informations[groupIndex].PreampOff_22dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_24dB: { file.SetValue(i, informations[groupIndex].PreampOff_24dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_26dB: { file.SetValue(i, informations[groupIndex].PreampOff_26dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_28dB: { file.SetValue(i, informations[groupIndex].PreampOff_28dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_30dB: { file.SetValue(i, informations[groupIndex].PreampOff_30dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_32dB: { file.SetValue(i, informations[groupIndex].PreampOff_32dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_34dB: { file.SetValue(i, informations[groupIndex].PreampOff_34dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_36dB: { file.SetValue(i, informations[groupIndex].PreampOff_36dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_38dB: { file.SetValue(i, informations[groupIndex].PreampOff_38dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_40dB: { file.SetValue(i, informations[groupIndex].PreampOff_40dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_42dB: { file.SetValue(i, informations[groupIndex].PreampOff_42dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_44dB: { file.SetValue(i, informations[groupIndex].PreampOff_44dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_46dB: { file.SetValue(i, informations[groupIndex].PreampOff_46dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_48dB: { file.SetValue(i, informations[groupIndex].PreampOff_48dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_50dB: { file.SetValue(i, informations[groupIndex].PreampOff_50dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_52dB: { file.SetValue(i, informations[groupIndex].PreampOff_52dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_54dB: { file.SetValue(i, informations[groupIndex].PreampOff_54dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_56dB: { file.SetValue(i, informations[groupIndex].PreampOff_56dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_58dB: { file.SetValue(i, informations[groupIndex].PreampOff_58dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_60dB: { file.SetValue(i, informations[groupIndex].PreampOff_60dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_62dB: { file.SetValue(i, informations[groupIndex].PreampOff_62dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_64dB: { file.SetValue(i, informations[groupIndex].PreampOff_64dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_66dB: { file.SetValue(i, informations[groupIndex].PreampOff_66dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_68dB: { file.SetValue(i, informations[groupIndex].PreampOff_68dB, true); break; }
                            case (int)PAACalDataInformationEnum.PreampOff_70dB: { file.SetValue(i, informations[groupIndex].PreampOff_70dB, true); break; }
                        }
                    }
                }
                else if(dataFile.Equals("CALSourceCalibratorLevel50MHz"))
                {
                    byte[] PAA_CSCalibratorLevel50MHz = m_CALSource.CALSourceCalibratorLevel50MHz;
                
                    // The conversion drops trailing bytes beyond a multiple of 8.
                    double[] CalDataList = ByteArrayToDoubleArray(PAA_CSCalibratorLevel50MHz, 8);

                    for (int i = 0; i < CalDataList.Length; i++)
                    {
                        file.SetValue(i, CalDataList[i], true);
                    }
                }

                // Called once after all SetValue calls, whichever branch ran.
                file.Update();
            }
            catch (Exception e)
            {
                throw new Exception("PAA UpdateDataFileFromFlash() Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Copies a one-entry table into the file: the CAL source header as key and the flash
        /// checksum as value, which is the pair DoCheckDataBase searches for. A missing file fails
        /// at CopyFrom, and the exception is rethrown with a prefix.
        /// </summary>
        private void UpdateSNandCheckSumFromFlash(string dataFile)
        {
            StringCalFile file = AlignDataFactory.Instance.GetCalFile(dataFile) as StringCalFile;

            try
            {
                string checkSum = m_CALSource.PAACheckSum;
                string calSourceSN = m_CALSource.CALSourceHeader;

                Dictionary<string, string> table = new Dictionary<string, string>();
                table.Add(calSourceSN, checkSum);

                file.CopyFrom(table);

                file.Update();
            }
            catch (Exception e)
            {
                throw new Exception("PAA UpdateSNandCheckSumFromFlash() Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Writes a parsed cal file to CAL source flash. For 630 it requires exactly one record and
        /// writes its four values as 32 bytes. For 2012 it writes the serialized records with their
        /// length and checksum. Other numbers do nothing, and errors are rethrown with a prefix.
        /// </summary>
        private void UpdateFlash(int calFileNumber, ArrayList calDataList)
        {
            try
            {
                if (calFileNumber == 630)
                {
                    CALSourceCalibratorLevel50MHzInformation[] CSCalibratorLevel50MHzInformation = (CALSourceCalibratorLevel50MHzInformation[])calDataList.ToArray(typeof(CALSourceCalibratorLevel50MHzInformation));

                    if (CSCalibratorLevel50MHzInformation.Length == 1)
                    {
                        // Four doubles per record in file order, so one record gives 4 doubles and
                        // 32 bytes.
                        double[] dList = new double[4 * CSCalibratorLevel50MHzInformation.Length];

                        for (int i = 0; i < CSCalibratorLevel50MHzInformation.Length; i++)
                        {
                            dList[i * 4] = CSCalibratorLevel50MHzInformation[i].AdjustmentTime;
                            dList[1 + i * 4] = CSCalibratorLevel50MHzInformation[i].DACValue;
                            dList[2 + i * 4] = CSCalibratorLevel50MHzInformation[i].TargetAmplitude;
                            dList[3 + i * 4] = CSCalibratorLevel50MHzInformation[i].AdjustmentTemperature;
                        }

                        m_CALSource.CALSourceCalibratorLevel50MHz = DoubleArrayToByteArray(dList, 8);
                    }
                    else
                    {
                        throw new Exception("UpdateFlash() length check failed" + calFileNumber.ToString());
                    }
                }
                else if (calFileNumber == 2012)
                {
                    // The checksum is computed over exactly the bytes written to PAACalData, which
                    // DoCheckFlash later hashes again.
                    MD5 md5var = new MD5CryptoServiceProvider();
                    byte[] PAACalData = CalDataListToByteArray(calDataList);
                    byte[] CheckHash = md5var.ComputeHash(PAACalData);
                    string CheckSum = CalculateCheckSum(CheckHash);

                    // The flag is cleared before, and set after, the length, data and checksum
                    // writes. DoCheckFlash and DoCheckDataBase return false while it is clear, so
                    // a write interrupted in between is not accepted as valid data.
                    m_CALSource.FlashWriteDataFlag = false;
                    m_CALSource.PAACalDataLength = PAACalData.Length;
                    m_CALSource.PAACalData = PAACalData;
                    m_CALSource.PAACheckSum = CheckSum;
                    m_CALSource.FlashWriteDataFlag = true;

                    bool TemFlashWriteDataFlag = m_CALSource.FlashWriteDataFlag;
                    string TemCheckSum = m_CALSource.PAACheckSum;
                    int TemCalDataLength = m_CALSource.PAACalDataLength;
                    byte[] TemCalData = m_CALSource.PAACalData;

                    if (!TemFlashWriteDataFlag && !TemCheckSum.Equals(CheckSum) && (TemCalDataLength != PAACalData.Length) && (TemCalData != PAACalData))
                    {
                        throw new Exception("UpdateFlash() recheck failed" + calFileNumber.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("PAA UpdateFlash() Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Turns the 16-byte MD5 hash into 16 characters from 0-9 and A-Z: each byte modulo 36 maps
        /// 0-9 to '0'-'9' and 10-35 to 'A'-'Z'. Example: byte 200 gives 200 % 36 = 20, plus 55 =
        /// 75, which is 'K'; byte 7 gives '7'. The input array is overwritten with these codes and
        /// then decoded with the default encoding.
        /// </summary>
        private string CalculateCheckSum(byte[] CheckHash)
        {
            string CheckSumValue = "";

            int[] ASCIIData = new int[16];
            
            for (int i = 0; i < 16; i++)
            {
                ASCIIData[i] = CheckHash[i] % 36;
                if (ASCIIData[i] < 10)
                {
                    ASCIIData[i] += 48;
                }
                else
                {
                    ASCIIData[i] += 55;
                }
                CheckHash[i] = (byte)ASCIIData[i];
            }

            CheckSumValue = System.Text.Encoding.Default.GetString(CheckHash);

            return CheckSumValue;
        }

        /// <summary>
        /// Flattens records into doubles in enum order, 40 per record, then into 8 bytes each.
        /// Example: 10 records give 400 doubles and 3200 bytes. ByteArrayToCalDataList reverses
        /// this layout.
        /// </summary>
        private byte[] CalDataListToByteArray(ArrayList calDataList)
        {
            ArrayList TemList = new ArrayList();

            PAACalibrationDataInformation[] informations = (PAACalibrationDataInformation[])calDataList.ToArray(typeof(PAACalibrationDataInformation));

            for (int i = 0; i < informations.Length; i++)
            {
                for (int j = 0; j < (int)PAACalDataInformationEnum.ElementCount; j++)
                {
                    switch (j)
                    {
                        case (int)PAACalDataInformationEnum.Frequency: { TemList.Add(informations[i].Frequency); break; }
                        case (int)PAACalDataInformationEnum.FrequencyBand: { TemList.Add((double)informations[i].FrequencyBand); break; }
                        case (int)PAACalDataInformationEnum.DACValue: { TemList.Add((double)informations[i].DACValue); break; }
                        case (int)PAACalDataInformationEnum.PreampOn_30dB: { TemList.Add(informations[i].PreampOn_30dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_0dB: { TemList.Add(informations[i].PreampOff_0dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_2dB: { TemList.Add(informations[i].PreampOff_2dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_4dB: { TemList.Add(informations[i].PreampOff_4dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_6dB: { TemList.Add(informations[i].PreampOff_6dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_8dB: { TemList.Add(informations[i].PreampOff_8dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_10dB: { TemList.Add(informations[i].PreampOff_10dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_12dB: { TemList.Add(informations[i].PreampOff_12dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_14dB: { TemList.Add(informations[i].PreampOff_14dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_16dB: { TemList.Add(informations[i].PreampOff_16dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_18dB: { TemList.Add(informations[i].PreampOff_18dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_20dB: { TemList.Add(informations[i].PreampOff_20dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_22dB: { TemList.Add(informations[i].PreampOff_22dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_24dB: { TemList.Add(informations[i].PreampOff_24dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_26dB: { TemList.Add(informations[i].PreampOff_26dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_28dB: { TemList.Add(informations[i].PreampOff_28dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_30dB: { TemList.Add(informations[i].PreampOff_30dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_32dB: { TemList.Add(informations[i].PreampOff_32dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_34dB: { TemList.Add(informations[i].PreampOff_34dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_36dB: { TemList.Add(informations[i].PreampOff_36dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_38dB: { TemList.Add(informations[i].PreampOff_38dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_40dB: { TemList.Add(informations[i].PreampOff_40dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_42dB: { TemList.Add(informations[i].PreampOff_42dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_44dB: { TemList.Add(informations[i].PreampOff_44dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_46dB: { TemList.Add(informations[i].PreampOff_46dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_48dB: { TemList.Add(informations[i].PreampOff_48dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_50dB: { TemList.Add(informations[i].PreampOff_50dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_52dB: { TemList.Add(informations[i].PreampOff_52dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_54dB: { TemList.Add(informations[i].PreampOff_54dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_56dB: { TemList.Add(informations[i].PreampOff_56dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_58dB: { TemList.Add(informations[i].PreampOff_58dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_60dB: { TemList.Add(informations[i].PreampOff_60dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_62dB: { TemList.Add(informations[i].PreampOff_62dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_64dB: { TemList.Add(informations[i].PreampOff_64dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_66dB: { TemList.Add(informations[i].PreampOff_66dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_68dB: { TemList.Add(informations[i].PreampOff_68dB); break; }
                        case (int)PAACalDataInformationEnum.PreampOff_70dB: { TemList.Add(informations[i].PreampOff_70dB); break; }
                    }
                }
            }

            double[] dList = (double[])TemList.ToArray(typeof(double));

            byte[] bList = DoubleArrayToByteArray(dList, 8);

            return bList;
        }

        /// <summary>
        /// Copies each double's BitConverter bytes, in the machine's byte order, into one array of
        /// Length * Bytescnt bytes. Every caller passes 8, the size of a double, so each value
        /// fills its slot exactly.
        /// </summary>
        private byte[] DoubleArrayToByteArray(double[] doubleData, int Bytescnt)
        {
            int index = 0;

            ArrayList tempList = new ArrayList();

            byte[] byteData = new byte[doubleData.Length * Bytescnt];

            for (int i = 0; i < doubleData.Length; i++)
            {
                tempList.Add(BitConverter.GetBytes(doubleData[i]));
            }

            foreach (byte[] tempArray in tempList)
            {
                for (int j = 0; j < Bytescnt; j++)
                {
                    byteData.SetValue(tempArray[j], index++);
                }
            }

            return byteData;
        }

        /// <summary>
        /// Rebuilds records from a byte image at 8 bytes per double, starting a new record at every
        /// 40th double. A trailing partial group still becomes a record, with its remaining fields
        /// at the constructor defaults. Example: 3200 bytes give 400 doubles and 10 records.
        /// </summary>
        private ArrayList ByteArrayToCalDataList(byte[] calDataByte)
        {
            PAACalibrationDataInformation information;

            ArrayList TemList = new ArrayList();

            double[] TemDoubleData = ByteArrayToDoubleArray(calDataByte, 8);

            for (int i = 0; i < TemDoubleData.Length; i++)
            {
                int groupIndex = i / (int)PAACalDataInformationEnum.ElementCount;
                int indexOffset = i % (int)PAACalDataInformationEnum.ElementCount;

                // Offset 0 creates the record, so later offsets of the same group find it at
                // position groupIndex.
                if (indexOffset == (int)PAACalDataInformationEnum.Frequency)
                {
                    information = new PAACalibrationDataInformation();
                    TemList.Add(information);
                }
                else
                {
                    information = (PAACalibrationDataInformation)TemList[groupIndex];
                }
                
                switch (indexOffset)
                {
                    case (int)PAACalDataInformationEnum.Frequency: { information.Frequency = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.FrequencyBand: { information.FrequencyBand = (MixFreqBandRouteSelectEnum)(int)TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.DACValue: { information.DACValue = (Int32)TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOn_30dB: { information.PreampOn_30dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_0dB: { information.PreampOff_0dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_2dB: { information.PreampOff_2dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_4dB: { information.PreampOff_4dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_6dB: { information.PreampOff_6dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_8dB: { information.PreampOff_8dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_10dB: { information.PreampOff_10dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_12dB: { information.PreampOff_12dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_14dB: { information.PreampOff_14dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_16dB: { information.PreampOff_16dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_18dB: { information.PreampOff_18dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_20dB: { information.PreampOff_20dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_22dB: { information.PreampOff_22dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_24dB: { information.PreampOff_24dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_26dB: { information.PreampOff_26dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_28dB: { information.PreampOff_28dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_30dB: { information.PreampOff_30dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_32dB: { information.PreampOff_32dB = TemDoubleData[i]; break; }                    
                    case (int)PAACalDataInformationEnum.PreampOff_34dB: { information.PreampOff_34dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_36dB: { information.PreampOff_36dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_38dB: { information.PreampOff_38dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_40dB: { information.PreampOff_40dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_42dB: { information.PreampOff_42dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_44dB: { information.PreampOff_44dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_46dB: { information.PreampOff_46dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_48dB: { information.PreampOff_48dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_50dB: { information.PreampOff_50dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_52dB: { information.PreampOff_52dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_54dB: { information.PreampOff_54dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_56dB: { information.PreampOff_56dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_58dB: { information.PreampOff_58dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_60dB: { information.PreampOff_60dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_62dB: { information.PreampOff_62dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_64dB: { information.PreampOff_64dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_66dB: { information.PreampOff_66dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_68dB: { information.PreampOff_68dB = TemDoubleData[i]; break; }
                    case (int)PAACalDataInformationEnum.PreampOff_70dB: { information.PreampOff_70dB = TemDoubleData[i]; break; }
                }                
            }

            return TemList;
        }

        private double[] ByteArrayToDoubleArray(byte[] byteData, int Bytescnt)
        {
            int length = byteData.Length / Bytescnt;

            double[] doubleData = new double[length];

            for (int i = 0; i < length; i++)
            {
                doubleData[i] = BitConverter.ToDouble(byteData, i * Bytescnt);
            }

            return doubleData;
        }

    }
}
