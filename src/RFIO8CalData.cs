/*
 * Loads the per-port calibration tables of an eight-port RF I/O unit from the align-data factory,
 * registers them by numeric file id, and turns frequencies in kHz into interpolated corrections in
 * milli-dB. MapCalFiles must run first. It wraps each named cal file in an array object, decides
 * from which sysalign index file exists whether the optional delta tables are loaded, and adds
 * every table to m_dataMap under its file number. Lookups share one pattern: a binary search of a
 * frequency-index table gives a fractional index, and CRFSCalDBIndexing interpolates the matching
 * data table at that index. A checksum file keeps a serial-number and checksum row per file
 * number; it is guarded by a lock on the instance and written to disk only by SaveCheckSumsToDisk.
 * The sysalign clear, update and hot-plug validation methods combine these pieces, and the RnD
 * generators fill tables with synthetic data in the same layouts the lookups read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces19;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
namespace HADS
{
    /// <summary>
    /// Holds every table as a field from MapCalFiles until UnMapAllCalFiles, and most lookups index
    /// its per-port arrays with ports 0 to 7.
    /// </summary>
    public class RFIO8CalData
    {

        // *************** Constants *****************

        // size of the Tx Attenuation table  (0.25dB steps)
        public const int NUM_TX_ATTEN_STEP = 128;

        // size of Freq Index  - Attenutaion table, detector cal table - interpolation index
        public const int NUM_TX_ATTEN_FREQ = 240;

        /// <summary>
        /// Last valid row in a per-port Tx attenuation table; rows run 0 to 127, each of
        /// NUM_TX_ATTEN_FREQ values.
        /// </summary>
        public const int MAX_TX_ATTEN_STEP = 127;

        public const int NUM_TX_DETECTOR_CL = 8;
        public const int NUM_TX_DETECTOR_ROW = 120;

        /// <summary>
        /// Row count of the temperature-compensation index and of each of its Tx, Rx preamp-on and
        /// Rx preamp-off slope tables.
        /// </summary>
        public const int NUM_TEMP_COMP_ROW = 18;

        /// <summary>
        /// Row count of the cable-loss frequency index and of its loss table.
        /// </summary>
        public const int NUM_CABLELOSS_ROW = 11;

        // Rx path table  - To Rx + Preamp ON loss
        public const int NUM_RX_FREQ_INDEX = 240;
        public const int NUM_GPS_FREQ = 240;

        /// <summary>
        /// Rows in the sysalign frequency index and in each of its four delta tables;
        /// ClearSysAlignData writes this many zeros.
        /// </summary>
        public const int NUM_SYSALIGN_FREQ = 450;
        public const int NUM_BIAS_STEPS = 2;  // low power & Normal Power

        public const int DEFAULT_BIAS_NORMAL = 2;
        public const int DEFAULT_BIAS_LOWPOWER = 18;

        // Consts
        public const int NUM_STEPS_PER_DB = 4;
        public const int MAX_ATTEN_STEP = 127;
        /// <summary>
        /// Slots in the bias-step table: index 0 holds the low-power step and index 1 the normal
        /// step, as read by the bias getters and written by SetDefaults.
        /// </summary>
        public const int TX_ATTEN_STEP_LOW_POWER_INDEX = 0;
        public const int TX_ATTEN_STEP_NORMAL_POWER_INDEX = 1;

        /// <summary>
        /// Row count of the preamp-off index and delta tables; ClearMpaDeltaCalData also uses it as
        /// the point where it switches from one table to the next.
        /// </summary>
        public const int NUM_PREAMP_OFF_FREQINDEX = 250;
        public const int NUM_INDEX_DELTA = 100;

        /// <summary>
        /// Row count of the Tx delta index and table, which are mapped only when
        /// m_IsInternalRFIO8HardwareType is true.
        /// </summary>
        public const int NUM_TX_DELTA_FREQINDEX = 350;
        /// <summary>
        /// Version stamped into sysalign status slot 0 by UpdateSysAlignData;
        /// HotplugAlignmentDataValidate clears data whose stored version is lower than this.
        /// </summary>
        private const double ALIGN_VERSION = 3.0;

        /// <summary>
        /// Sorted kHz frequency list searched by GetTxFreqTargetIndex; the fractional index it
        /// yields addresses the attenuation, input-correction and 7 dB delta tables alike.
        /// </summary>
        CalFileSortedSearchArray m_TxFreqIndex;
        /// <summary>
        /// One attenuation table per Tx port, built as sparse arrays so PreloadTxCaches can cast
        /// them back; each holds step rows of NUM_TX_ATTEN_FREQ values.
        /// </summary>
        CalFileBasicArray[] m_TxAtten;
        /// <summary>
        /// Per-port correction that GetTxAttenLossmDb adds only when the Rx input path hint equals
        /// the Tx port.
        /// </summary>
        CalFileBasicArray[] m_TxInputCor;
        
        /// <summary>
        /// Per-port low-power attenuation deltas, created only when m_IsInternalRFIO8HardwareType
        /// is true; otherwise the slots stay unset.
        /// </summary>
        CalFileBasicArray[] m_Tx7dBDeltaAtten;

        CalFileBasicArray m_TxDetectorFreqIndex;
        /// <summary>
        /// Per-port detector calibration tables wrapped without a size; in this class they are
        /// reachable only through file numbers 5211 to 5218.
        /// </summary>
        CalFileBasicArray[] m_TxDetectorCal;

        CalFileSortedSearchArray m_RxFreqIndex;
        /// <summary>
        /// Per-port Rx path tables of two rows of NUM_RX_FREQ_INDEX values: row 0 for preamp off,
        /// row 1 for preamp on.
        /// </summary>
        CalFileBasicArray[] m_RxPath;

        /// <summary>
        /// Calibration temperatures: slots 0 to 7 for Tx ports and 8 to 15 for Rx inputs; a value
        /// of zero or below turns off the temperature correction for that port.
        /// </summary>
        CalFileBasicArray m_TempCal;

        CalFileSortedSearchArray m_ClFreqIndex;
        CalFileBasicArray m_ClLoss;


        CalFileSortedSearchArray m_TempCompFreqIndex;
        CalFileBasicArray m_TempCompTx;
        CalFileBasicArray m_TempCompRxPaOn;
        CalFileBasicArray m_TempCompRxPaOff;

        /// <summary>
        /// Shared frequency index for all four sysalign delta tables, taken from the _EXTC file
        /// when that file is present.
        /// </summary>
        CalFileSortedSearchArray m_SysAlignFreqIndex;
        CalFileBasicArray m_SysAlign0123DeltaMpa;
        CalFileBasicArray m_SysAlign0123DeltaExt;
        CalFileBasicArray m_SysAlign4567DeltaMpa;
        CalFileBasicArray m_SysAlign4567DeltaExt;
        /// <summary>
        /// Status file whose slot 0 holds the alignment version: 0 after a clear, ALIGN_VERSION
        /// after an update.
        /// </summary>
        BasicCalFile m_SysAlignStatus;
        /// <summary>
        /// Optional limits file; slot 1 is read as the minimum and slot 2 as the maximum sysalign
        /// value, and a null reference leaves both unbounded.
        /// </summary>
        BasicCalFile m_SysAlignDataLimits;

        CalFileSortedSearchArray m_GpsFreqIndex;
        CalFileBasicArray m_GpsLoss;

        /// <summary>
        /// Two-slot table holding the low-power and normal bias steps.
        /// </summary>
        CalFileBasicArray m_TxBiasSteps;

        CalFileSortedSearchArray m_PreampOffFreqIndex;
        CalFileBasicArray m_PreampOffDelta;

        CalFileSortedSearchArray m_TxDeltaFreqIndex;
        CalFileBasicArray m_TxDelta;

        /// <summary>
        /// Checksum rows keyed by file number, each with a serial number, a checksum and a RowFound
        /// flag; all reads go through FindHeaderRow.
        /// </summary>
        CalFileSmartCheckSumArray m_CheckSums;

        /// <summary>
        /// Maps numeric file ids to wrapped tables for GetCalFile and SetDefaults; it is filled
        /// once by MapCalFiles and set to null by UnMapAllCalFiles.
        /// </summary>
        Dictionary<int, CalFileBasicArray> m_dataMap;

        /// <summary>
        /// Serial written into and compared against the header of file 5120 by the sysalign clear,
        /// update and hot-plug methods; set through SetSerialNum.
        /// </summary>
        private String m_connectedSerialNumber;

        /// <summary>
        /// Stays true unless the sysalign index file with the _EXTC suffix is missing; it gates the
        /// optional delta tables and which sysalign tables are read and cleared.
        /// </summary>
        bool m_IsInternalRFIO8HardwareType;
        
        
        /// <summary>
        /// Only allocates the eight-slot port arrays and the empty map; no cal file is opened here,
        /// so lookups require MapCalFiles first.
        /// </summary>
        public RFIO8CalData()
        {
            m_dataMap = new Dictionary<int, CalFileBasicArray>();

            m_TxAtten = new CalFileBasicArray[8];
            m_Tx7dBDeltaAtten = new CalFileBasicArray[8];
            m_RxPath = new CalFileBasicArray[8];
            m_TxDetectorCal = new CalFileBasicArray[8];
            m_TxInputCor = new CalFileBasicArray[8];

            m_connectedSerialNumber = "";


            m_IsInternalRFIO8HardwareType = true;
        }

        /// <summary>
        /// Fetches each named cal file from the factory singleton and wraps it, with the wrapper
        /// type deciding how it is read: sorted search for frequency indexes, sparse arrays for
        /// attenuation, sized arrays elsewhere. Every table goes in with Dictionary.Add, so a
        /// second call on the same instance throws on the duplicate file numbers. After
        /// UnMapAllCalFiles the map is null, so this method runs once per instance.
        /// </summary>
        public void MapCalFiles()
        {
            BasicCalFile calFile;
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_FreqIndex") as BasicCalFile;
            m_TxFreqIndex = new CalFileSortedSearchArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port0Atten") as BasicCalFile;
            // Sparse wrappers are required here because PreloadTxCaches casts these entries back
            // to CalFileSparseArray.
            m_TxAtten[0] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port1Atten") as BasicCalFile;
            m_TxAtten[1] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port2Atten") as BasicCalFile;
            m_TxAtten[2] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port3Atten") as BasicCalFile;
            m_TxAtten[3] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port4Atten") as BasicCalFile;
            m_TxAtten[4] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port5Atten") as BasicCalFile;
            m_TxAtten[5] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port6Atten") as BasicCalFile;
            m_TxAtten[6] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port7Atten") as BasicCalFile;
            m_TxAtten[7] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT0") as BasicCalFile;
            m_TxInputCor[0] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT1") as BasicCalFile;
            m_TxInputCor[1] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT2") as BasicCalFile;
            m_TxInputCor[2] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT3") as BasicCalFile;
            m_TxInputCor[3] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT4") as BasicCalFile;
            m_TxInputCor[4] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT5") as BasicCalFile;
            m_TxInputCor[5] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT6") as BasicCalFile;
            m_TxInputCor[6] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT7") as BasicCalFile;
            m_TxInputCor[7] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_FreqIndex") as BasicCalFile;
            m_RxFreqIndex = new CalFileSortedSearchArray(calFile, NUM_RX_FREQ_INDEX);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port0Path") as BasicCalFile;
            // Twice the frequency count because the file stores the preamp-off row followed by the
            // preamp-on row.
            m_RxPath[0] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port1Path") as BasicCalFile;
            m_RxPath[1] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port2Path") as BasicCalFile;
            m_RxPath[2] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port3Path") as BasicCalFile;
            m_RxPath[3] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port4Path") as BasicCalFile;
            m_RxPath[4] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port5Path") as BasicCalFile;
            m_RxPath[5] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port6Path") as BasicCalFile;
            m_RxPath[6] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port7Path") as BasicCalFile;
            m_RxPath[7] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);


            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CAL_Temps") as BasicCalFile;
            // Sixteen temperatures: eight Tx ports, then eight Rx inputs.
            m_TempCal = new CalFileArray(calFile, 16);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_PwrCalFreqIndex") as BasicCalFile;
            m_TxDetectorFreqIndex = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port0PwrCal") as BasicCalFile;
            m_TxDetectorCal[0] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port1PwrCal") as BasicCalFile;
            m_TxDetectorCal[1] = new CalFileBasicArray(calFile); ;

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port2PwrCal") as BasicCalFile;
            m_TxDetectorCal[2] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port3PwrCal") as BasicCalFile;
            m_TxDetectorCal[3] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port4PwrCal") as BasicCalFile;
            m_TxDetectorCal[4] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port5PwrCal") as BasicCalFile;
            m_TxDetectorCal[5] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port6PwrCal") as BasicCalFile;
            m_TxDetectorCal[6] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port7PwrCal") as BasicCalFile;
            m_TxDetectorCal[7] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CABLE_FREQINDEX") as BasicCalFile;
            m_ClFreqIndex = new CalFileSortedSearchArray(calFile, NUM_CABLELOSS_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CABLE_LOSS_EXTC") as BasicCalFile;
            //check if external cable cal exisits, if not then default to regular rf io
            if (calFile == null)
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CABLE_LOSS") as BasicCalFile;

            // Whichever cable-loss file was found shares the one cable frequency index mapped
            // above.
            m_ClLoss = new CalFileArray(calFile, NUM_CABLELOSS_ROW);


            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_FREQINDEX") as BasicCalFile;
            m_TempCompFreqIndex = new CalFileSortedSearchArray(calFile, NUM_TEMP_COMP_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_TX") as BasicCalFile;
            m_TempCompTx = new CalFileArray(calFile, NUM_TEMP_COMP_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_RX_PA_OFF") as BasicCalFile;
            m_TempCompRxPaOff = new CalFileArray(calFile, NUM_TEMP_COMP_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_RX_PA_ON") as BasicCalFile;
            m_TempCompRxPaOn = new CalFileArray(calFile, NUM_TEMP_COMP_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_GPS_FREQINDEX") as BasicCalFile;
            m_GpsFreqIndex = new CalFileSortedSearchArray(calFile, NUM_GPS_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_GPS_LOSS") as BasicCalFile;
            m_GpsLoss = new CalFileArray(calFile, NUM_GPS_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_FREQINDEX_EXTC") as BasicCalFile;
            //check if external cable cal exists (else internal variables used)
            if (calFile == null)
            {
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_FREQINDEX") as BasicCalFile;
                // Falling back to the plain index marks the hardware as not internal. That skips
                // the preamp-off, Tx delta and 7 dB delta tables below and changes which sysalign
                // tables later lookups and clears use.
                m_IsInternalRFIO8HardwareType = false;
            }

            m_SysAlignFreqIndex = new CalFileSortedSearchArray(calFile, NUM_SYSALIGN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_0123_DELTA_MPA") as BasicCalFile; ;
            m_SysAlign0123DeltaMpa = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_0123_DELTA_EXT") as BasicCalFile; ;
            m_SysAlign0123DeltaExt = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_4567_DELTA_MPA") as BasicCalFile; ;
            m_SysAlign4567DeltaMpa = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);


            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_4567_DELTA_EXT") as BasicCalFile; ;
            m_SysAlign4567DeltaExt = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_BIAS_STEPS") as BasicCalFile; ;
            m_TxBiasSteps = new CalFileArray(calFile, NUM_BIAS_STEPS);

            // Status and limits stay raw BasicCalFile references and are not added to m_dataMap,
            // so GetCalFile cannot reach them.
            m_SysAlignStatus = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_STATUS") as BasicCalFile;

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_LIMITS") as BasicCalFile;
            m_SysAlignDataLimits = calFile;

            // These tables exist only for the internal type. Their readers check the same flag,
            // except GetTxAttenLossmDb, whose callers must pass applyLowPowerDelta only for this
            // type.
            if (m_IsInternalRFIO8HardwareType)
            {
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_PREAMP_OFF_FREQINDEX") as BasicCalFile;
                m_PreampOffFreqIndex = new CalFileSortedSearchArray(calFile, NUM_PREAMP_OFF_FREQINDEX);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_PREAMP_OFF_DELTA") as BasicCalFile;
                m_PreampOffDelta = new CalFileArray(calFile, NUM_PREAMP_OFF_FREQINDEX);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_DELTA_FREQINDEX") as BasicCalFile;
                m_TxDeltaFreqIndex = new CalFileSortedSearchArray(calFile, NUM_TX_DELTA_FREQINDEX);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_DELTA") as BasicCalFile;
                m_TxDelta = new CalFileArray(calFile, NUM_TX_DELTA_FREQINDEX);



                // Each 7 dB delta table is a single row of NUM_TX_ATTEN_FREQ values, read at the
                // Tx frequency index.
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port0Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[0] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
 

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port1Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[1] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port2Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[2] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port3Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[3] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port4Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[4] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port5Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[5] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port6Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[6] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port7Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[7] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                // Delta Tx offsets
                m_dataMap.Add(5020, m_Tx7dBDeltaAtten[0]);
                m_dataMap.Add(5021, m_Tx7dBDeltaAtten[1]);
                m_dataMap.Add(5022, m_Tx7dBDeltaAtten[2]);
                m_dataMap.Add(5023, m_Tx7dBDeltaAtten[3]);
                m_dataMap.Add(5024, m_Tx7dBDeltaAtten[4]);
                m_dataMap.Add(5025, m_Tx7dBDeltaAtten[5]);
                m_dataMap.Add(5026, m_Tx7dBDeltaAtten[6]);
                m_dataMap.Add(5027, m_Tx7dBDeltaAtten[7]);

                m_dataMap.Add(5130, m_PreampOffFreqIndex);
                m_dataMap.Add(5131, m_PreampOffDelta);
                m_dataMap.Add(5240, m_TxDeltaFreqIndex);
                m_dataMap.Add(5241, m_TxDelta);
            }

            // Fetched as CheckSumCalFile, the type the header writers cast back to when they call
            // SetRow.
            var cbf = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_Checksums") as CheckSumCalFile;
            m_CheckSums = new CalFileSmartCheckSumArray(cbf);

            // File numbers group by family: 501x Tx attenuation, 511x Rx paths, 512x sysalign,
            // 520x to 523x bias, detector, temperature, cable, GPS, temperature compensation and
            // input correction.
            m_dataMap.Add(5010, m_TxFreqIndex);
            m_dataMap.Add(5011, m_TxAtten[0]);
            m_dataMap.Add(5012, m_TxAtten[1]);
            m_dataMap.Add(5013, m_TxAtten[2]);
            m_dataMap.Add(5014, m_TxAtten[3]);
            m_dataMap.Add(5015, m_TxAtten[4]);
            m_dataMap.Add(5016, m_TxAtten[5]);
            m_dataMap.Add(5017, m_TxAtten[6]);
            m_dataMap.Add(5018, m_TxAtten[7]);

            m_dataMap.Add(5110, m_RxFreqIndex);
            m_dataMap.Add(5111, m_RxPath[0]);
            m_dataMap.Add(5112, m_RxPath[1]);
            m_dataMap.Add(5113, m_RxPath[2]);
            m_dataMap.Add(5114, m_RxPath[3]);
            m_dataMap.Add(5115, m_RxPath[4]);
            m_dataMap.Add(5116, m_RxPath[5]);
            m_dataMap.Add(5117, m_RxPath[6]);
            m_dataMap.Add(5118, m_RxPath[7]);

            m_dataMap.Add(5120, m_SysAlignFreqIndex);
            m_dataMap.Add(5121, m_SysAlign0123DeltaMpa);
            m_dataMap.Add(5122, m_SysAlign0123DeltaExt);
            m_dataMap.Add(5123, m_SysAlign4567DeltaMpa);
            m_dataMap.Add(5124, m_SysAlign4567DeltaExt);

            m_dataMap.Add(5209, m_TxBiasSteps);

            m_dataMap.Add(5210, m_TxDetectorFreqIndex);
            m_dataMap.Add(5211, m_TxDetectorCal[0]);
            m_dataMap.Add(5212, m_TxDetectorCal[1]);
            m_dataMap.Add(5213, m_TxDetectorCal[2]);
            m_dataMap.Add(5214, m_TxDetectorCal[3]);
            m_dataMap.Add(5215, m_TxDetectorCal[4]);
            m_dataMap.Add(5216, m_TxDetectorCal[5]);
            m_dataMap.Add(5217, m_TxDetectorCal[6]);
            m_dataMap.Add(5218, m_TxDetectorCal[7]);

            m_dataMap.Add(5219, m_TempCal);

            m_dataMap.Add(5220, m_ClFreqIndex);
            m_dataMap.Add(5221, m_ClLoss);

            m_dataMap.Add(5222, m_GpsFreqIndex);
            m_dataMap.Add(5223, m_GpsLoss);

            m_dataMap.Add(5224, m_TempCompFreqIndex);
            m_dataMap.Add(5225, m_TempCompTx);
            m_dataMap.Add(5226, m_TempCompRxPaOff);
            m_dataMap.Add(5227, m_TempCompRxPaOn);

            m_dataMap.Add(5230, m_TxInputCor[0]);
            m_dataMap.Add(5231, m_TxInputCor[1]);
            m_dataMap.Add(5232, m_TxInputCor[2]);
            m_dataMap.Add(5233, m_TxInputCor[3]);
            m_dataMap.Add(5234, m_TxInputCor[4]);
            m_dataMap.Add(5235, m_TxInputCor[5]);
            m_dataMap.Add(5236, m_TxInputCor[6]);
            m_dataMap.Add(5237, m_TxInputCor[7]);



        }

        /// <summary>
        /// Clears and drops the file-number map, then detaches each wrapper from its cal file. It
        /// touches the optional tables only when the hardware flag shows they were created. After
        /// this the instance cannot be remapped, because MapCalFiles adds to the now-null map.
        /// </summary>
        public void UnMapAllCalFiles()
        {
            if (m_dataMap != null)
            {

                m_dataMap.Clear();
                m_dataMap = null;
            }


            m_TxFreqIndex.DisconnectCalFile();
            m_RxFreqIndex.DisconnectCalFile();
            m_TempCal.DisconnectCalFile();
            m_TxDetectorFreqIndex.DisconnectCalFile();


            m_ClFreqIndex.DisconnectCalFile();
            m_ClLoss.DisconnectCalFile();

            m_TempCompFreqIndex.DisconnectCalFile();
            m_TempCompTx.DisconnectCalFile();
            m_TempCompRxPaOff.DisconnectCalFile();
            m_TempCompRxPaOn.DisconnectCalFile();

            m_GpsFreqIndex.DisconnectCalFile();
            m_GpsLoss.DisconnectCalFile();

            m_SysAlignFreqIndex.DisconnectCalFile();

            m_SysAlign0123DeltaMpa.DisconnectCalFile();
            m_SysAlign0123DeltaExt.DisconnectCalFile();

            m_SysAlign4567DeltaMpa.DisconnectCalFile();
            m_SysAlign4567DeltaExt.DisconnectCalFile();



            m_SysAlign0123DeltaMpa.DisconnectCalFile();

            m_SysAlign0123DeltaMpa.DisconnectCalFile();

            m_SysAlign0123DeltaMpa.DisconnectCalFile();


            m_TxBiasSteps.DisconnectCalFile();

            // MapCalFiles fills all eight entries of each of these per-port arrays.
            for (int port = 0; port < 8; port++)
            {
                m_TxAtten[port].DisconnectCalFile();
                m_RxPath[port].DisconnectCalFile();

                m_TxDetectorCal[port].DisconnectCalFile();
                m_TxInputCor[port].DisconnectCalFile();
            }
            // Same condition under which MapCalFiles created these tables.
            if (m_IsInternalRFIO8HardwareType)
            {
                m_PreampOffFreqIndex.DisconnectCalFile();
                m_PreampOffDelta.DisconnectCalFile();
                m_TxDeltaFreqIndex.DisconnectCalFile();
                m_TxDelta.DisconnectCalFile();

                for (int port = 0; port < 8; port++)
                {
                    m_Tx7dBDeltaAtten[port].DisconnectCalFile();
                }
            }

            m_CheckSums.DisconnectCalFile();
        }



        /// <summary>
        /// Function returns true if the serial number and checkSum are equal
        /// </summary>
        /// <param name="installedHeader"></param>
        /// <param name="checkSum"></param>
        /// <returns></returns>
        public bool IsHeaderEqual(string installedHeader, string checkSum, int fileNum)
        {
            // Locking the instance serializes all header reads and writes on the shared checksum
            // rows.
            lock (this)
            {
                bool rval = false;

                // When no row exists for the file number the result stays false, whatever the
                // arguments.
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);

                if (row.RowFound)
                {
                    String cSerial = row.SerialNumber;
                    String cCheckSum = row.CheckSum;
                    // String.Compare here is case-sensitive and culture-aware, and both serial and
                    // checksum must match.
                    rval = String.Compare(cSerial, installedHeader) == 0 && String.Compare(cCheckSum, checkSum) == 0;
                }

                return rval;
            }
        }

        /// <summary>
        /// Writes the serial number into the header row of the file
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="fileNum"></param>
        public void WriteSerialNumber(string sn, int fileNum)
        {
            lock (this)
            {
                // The row is edited and written back with SetRow, which changes the checksum file
                // in memory; SaveCheckSumsToDisk persists it.
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);

                row.SerialNumber = sn;
                // For a new row the checksum is set to Invalid, so IsHeaderEqual with a real
                // checksum fails until WriteCheckSum runs.
                if (!row.RowFound)
                {
                    row.CheckSum = "Invalid";
                }
                ((CheckSumCalFile)m_CheckSums.CalFile).SetRow(fileNum, row, true);
            }
        }

        /// <summary>
        /// Counterpart of WriteSerialNumber: sets the checksum and, for a new row, puts in a
        /// placeholder serial so the row has both fields.
        /// </summary>
        public void WriteCheckSum(string checkSum, int fileNum)
        {
            lock (this)
            {
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                if (!row.RowFound) //No existing table entry
                {
                    //Fix for RFSNS-5306: Add placeholder in the SerialNumber field
                    row.SerialNumber = "Starter";
                }
                row.CheckSum = checkSum;
                ((CheckSumCalFile)m_CheckSums.CalFile).SetRow(fileNum, row, true);
            }
        }

        /// <summary>
        /// Persists every SetRow made by the header writers; without this call those rows live only
        /// in the in-memory file.
        /// </summary>
        public void SaveCheckSumsToDisk()
        {
            lock (this)
            {
                // save the file
                m_CheckSums.CalFile.Update();
            }
        }
        /// <summary>
        /// Overwrites both fields whether or not a row existed; the sysalign clear and update paths
        /// use it with file number 5120.
        /// </summary>
        public void WriteFullHeader(string sn, string checkSum, int fileNum)
        {
            lock (this)
            {
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);


                // update the serial number
                row.SerialNumber = sn;
                row.CheckSum = checkSum;
                ((CheckSumCalFile)m_CheckSums.CalFile).SetRow(fileNum, row, true);
            }
        }

        /// <summary>
        /// True once any header row exists for the file number, whether written by a serial,
        /// checksum or full-header write.
        /// </summary>
        public bool HasCheckSum(int fileNum)
        {
            lock (this)
            {
                bool rval = false;

                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);

                rval = row.RowFound;

                return rval;
            }



        }


        /// <summary>
        /// Reads slot 0 of the bias table and truncates it to int; after SetDefaults(5209) this
        /// returns 72.
        /// </summary>
        public int GetLowPowerBiasStep()
        {
            return (int)m_TxBiasSteps.GetValue(TX_ATTEN_STEP_LOW_POWER_INDEX);
        }

        /// <summary>
        /// Reads slot 1, which is 8 after SetDefaults(5209).
        /// </summary>
        public int GetNormalPowerBiasStep()
        {
            return (int)m_TxBiasSteps.GetValue(TX_ATTEN_STEP_NORMAL_POWER_INDEX);
        }

        /// <summary>
        /// Only file 5209, the bias-step table, has defaults: slot 0 gets 72 and slot 1 gets 8
        /// through CopyFrom. Any other file number returns false and changes nothing. The table is
        /// found through m_dataMap, so MapCalFiles must have run.
        /// </summary>
        public bool SetDefaults(int fileN)
        {
            bool result = false;

            switch (fileN)
            {
                case 5209:
                    Dictionary<int, double> temp2 = new Dictionary<int, double>();
                    temp2.Add(TX_ATTEN_STEP_LOW_POWER_INDEX, 72);
                    temp2.Add(TX_ATTEN_STEP_NORMAL_POWER_INDEX, 8);

                    BasicCalFile calData = GetCalFile(fileN);
                    calData.CopyFrom(temp2);
                    result = true;

                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Each RnD generator builds an index-to-value dictionary in the layout the lookups expect
        /// and replaces the file contents with CopyFrom; here 240 synthetic frequencies fill a Tx
        /// frequency index.
        /// </summary>
        public void GenerateRnDTempTxFreqData(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            for (int i = 0; i < NUM_TX_ATTEN_FREQ; i++)
            {
                int val = GenerateTestKhzFreq(i);
                newData.Add(i, val);
            }
            calFile.CopyFrom(newData);
        }


        /// <summary>
        /// Writes 128 x 240 = 30720 values under key step*240+freq, the row-major layout
        /// GetTxAttenIndex computes, so step 2 at frequency 5 lands at key 485.
        /// </summary>
        public void GenerateRnDTempTxAttenData(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            int index = 0;
            for (int step = 0; step < NUM_TX_ATTEN_STEP; step++)
            {
                for (int freq = 0; freq < NUM_TX_ATTEN_FREQ; freq++)
                {
                    int val = GenerateTestAttenLossmDm(step, freq);
                    newData.Add(index++, val);
                }
            }
            calFile.CopyFrom(newData);
        }

        /// <summary>
        /// Same 240 synthetic frequencies as the Tx index, stored as doubles.
        /// </summary>
        public void GenerateRnDTempRxFreqData(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            for (int i = 0; i < NUM_RX_FREQ_INDEX; i++)
            {
                double val = GenerateTestKhzFreq(i);
                newData.Add(i, val);
            }
            calFile.CopyFrom(newData);
        }

        /// <summary>
        /// Keys 0 to 239 hold the preamp-off row and 240 to 479 the preamp-on row, matching the row
        /// choice in GetRxPathLossmDb; off entries get 15005 and on entries 5.
        /// </summary>
        public void GenerateRnDTempRxPathData(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            int index = 0;
            for (int freq = 0; freq < NUM_RX_FREQ_INDEX; freq++)
            {
                int val = GenerateTestRxLossmDm(freq, false);
                newData.Add(index++, val);
            }

            for (int freq = 0; freq < NUM_RX_FREQ_INDEX; freq++)
            {
                int val = GenerateTestRxLossmDm(freq, true);
                newData.Add(index++, val);
            }

            calFile.CopyFrom(newData);
        }

        /// <summary>
        /// All sixteen calibration temperatures are set to -1, which the temperature-correction
        /// methods treat as uncalibrated and answer with 0.
        /// </summary>
        public void GenerateRnDTempCalTemp(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            int index = 0;
            for (int i = 0; i < 16; i++)
            {
                double val = -1.0;
                newData.Add(index++, val);
            }

            calFile.CopyFrom(newData);
        }

        /// <summary>
        /// GPS index built from the same synthetic frequencies as the Tx and Rx indexes.
        /// </summary>
        public void GenerateRnDTempGPSFreqIndex(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            for (int i = 0; i < NUM_GPS_FREQ; i++)
            {
                double val = GenerateTestKhzFreq(i);
                newData.Add(i, val);
            }

            calFile.CopyFrom(newData);
        }

        /// <summary>
        /// A flat 32800 milli-dB loss at each of the 240 GPS points.
        /// </summary>
        public void GenerateRnDTempGPSLoss(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            for (int i = 0; i < NUM_GPS_FREQ; i++)
            {
                double val = 32800;

                newData.Add(i, val);

            }
            calFile.CopyFrom(newData);
        }


        /// <summary>
        /// Zero input correction at each Tx frequency.
        /// </summary>
        public void GenerateRnDTempInputCor(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();
            int index = 0;
            for (int freq = 0; freq < NUM_TX_ATTEN_FREQ; freq++)
            {
                double val = 0;

                newData.Add(index++, val);
            }

            calFile.CopyFrom(newData);
        }

        /// <summary>
        /// Flat 7000 milli-dB low-power delta at each of the 240 Tx frequencies.
        /// </summary>
        public void GenerateRnDTempTx7dBDeltaAttenData(BasicCalFile calFile)
        {
            Dictionary<int, double> newData = new Dictionary<int, double>();

            for (int freq = 0; freq < NUM_TX_ATTEN_FREQ; freq++)
            {
                newData.Add(freq, 7000);
            }

            calFile.CopyFrom(newData);
        }


        /// <summary>
        /// Looks the wrapper up by file number and returns its underlying file; an unmapped number
        /// throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public BasicCalFile GetCalFile(int fileN)
        {
            CalFileBasicArray calData = m_dataMap[fileN];
            return ((BasicCalFile)calData.CalFile);
        }


        /// <summary>
        /// get the target index for a rx Target frequency in Khz
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetRxFreqTargetIndex(int frequencykHz)
        {
            // The result is a fractional position in the Rx index, passed on to GetRxPathLossmDb
            // as targetIndex.
            double targetIndex = m_RxFreqIndex.BinarySearchNearestIndex(frequencykHz);
            return targetIndex;
        }



        /// <summary>
        /// Gets the path loss, given the Target Index parameter, this function
        /// interpolates between the calibration table, given the path.
        /// 
        /// </summary>
        /// <param name="targetIndex"></param>
        /// <param name="inputPath"></param>
        /// <param name="preampOn"></param>
        /// <returns></returns>
        public double GetRxPathLossmDb(double targetIndex,
                                        ExternalSignalInput inputPath,
                                        bool preampOn)
        {
            // The preamp flag picks the row and the input path enum value picks the per-port
            // table, so inputPath must cast to 0 to 7.
            int row = preampOn ? 1 : 0;
            int column = (int)inputPath;

            double pathValue = 0.0;
            // NUM_RX_FREQ_INDEX is given as the row stride, matching the two-row file layout.
            pathValue = CRFSCalDBIndexing.Interpolate2D(targetIndex, row, NUM_RX_FREQ_INDEX, m_RxPath[column]);

            return pathValue;
        }

        /// <summary>
        /// Gets the sysAlign correction, given the frequency in kHz
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <param name="inputPath"></param>
        /// <param name="EXTpreampOn"></param>
        /// <returns></returns>
        public double GetRxSysAlignCorrmDb(int frequencykHz,
                                            ExternalSignalInput inputPath,
                                            bool EXTpreampOn)
        {
            CalFileBasicArray calFile = null;

            double correction = 0;

            // The internal type always reads the MPA deltas; otherwise the EXT deltas are read
            // only when the external preamp is on. Inputs 0 to 3 share one table and 4 to 7 the
            // other, so input 5 on non-internal hardware with EXTpreampOn reads
            // m_SysAlign4567DeltaExt.
            if (m_IsInternalRFIO8HardwareType)
            {

                calFile = (int)inputPath < 4
                              ? m_SysAlign0123DeltaMpa : m_SysAlign4567DeltaMpa;

            }
            else if (EXTpreampOn)
            {
                calFile = (int)inputPath < 4
                              ? m_SysAlign0123DeltaExt : m_SysAlign4567DeltaExt;

            }
            else
            {
                calFile = (int)inputPath < 4
                              ? m_SysAlign0123DeltaMpa : m_SysAlign4567DeltaMpa;

            }


            if (calFile != null)
            {
                // All four delta tables are read at the same fractional position in the shared
                // sysalign index.
                double freqTargetIndex = m_SysAlignFreqIndex.BinarySearchNearestIndex(frequencykHz);
                correction = CRFSCalDBIndexing.Interpolate(freqTargetIndex, calFile, NUM_SYSALIGN_FREQ);
            }

            return correction;
        }


        /// <summary>
        /// Returns 0 on hardware that did not map the preamp-off tables.
        /// </summary>
        public double GetMpaPreampOffAlignmDb(int frequencykHz)
        {
            double alignCorr = 0.0;

            if (m_IsInternalRFIO8HardwareType)
            {
                double freqTargetIndex = m_PreampOffFreqIndex.BinarySearchNearestIndex(frequencykHz);
                alignCorr = CRFSCalDBIndexing.Interpolate(freqTargetIndex, m_PreampOffDelta, NUM_PREAMP_OFF_FREQINDEX);
            }
            return alignCorr;
        }

        /// <summary>
        /// get the target index for a Target frequency in Khz
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetTxFreqTargetIndex(int frequencykHz)
        {
            // The fractional index from the Tx list feeds GetTxAttenLossmDb and the dump methods.
            double targetIndex = m_TxFreqIndex.BinarySearchNearestIndex(frequencykHz);
            return targetIndex;
        }




        /// <summary>
        /// Gets the Tx Attenuator loss given the requested port , requested step, and 
        /// the interpolated value of the target Index.
        /// </summary>
        /// <param name="targetIndex"></param>
        /// <param name="port"></param>
        /// <param name="attenStep"></param>
        /// <returns></returns>
        public double GetTxAttenLossmDb(double targetIndex, int port, int attenStep, ExternalSignalInput hintRxInputPath, bool applyLowPowerDelta)
        {
            // The base loss comes from row attenStep of the port's table, so attenStep must be 0
            // to MAX_TX_ATTEN_STEP and port 0 to 7.
            double rval = CRFSCalDBIndexing.Interpolate2D(targetIndex, attenStep, NUM_TX_ATTEN_FREQ, m_TxAtten[port]);
            int rxInputPath = (int)hintRxInputPath;

            // The input correction applies only when the Rx path hint names this same port; -1
            // cast to the enum, as the dump methods pass, never matches a port.
            if (rxInputPath == port)
            {
                double txInputCor = CRFSCalDBIndexing.Interpolate(targetIndex, m_TxInputCor[port], NUM_TX_ATTEN_FREQ);
                rval += txInputCor;
            }

            // The low-power delta reads m_Tx7dBDeltaAtten, which MapCalFiles fills only for the
            // internal type.
            if (applyLowPowerDelta)
            {
                double delta = CRFSCalDBIndexing.Interpolate(targetIndex, m_Tx7dBDeltaAtten[port], NUM_TX_ATTEN_FREQ);
                rval += delta;
            }

            return rval;
        }


        /// <summary>
        /// This function returns the current temperature compensation slope
        /// for the target frequency.
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetTxTempSlope(double frequencykHz)
        {
            // Slope lookup over the 18-row temperature-compensation index; the result is what
            // GetTxTempCorrection takes as temperatureSlope.
            double targetIndex = m_TempCompFreqIndex.BinarySearchNearestIndex(frequencykHz);
            double compensation = CRFSCalDBIndexing.Interpolate(targetIndex, m_TempCompTx, NUM_TEMP_COMP_ROW);
            return compensation;
        }

        /// <summary>
        /// This function return the temperature correction value
        /// for the current temperature.
        /// </summary>
        /// <param name="temperatureSlope"></param>
        /// <param name="port"></param>
        /// <param name="currentTempTicks"></param>
        /// <returns></returns>
        public double GetTxTempCorrection(double temperatureSlope, int port, double currentTempTicks)
        {
            double corrmdb = 0.0;
            // Tx ports use slots 0 to 7 of the calibration-temperature table.
            double calTemp = m_TempCal.GetValue(port);
            if (calTemp > 0)
            {
                // The correction is linear in the temperature difference: slope 2, current 110
                // ticks and calibration 100 give 20 milli-dB.
                double tempChange = currentTempTicks - calTemp;
                corrmdb = tempChange * temperatureSlope;
            }
            return corrmdb;
        }


        /// <summary>
        /// This function returns the current temperature compensation slope
        /// for the target frequency.
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetRxTempSlope(double frequencykHz, bool preampOn)
        {
            // Same index as the Tx slope, but the preamp state picks which of two slope tables is
            // interpolated.
            double targetIndex = m_TempCompFreqIndex.BinarySearchNearestIndex(frequencykHz);

            double compensation;
            if (preampOn)
            {
                compensation = CRFSCalDBIndexing.Interpolate(targetIndex, m_TempCompRxPaOn, NUM_TEMP_COMP_ROW);
            }
            else
            {
                compensation = CRFSCalDBIndexing.Interpolate(targetIndex, m_TempCompRxPaOff, NUM_TEMP_COMP_ROW);
            }

            return compensation;
        }


        /// <summary>
        /// This function return the temperature correction value
        /// for the current temperature.
        /// </summary>
        /// <param name="temperatureSlope"></param>
        /// <param name="inputPath"></param>
        /// <param name="currentTempTicks"></param>
        /// <returns></returns>
        public double GetRxTempCorrection(double temperatureSlope, ExternalSignalInput inputPath, double currentTempTicks)
        {
            double corrmdb = 0.0;
            int port = (int)inputPath;
            // Rx inputs use slots 8 to 15, so input 3 reads slot 11.
            double calTemp = m_TempCal.GetValue(port + 8);
            if (calTemp > 0)
            {
                double tempChange = currentTempTicks - calTemp;
                corrmdb = tempChange * temperatureSlope;
            }
            return corrmdb;
        }

        /// <summary>
        /// Returns the correct value for the Tx Gps Atten Loss in milli-Db
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetTxGpsOutAttenLossmDb(int frequencykHz)
        {
            // GPS loss lookup with its own 240-point index and table.
            double targetIndex = m_GpsFreqIndex.BinarySearchNearestIndex(frequencykHz);
            double loss = CRFSCalDBIndexing.Interpolate(targetIndex, m_GpsLoss, NUM_GPS_FREQ);
            return loss;
        }

        /// <summary>
        /// This function pre-caches the atten cal entries for the
        /// requested range of steps on all ports.
        /// </summary>
        public void PreloadTxCaches(int startStep, int stopStep)
        {
            // Builds one key set, step*240+freq for steps from startStep up to but not including
            // stopStep, with zero placeholder values, and hands it to every port's sparse array;
            // startStep 0 and stopStep 2 give keys 0 to 479. Any exception is logged and
            // swallowed, so ports after a failure are not preloaded.
            try
            {
                Dictionary<int, double> attenCache = new Dictionary<int, double>();
                for (int step = startStep; step < stopStep; step++)
                {
                    for (int freq = 0; freq < NUM_TX_ATTEN_FREQ; freq++)
                    {
                        int val = step * NUM_TX_ATTEN_FREQ + freq;
                        attenCache.Add(val, 0);
                    }
                }

                for (int i = 0; i < 8; i++)
                {
                    CalFileSparseArray sparseArray =
                        (m_TxAtten[i]) as CalFileSparseArray;
                    sparseArray.PreCache(attenCache);
                }
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("RFIO8CalData::PreloadTxCaches", ex);
            }
        }

        /// <summary>
        /// Returns the cable loss in millidB
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetCableLossmDb(int frequencykHz)
        {
            // Cable loss over its 11-row index.
            double targetIndex = m_ClFreqIndex.BinarySearchNearestIndex(frequencykHz);
            double loss = CRFSCalDBIndexing.Interpolate(targetIndex, m_ClLoss, NUM_CABLELOSS_ROW);
            return loss;
        }


        /// <summary>
        /// Returns the Tx Delta for the internal RFIO8 hardware type
        /// else returns 0
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetTxDeltaLossmDb(int frequencykHz)
        {
            // Returns 0 on hardware that did not map the Tx delta tables.
            double loss = 0.0;

            if (m_IsInternalRFIO8HardwareType)
            {
                double targetIndex = m_TxDeltaFreqIndex.BinarySearchNearestIndex(frequencykHz);
                loss = CRFSCalDBIndexing.Interpolate(targetIndex, m_TxDelta, NUM_TX_DELTA_FREQINDEX);
            }
            return loss;
        }

        /// <summary>
        /// Zeros all 450 points of the MPA delta tables, and of the EXT tables only on non-internal
        /// hardware. It then rewrites header 5120 with the connected serial and checksum 0, saves
        /// the checksum file, and resets the status version.
        /// </summary>
        public void ClearSysAlignData()
        {
            Dictionary<int, double> data = new Dictionary<int, double>();

            for (int i = 0; i < NUM_SYSALIGN_FREQ; i++)
            {
                data.Add(i, 0);
            }

            ((BasicCalFile)m_SysAlign0123DeltaMpa.CalFile).CopyFrom(data);
            ((BasicCalFile)m_SysAlign4567DeltaMpa.CalFile).CopyFrom(data);

            // The internal type never reads the EXT tables in GetRxSysAlignCorrmDb, so only the
            // other type has them cleared.
            if (!m_IsInternalRFIO8HardwareType)
            {
                ((BasicCalFile)m_SysAlign0123DeltaExt.CalFile).CopyFrom(data);
                ((BasicCalFile)m_SysAlign4567DeltaExt.CalFile).CopyFrom(data);
            }

            WriteFullHeader(m_connectedSerialNumber, "0", 5120);
            SaveCheckSumsToDisk();

            // Version 0 in status slot 0 makes AlignmentNeeded return true.
            m_SysAlignStatus.SetValue(0, 0, true);
            m_SysAlignStatus.Update();
        }

        /// <summary>
        /// Does nothing on non-internal hardware. One dictionary is reused: it holds keys 0 to 249
        /// when copied to the preamp-off delta, then is extended to 0 to 349 before it is copied to
        /// the Tx delta table, so each table gets one zero per row.
        /// </summary>
        public void ClearMpaDeltaCalData()
        {
            if (m_IsInternalRFIO8HardwareType)
            {

                Dictionary<int, double> data = new Dictionary<int, double>();

                int i;
                for (i = 0; i < NUM_PREAMP_OFF_FREQINDEX; i++)
                {
                    data.Add(i, 0);
                }

                ((BasicCalFile)m_PreampOffDelta.CalFile).CopyFrom(data);

                for (; i < NUM_TX_DELTA_FREQINDEX; i++)
                {
                    data.Add(i, 0);
                }

                ((BasicCalFile)m_TxDelta.CalFile).CopyFrom(data);

            }



        }


        /// <summary>
        /// Exposes the sysalign frequency index that GetRxSysAlignCorrmDb searches.
        /// </summary>
        public CalFileSortedSearchArray GetSysAlignFreqs()
        {
            return m_SysAlignFreqIndex;
        }
        /// <summary>
        /// Sets the serial that header 5120 is written with and compared to; it must be set before
        /// the sysalign clear, update or hot-plug methods run.
        /// </summary>
        public void SetSerialNum(String sn)
        {
            m_connectedSerialNumber = sn;
        }

        /// <summary>
        /// Copies the MPA results into their tables, then writes header 5120, saves the checksum
        /// file, and stamps ALIGN_VERSION into status slot 0 so that AlignmentNeeded returns false.
        /// </summary>
        public void UpdateSysAlignData(
                                 Dictionary<int, double> result0123DeltaMpa,
                                 Dictionary<int, double> result0123DeltaExt,
                                 Dictionary<int, double> result4567DeltaMpa,
                                 Dictionary<int, double> resultn4567DeltaExt)
        {

            ((BasicCalFile)m_SysAlign0123DeltaMpa.CalFile).CopyFrom(result0123DeltaMpa);
            ((BasicCalFile)m_SysAlign4567DeltaMpa.CalFile).CopyFrom(result4567DeltaMpa);

            // Only the count of the 0123 EXT result is checked, and it gates both EXT copies; an
            // empty or one-entry dictionary leaves both EXT tables unchanged.
            if (result0123DeltaExt.Count > 1)
            {
                ((BasicCalFile)m_SysAlign0123DeltaExt.CalFile).CopyFrom(result0123DeltaExt);
                ((BasicCalFile)m_SysAlign4567DeltaExt.CalFile).CopyFrom(resultn4567DeltaExt);
            }

            // Checksum 2 here, against 0 from ClearSysAlignData, tells an updated header from a
            // cleared one.
            WriteFullHeader(m_connectedSerialNumber, "2", 5120);
            SaveCheckSumsToDisk();

            m_SysAlignStatus.SetValue(0, ALIGN_VERSION, true);
            m_SysAlignStatus.Update();
        }

        /// <summary>
        /// Reads limit slot 2; if there is no limits file, or the read throws and is logged, the
        /// result stays double.MaxValue, so no maximum applies.
        /// </summary>
        public double GetSysAlignDataMaxmDb()
        {
            double loss = double.MaxValue;

            try
            {
                if (m_SysAlignDataLimits != null)
                {
                    loss = m_SysAlignDataLimits.GetValue(2);
                }
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("RFIO8CalData::GetSysAlignDataMaxmDb ", ex);
            }


            return loss;
        }

        /// <summary>
        /// Reads slot 1, falling back to double.MinValue in the same way.
        /// </summary>
        public double GetSysAlignDataMinmDb()
        {
            double loss = double.MinValue;
            try
            {
                if (m_SysAlignDataLimits != null)
                {
                    loss = m_SysAlignDataLimits.GetValue(1);
                }
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("RFIO8CalData::GetSysAlignDataMinmDb ", ex);
            }

            return loss;
        }




        /// <summary>
        /// Validate Hotplug Alignment Data
        /// </summary>
        public void HotplugAlignmentDataValidate()
        {
            // check the header
            if (!IsHeaderSnEqual(m_connectedSerialNumber, 5120))
            {
                // clearing sysalign data will clear mpa cal 
                ClearSysAlignData();

                // clearing mpa delta cal
                ClearMpaDeltaCalData();
            }
            else
            {
                // get the version
                double alignVersion = m_SysAlignStatus.GetValue(0);

                // Versions are compared with a 0.01 margin because they are stored as doubles.
                // Version 0 (never aligned) is left for AlignmentNeeded; 2.0 gives 2.01 < 3.0 and
                // is cleared; 3.0 is kept. A serial mismatch, including a missing row, takes the
                // other branch and clears both sysalign and MPA delta data.
                if (alignVersion > 0.01 && alignVersion + 0.01 < ALIGN_VERSION)
                {
                    ClearSysAlignData();
                }
            }
        }


        /// <summary>
        /// True when status slot 0 is below 0.01, which holds after ClearSysAlignData until
        /// UpdateSysAlignData stamps a version.
        /// </summary>
        public bool AlignmentNeeded()
        {
            // get the version
            double alignVersion = m_SysAlignStatus.GetValue(0);
            return (alignVersion < 0.01);
        }

        /// <summary>
        /// Reports each step pair i, i+1 from startStep over nSteps whose loss difference is at or
        /// below mindelta or at or above maxdelta. The frequency header is appended once, before
        /// the first reported pair, using the table value at the floor of index multiplied by 1000
        /// to go from kHz to Hz.
        /// </summary>
        public void DumpTxPortDeltasAtIndex(System.Text.StringBuilder reportBuilder, int port, double index, int startStep, int nSteps, double mindelta, double maxdelta)
        {
            bool headerWritten = false;
            // Write what index we are gathering data about.
            for (int i = startStep; i < (startStep + nSteps); ++i)
            {
                // -1 cast to the input enum keeps the input correction out, and with the low-power
                // delta off only the raw attenuation table is compared.
                double loss1 = GetTxAttenLossmDb(index, port, i, (ExternalSignalInput)(-1), false);
                double loss2 = GetTxAttenLossmDb(index, port, i + 1, (ExternalSignalInput)(-1), false);
                double delta = loss2 - loss1;

                if ((delta <= mindelta) || (maxdelta <= delta))
                {
                    if (!headerWritten)
                    {
                        double freqHz = m_TxFreqIndex.GetValue((int)Math.Floor(index));
                        reportBuilder.AppendFormat("Delta Port {0}, Freq Index {1} Freq {2} Hz\r\n", port, index, freqHz * 1000.0);
                        headerWritten = true;
                    }
                    // Database indexes are the row-major keys step*240+floor(index), the same keys
                    // the RnD generator and PreloadTxCaches use.
                    int dbIndex0 = GetTxAttenIndex(index, i);
                    int dbIndex1 = GetTxAttenIndex(index, i + 1);
                    reportBuilder.AppendFormat("  - step {0}, to step {1} = ({2} milli dB). ", i, i + 1, delta);
                    reportBuilder.AppendFormat(" (Database index: {0} & {1})\r\n", dbIndex0, dbIndex1);
                }
            }
        }

        /// <summary>
        /// minFreq and maxFreq are in Hz and are divided by 1000 to search the kHz index. The floor
        /// of the lower index and the ceiling of the upper one bound the integer frequency columns
        /// scanned, upper bound exclusive, for each of the 8 ports.
        /// </summary>
        public void DumpTxAllPortDeltas(System.Text.StringBuilder reportBuilder, double minFreq, double maxFreq, double mindelta, double maxdelta)
        {
            double index = GetTxFreqTargetIndex((int)(minFreq / 1000.0));
            int indexMin = (int)(Math.Floor(index));
            index = GetTxFreqTargetIndex((int)(maxFreq / 1000.0));
            int indexMax = (int)(Math.Ceiling(index));
            for (int iPort = 0; iPort < 8; ++iPort)
            {
                for (int iFreq = indexMin; iFreq < indexMax; ++iFreq)
                {
                    // 127 steps from 0 compare every neighbouring pair up to step 127, the last
                    // row.
                    DumpTxPortDeltasAtIndex(reportBuilder, iPort, iFreq, 0, NUM_TX_ATTEN_STEP - 1, mindelta, maxdelta);
                }

            }
        }


        public void DumpFoundFreqMaxs()
        {
            // Logs the largest sort size recorded by the Tx and Rx frequency indexes at Critical
            // level.
            PhysicsTrace.Trace(TraceEventType.Critical, string.Format("m_TxFreqIndex maxsortSize: {0}", m_TxFreqIndex.MaxSortSize));
            PhysicsTrace.Trace(TraceEventType.Critical, string.Format("m_RxFreqIndex maxsortSize: {0}", m_RxFreqIndex.MaxSortSize));
        }




        #region Private CRFSCalData Functions


        /// <summary>
        /// Synthetic attenuation of attenStep*250 plus 8*1e6/2e6*1000 = 4000, so step 2 gives 4500
        /// milli-dB.
        /// </summary>
        private static int GenerateTestAttenLossmDm(int attenStep, int freqIndex)
        {
            double fl = 1000000;
            int loss = attenStep * NUM_PREAMP_OFF_FREQINDEX;

            double f = 8.0 * fl / 2e6;
            loss += (int)(f * 1000);

            return loss;
        }

        /// <summary>
        /// 1e6/1e9*5000 + 15000 gives 15005 milli-dB; preamp on subtracts 15000, leaving 5.
        /// </summary>
        private static int GenerateTestRxLossmDm(int freqIndex, bool preampOn)
        {
            double fl = 1000000;

            int val = (int)(fl / 1e9 * 5000.0 + 15000);
            val += (preampOn) ? -15000 : 0;

            return val;
        }

        /// <summary>
        /// Spreads 240 points from 1000 kHz in steps of 5999000/240 kHz, truncated to int: step 0
        /// is 1000 and step 239 is 5975004.
        /// </summary>
        private static int GenerateTestKhzFreq(int step)
        {
            double stepKhz = (6000000 - 1000) / 240.0; // ~24995.8 Khz per step

            double val = 1000 + stepKhz * step;

            return (int)val;
        }


        /// <summary>
        /// Row-major key: step 3 at index 10.6 gives 3*240+10 = 730.
        /// </summary>
        private int GetTxAttenIndex(double targetIndex, int attenStep)
        {
            int freqIndex = (int)Math.Floor(targetIndex);
            int index = attenStep * NUM_TX_ATTEN_FREQ + freqIndex;
            return index;
        }

        /// <summary>
        /// Returns whatever the checksum array holds for the number; callers test RowFound on the
        /// returned row.
        /// </summary>
        private CheckSumCalFile.CalRow FindHeaderRow(int fileNum)
        {
            CheckSumCalFile.CalRow foundRow = null;

            foundRow = m_CheckSums.GetValue(fileNum);
            return foundRow;
        }

        /// <summary>
        /// Serial-only form of IsHeaderEqual, used by hot-plug validation; a missing row counts as
        /// a mismatch.
        /// </summary>
        private bool IsHeaderSnEqual(string installedHeader, int fileNum)
        {
            lock (this)
            {
                bool rval = false;
                CheckSumCalFile.CalRow foundRow = FindHeaderRow(fileNum);

                if (foundRow.RowFound)
                {
                    String cSerial = foundRow.SerialNumber;
                    rval = String.Compare(cSerial, installedHeader) == 0;
                }

                return rval;
            }
        }

        #endregion



    }
}
