using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Memory Controller Configuration
    /// </summary>
    /// <remarks>
    /// Configure the memory interface. Retrieve configuration parameters operating parameters
    /// available in Serial Presence Detect (SPD) Electronic Erasable Programmable Read Only
    /// Memory (EEPROM) on Industry Standard dual inline memory modules (DIMM). The memory
    /// controller will configure itself based on these parameter values.
    /// </remarks>
    /// 
    public class MemoryController : LogicalMeasHW
    {
        #region Constant Data declarations

        ///<summary>Number of bytes in a megabyte</summary>
        public const ulong OneMegaByte = 1048576; // 1024 x 1024
        ///<summary>Number of bytes used to hold a floating point number</summary>
        public const ulong BytesPerNumber = 8; // bytes per float
        ///<summary>Number of physical channels in each logical channel</summary>
        public const ulong NumberOfChannels = 2; // pd's in I, I & Q channels

        private const uint SpdBytes = 64; // bytes in SPD

        private const uint SpdChecksumByte = 63; // SPD EEPROM Byte holding checksum
        private const uint SpdCheckLength = 63; // num of bytes scanned to calc checksum

        private const uint tRASByte = 30; // SPD EEPROM Byte holding Active to Precharge Delay
        private const uint tRASMax = 18; // SPD Specifies unsupported delay
        private const uint tRASMin = 4; // SPD Specifies unsupported delay

        private const uint tRCDByte = 29; // SPD EEPROM Byte holding RAS to CAS delay
        private const uint tRCDMax = 6; // SPD Specifies unsupported delay
        private const uint tRCDMin = 2; // SPD Specifies unsupported delay

        private const uint tRRDByte = 28; // SPD EEPROM Byte holding Row Active to Row Active delay
        private const uint tRRDMax = 4;	// SPD Specifies unsupported delays
        private const uint tRRDMin = 2;	// SPD Specifies unsupported delays

        private const uint tRPByte = 27; // SPD EEPROM Byte holding Row Precharge Time
        private const uint tRPMax = 6; // SPD Specifies unsupported delays
        private const uint tRPMin = 1; // SPD Specifies unsupported delays

        private const uint tRCByte = 41; // SPD EEPROM Byte holding Active to Active/Auto refresh time
        private const uint tRCAuxByte = 40; // SPD EEPROM Byte holding fractional Active to Active/Auto refresh times
        private const uint tRCMax = 24; // SPD Specifies unsupported delay
        private const uint tRCMin = 5; // SPD Specifies unsupported delay

        /// <summary>The refresh-to-activate or autorefresh to active command period</summary>
        protected const uint tRFCByte = 42;
        private const uint tRFCAuxByte = 40;
        private const uint tRFCMax = 63; // Higher number specified by SPD
        private const uint tRFCMin = 6; // SPD Specifies unsupported delay

        private const uint tRTPByte = 38; // SPD EEPROM Byte holding Internal Read to Precharge Command Delay
        private const uint tRTPMax = 3;	// SPD Specifies unsupported delays
        private const uint tRTPMin = 2;	// SPD Specifies unsupported delays

        private const uint CASLatencyByte = 18; // SPD EEPROM Byte holding CAS Latency
        private const uint CASLatencyMax = 5; // SPD Specifies unsupported CAS latency
        private const uint CASLatencyMin = 2; // SPD Specifies unsupported CAS latency

        private const uint tWRByte = 36; // SPD EEPROM Byte holding Write Recovery Time
        private const uint tWRMax = 6; // SPD Specifies unsupported delays
        private const uint tWRMin = 2;	// SPD Specifies unsupported delays

        private const uint tWTRByte = 37; // SPD EEPROM Byte holding Write to Read Time
        private const uint tWTRMax = 3;	// SPD Specifies unsupported delays
        private const uint tWTRMin = 2;	// SPD Specifies unsupported delays

        private const uint ColBitsByte = 4; // SPD EEPROM Byte holding number of column address bits
        private const uint ColBitsMax = 7; // SPD Specifies unsupported column width
        private const uint ColBitsMin = 3; // SPD Specifies unsupported column width

        private const uint BankBitsByte = 17; // SPD EEPROM Byte holding Number of Banks
        private const uint BankBitsMax = 1; // SPD Specifies unsupported Number of Banks
        private const uint BankBitsMin = 0; // SPD Specifies unsupported Number of Banks

        private const uint RowBitsByte = 3; // SPD EEPROM Byte holding Number of Row Address bits
        private const uint RowBitsMax = 5; // SPD Specifies unsupported number of rows
        private const uint RowBitsMin = 2; // SPD Specifies unsupported number of rows

        private const uint RegDimmByte = 21; // SPD EEPROM Byte holding DIMM registered flag
        private const uint RegDimmMax = 1; // SPD Specifies unsupported DIMM type
        private const uint RegDimmMin = 0; // SPD Specifies unsupported DIMM type

        private const uint RefPeriodByte = 12; // SPD EEPROM Byte holding Refresh Period timing
        private const uint RefPeriodMax = 65535; // SPD Specifies invalid Refresh Period timing
        private const uint RefPeriodMin = 10; // SPD Specifies invalid Refresh Period timing

        private const uint RTTByte = 22; // SPD EEPROM Byte holding Terminators Supported
        private const uint RTTMax = 3; // Indicates termination settings supported
        private const uint RTTMin = 0; // Indicates termination settings supported

        private const uint NumberOfRanksByte = 5; // SPD EEPROM Byte holding Number of Physical
        // banks and whether DIMM is asymmetrical
        private const uint NumberOfRanksMax = 7; // SPD Specifies unsupported number of physical banks
        private const uint NumberOfRanksMin = 0; // SPD Specifies unsupported number of physical banks

        private const uint RankDensityByte = 31; // SPD EEPROM Byte holding module bank density
        private const uint RankDensityMax = 128; // SPD Specifies unsupported density code
        private const uint RankDensityMin = 1; // SPD Specifies unsupported density code

        private const uint tMRDSpec = 2; // Mode Register to Active of Refresh Delay time (2clocks)
        private const uint tXSNRSpec = 15; // time to Active/ exit refresh from self refresh (15clocks)
        private const uint CASLatSpec = 4; // CAS latency value/ used by controller when AL = 0
        private const uint AddLatSpec = 0; // Additive Latency
        private const uint tFAWSpec = 7; // four bank activation window to 1KB page size or greater time
        private const uint DriveStrengthCode = 0x0; // whether DQ, DQS and DQS-/QSB drive strength
        // should be strong or weak
        private const uint QOFFEnable = 0x0; // whether Controller should enable or disable QOFF
        private const uint AutoRefreshEnable = 0x1; // 2 Modes - disable to have fast refreshing
        // all banks fully relying on controller,
        // enable to refresh as per normal
        // timed datapaths are setup to drop refreshes
        // and refresh as fast as possible
        private const uint BurstLenCode = 0x1; // Burst Data Length - fixed to 4

        private const uint BurstTypeCode = 0x0; // to set the mode register bit (3) to it's default value

        private const uint RedundantDQSEnable = 0x0; // controller enables if redundant DQS enabled
        private const uint DifferentialDQSEnable = 0x0; // whether controller should enable or disable diql DQS
        private const uint RTTSpec = 0x2; // whether controller should use a 150W termination
        private const uint ResetDelaySpec = 25000; // whether this field is relevant
        private const uint ReadToWriteSpec = 0x1; // whether read to write turn around should be 1/2 a clock
        private const uint ReadToReadSpec = 0x0; // whether read to read turn around should be 1/2 a clock
        private const uint WriteToWriteSpec = 0x0; // whether write to write turn around should be 1/2 a clock
        private const uint VTTEnableSpec = 0x1; // to enable VTT on DIMM 7 to allow 150W

        private const double c_ClockFreqInGHz = 0.125; // Freq of clocks in Giga Hertz

        private const uint QuarterShift = 2; // Used to shift right by 2 with a multiplier
        private const uint QuarterMask = 3; // two bits
        private const uint HiNibbleShift = 4; // Used to shift right by 4 with a multiplier
        private const uint LoNibbleMask = 15; // four bits
        private const uint FirstBitMask = 0x1; // mask with value ensuring only first bit remains
        private const uint ClearLastBitMask = 0x7F; // mask with value ensuring last bit value is shut off
        private const uint FirstThreeBitsMask = 0x7; // mask with value ensuring only three bits remain
        #endregion Constant Data declarations

        #region Member Data declarations


        // Use the controller's SPD ROM information to initialize itself.
        // Can also be set up manually by setting the mel_SpdTable latch to zero
        /// <summary>Serial Presence Detect Electronic Erasable Programmable Read Only Memory holding configuration parameters</summary>
        public ManagedEepromLatch mel_SpdTable; // first byte - numberof bytes written to eeprom

        //Assign referenced bytes from the SPD eeprom to these latches and open up a gateway to set the controller to use them.

        //The controller interprets SPD delays in clocks - not nanoseconds
        /// <summary>Minimum Row Active Time</summary>
        public ManagedLatch ml_MemCtrl_tRAS;
        /// <summary>RAS to CAS Delay</summary>
        public ManagedLatch ml_MemCtrl_tRCD;
        /// <summary>Row Active to Row Active Delay</summary>
        public ManagedLatch ml_MemCtrl_tRRD;
        /// <summary>Row Precharge Time</summary>
        public ManagedLatch ml_MemCtrl_tRP;
        /// <summary>Active to Active/Auto Refresh Time</summary>
        public ManagedLatch ml_MemCtrl_tRC;
        /// <summary>Refresh-to-Act or REF command period</summary>
        public ManagedLatch ml_MemCtrl_tRFC;
        /// <summary>Internal Read to Precharge Command Delay</summary>
        public ManagedLatch ml_MemCtrl_tRTP;
        /// <summary>Mode Register to Active/Refresh Delay</summary>
        public ManagedLatch ml_MemCtrl_tMRD;
        /// <summary>Exit Self Refresh to Active</summary>
        public ManagedLatch ml_MemCtrl_tXSNR;
        /// <summary>CAS Latency</summary>
        public ManagedLatch ml_MemCtrl_CASlat;
        /// <summary>Write Recovery Time</summary>
        public ManagedLatch ml_MemCtrl_tWR;
        /// <summary>Internal Write to Read command delay</summary>
        public ManagedLatch ml_MemCtrl_tWTR;
        /// <summary>Additive Latency</summary>
        public ManagedLatch ml_MemCtrl_AddLat;
        /// <summary>Minimum Active to Active/Refresh Time (Four Active Windows)</summary>
        public ManagedLatch ml_MemCtrl_tFAW;
        /// <summary>Number of column address bits</summary>
        public ManagedLatch ml_MemCtrl_ColBits;
        /// <summary>Number of Banks used to select bank address</summary>
        public ManagedLatch ml_MemCtrl_BankBits;
        /// <summary>Number of Row Address</summary>
        public ManagedLatch ml_MemCtrl_RowBits;
        /// <summary>If Registered Dimm returns 1 if dimm is registered</summary>
        public ManagedLatch ml_MemCtrl_RegDIMM;
        /// <summary>Controller DQ, DQS +/- drive strength (strong or weak)</summary>
        public ManagedLatch ml_MemCtrl_DriveSt;
        /// <summary>Controller use of QOff pin (1 = off)</summary>
        public ManagedLatch ml_MemCtrl_QOff;
        /// <summary>Maximum Refresh Period</summary>
        public ManagedLatch ml_MemCtrl_RefPeriod;
        /// <summary>Controller Auto Refresh Enable</summary>
        public ManagedLatch ml_MemCtrl_AutoRefEn;
        /// <summary>Burst Length indicates number of consecutive transfers per read write command</summary>
        public ManagedLatch ml_MemCtrl_BurstLen;
        /// <summary>Burst Data Type indicates sequential or interleave data transfers</summary>
        public ManagedLatch ml_MemCtrl_BurstType;
        /// <summary>Redundant DQS Enable, indicates if an unused DQS pin is present on the DIMM</summary>
        public ManagedLatch ml_MemCtrl_RedundantDQSEn;
        /// <summary>Differential DQS Enable, indicates if the DIMM has Differential diql DQS pins</summary>
        public ManagedLatch ml_MemCtrl_DiffDQSEn;
        /// <summary>Termination use</summary>
        public ManagedLatch ml_MemCtrl_RTT;
        /// <summary>Number of clocks after power up that FPGA will wait before doing anything</summary>
        public ManagedLatch ml_MemCtrl_ResetDelay;
        /// <summary>Read to Write delay when same dimm selected for both</summary>
        public ManagedLatch ml_MemCtrl_ReadToWrite;
        /// <summary>Read to Read delay when same dimm selected for both</summary>
        public ManagedLatch ml_MemCtrl_ReadToRead;
        /// <summary>Write to Write delay when same dimm selected for both</summary>
        public ManagedLatch ml_MemCtrl_WriteToWrite;
        /// <summary>Controller using VTT</summary>
        public ManagedLatch ml_MemCtrl_VTTEnable;
        /// <summary>Starts the Memory Controller running once all calibrations etc have been done</summary>
        public ManagedLatch ml_MemCtrl_Init;
        /// <summary>Enables the Memory Controller to be read from and written to by outside sources</summary>
        public ManagedLatch ml_MemCtrl_SetupEnable;

        // counters and values sampled by DataMover
        private ulong m_SdRamSizeInMegaBytes;
        private double m_MaxSamplesAllowedByMemory;

        #endregion Member Data definitions

        #region Constructors

        /// <summary>Create a Memory Controller</summary>
        public MemoryController()
        {
            m_SdRamSizeInMegaBytes = 0;
        }
        #endregion Constructors

        #region Public properties

        /// <summary>Amount of memory available for storing digitized data</summary>
        public ulong AvailableMemoryInMegaBytes
        {
            get
            {
                return m_SdRamSizeInMegaBytes;
            }
        }

        /// <summary>Maximum number of samples allowed by DDR memory</summary>
        /// <remarks>
        /// For each I and Q channel, there are 2 samples per clock and the clock is 125MHz.
        /// So, 250M samples per second. It takes 8 bytes to contain both samples.
        /// Normally, it would take two sets of DDR, since there are two memory channels.
        /// One can only get the 250M samples per sec when writing to the lower half of
        /// memory. Once I and Q data passes 268M samples into DDR it is changed to
        /// address for writing at 125M samples per sec. It takes 300M samples to fill
        /// the upper half of memory.
        /// 
        /// With filter decimation factors in 2^n, the max number of samples allowed in Fast
        /// mode memory is AvailableMemoryInMegaBytes/16*OneMegaByte.
        /// With other decimation filtering the number is
        /// (268 or 300)*AvailableMemoryInMegaBytes/TotalMemoryInMegaBytes.
        /// </remarks>
        public double MaxSamplesAllowedByMemory
        {
            get
            {
                return m_MaxSamplesAllowedByMemory;
            }
        }

        ///<summary>The frequency in Giga Hertz at which the SPD timings are clocked</summary>
        protected virtual double ClockFreqInGHz
        {
            get
            {
                return c_ClockFreqInGHz;
            }
        }

        #endregion Public properties

        #region Overridden Definitions from LogicalMeasHW class

        ///<summary>Binds to the HardwareManager's hardware services that are needed by the MemoryController</summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The SPD table latch is optional here; when it is null, ReadSpdData must be
            // overridden or setup will fail when it reads the table.
            if (mel_SpdTable != null)
            {
                mel_SpdTable.Bind(hwMgr);
            }
            ml_MemCtrl_tRAS.Bind(hwMgr);
            ml_MemCtrl_tRCD.Bind(hwMgr);
            ml_MemCtrl_tRRD.Bind(hwMgr);
            ml_MemCtrl_tRP.Bind(hwMgr);
            ml_MemCtrl_tRC.Bind(hwMgr);
            ml_MemCtrl_tRFC.Bind(hwMgr);
            ml_MemCtrl_tRTP.Bind(hwMgr);
            ml_MemCtrl_tMRD.Bind(hwMgr);
            ml_MemCtrl_tXSNR.Bind(hwMgr);
            ml_MemCtrl_CASlat.Bind(hwMgr);
            ml_MemCtrl_tWR.Bind(hwMgr);
            ml_MemCtrl_tWTR.Bind(hwMgr);
            ml_MemCtrl_AddLat.Bind(hwMgr);
            ml_MemCtrl_tFAW.Bind(hwMgr);
            ml_MemCtrl_ColBits.Bind(hwMgr);
            ml_MemCtrl_BankBits.Bind(hwMgr);
            ml_MemCtrl_RowBits.Bind(hwMgr);
            ml_MemCtrl_RegDIMM.Bind(hwMgr);
            ml_MemCtrl_DriveSt.Bind(hwMgr);
            ml_MemCtrl_QOff.Bind(hwMgr);
            ml_MemCtrl_RefPeriod.Bind(hwMgr);
            ml_MemCtrl_AutoRefEn.Bind(hwMgr);
            ml_MemCtrl_BurstLen.Bind(hwMgr);
            ml_MemCtrl_BurstType.Bind(hwMgr);
            ml_MemCtrl_RedundantDQSEn.Bind(hwMgr);
            // The DiffDQSEn and VTTEnable latches are optional for binding; every other latch must
            // be assigned before Bind.
            if (ml_MemCtrl_DiffDQSEn != null)
            {
                ml_MemCtrl_DiffDQSEn.Bind(hwMgr);
            }
            ml_MemCtrl_RTT.Bind(hwMgr);
            ml_MemCtrl_ResetDelay.Bind(hwMgr);
            ml_MemCtrl_ReadToWrite.Bind(hwMgr);
            ml_MemCtrl_ReadToRead.Bind(hwMgr);
            ml_MemCtrl_WriteToWrite.Bind(hwMgr);
            if (ml_MemCtrl_VTTEnable != null)
            {
                ml_MemCtrl_VTTEnable.Bind(hwMgr);
            }
            ml_MemCtrl_Init.Bind(hwMgr);
            ml_MemCtrl_SetupEnable.Bind(hwMgr);
        }

        #endregion Definitions for LogicalMeasHW class

        #region Public Definitions

        /// <summary>Setup the internal registers given the parameters stored in its Serial Presence Detect (SPD) eeprom</summary>
        public virtual void SetupMemoryController()
        {
            // Buffer sized to the full table; every byte index used below is under 64, so no index
            // check is needed.
            byte[] spdData = new byte[SpdBytes];

            // ReadSpdData is virtual, so a derived class can supply the table from somewhere other
            // than mel_SpdTable.
            ReadSpdData(SpdBytes, spdData);

            // A checksum, CAS byte and bank byte that are all zero are taken as a blank table.
            // Setup then returns with 256 MB and writes no latches. m_MaxSamplesAllowedByMemory is
            // computed from that 256 MB on this path.
            if (spdData[SpdChecksumByte] == 0 &&
                spdData[CASLatencyByte] == 0 &&
                spdData[BankBitsByte] == 0)
            {
                // Empty SPD table. Enter 256 MB
                m_SdRamSizeInMegaBytes = 256;
                m_MaxSamplesAllowedByMemory = (AvailableMemoryInMegaBytes / 16) * OneMegaByte;
                return;
            }

            // The stored checksum in byte 63 is compared against one computed over bytes 0 to 62.
            // A mismatch throws before any latch is written, so the controller is left as it was.
            if (spdData[SpdChecksumByte] != ComputeSpdChecksum(spdData, (int)SpdCheckLength))
            {
                throw new Exception("SPD EPROM Checksum error");
            }

            // tMRD, tXSNR and CASlat, AddLat assignments
            // should be performed first because most
            // other timig constraints are calculated taking
            // these values into consideration
            Set_tMRD(spdData);
            // These fixed-value setters ignore spdData. They are virtual so a derived board can
            // supply its own values; keep them ahead of the SPD-derived timings.
            Set_tXSNR(spdData);
            Set_CASlat(spdData);
            Set_ADDLat(spdData);
            Set_tFAW(spdData);
            Set_DriveSt(spdData);
            Set_QOff(spdData);
            Set_AutoRefEn(spdData);
            Set_BurstLen(spdData);
            Set_BurstType(spdData);
            Set_RedundantDQSEn(spdData);
            Set_RTT(spdData);
            Set_ResetDelay(spdData);
            Set_ReadToWrite(spdData);
            Set_ReadToRead(spdData);
            Set_WriteToWrite(spdData);
            Set_VTTEnable(spdData);

            // Each SPD-derived timing below is converted to clocks and clamped into its supported
            // range before being written. Only the coding-table fields below (refresh, column,
            // bank, row, density) throw on unknown codes.
            Set_tRAS(spdData[tRASByte]);
            Set_tRCD(spdData[tRCDByte]);
            Set_tRRD(spdData[tRRDByte]);
            Set_tRP(spdData[tRPByte]);
            Set_tRC(spdData[tRCByte], spdData[tRCAuxByte]);
            Set_tRFC(spdData[tRFCByte], spdData[tRCAuxByte]);
            Set_tRTP(spdData[tRTPByte]);
            Set_tWR(spdData[tWRByte]);
            Set_tWTR(spdData[tWTRByte]);
            Set_ColBits(spdData[ColBitsByte]);
            Set_BankBits(spdData[BankBitsByte]);
            Set_RowBits(spdData[RowBitsByte]);
            Set_RegDimm(spdData[RegDimmByte]);
            Set_RefPeriod(spdData[RefPeriodByte]);
            // Memory size must be set before the sample capacity below, which reads it through
            // AvailableMemoryInMegaBytes.
            Set_MemorySize(spdData[NumberOfRanksByte], spdData[RankDensityByte]);

            // Round down and figure out how many 128 bit data words are available in memory
            m_MaxSamplesAllowedByMemory = (AvailableMemoryInMegaBytes / 16) * OneMegaByte;
        }

        /// <summary>
        /// Enable the memory controller to talk to the configured DDR dimms and
        /// allow traffic from the outside to come in
        /// </summary>
        public virtual void InitMemCtrl()
        {
            // The setup gate is opened first. Init is then pulsed 1 then 0, so the controller sees
            // a single start edge and Init is left low.
            ml_MemCtrl_SetupEnable.Set(1);
            ml_MemCtrl_Init.Set(1);
            ml_MemCtrl_Init.Set(0);
        }

        #endregion Public Definitions

        #region Private/Protected Definitions for acquiring SPD data

        ///<summary>Read the contents of the memory controller's serial presense detect eeprom</summary>
        ///<param name="len">The amount of data to retrieve</param>
        ///<param name="bytes">An array to hold the retrieved data</param>
        protected virtual void ReadSpdData(uint len, byte[] bytes)
        {
            // Only len bytes are requested; the array must hold at least that many.
            mel_SpdTable.Get((int)len, bytes);
        }

        ///<summary>Returns a number which is within a prescribes range</summary>
        ///<param name="val">The number to be tested to see if it's in range</param>
        ///<param name="min">The minimum allowed value for val</param>
        ///<param name="max">The maximum allowed value for val</param>
        protected uint LimitValue(uint val, uint min, uint max)
        {
            // Clamps val into [min, max]. For example, 20 with range 4..18 gives 18, and 1 gives
            // 4. The result is only meaningful when min <= max.
            uint result = val;

            if (result > max)
            {
                result = max;
            }
            else if (result < min)
            {
                result = min;
            }

            return result;
        }

        #endregion Private Definitions for acquiring SPD eeprom data

        #region Private/Protected Definitions for setting up the DDR memory controller

        ///<summary>Retrieve the value to be used for the Mode Register Delay parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 39 defines the number of clocks between the Mode Register Set command (MRS) and an Active Command (ACT)</returns>
        protected virtual void Set_tMRD(byte[] spdData)
        {
            ml_MemCtrl_tMRD.Set(tMRDSpec);
        }

        ///<summary>Retrieve the value to be used for the Exit Self Refresh delay parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 43 defines the number of clocks between a Self Refresh Exit command (SRX) and an Active command (ACT)</returns>
        protected virtual void Set_tXSNR(byte[] spdData)
        {
            ml_MemCtrl_tXSNR.Set(tXSNRSpec);
        }

        ///<summary>Retrieve the value to be used for the CAS Latency parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 18 defines the number of clocks between the time a read command was received and cl capable of receiving cl</returns>
        protected virtual void Set_CASlat(byte[] spdData)
        {
            ml_MemCtrl_CASlat.Set(CASLatSpec);
        }

        ///<summary>Retrieve the value to be used for the Additive Latency parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 19 defines the number of clocks delay allowed between the time the ACT command is recvd and the READ command is sent</returns>
        protected virtual void Set_ADDLat(byte[] spdData)
        {
            ml_MemCtrl_AddLat.Set(AddLatSpec);
        }

        ///<summary>Retrieve the value to be used for the Four Access Window parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 46 defines the time period in which only 4 banks may be accessed at the same time</returns>
        protected virtual void Set_tFAW(byte[] spdData)
        {
            ml_MemCtrl_tFAW.Set(tFAWSpec);
        }

        ///<summary>Retrieve the value to be used for the Controller's pin strength parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 5 defines the drive strength code</returns>
        protected virtual void Set_DriveSt(byte[] spdData)
        {
            ml_MemCtrl_DriveSt.Set(DriveStrengthCode);
        }

        ///<summary>Retrieve the value to be used for the Controller's QOFF parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 5 defines whether QOFF is to be enabled or not</returns>
        protected virtual void Set_QOff(byte[] spdData)
        {
            ml_MemCtrl_QOff.Set(QOFFEnable);
        }

        ///<summary>Retrieve the value to be used for the controller's Auto Refresh Enable parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 16 defines whether Auto Refresh is to be enabled or not</returns>
        protected virtual void Set_AutoRefEn(byte[] spdData)
        {
            ml_MemCtrl_AutoRefEn.Set(AutoRefreshEnable);
        }

        ///<summary>Retrieve the value to be used for the controller's Burst Length parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 16 defines the number of consecutive accesses possible for a single read or write</returns>
        protected virtual void Set_BurstLen(byte[] spdData)
        {
            ml_MemCtrl_BurstLen.Set(BurstLenCode);
        }

        ///<summary>Retrieve the value to be used for the Burst Type parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Defines the orientation of data entering and leaving during reads and writes (see SPD Byte 16)</returns>
        ///<remarks>This function always selects sequential reads and writes (bit 3 from the mode register)</remarks>
        protected virtual void Set_BurstType(byte[] spdData)
        {
            ml_MemCtrl_BurstType.Set(BurstTypeCode);
        }

        ///<summary>Retrieve the value to be used for the Redundant DQS Enable parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Defines whether an additional DQS pin is present on the dimm in place of DM</returns>
        protected virtual void Set_RedundantDQSEn(byte[] spdData)
        {
            ml_MemCtrl_RedundantDQSEn.Set(RedundantDQSEnable);
        }

        ///<summary>Retrieve the value to be used for the Termination setting parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>SPD byte 22 defines the termination value to use in the controller and dimm</returns>
        protected virtual void Set_RTT(byte[] spdData)
        {
            ml_MemCtrl_RTT.Set(RTTSpec);
        }

        ///<summary>Retrieve the value to be used for the Reset Delay parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Time in microseconds before the memory controller will allow cl</returns>
        protected virtual void Set_ResetDelay(byte[] spdData)
        {
            ml_MemCtrl_ResetDelay.Set(ResetDelaySpec);
        }

        ///<summary>Retrieve the value to be used for the Read to Write delay parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Sets the clock delay between a read and a write when the selected dimm is the same for read and write activities</returns>
        protected virtual void Set_ReadToWrite(byte[] spdData)
        {
            ml_MemCtrl_ReadToWrite.Set(ReadToWriteSpec);
        }

        ///<summary>Retrieve the value to be used for the Write to Write delay parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Sets the clock delay between successive writes when the selected dimm is the same</returns>
        protected virtual void Set_WriteToWrite(byte[] spdData)
        {
            ml_MemCtrl_WriteToWrite.Set(WriteToWriteSpec);
        }

        ///<summary>Retrieve the value to be used for the Read to Read delay parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Sets the clock delay between successive reads when the selected dimm is the same</returns>
        protected virtual void Set_ReadToRead(byte[] spdData)
        {
            ml_MemCtrl_ReadToRead.Set(ReadToReadSpec);
        }

        ///<summary>Retrieve the value to be used for the VTT setting parameter</summary>
        ///<param name="spdData">The serial presense detect table contents from the DDR dimm</param>
        ///<returns>Sets whether or not VTT supply termination power is to be used</returns>
        protected virtual void Set_VTTEnable(byte[] spdData)
        {
            if (ml_MemCtrl_VTTEnable != null)
            {
                ml_MemCtrl_VTTEnable.Set(VTTEnableSpec);
            }
        }

        ///<summary>Retrieve the value to be used for the Refresh timing parameter</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 12 specifies the refresh timing</remarks>
        protected virtual void Set_RefPeriod(byte val)
        {
            uint period = 0;
            // Bit 7 of SPD byte 12 is masked off, so it never affects the choice of period; only
            // codes 0 to 5 are accepted.
            uint result = (uint)(val & ClearLastBitMask);
            switch (result)
            {
                case 0:
                    period = 1954; // 8x refresh rate
                    break;
                case 1:
                    period = 489; // 4x refresh rate
                    break;
                case 2:
                    period = 977; // 2x refresh rate
                    break;
                case 3:
                    period = 3907; // 1/4x refresh rate
                    break;
                case 4:
                    period = 7813; // 1/8x refresh rate
                    break;
                case 5:
                    period = 15625; // 1/16x refresh rate
                    break;
                default:
                    // Any other code stops setup here, and the latches already written earlier
                    // keep their new values.
                    throw new Exception("SPD Specifies unsupported Reference Period");
            }
            ml_MemCtrl_RefPeriod.Set(period);
        }

        ///<summary>Retrieve the minimum Row Active time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 30 specifies the number of nanoseconds</remarks>
        private void Set_tRAS(byte val)
        {
            // With the 0.125 GHz clock (8 ns per clock), 40 ns gives ceil(5.0) = 5 clocks, and 42
            // ns gives ceil(5.25) = 6 clocks. The result is then kept within 4..18.
            uint result = ChangeNanoSecsToClocks(val);
            result = LimitValue(result, tRASMin, tRASMax);
            ml_MemCtrl_tRAS.Set(result);
        }

        ///<summary>Retrieve the delay between a RAS and CAS Delay value</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 29 specifies the delay in clocks</remarks> 
        private void Set_tRCD(byte val)
        {
            // Quarter-ns coding: for example, 0x3D gives 15.25 ns, and 15.25 * 0.125 = 1.906,
            // which rounds up to 2 clocks before the 2..6 clamp.
            uint result = DecodeQuarters(val);
            result = LimitValue(result, tRCDMin, tRCDMax);
            ml_MemCtrl_tRCD.Set(result);
        }

        ///<summary>Retrieve the delay between a Row Active and Row Active time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 28 specifies the delay in clocks</remarks>
        private void Set_tRRD(byte val)
        {
            uint result = DecodeQuarters(val);
            result = LimitValue(result, tRRDMin, tRRDMax);
            ml_MemCtrl_tRRD.Set(result);
        }

        ///<summary>Retrieve the delay between a Row Precharge and Row Precharge time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 27 specifies the delay in clocks</remarks>
        private void Set_tRP(byte val)
        {
            uint result = DecodeQuarters(val);
            result = LimitValue(result, tRPMin, tRPMax);
            ml_MemCtrl_tRP.Set(result);
        }

        ///<summary>Retrieve the Active to Active or Refresh time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<param name="valAux">The value read from the SPD PROM on the DDR dimm for fractional values</param>
        ///<remarks>SPD byte 41 specifies the delay in nanoseconds</remarks>
        private void Set_tRC(byte val, byte valAux)
        {
            // The upper nibble of SPD byte 40 picks the fraction added to the whole nanoseconds.
            // For example, 55 ns with nibble 3 gives 55.5 * 0.125 = 6.94, which rounds up to 7
            // clocks.
            uint result = (uint)Math.Ceiling((val + ExtensionValuesInNanoSecs((byte)(valAux >> (int)HiNibbleShift))) *
                ClockFreqInGHz);
            result = LimitValue(result, tRCMin, tRCMax);
            ml_MemCtrl_tRC.Set(result);
        }

        ///<summary>Retrieve the refresh time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<param name="valAux">The value read from the SPD PROM on the DDR dimm for fractional values and MSB</param>
        ///<remarks>SPD byte 42 specifies the delay in clocks</remarks>
        private void Set_tRFC(byte val, byte valAux)
        {
            // The lower nibble picks a fraction and bit 0 adds 256 ns. For example, an aux byte of
            // 0 and 127 ns gives ceil(15.875) = 16 clocks. Clamping keeps the result within 6..63.
            uint result = (uint)Math.Ceiling((val + ExtensionValuesInNanoSecs((byte)(valAux & LoNibbleMask)) +
                (256 * (valAux & FirstBitMask))) * ClockFreqInGHz);
            result = LimitValue(result, tRFCMin, tRFCMax);
            ml_MemCtrl_tRFC.Set(result);
        }

        ///<summary>Retrieve the delay between a Row Precharge and Row Precharge time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 38 specifies the delay in clocks</remarks>
        private void Set_tRTP(byte val)
        {
            uint result = DecodeQuarters(val);
            result = LimitValue(result, tRTPMin, tRTPMax);
            ml_MemCtrl_tRTP.Set(result);
        }

        ///<summary>Retrieve the CAS latency from the latencies supported by the DDR dimm</summary>
        private void Set_CASLatency(byte val)
        {
            // Bits are tested from bit 2 upward, so the lowest set bit wins. If none of bits 2 to
            // 5 is set, 0 is written.
            int result = 0;
            //if supported CASlat is CLE==2.5				
            if ((val & (1 << 2)) != 0)
            {
                result = 2;
            }//if supported CASlat is CLE==3.0	
            else if ((val & (1 << 3)) != 0)
            {
                result = 3;
            }//if supported CASlat is CLE==4.0	
            else if ((val & (1 << 4)) != 0)
            {
                result = 4;
            }//if supported CASlat is CLE==5.0	
            else if ((val & (1 << 5)) != 0)
            {
                result = 5;
            }

            ml_MemCtrl_CASlat.Set(result);
        }

        ///<summary>Retrieve the write recovery time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 36 specifies the delay in clocks</remarks>
        private void Set_tWR(byte val)
        {
            uint result = DecodeQuarters(val);
            result = LimitValue(result, tWRMin, tWRMax);
            ml_MemCtrl_tWR.Set(result);
        }

        ///<summary>Retrieve the write to read time</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 37 specifies the delay in clocks</remarks>
        private void Set_tWTR(byte val)
        {
            uint result = DecodeQuarters(val);
            result = LimitValue(result, tWTRMin, tWTRMax);
            ml_MemCtrl_tWTR.Set(result);
        }

        ///<summary>Retrieve the number of column bits</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 4 encodes the number of bits</remarks>
        private void Set_ColBits(byte val)
        {
            uint result;
            // When the upper nibble is used, it must repeat the lower nibble (for example 0xAA). A
            // different second width throws rather than picking one.
            if ((val & 0xf0) != 0 && (val & 0x0f) != (val >> (int)HiNibbleShift))
            {
                throw new Exception("SPD Specifies multiple DIMM column widths");
            }

            // The code written is the column-bit count minus 5. For example, 10 column bits gives
            // 5.
            switch (val & 0x0f)
            {
                case 8:
                    result = 3;
                    break;
                case 9:
                    result = 4;
                    break;
                case 10:
                    result = 5;
                    break;
                case 11:
                    result = 6;
                    break;
                case 12:
                    result = 7;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported DIMM column width");
            }

            ml_MemCtrl_ColBits.Set(result);
        }

        ///<summary>Retrieve the number of banks bits</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 17 encodes the number of bits</remarks>
        private void Set_BankBits(byte val)
        {
            uint result;
            // Only 4 banks (code 0) and 8 banks (code 1) are accepted; any other count throws.
            switch (val)
            {
                case 4:
                    result = 0;
                    break;
                case 8:
                    result = 1;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported number of bank bits");
            }

            ml_MemCtrl_BankBits.Set(result);
        }

        ///<summary>Retrieve the number of row address bits</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 3 encodes the number of bits</remarks>
        private void Set_RowBits(byte val)
        {
            uint result;

            if ((val & 0xf0) != 0 && (val & 0x0f) != (val >> (int)HiNibbleShift))
            {
                throw new Exception("SPD Specifies multiple DIMM row addresses");
            }

            // The code written is the row-bit count minus 11. For example, 13 rows gives 2 and 15
            // gives 4.
            switch (val & 0x0f)
            {
                case 13:
                    result = 2;
                    break;
                case 14:
                    result = 3;
                    break;
                case 15:
                    result = 4;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported DIMM row addresses");
            }

            ml_MemCtrl_RowBits.Set(result);
        }

        ///<summary>Retrieve the dimm registration parameter</summary>
        ///<param name="val">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>SPD byte 21 encodes the dimm type</remarks>
        private void Set_RegDimm(byte val)
        {
            // Any nonzero byte counts as registered, so the latch only ever gets 0 or 1.
            if (val != 0)
            {
                ml_MemCtrl_RegDIMM.Set(1);
                return;
            }
            ml_MemCtrl_RegDIMM.Set(0);
        }

        ///<summary>Retrieve the size parameters</summary>
        ///<param name="numberOfRanks">The value read from the SPD PROM on the DDR dimm</param>
        ///<param name="rankDensity">The value read from the SPD PROM on the DDR dimm</param>
        ///<remarks>
        /// SPD byte 31 specifies the number of megabytes in each bank
        /// SPD byte 5 specifies the number of physical banks
        ///</remarks>
        private void Set_MemorySize(byte numberOfRanks, byte rankDensity)
        {
            ulong rankSizeInMegaBytes = 0;
            // result is in MB
            switch (rankDensity)
            {
            	// Density is a one-hot byte: bits 0 to 4 map to 1 to 16 GB, and bits 5 to 7 to 128
            	// to 512 MB. A byte with more than one bit set matches no case and throws.
            	case (int)RankDensityMin:
                        rankSizeInMegaBytes = 1024;
                        break;
                case (int)(1 << 1):
                        rankSizeInMegaBytes = 2048;
                        break;
                case (int)(1 << 2):
                        rankSizeInMegaBytes = 4096;
                        break;
                case (int)(1 << 3):
                        rankSizeInMegaBytes = 8192;
                        break;
                case (int)(1 << 4):
                        rankSizeInMegaBytes = 16384;
                        break;
                case (int)(1 << 5):
                        rankSizeInMegaBytes = 128;
                        break;
                case (int)(1 << 6):
                        rankSizeInMegaBytes = 256;
                        break;
                case (int)RankDensityMax: // (1 << 7)
                        rankSizeInMegaBytes = 512;
                        break;
                default:
                        throw new Exception("SPD specifies unsupported DIMM sizes");
            }

            // The low three bits hold ranks minus one. For example, byte 5 = 1 gives 2 ranks, and
            // 2 * 512 MB = 1024 MB; upper bits are ignored.
            m_SdRamSizeInMegaBytes = (ulong)((numberOfRanks & FirstThreeBitsMask) + 1) * rankSizeInMegaBytes;
        }

        ///<summary>Computes and sets the value to be used for a parameter that is encoded in hexadecimal with a unit of one nanosecond</summary>
        ///<param name="val">The parameter value encoded in the SPD in nanoseconds</param>
        ///<returns>A value in clocks</returns>
        private uint ChangeNanoSecsToClocks(byte val)
        {
            // ClockFreqInGHz is virtual, so a derived class's clock changes every ns-to-clock
            // conversion in this class.
            uint result = (uint)Math.Ceiling(val * ClockFreqInGHz);
            return result;
        }


        ///<summary>Computes and sets the value to be used for a parameter that is encoded with quarter divisions of clocks</summary>
        ///<param name="val">The parameter value encoded in the SPD in quadrants</param>
        ///<returns>A value in clocks</returns>
        private uint DecodeQuarters(byte val)
        {
            // The upper six bits are whole ns and the low two bits are quarters: 0x3D = 61 gives
            // 15 + 0.25 = 15.25 ns.
            double result = (val >> (int)QuarterShift) + (((uint)val & QuarterMask) * 0.25);
            return (uint)Math.Ceiling(result * ClockFreqInGHz);
        }

        ///<summary>Computes fractional nanosecond values encoded with HEX values</summary>
        ///<param name="val">The parameter value encoded in the SPD</param>
        ///<returns>A fractional value in nanoseconds</returns>
        private double ExtensionValuesInNanoSecs(byte val)
        {
            double result = 0;
            // Codes above 5 fall through to 0, adding no fraction instead of throwing.
            switch (val)
            {
                case 0:
                    result = 0;
                    break;
                case 1:
                    result = 0.25;
                    break;
                case 2:
                    result = 0.33;
                    break;
                case 3:
                    result = 0.5;
                    break;
                case 4:
                    result = 0.66;
                    break;
                case 5:
                    result = 0.75;
                    break;
            }

            return result;
        }
        #endregion Private Definitions for setting up DDR memory controller

    }

}
