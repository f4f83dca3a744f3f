/*
 * Keeps the calibration files of an eight-port RF I/O module in step with the module's EEPROM, and
 * checks the module's FPGA version. Bind loads the local cal data, picks the option-specific list
 * of files to load, binds every hardware latch and maps each cal file number to its EEPROM latch.
 * DoOrderedInit must run after Bind: it checks the FPGA version, reads serial and model from the
 * assembly header, then refreshes each listed file from EEPROM on two parallel workers. A file is
 * re-read only when its EEPROM checksum differs from the stored header. Raw EEPROM access and the
 * LED progress counter are serialized on one shared lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;

namespace HADS
{
    /*
     *  This class manages reading and writing of EEPROM related data (cal files, serial and model number)
     */
    public class RFIO8EepromAccess : LogicalMeasHW
    {
        /// <summary>
        /// Version thresholds compared against the value read from the FPGA version latch in
        /// DoOrderedInit and PerformSoftReset; the expected version starts at
        /// DEFAULT_EXPECTED_FPGA_VER until ExpectedFPGAHexVersion is set.
        /// </summary>
        protected const uint MIN_PROG_FPGA_VER = 0x00000400;  // Considered the minimum version to support for this SA software rev
        protected const uint SPARE_TIRE_FPGA_VER = 0x00000400;     // Considered the spare tire version for this SA software rev
        protected const uint WORKING_SOFTBOOT_FPGA_VER = 0x00000405; // First version to use softboot reset function call
        protected const uint DEFAULT_EXPECTED_FPGA_VER = 0xdeadbeef;
        protected uint m_RequiredFPGAVersion;

        /// <summary>
        /// Byte layout of every cal file record in EEPROM: an 8-byte data length at 0x00, an 8-byte
        /// checksum length at 0x40, the checksum bytes from 0x80, and the packed Int32 data from
        /// 0x100. Bytes between these fields stay zero.
        /// </summary>
        protected const int DATASET_SIZE_ADDRESS  = 0x00;
        protected const int CHECKSUM_SIZE_ADDRESS = 0x40;
        protected const int CHECKSUM_DATA_ADDRESS = 0x80;
        protected const int DATASET_DATA_ADDRESS  = 0x100;
        protected const TraceEventType m_ePerformanceEventType = TraceEventType.Information;

        /// <summary>
        /// Shared by DoOrderedInit, WriteCalFile and UpdateFpga, each of which calls Start and then
        /// Stop for its own timing log line.
        /// </summary>
        protected CodeTimer m_timer;
        /// <summary>
        /// Both stay empty until DoOrderedInit parses the assembly header; the serial number keys
        /// every local header and checksum check.
        /// </summary>
        protected string m_connectedSerialNumber;
        protected string m_connectedModel;

        /// <summary>
        /// Number of Int32 elements in each cal file, keyed by file number; a file's packed data
        /// takes four bytes per element.
        /// </summary>
        protected Dictionary<int, int>              m_fileNumElements;
        /// <summary>
        /// Filled in Bind; ReadRawEEprom and WriteRawEEprom look up the latch for a file number
        /// here.
        /// </summary>
        protected Dictionary<int, ManagedEepromLatch> m_eeLatches;
        /// <summary>
        /// Guards every raw EEPROM read and write and the LED progress update in ParallelReader.
        /// </summary>
        protected object                            m_SyncObject;

        /// <summary>
        /// Bind calls Bind on each of these, so all of them must be non-null by then.
        /// </summary>
        public ManagedLatch m_Rfio8FpgaVersion;
        public ManagedEepromLatch m_Rfio8EeTxFreqIndex;
        public ManagedEepromLatch m_Rfio8EeTxStepCal0;
        public ManagedEepromLatch m_Rfio8EeTxStepCal1;
        public ManagedEepromLatch m_Rfio8EeTxStepCal2;
        public ManagedEepromLatch m_Rfio8EeTxStepCal3;
        public ManagedEepromLatch m_Rfio8EeTxStepCal4;
        public ManagedEepromLatch m_Rfio8EeTxStepCal5;
        public ManagedEepromLatch m_Rfio8EeTxStepCal6;
        public ManagedEepromLatch m_Rfio8EeTxStepCal7;
        public ManagedEepromLatch m_Rfio8EeTxDetectorFreqIndex;
        public ManagedEepromLatch m_Rfio8EeTxDetector0;
        public ManagedEepromLatch m_Rfio8EeTxDetector1;
        public ManagedEepromLatch m_Rfio8EeTxDetector2;
        public ManagedEepromLatch m_Rfio8EeTxDetector3;
        public ManagedEepromLatch m_Rfio8EeTxDetector4;
        public ManagedEepromLatch m_Rfio8EeTxDetector5;
        public ManagedEepromLatch m_Rfio8EeTxDetector6;
        public ManagedEepromLatch m_Rfio8EeTxDetector7;
        public ManagedEepromLatch m_Rfio8EeRxFreqIndex;
        public ManagedEepromLatch m_Rfio8EeRxPathCal0;
        public ManagedEepromLatch m_Rfio8EeRxPathCal1;
        public ManagedEepromLatch m_Rfio8EeRxPathCal2;
        public ManagedEepromLatch m_Rfio8EeRxPathCal3;
        public ManagedEepromLatch m_Rfio8EeRxPathCal4;
        public ManagedEepromLatch m_Rfio8EeRxPathCal5;
        public ManagedEepromLatch m_Rfio8EeRxPathCal6;
        public ManagedEepromLatch m_Rfio8EeRxPathCal7;
        public ManagedEepromLatch m_Rfio8CalTemps;
        public ManagedEepromLatch m_Rfio8GpsFreqIndex;
        public ManagedEepromLatch m_Rfio8GpsOutLoss;
        public ManagedEepromLatch m_Rfio8EeTxInputCor0;
        public ManagedEepromLatch m_Rfio8EeTxInputCor1;
        public ManagedEepromLatch m_Rfio8EeTxInputCor2;
        public ManagedEepromLatch m_Rfio8EeTxInputCor3;
        public ManagedEepromLatch m_Rfio8EeTxInputCor4;
        public ManagedEepromLatch m_Rfio8EeTxInputCor5;
        public ManagedEepromLatch m_Rfio8EeTxInputCor6;
        public ManagedEepromLatch m_Rfio8EeTxInputCor7;
        public ManagedEepromLatch m_Rfio8EeTxBiasSteps;
        public ManagedEepromLatch m_Rfio8EeFPGAConfig;
        public ManagedLatch m_Rfio8SoftReboot;
        protected RFIO8CalData m_calData = new RFIO8CalData();
        /// <summary>
        /// Set true at the start of the parallel load and cleared when any required file fails to
        /// load.
        /// </summary>
        protected bool m_requiredDataLoadedOk;
        protected bool m_FpgaVersionOk;
        
        /// <summary>
        /// Count of files finished by ParallelReader, read and incremented only while holding
        /// m_SyncObject.
        /// </summary>
        protected int m_done;
        /// <summary>
        /// Points at either m_dbLoadItemsNormal or m_dbLoadItemsPb2; Bind switches it to the PB2
        /// list when that option is present.
        /// </summary>
        protected int[] m_dbLoadItems;
        /// <summary>
        /// Files loaded at hot plug without the PB2 option; of the 52xx detector files only 5211 is
        /// included.
        /// </summary>
        protected readonly int[] m_dbLoadItemsNormal = { 
                                                  5010, 
                                                  5011,
                                                  5012,
                                                  5013,
                                                  5014,
                                                  5015,
                                                  5016,
                                                  5017,
                                                  5018,
                                                  5110,
                                                  5111,
                                                  5112,
                                                  5113,
                                                  5114,
                                                  5115,
                                                  5116,
                                                  5117,
                                                  5118,
                                                  5209, 
                                                  5210,
                                                  5211, 
                                                  5219, 
                                                  5222,
                                                  5223,
                                                  5230,
                                                  5231,
                                                  5232,
                                                  5233,
                                                  5234,
                                                  5235,
                                                  5236,
                                                  5237
                                                };
        /// <summary>
        /// Same as the normal list with files 5020 to 5027 added.
        /// </summary>
        protected readonly int[] m_dbLoadItemsPb2 = { 
                                                  5010, 
                                                  5011,
                                                  5012,
                                                  5013,
                                                  5014,
                                                  5015,
                                                  5016,
                                                  5017,
                                                  5018,
                                                  5020,
                                                  5021,
                                                  5022,
                                                  5023,
                                                  5024,
                                                  5025,
                                                  5026,
                                                  5027,
                                                  5110,
                                                  5111,
                                                  5112,
                                                  5113,
                                                  5114,
                                                  5115,
                                                  5116,
                                                  5117,
                                                  5118,
                                                  5209, 
                                                  5210,
                                                  5211, 
                                                  5219, 
                                                  5222,
                                                  5223,
                                                  5230,
                                                  5231,
                                                  5232,
                                                  5233,
                                                  5234,
                                                  5235,
                                                  5236,
                                                  5237
                                                };

        protected HardwareManager       m_HardwareManager = new HardwareManager();
        protected RFIO8Leds             m_Leds = new RFIO8Leds();
        protected RFIO8Logger           m_log;
        protected Guid   m_DeviceGUID = new Guid();

        /// <summary>
        /// Only builds defaults and the element-count table; latches are bound and the
        /// file-to-latch map is filled later in Bind.
        /// </summary>
        public RFIO8EepromAccess() : base()
        {
            m_dbLoadItems = m_dbLoadItemsNormal;

            m_log = new RFIO8Logger();
            m_requiredDataLoadedOk = false;
            m_FpgaVersionOk = false;
            m_calData = new RFIO8CalData();
            m_fileNumElements = new Dictionary<int, int>();
            m_eeLatches = new Dictionary<int, ManagedEepromLatch>();
            m_SyncObject = new object();
            m_connectedSerialNumber = "";
            m_connectedModel = "";
            m_timer = new CodeTimer();
            m_RequiredFPGAVersion = DEFAULT_EXPECTED_FPGA_VER;

            // Element counts per file; for example 5011 holds 30720 elements, so its packed data
            // takes 122880 bytes before padding.
            m_fileNumElements.Add(5010, 240);
            m_fileNumElements.Add(5011, 30720);
            m_fileNumElements.Add(5012, 30720);
            m_fileNumElements.Add(5013, 30720);
            m_fileNumElements.Add(5014, 30720);
            m_fileNumElements.Add(5015, 30720);
            m_fileNumElements.Add(5016, 30720);
            m_fileNumElements.Add(5017, 30720);
            m_fileNumElements.Add(5018, 30720);
            m_fileNumElements.Add(5020, 240);
            m_fileNumElements.Add(5021, 240);
            m_fileNumElements.Add(5022, 240);
            m_fileNumElements.Add(5023, 240);
            m_fileNumElements.Add(5024, 240);
            m_fileNumElements.Add(5025, 240);
            m_fileNumElements.Add(5026, 240);
            m_fileNumElements.Add(5027, 240);
            m_fileNumElements.Add(5110, 240);
            m_fileNumElements.Add(5111, 480);
            m_fileNumElements.Add(5112, 480);
            m_fileNumElements.Add(5113, 480);
            m_fileNumElements.Add(5114, 480);
            m_fileNumElements.Add(5115, 480);
            m_fileNumElements.Add(5116, 480);
            m_fileNumElements.Add(5117, 480);
            m_fileNumElements.Add(5118, 480);
            m_fileNumElements.Add(5209, 2);
            m_fileNumElements.Add(5210, 120);
            m_fileNumElements.Add(5211, 960);
            m_fileNumElements.Add(5212, 960);
            m_fileNumElements.Add(5213, 960);
            m_fileNumElements.Add(5214, 960);
            m_fileNumElements.Add(5215, 960);
            m_fileNumElements.Add(5216, 960);
            m_fileNumElements.Add(5217, 960);
            m_fileNumElements.Add(5218, 960);
            m_fileNumElements.Add(5219, 16);
            m_fileNumElements.Add(5222, 240);
            m_fileNumElements.Add(5223, 240);
            m_fileNumElements.Add(5230, 240);
            m_fileNumElements.Add(5231, 240);
            m_fileNumElements.Add(5232, 240);
            m_fileNumElements.Add(5233, 240);
            m_fileNumElements.Add(5234, 240);
            m_fileNumElements.Add(5235, 240);
            m_fileNumElements.Add(5236, 240);
            m_fileNumElements.Add(5237, 240);
        }

        /// <summary>
        /// Expected FPGA version as uppercase hex without a prefix; 0x405 reads back as "405".
        /// </summary>
        public string ExpectedFPGAHexVersion
        {
            get
            {
                return m_RequiredFPGAVersion.ToString("X");
            }
            set
            {
                uint ui32_version;
                // Text that does not parse as hex is ignored, leaving the previous expected
                // version in place.
                if (uint.TryParse(value, System.Globalization.NumberStyles.HexNumber,null,out ui32_version))
                {
                    m_RequiredFPGAVersion = ui32_version;
                }
            }
        }
        public bool DataLoadedOk
        {
            get { return m_requiredDataLoadedOk; }
        }
        public int RequiredFPGAVersion
        {
            // Cast to int, so expected values at or above 0x80000000 come out negative.
            get { return (int)m_RequiredFPGAVersion; }
        }
        public string ConnectedSerialNumber
        {
            get { return m_connectedSerialNumber; }
        }
        public string ConnectedModel
        {
            get { return m_connectedModel; }
        }

        public bool FpgaVersionOk
        {
            get { return m_FpgaVersionOk; }
        }

        public uint MinProgrammableFPGAVersion
        {
            get { return MIN_PROG_FPGA_VER; }
        }

        /// <summary>
        /// Must be called once before DoOrderedInit; a second call would add the same keys to
        /// m_eeLatches again, and Dictionary.Add then throws ArgumentException.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_HardwareManager = hwMgr;
            // move the log to the same drive as the calfiles
            m_log.CreateLog("E:\\RFIO8Log.txt", false);
            try
            {
                // Cal files are mapped before caches are preloaded, and both happen before any
                // latch is bound.
                m_calData.MapCalFiles();
                PathModelOptions pathModelOptions = PathModelOptions.Instance;

                // To reduce size of Tx caches on PB2 alone
                if (pathModelOptions.IsOption("PB2"))
                {
                    // With PB2 one preload call covers 0 to 116 and the larger load list is
                    // selected.
                    int fileNumber = 0;
                    int number = 116;
                    m_calData.PreloadTxCaches(fileNumber, number);
                    m_dbLoadItems = m_dbLoadItemsPb2;
                }
                else
                {
                    int fileNumber = 7;
                    // 7 + 32 + 1 gives 40, so the non-PB2 preload runs in two calls, (7, 40) and
                    // (71, 116).
                    int number = fileNumber + 32 + 1;
                    m_calData.PreloadTxCaches(fileNumber, number);

                    fileNumber = 71;
                    number = 116;
                    m_calData.PreloadTxCaches(fileNumber, number);
                }
                // Cast throws InvalidCastException if the hardware registered under this name is
                // not an RFIO8Leds.
                m_Leds = (RFIO8Leds)(hwMgr.GetHardware("RFIO8Leds"));
                m_Rfio8FpgaVersion.Bind(hwMgr);
                m_Rfio8EeTxFreqIndex.Bind(hwMgr);
                m_Rfio8EeTxStepCal0.Bind(hwMgr);
                m_Rfio8EeTxStepCal1.Bind(hwMgr);
                m_Rfio8EeTxStepCal2.Bind(hwMgr);
                m_Rfio8EeTxStepCal3.Bind(hwMgr);
                m_Rfio8EeTxStepCal4.Bind(hwMgr);
                m_Rfio8EeTxStepCal5.Bind(hwMgr);
                m_Rfio8EeTxStepCal6.Bind(hwMgr);
                m_Rfio8EeTxStepCal7.Bind(hwMgr);
                m_Rfio8EeTxDetectorFreqIndex.Bind(hwMgr);
                m_Rfio8EeTxDetector0.Bind(hwMgr);
                m_Rfio8EeTxDetector1.Bind(hwMgr);
                m_Rfio8EeTxDetector2.Bind(hwMgr);
                m_Rfio8EeTxDetector3.Bind(hwMgr);
                m_Rfio8EeTxDetector4.Bind(hwMgr);
                m_Rfio8EeTxDetector5.Bind(hwMgr);
                m_Rfio8EeTxDetector6.Bind(hwMgr);
                m_Rfio8EeTxDetector7.Bind(hwMgr);
                m_Rfio8EeRxFreqIndex.Bind(hwMgr);
                m_Rfio8EeRxPathCal0.Bind(hwMgr);
                m_Rfio8EeRxPathCal1.Bind(hwMgr);
                m_Rfio8EeRxPathCal2.Bind(hwMgr);
                m_Rfio8EeRxPathCal3.Bind(hwMgr);
                m_Rfio8EeRxPathCal4.Bind(hwMgr);
                m_Rfio8EeRxPathCal5.Bind(hwMgr);
                m_Rfio8EeRxPathCal6.Bind(hwMgr);
                m_Rfio8EeRxPathCal7.Bind(hwMgr);
                m_Rfio8EeTxInputCor0.Bind(hwMgr);
                m_Rfio8EeTxInputCor1.Bind(hwMgr);
                m_Rfio8EeTxInputCor2.Bind(hwMgr);
                m_Rfio8EeTxInputCor3.Bind(hwMgr);
                m_Rfio8EeTxInputCor4.Bind(hwMgr);
                m_Rfio8EeTxInputCor5.Bind(hwMgr);
                m_Rfio8EeTxInputCor6.Bind(hwMgr);
                m_Rfio8EeTxInputCor7.Bind(hwMgr);
                m_Rfio8CalTemps.Bind(hwMgr);
                m_Rfio8GpsFreqIndex.Bind(hwMgr);
                m_Rfio8GpsOutLoss.Bind(hwMgr);
                m_Rfio8EeFPGAConfig.Bind(hwMgr);
                m_Rfio8SoftReboot.Bind(hwMgr);
                m_Rfio8EeTxBiasSteps.Bind(hwMgr);

                // These keys are the only file numbers ReadRawEEprom and WriteRawEEprom can reach;
                // a number without a latch here throws KeyNotFoundException on lookup.
                m_eeLatches.Add(5010, m_Rfio8EeTxFreqIndex);
                m_eeLatches.Add(5011, m_Rfio8EeTxStepCal0);
                m_eeLatches.Add(5012, m_Rfio8EeTxStepCal1);
                m_eeLatches.Add(5013, m_Rfio8EeTxStepCal2);
                m_eeLatches.Add(5014, m_Rfio8EeTxStepCal3);
                m_eeLatches.Add(5015, m_Rfio8EeTxStepCal4);
                m_eeLatches.Add(5016, m_Rfio8EeTxStepCal5);
                m_eeLatches.Add(5017, m_Rfio8EeTxStepCal6);
                m_eeLatches.Add(5018, m_Rfio8EeTxStepCal7);
                m_eeLatches.Add(5209, m_Rfio8EeTxBiasSteps);
                m_eeLatches.Add(5210, m_Rfio8EeTxDetectorFreqIndex);
                m_eeLatches.Add(5211, m_Rfio8EeTxDetector0);
                m_eeLatches.Add(5212, m_Rfio8EeTxDetector1);
                m_eeLatches.Add(5213, m_Rfio8EeTxDetector2);
                m_eeLatches.Add(5214, m_Rfio8EeTxDetector3);
                m_eeLatches.Add(5215, m_Rfio8EeTxDetector4);
                m_eeLatches.Add(5216, m_Rfio8EeTxDetector5);
                m_eeLatches.Add(5217, m_Rfio8EeTxDetector6);
                m_eeLatches.Add(5218, m_Rfio8EeTxDetector7);
                m_eeLatches.Add(5219, m_Rfio8CalTemps);
                m_eeLatches.Add(5222, m_Rfio8GpsFreqIndex);
                m_eeLatches.Add(5223, m_Rfio8GpsOutLoss);
                m_eeLatches.Add(5230, m_Rfio8EeTxInputCor0);
                m_eeLatches.Add(5231, m_Rfio8EeTxInputCor1);
                m_eeLatches.Add(5232, m_Rfio8EeTxInputCor2);
                m_eeLatches.Add(5233, m_Rfio8EeTxInputCor3);
                m_eeLatches.Add(5234, m_Rfio8EeTxInputCor4);
                m_eeLatches.Add(5235, m_Rfio8EeTxInputCor5);
                m_eeLatches.Add(5236, m_Rfio8EeTxInputCor6);
                m_eeLatches.Add(5237, m_Rfio8EeTxInputCor7);
                m_eeLatches.Add(5110, m_Rfio8EeRxFreqIndex);
                m_eeLatches.Add(5111, m_Rfio8EeRxPathCal0);
                m_eeLatches.Add(5112, m_Rfio8EeRxPathCal1);
                m_eeLatches.Add(5113, m_Rfio8EeRxPathCal2);
                m_eeLatches.Add(5114, m_Rfio8EeRxPathCal3);
                m_eeLatches.Add(5115, m_Rfio8EeRxPathCal4);
                m_eeLatches.Add(5116, m_Rfio8EeRxPathCal5);
                m_eeLatches.Add(5117, m_Rfio8EeRxPathCal6);
                m_eeLatches.Add(5118, m_Rfio8EeRxPathCal7);
            }
            catch (Exception e)
            {
                // The failure is logged as critical before the exception is rethrown to the
                // caller.
                m_log.Write("RFIO8EepromAccess:Bind failed", TraceEventType.Critical);
                throw e;
            }
        }

        /// <summary>
        /// Left empty; the real start-up work runs in DoOrderedInit, after Bind.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Runs the hot plug sequence: FPGA check, header parse, serial number hand-off, parallel
        /// cal load, then registering the device info. An unreadable or out-of-range FPGA version
        /// returns early, and then no cal data is loaded and no device info is added.
        /// </summary>
        public void DoOrderedInit()
        {
            m_timer.Start();

            uint version = 0;
            // A false result here means the version latch is null or its read failed; version is
            // then 0.
            bool bresult = GetFpgaVersion(ref version);
            if (!bresult)
            {
                m_FpgaVersionOk = false;
                string s = string.Format("RFIO8EepromAccess: Unable to read FPGA version: 0x{0:X}, expected version: 0x{1:X}", version, RequiredFPGAVersion);
                m_log.Write(s, TraceEventType.Critical);
                return;
            }

            // Both sides widen to long for the comparison, since version is uint and
            // RequiredFPGAVersion is int.
            if (version != RequiredFPGAVersion)
            {
                m_FpgaVersionOk = false;
                string s = string.Format("RFIO8EepromAccess: Found unexpected FPGA version: 0x{0:X}, expected version: 0x{1:X}", version, RequiredFPGAVersion);
                m_log.Write(s, TraceEventType.Critical);
                // After reporting the mismatch, init continues only for versions from 0x102 below
                // 0xFFFF that are also at least MIN_PROG_FPGA_VER; m_FpgaVersionOk stays false
                // either way. For example, 0x300 stops init, while 0x401 goes on.
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.RFIO8_SW_ERROR_TASK, s);

                // if the version is too bad to continue, halt initialization
                if (version < 0x102 || version >= 0xFFFF)
                {
                    m_log.Write("FPGA version is invalid, exiting RFIO8 init", TraceEventType.Critical);
                    return;
                }
                else if (version < MIN_PROG_FPGA_VER)
                {
                    m_log.Write("FPGA version is below supported version, exiting RFIO8 init", TraceEventType.Critical);
                    return;
                }
            }
            else
            {
                m_FpgaVersionOk = true;
                string s = string.Format("RFIO8EepromAccess: Found FPGA version: 0x{0:X}", version);
                m_log.Write(s, TraceEventType.Information);
            }

            // Reading serial number is relatively slow, so disable LEDs 
            m_Leds.SetAllLeds(0);
            // An empty string means no header matched, or reading the headers threw inside
            // ReadEEHeader.
            string connectedHeader = ReadEEHeader();
            if (connectedHeader.Equals(""))
            {
                m_connectedSerialNumber = "";
                m_connectedModel = "E660763009"; // using a default model number when module fails to provide
                string s = "RFIO8EepromAccess: Unable to read assembly header";
                m_log.Write(s, TraceEventType.Critical);
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.RFIO8_HW_ERROR_TASK, "RFIO8EepromAccess: Unable to read serial number");
            }
            else
            {
                m_log.Write(connectedHeader, TraceEventType.Information);
                char[] sep = { ',' };
                // The header is comma-separated, with the model in field 2 and the serial in field
                // 3; fewer than four fields falls back to an empty serial and the default model.
                string[] data = connectedHeader.Split(sep);
                if (data.Length >= 4)
                {
                    m_connectedSerialNumber = data[3];
                    m_connectedModel = data[2];
                }
                else
                {
                    m_connectedSerialNumber = "";
                    m_connectedModel = "E660763009"; // using a default model number when module fails to provide
                }
            }

            // Must come before the parallel load, because SmartUpdateFromFlash compares headers
            // against this serial number.
            m_calData.SetSerialNum(m_connectedSerialNumber);
            // Should not be needed since plugin command also checks header after updating the cal file from flash
            m_calData.HotplugAlignmentDataValidate();

            // take a look at the current hardware revisions of all the calfiles
            m_requiredDataLoadedOk = true;
            // Reset before the parallel load so the LED progress in ParallelReader starts from the
            // first LED.
            m_done = 0;
            int calFileCount = m_dbLoadItems.Length;
            // At most two files are read at a time; each EEPROM access still holds the shared lock
            // on its own.
            ParallelOptions parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
            Parallel.For(0, calFileCount, parallelOptions, ParallelReader);
            // Clears the progress LEDs once every file has been handled.
            m_Leds.SetAllLeds(0);

            // Add calibration data to the resource container, so they can be displayed in a GUI:
            AddUSBInfo(connectedHeader, version);

            // Measured from the m_timer.Start call at the top of this method, so the time includes
            // the FPGA check and header read.
            double totalTime = m_timer.Stop();
            m_log.Write(string.Format("RFIO8EepromAccess: total hot plug time: {0} sec", totalTime), TraceEventType.Information);
        }       

        /// <summary>
        /// Removes the device info registered by AddUSBInfo and unmaps the cal files; with
        /// m_calData set to null, methods that use cal data fail on this instance afterwards.
        /// </summary>
        public void DoUnplug()
        {
            RemoveUSBInfo();
            if (m_calData != null)
            {
                m_calData.UnMapAllCalFiles();
                m_calData = null;
            }
        }

        /// <summary>
        /// This is for hotplug and plugin commands
        /// </summary>
        public bool SmartUpdateFromFlash(int fileN, bool required)
        {
            // Re-reads a file only when its EEPROM checksum string differs from the local header
            // for the connected serial. Any exception, such as a bad checksum length or a failed
            // read, makes the method return false; only an equal header or a successful read
            // returns true.
            bool status = true;
            try
            {
                // Throws when the stored checksum length is outside 1 to 128, which sends control
                // to the catch below.
                string ee = GetEECheckSum(fileN);
                if (!m_calData.IsHeaderEqual(m_connectedSerialNumber, ee, fileN))
                {
                    m_log.Write(string.Format(" Updating database file: {0}", fileN), TraceEventType.Information);
                    BasicCalFile cal = m_calData.GetCalFile(fileN);
                    ReadCalFile(fileN, cal);
                    status = true;
                }
            }
            catch (Exception E) // probably eprom data could not be read
            {
                // A required file falls back to baseline data and clears m_requiredDataLoadedOk,
                // which later appears as CalDataLoadedOk in the device info.
                status = false;
                if (required)
                {
                    string s = string.Format("RFIO8EepromAccess error updating from flash on file: {0}, {1}", fileN, E.Message);
                    m_log.Write(s, TraceEventType.Critical);
                    HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.RFIO8_HW_ERROR_TASK, s);
                    LoadBaselineDataToDatabase(fileN);  // else use what is already in memory
                    m_requiredDataLoadedOk = false;
                }
                else
                {
                    // for non required items try to reset them in memory, and write them to the flash if they are not already there.
                    bool success = m_calData.SetDefaults(fileN);
                    // When defaults cannot be set, baseline data is generated unless a checksum
                    // already exists in memory.
                    if (!success)
                    {
                        string s = string.Format("WARNING fail on updating from flash on file: {0}, {1}.", fileN, E.Message);
                        LoadBaselineDataToDatabase(fileN);  // else use what is already in memory
                        m_log.Write(s, TraceEventType.Information);
                    }
                    else
                    {
                        // After defaults are set, the header is marked "Invalid" and saved, so a
                        // later comparison with the EEPROM checksum does not find a match.
                        m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileN);
                        m_calData.SaveCheckSumsToDisk();
                    }
                }
            }
            return status;
        }

        /*
         * This function attempts to write the calibration file to the flash.
         * On failure, it will throw an exception.
         */
        public override void WriteCalFile(int fileN, BasicCalFile calFile)
        {
            // Writes a cal file as a full EEPROM record and retries once if the read-back does not
            // match; a second mismatch throws. The local header is set to "Invalid" and saved
            // before any EEPROM write, so that state stays on disk if the write throws.
            m_timer.Start();

            // write the hardware data with hardware id 0 and cal code 000
            m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileN);
            m_calData.SaveCheckSumsToDisk();

            // turn the dataset to a packed byte array
            int numElements = m_fileNumElements[fileN];
            // Requires fileN to be in m_fileNumElements, and calFile must answer GetValue for
            // indices 0 to numElements - 1.
            int[] tempData = new int[numElements];
            for (int i = 0; i < numElements; i++)
            {
                int value = (int)calFile.GetValue(i);
                tempData[i] = value;
            }

            // update information in the eeprom structure
            byte[] packedData;
            byte[] checksum;
            // Packs the data after 0x100 reserved header bytes and returns an MD5 of the data area
            // only. For 240 elements this gives 968 data bytes and a packed length of 1224.
            PackAndChecksum(tempData, out packedData, out checksum, DATASET_DATA_ADDRESS);
            tempData = null;


            // The data length excludes the header area, so with 240 elements the stored size is
            // 968. Both lengths are written as 8-byte longs in machine byte order.
            long size = packedData.Length - DATASET_DATA_ADDRESS;
            byte[] sizeArray = BitConverter.GetBytes(size);
            long checksumSize = checksum.Length;
            byte[] checksumArray = BitConverter.GetBytes(checksumSize);

            // Fills the header fields in the zeroed area in front of the data, so the whole record
            // goes out in one write starting at EEPROM offset 0.
            sizeArray.CopyTo(packedData, DATASET_SIZE_ADDRESS);
            checksumArray.CopyTo(packedData, CHECKSUM_SIZE_ADDRESS);
            checksum.CopyTo(packedData, CHECKSUM_DATA_ADDRESS);

            // Writes and reads back the full record, header included.
            bool success = WriteAndVerifyRawEEprom(fileN, new ArraySegment<byte>(packedData), 0);
            if (!success)
            {
                // retry
                m_log.Write(string.Format("RFIO8EepromAccess::WriteCalFile retry: {0}", fileN), TraceEventType.Warning);

                success = WriteAndVerifyRawEEprom(fileN, new ArraySegment<byte>(packedData), 0);
                if (!success)
                {
                    m_log.Write(string.Format("RFIO8EepromAccess::WriteCalFile verify data failed: {0}", fileN), TraceEventType.Critical);
                    // Reached only after both attempts fail verification.
                    throw new Exception("RFIO8EepromAccess::WriteCalFile verify data failed");
                }
            }
            double totalTime = m_timer.Stop();
            m_log.Write(string.Format("WriteCalFile({0}) time: {1} sec", fileN, totalTime), TraceEventType.Information);
        }

        /*
         * This function attempts to read the calibration file from the flash.
         * On failure, it will throw an exception.
         */
        public override void ReadCalFile(int fileN, BasicCalFile calFile)
        {
            // first, get size and checksum size from eeprom
            int numElements = m_fileNumElements[fileN];
            // Reads and checks the 0x100-byte header, loads the data, recomputes its MD5, and only
            // then copies the values into calFile and stores the checksum. Any failed check throws
            // before calFile changes.
            int numBytes = numElements * 4;

            // Covers the size, checksum size and checksum fields; the checksum bytes are later
            // compared at CHECKSUM_DATA_ADDRESS within this buffer.
            byte[] header = new byte[DATASET_DATA_ADDRESS];
            ReadRawEEprom(fileN, new ArraySegment<byte>(header), 0);
            long size = BitConverter.ToInt64(header, 0);
            // The size must fall between the raw byte count and four times that count; for 240
            // elements that is 960 to 3840, and a written size of 968 passes.
            if (size < numBytes || size > (numBytes * 4))
            {
                throw new Exception("RFIO8EepromAccess::ReadCalFile cal file unexpected size");
            }
            // MD5 gives 16 bytes, so a record written by WriteCalFile stores 16 here; anything
            // outside 1 to 128 is rejected.
            long checkSize = BitConverter.ToInt64(header, CHECKSUM_SIZE_ADDRESS);
            if (checkSize <= 0 || checkSize > 128)
            {
                throw new Exception("RFIO8EepromAccess::ReadCalFile cal data is invalid");
            }


            // now read and verify		
            byte[] eepromArray = new byte[size];
            // Reads all of the stored data bytes, padding included, starting just after the header
            // area.
            ReadRawEEprom(fileN, new ArraySegment<byte>(eepromArray), DATASET_DATA_ADDRESS);
            MemoryStream calStream = new MemoryStream(eepromArray);
            BinaryReader calReader = new BinaryReader(calStream);
            calStream.Position = 0;
            // copy from file 
            int[] tempData = new int[numElements];
            for (int i = 0; i < numElements; i++)
            {
                // BinaryReader reads little-endian Int32 values; only numElements values are taken
                // and any padding is skipped.
                tempData[i] = calReader.ReadInt32();
            }

            // checksum
            byte[] packedData;
            byte[] checksum;
            // Repacks with no header offset, so the MD5 covers the same data plus the same zero
            // padding that WriteCalFile hashed.
            PackAndChecksum(tempData, out packedData, out checksum, 0);
            // Checks that the lengths match and then every byte, stopping at the first difference.
            bool check = (checksum.Length == checkSize);
            for (int i = 0; i < checksum.Length && check != false; i++)
            {
                check = (checksum[i] == header[i + CHECKSUM_DATA_ADDRESS]);
            }

            if (!check)
            {
                throw new Exception("RFIO8EepromAccess::ReadDataSetFromFlash checksum error");
            }

            // success
            m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileN);
            // Values become a map from element index to value before they are copied in.
            calFile.CopyFrom(Int32ArrayToDictionary(tempData));
            
            // Stored as hyphen-separated hex pairs, the same format GetEECheckSum produces, so a
            // later SmartUpdateFromFlash finds the header equal and skips the re-read.
            string checkSumStr = BitConverter.ToString(header, CHECKSUM_DATA_ADDRESS, (int)checkSize);
            m_calData.WriteCheckSum(checkSumStr, fileN);
            
            m_calData.SaveCheckSumsToDisk();                                                
        }

        /// <summary>
        /// Returns the live object, not a copy; after DoUnplug it is null.
        /// </summary>
        public RFIO8CalData GetCalData()
        {
            return m_calData;
        }

        /*
         * This function will report the FPGA version found on the eeprom
         */
        public bool GetFpgaVersion(ref uint version)
        {
            // Version is zeroed first, so callers see 0 when the latch is missing.
            version = 0;
            if (m_Rfio8FpgaVersion == null)
                return false;
            return m_Rfio8FpgaVersion.Get(ref version);
        }

        /*
         * This function writes the FPGA to the flash and then issues a warmboot so
         * that the FPGA will boot from the newly written image.
         */
        public void UpdateFpga(ArraySegment<byte> ar, RFIO8Logger log)
        {
            // Writes the FPGA image at the fixed offset 4194304 in the config latch, retrying once
            // before throwing. It then calls PerformSoftReset so the FPGA reloads; the reset step
            // returns quietly if the version cannot be read.
            m_timer.Start();

            bool success = FpgaWriteVerifyBytes(ar, 4194304);
            if (!success)
            {
                log.Write("UpdateFpga retrying!", TraceEventType.Critical);
                success = FpgaWriteVerifyBytes(ar, 4194304);
                if (!success)
                {
                    log.Write("UpdateFpga failed second time.", TraceEventType.Critical);
                    throw new Exception("RFIO8EepromAccess::UpdateFpga checksum error");
                }
            }
            
            // for FPGA versions past the "softboot release", issue a softboot. 
            // So issue a softboot if the present version is the minimum supported version for this SA release
            // or if it is greater than that known "working" release for softbooting (newer than that)
            PerformSoftReset();

            double totalTime = m_timer.Stop();
            log.Write(string.Format("UpdateFpga time: {0} sec", totalTime), TraceEventType.Information);
        }

        /// <summary>
        /// For versions at or below MIN_PROG_FPGA_VER, or at WORKING_SOFTBOOT_FPGA_VER and above,
        /// one reset write is issued. For example, 0x400 and 0x405 each get a single write, while
        /// 0x402 goes to the retry loop.
        /// </summary>
        public void PerformSoftReset()
        {

            //Check the FPGA firmware version number
            uint version = 0;
            bool bresult = GetFpgaVersion(ref version);
            if (!bresult)
                return;

            if ((version <= MIN_PROG_FPGA_VER) || (version >= WORKING_SOFTBOOT_FPGA_VER))
            {
                m_Rfio8SoftReboot.Set(0x442E542E);
                return;
            }

            // Older FPGA versions: keep repeating the write until a read back of the FPGA version
            // shows that the FPGA did accept the reset.
            for (int i = 0; i < 50; i++)
            {
                // Issues up to 50 reset writes, 1 ms apart, until the version read back differs
                // from the version seen before the first write. If it never changes, the loop ends
                // with no error.
                m_Rfio8SoftReboot.Set(0x442E542E);
                Thread.Sleep(1);
                uint ver = 0;
                GetFpgaVersion(ref ver);

                if (ver != version)
                    return;
            }
        }

        /*
         * Convert from Int32[] to Dictionary<int,double>.
         */
        protected static Dictionary<int, double> Int32ArrayToDictionary(Int32[] values)
        {
            // Keys run from 0 to Length - 1, in array order, with each Int32 widened to double.
            Dictionary<int, double> map = new Dictionary<int, double>();
            for (int i = 0; i < values.Length; i++)
            {
                map.Add(i, values[i]);
            }
            return map;
            
        }
        protected void ReadRawEEprom(int num, ArraySegment<byte> ar, int offset)
        {
            // Reads ar.Count bytes from EEPROM offset offset of file num into the segment; offset
            // addresses the EEPROM, not the array.
            Monitor.Enter(m_SyncObject);
            try
            {
                byte[] buffer = new byte[ar.Count];
                // Throws KeyNotFoundException for file numbers that Bind did not map.
                ManagedEepromLatch latch = (ManagedEepromLatch)m_eeLatches[num];
                latch.Get(ar.Count, buffer, offset);
                // The latch fills a private buffer that is then copied to the caller's segment at
                // its own offset.
                Array.Copy(buffer, 0, ar.Array, ar.Offset, ar.Count);
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }

        protected void WriteRawEEprom(int num, ArraySegment<byte> ar, int offset)
        {
            // Copies the segment into a new array of exactly ar.Count bytes, because the latch
            // takes a plain array and a count.
            Monitor.Enter(m_SyncObject);
            try
            {
                byte[] buffer = new byte[ar.Count];

                Array.Copy(ar.Array, ar.Offset, buffer, 0, ar.Count);

                ManagedEepromLatch latch = (ManagedEepromLatch)m_eeLatches[num];
                latch.Set(ar.Count, buffer, offset);
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }

        protected bool WriteAndVerifyRawEEprom(int num, ArraySegment<byte> ar, int offset)
        {
            int newOffset;

            // Write and read-back each take the lock on their own, not as one step.
            WriteRawEEprom(num, ar, offset);

            newOffset = ar.Count;
            byte[] tmpReadBack = new byte[newOffset];
            // Reads back the same number of bytes from the same EEPROM offset that was written.
            ReadRawEEprom(num, new ArraySegment<byte>(tmpReadBack), offset);
            int k = 0;
            int index = ar.Offset;
            // Compares each segment byte with the read-back, using k for the read-back index and
            // index for the position in the source array; the first mismatch returns false.
            while (index < (ar.Offset + ar.Count))
            {
                bool matches = ar.Array[index] == tmpReadBack[k++];
                if (!matches)
                {
                    return false;
                }
                index++;
            }
            return true;
        }
        // Check file validity in Memory, if invalid, loads baseline data from the database
        // Calibration file loading has failed to load from eeprom, so loading from disk instead
        protected bool LoadBaselineDataToDatabase(int fileNumber)
        {
            // Returns true at once if the file already has a checksum in memory. Otherwise, for
            // the listed ranges, it marks the header "Invalid", saves it, and generates default
            // data in memory only. Files outside these ranges get nothing and still return true;
            // any exception returns false.
            bool retVal = true;
            try
            {
                bool exists = m_calData.HasCheckSum(fileNumber);

                if (exists)
                {
                    return true;
                }

                BasicCalFile calFile = m_calData.GetCalFile(fileNumber);

                // if file doesnt exist, generate RnD data for insurance, remember this
                // does not get written to the flash

                string s =  string.Format("RFIO8EepromAccess, calfile: {0} did not load from eeprom, loading baseline data to database", fileNumber);

                // Each branch does the same header reset and save before calling the generator for
                // that file family.
                if (fileNumber == 5010)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempTxFreqData(calFile);
                }
                else if (fileNumber >= 5011 && fileNumber <= 5018)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk(); 
                    m_calData.GenerateRnDTempTxAttenData(calFile);
                }
                else if (fileNumber >= 5020 && fileNumber <= 5027)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempTx7dBDeltaAttenData(calFile);
                }
                else if (fileNumber == 5110)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempRxFreqData(calFile);
                }
                else if (fileNumber >= 5111 && fileNumber <= 5118)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempRxPathData(calFile);
                }
                else if (fileNumber == 5219)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempCalTemp(calFile);
                }
                else if (fileNumber == 5222)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempGPSFreqIndex(calFile);
                }
                else if (fileNumber == 5223)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempGPSLoss(calFile);
                }
                else if (fileNumber >= 5230 && fileNumber <= 5237)
                {
                    m_log.Write(s, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempInputCor(calFile);
                }
            }
            catch (Exception e)
            {
                Agilent.Physics.Logging.PhysicsTrace.TraceException("RFIO8EepromAccess:LoadBaselineDataToDatabase", e);
                retVal = false;
            }
            return retVal;
        }
        protected string ReadEEHeader() // delegate to HardwareManager
        {
            // Called outside the try block below, so an exception from fetching the header list
            // reaches the caller.
            ArrayList headers = HardwareManagerWrapper.GetEepromHeaders();
            string retVal = "";
            try
            {
                for (int i = 0; i < headers.Count; i++)
                {
                    ManagedEepromHeader header = (ManagedEepromHeader)headers[i];
                    string tmp = header.HardwareIdString;
                    // Only the first four characters are compared, so any id starting with "0090"
                    // matches; "0097" is checked next, and the first matching header wins.
                    if (string.Compare(tmp, 0, "0090.00", 0, 4) == 0)
                    {
                        retVal = header.HeaderString;
                        break;
                    }

                    // Also look for the alternate standard number
                    if (string.Compare(tmp, 0, "0097.00", 0, 4) == 0)
                    {
                        retVal = header.HeaderString;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions while scanning are traced and an empty string is returned, which
                // DoOrderedInit treats as an unreadable header.
                Agilent.Physics.Logging.PhysicsTrace.TraceException("RFIO8EepromAccess:ReadEEHeader", e);
            }
            return retVal;
        }

        protected string GetEECheckSum(int fileN)
        {
            // Reads the 8-byte checksum length first, then that many checksum bytes.
            byte[] sizes = new byte[8];
            ReadRawEEprom(fileN, new ArraySegment<byte>(sizes), CHECKSUM_SIZE_ADDRESS);
            long checksize = BitConverter.ToInt64(sizes, 0);
            if (checksize <= 0 || checksize > 128)
            {
                throw new Exception("RFIO8EepromAccess::GetEECheckSum cal data file is invalid");
            }

            byte[] tmp = new byte[checksize];
            ReadRawEEprom(fileN, new ArraySegment<byte>(tmp), CHECKSUM_DATA_ADDRESS);
            // Formatted as hyphen-separated hex pairs, matching the string ReadCalFile stores for
            // later header comparisons.
            string retVal = BitConverter.ToString(tmp);
            return retVal;
        }

        protected void PackAndChecksum(int[] dataIn, out byte[] dataOut, out byte[] md5Out, int offset)
        {
            int size;
            int i;

            // Clears the low three bits of the byte count and adds 8, so the padding is always 1
            // to 8 bytes. For example, 960 bytes become 968, and 12 bytes become 16.
            size = (int)(((dataIn.Length * 4) & 0xfffffff8) + 8); // round to mod-64
            size += offset;
            dataOut = new byte[size];
            for (i = 0; i < size; i++)
                dataOut[i] = 0;


            MemoryStream stream = new MemoryStream(dataOut);
            BinaryWriter writer = new BinaryWriter(stream);
            // Values start after offset bytes of zeros and are written as little-endian Int32s;
            // the rest stays zero padding.
            writer.Seek(offset, SeekOrigin.Begin);
            for (i = 0; i < dataIn.Length; i++)
            {
                writer.Write(dataIn[i]);
            }

            // The MD5 covers everything from offset to the end of the buffer, including the
            // trailing zero padding.
            stream.Position = offset;
            MD5 md5 = new MD5CryptoServiceProvider();
            md5Out = md5.ComputeHash(stream);
            stream.Close();
            writer.Close();
        }

        protected void AddUSBInfo(string connectedHeader, uint fpgaVersion)
        {
            // Port count is fixed at 8 whatever the header reports.
            int numberOfPorts = 8;

            Hashtable devInfo = new Hashtable();
            // A new GUID is made on each call and kept for RemoveUSBInfo, which removes only the
            // entry from the most recent call.
            m_DeviceGUID = Guid.NewGuid();
            devInfo.Add("ID", m_DeviceGUID);
            devInfo.Add("Type", USBDeviceType.RFIO8);
            devInfo.Add("HeaderInfo", connectedHeader);
            devInfo.Add("NumberOfPorts", numberOfPorts);
            devInfo.Add("Model", m_connectedModel);
            devInfo.Add("Serial", m_connectedSerialNumber);
            // Reflects the outcome of the parallel load that runs just before this method.
            devInfo.Add("CalDataLoadedOk", m_requiredDataLoadedOk);
            devInfo.Add("FpgaVersionOk", m_FpgaVersionOk);
            devInfo.Add("FpgaVersion", fpgaVersion);
            bool alignNeeded = m_calData.AlignmentNeeded();
            devInfo.Add("AlignmentNeededAtHotPlug", alignNeeded);
                        
            PathModelOptions options = PathModelOptions.Instance;
            // PB1 is checked before PB2, so PB1 limits apply if both options are set.
            if (options.IsOption("PB1"))
            {
                devInfo.Add("MaxExternalLossDelta", 8d);
                devInfo.Add("MaxExternalLoss", 20d);
                devInfo.Add("MinExternalLoss", 0d);
            }
            else if (options.IsOption("PB2"))
            {
                devInfo.Add("MaxExternalLossDelta", 20d);
                devInfo.Add("MaxExternalLoss", 100d);
                devInfo.Add("MinExternalLoss", 0d);
            }
            else
            {   // either default or 1-port PB3 variant
                devInfo.Add("MaxExternalLossDelta", 20d);
                devInfo.Add("MaxExternalLoss", 20d);
                devInfo.Add("MinExternalLoss", 0d);
            }
			
			// Registers the info under the GUID string, the same key RemoveUSBInfo passes.
			UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_DeviceGUID.ToString(), devInfo);
        }
        protected void RemoveUSBInfo()
        {
            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_DeviceGUID.ToString());
        }
        protected void ParallelReader(int i)
        {
            // Runs on a parallel worker for index i of the active load list.
            int fileNumber = m_dbLoadItems[i];
            // Files from 5209 through 5219 are optional, so failures there use defaults; all other
            // files are required.
            bool required = (fileNumber < 5209) || (fileNumber > 5219);
            SmartUpdateFromFlash(fileNumber, required);

            Monitor.Enter(m_SyncObject);
            try
            {
                // Lights LEDs from the top bit down as files finish. With 32 files, m_done 0 gives
                // ledCount 1 and mask 0x8000, and m_done 31 gives 16 and mask 0xFFFF.
                int ledCount = (m_done * 16) / m_dbLoadItems.Length + 1;
                int ledMask = 0xffff >> ledCount;
                ledMask = ledMask ^ 0xffff;
                m_Leds.SetAllLeds(ledMask);
                // Incremented inside the lock so the two workers never use the same count.
                m_done++;
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }
        protected bool FpgaWriteVerifyBytes(ArraySegment<byte> ar, int offset)
        {
            // Writes the segment to the config latch at the given offset, reads the same range
            // back, and compares byte by byte.
            int offset1 = ar.Count;
            byte[] tmpWriteArray = new byte[offset1];

            Array.Copy(ar.Array, ar.Offset, tmpWriteArray, 0, offset1);
            m_Rfio8EeFPGAConfig.Set(offset1, tmpWriteArray, offset);

            int offset2 = offset1;
            byte[] tmpReadBack = new byte[offset2];

            m_Rfio8EeFPGAConfig.Get(offset2, tmpReadBack, offset);

            // Logs the index of the first byte that differs and returns false at once.
            for (int i = 0; i < ar.Count; i++)
            {
                bool check = (tmpWriteArray[i] == tmpReadBack[i]);

                if (check == false)
                {
                    m_log.Write(string.Format("UpdateFpga verification error found at byte {0}", i), TraceEventType.Critical);
                    return false;
                }
            }
            return true;
        }
    }
}
