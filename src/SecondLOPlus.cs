/*
 * Extends SecondLOPerfP2 with three extra DAC latches, a tuning-curve EEPROM latch and two named
 * signal connections, all wired up in Bind. Init then copies three digital-pot bytes from the pots
 * EEPROM into those DACs, turns the Ref4800MHzToLO connection on, and reports an error if the
 * tuning curve is not flagged valid and the hardware is not simulated. Three nested EepromCalData
 * subclasses map fixed byte offsets in an EEPROM image to typed fields in both directions.
 * ReadCalFile and WriteCalFile route file numbers 622, 614, 615 and 627 to methods that copy
 * between those fields and a BasicCalFile, with the checksum stored in network byte order. A cal
 * file listener keeps a cached valid flag and coefficient array, which DetermineSlopeAtTuneVoltage
 * differentiates when the PLL gain ratio is chosen. Bind must run before Init, because Init uses
 * what Bind sets up.
 */
using System;
using System.Diagnostics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Verification;
using Agilent.SAPhysics.Alignment.Frontend;

namespace HADS
{
    /// <summary>
    /// Each instance holds two caches that link the cal file listener to the PLL gain math:
    /// m_TuningCurveCoefficientsValid and the inherited m_TuningCurveCoefficients array.
    /// </summary>
    public class SecondLOPlus : SecondLOPerfP2
    {
        /// <summary>
        /// Tuning-curve image layout: date at bytes 2 to 9, valid flag at 10, then five 8-byte
        /// coefficients starting at 11, 19, 27, 35 and 43; the last one ends at byte 50, so the
        /// image is 51 bytes. Synchronize never touches bytes 0 and 1.
        /// </summary>
        private const int TUNINGCURVEEEPROMBYTELEN = 51; //increased this because of checksum
        private const int VALIDCOEFFSINDEX = 10;        //index into byte array
        private const int COEFFICIENTAINDEX = 11;       //index into byte array
        private const int COEFFICIENTBINDEX = 19;       //index into byte array
        private const int COEFFICIENTCINDEX = 27;       //index into byte array
        private const int COEFFICIENTDINDEX = 35;       //index into byte array
        private const int COEFFICIENTEINDEX = 43;       //index into byte array

        /// <summary>
        /// Phase-detector image layout: date at bytes 2 to 9 and a 2-byte sense value at 10 to 11,
        /// which fills the 12 bytes exactly.
        /// </summary>
        private const int LOPHASEDETSENSEBYTELEN = 12;	//increased this because of the date/time added
        private const int LOPHASEDETSENSEINDEX = 10;	//index into byte array
        /// <summary>
        /// Pots image layout: date at bytes 2 to 9, then one byte for each of the six pots at
        /// offsets 10 through 15, which fills the 16 bytes.
        /// </summary>
        private const int SECONDLOPOTSEEPROMBYTELEN = 16;//increased by 4 as we need to program 4 more pots
        private const int MULT300MHZALCINDEX = 10;     //index into byte array
        private const int REF2400MHZALCINDEX = 11;      //index into byte array
        private const int SAW600MHZRESINDEX = 12;       //index into byte array
        private const int MOD7200MHZALCINDEX = 13;      //index into byte array
        private const int LO4800MHZALCINDEX = 14;       //index into byte array
        private const int LO2400MHZALCINDEX = 15;       //index into byte array

        /// <summary>
        /// Bind calls Bind on each of these public latches, so they must already be assigned when
        /// Bind runs; the property getters cast their Value to int.
        /// </summary>
        public ManagedLatch REFDB_300MHzMultAlcLevelDac;
        public ManagedLatch REFDB_600MHzSawTuneDac;
        public ManagedLatch REFDB_7200MHzModTuneDac;
        /// <summary>
        /// Backs TuningCurveData in both ReadTuningCurveEeprom and WriteTuningCurveEeprom, and its
        /// Name appears in the 627 checksum error.
        /// </summary>
        public ManagedEepromLatch RefDbTuningCurveEepromLatch;

        /// <summary>
        /// Both are looked up by hardware name in Bind with an as-cast, so either one is null if
        /// that name does not resolve to a SignalConnection.
        /// </summary>
        protected SignalConnection m_RefToLOAmpOn;
        protected SignalConnection m_RefToLOSelect;

        //this object is currently used for fast saw align files which are high or low,
        //we have no value to represent something inbetween.
        protected bool m_SawAligned;

        /// <summary>
        /// Written only by RefPlusDbTuningCurveRowChanged, so it stays false until that listener
        /// sees index 1 with a value of exactly 1.
        /// </summary>
        private bool m_TuningCurveCoefficientsValid;

        //enum to provide indexes into array for multiple bytes stored in eeprom for Eeprom cal files
        private enum EepromCalDataEnum
        {
            
            //Index into the table "IS_Second_LO_Pots_Adjust" for the 6 pots to be programmed into the current eeprom (737)
            MULT300MHzALCPotIndex = 1,
            /// <summary>
            /// Values 1 to 6 double as the row indices of the pots cal file, which is why
            /// WritePotsAdjust and ReadPotsAdjust can cast them straight to int in their switch
            /// cases.
            /// </summary>
            REF2400MHzALCPotIndex = 2,
            SAW600MHzResPotIndex = 3,
            MOD7200MHzALCPotIndex = 4,
            LO4800MHzALCPotIndex = 5,
            LO2400MHzALCPotIndex = 6,

            /// <summary>
            /// Has value 1, the same as MULT300MHzALCPotIndex; C# allows this, and the two members
            /// compare equal, so a switch cannot tell them apart.
            /// </summary>
            LoPhaseDetSenseIndex = 1,
            /// <summary>
            /// These four numbers match the literal cases in WriteCalFile and ReadCalFile.
            /// </summary>
            FaultDetectiveFileNum = 614,
            LoPhaseDetSenseFileNum = 615,
            PotsAdjustFileNum = 622,
            TuningCurveFileNum = 627,

        }

        //Index into the tuning curve cal file table. Only one order of values is used.
        private static class EepromCalFileIndex
        {
            //the timestamp
            public const int DateTimeIndex = 0;
            /// <summary>
            /// The change listener treats index 1 as the valid flag and each higher index as
            /// coefficient slot (index - 2). So A at index 2 lands in slot 0 and E at index 6 in
            /// slot 4.
            /// </summary>
            public const int ValidCoeffsIndex = 1;
            public const int CoefficientAIndex = 2;
            public const int CoefficientBIndex = 3;
            public const int CoefficientCIndex = 4;
            public const int CoefficientDIndex = 5;
            public const int CoefficientEIndex = 6;
        }

        //encapsulated the implementation specific data marshalling

        private class LoPhaseDetSenseData : EepromCalData
        {
            /// <summary>
            /// Filled by Synchronize from bytes 2 to 9; the cal file side converts it with
            /// EepromConverter.
            /// </summary>
            public ulong DateTime;
            public ushort LoPhaseDetSense;

            public LoPhaseDetSenseData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, LOPHASEDETSENSEBYTELEN)
            {
            }

            /// <summary>
            /// FromByteArrayToFields decodes m_EepromData into the fields, and any other direction
            /// encodes the fields back. BitConverter uses host byte order in both directions.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    LoPhaseDetSense = BitConverter.ToUInt16(m_EepromData, LOPHASEDETSENSEINDEX);//10
                }
                else
                {
                    // BlockCopy writes exactly 8 date bytes and 2 sense bytes, so the bytes around
                    // them keep whatever the buffer already held.
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(
                        BitConverter.GetBytes(LoPhaseDetSense),
                        0,
                        m_EepromData,
                        LOPHASEDETSENSEINDEX,
                        2);
                }
            }
        }

        /// <summary>
        /// Six one-byte pot settings and a date, kept at the offsets given by the pots layout
        /// constants.
        /// </summary>
        private class PotsData : EepromCalData
        {
            public ulong DateTime;
            public byte Mult300MHzAlcPot;
            public byte Ref2400MHzAlcPot;
            public byte Saw600MHzResPot;
            public byte Mod7200MHzAlcPot;
            public byte Lo4800MHzAlcPot;
            public byte Lo2400MHzAlcPot;

            public PotsData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, SECONDLOPOTSEEPROMBYTELEN)
            {
            }

            /// <summary>
            /// Reading takes each pot as a single byte. Writing goes through a short, whose first
            /// byte only is copied back.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    Mult300MHzAlcPot = m_EepromData[MULT300MHZALCINDEX];
                    Ref2400MHzAlcPot = m_EepromData[REF2400MHZALCINDEX];
                    Saw600MHzResPot = m_EepromData[SAW600MHZRESINDEX];
                    Mod7200MHzAlcPot = m_EepromData[MOD7200MHZALCINDEX];
                    Lo4800MHzAlcPot = m_EepromData[LO4800MHZALCINDEX];
                    Lo2400MHzAlcPot = m_EepromData[LO2400MHZALCINDEX];
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    // GetBytes on a short gives two bytes, and only the first is copied. On a
                    // little-endian host that first byte is the low byte, so 200 gives C8 00 and
                    // C8 is stored.
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)Mult300MHzAlcPot), 0, m_EepromData, MULT300MHZALCINDEX, 1);
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)Ref2400MHzAlcPot), 0, m_EepromData, REF2400MHZALCINDEX, 1);
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)Saw600MHzResPot), 0, m_EepromData, SAW600MHZRESINDEX, 1);
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)Mod7200MHzAlcPot), 0, m_EepromData, MOD7200MHZALCINDEX, 1);
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)Lo4800MHzAlcPot), 0, m_EepromData, LO4800MHZALCINDEX, 1);
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)Lo2400MHzAlcPot), 0, m_EepromData, LO2400MHZALCINDEX, 1);
                }
            }
        }

        /// <summary>
        /// Date, a one-byte valid flag and five 8-byte coefficients. The coefficients hold whatever
        /// ulong EepromConverter produced from the cal value.
        /// </summary>
        private class TuningCurveData : EepromCalData
        {
            public ulong DateTime;
            public byte ValidCoefficients;
            public ulong CoefficientA;
            public ulong CoefficientB;
            public ulong CoefficientC;
            public ulong CoefficientD;
            public ulong CoefficientE;

            public TuningCurveData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, TUNINGCURVEEEPROMBYTELEN)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    // A raw byte with no conversion. RefPlusDbTuningCurveRowChanged counts the
                    // curve as valid only when the matching cal value is exactly 1.
                    ValidCoefficients = m_EepromData[VALIDCOEFFSINDEX];//10
                    CoefficientA = BitConverter.ToUInt64(m_EepromData, COEFFICIENTAINDEX);//11
                    CoefficientB = BitConverter.ToUInt64(m_EepromData, COEFFICIENTBINDEX);//19
                    CoefficientC = BitConverter.ToUInt64(m_EepromData, COEFFICIENTCINDEX);//27
                    CoefficientD = BitConverter.ToUInt64(m_EepromData, COEFFICIENTDINDEX);//35
                    CoefficientE = BitConverter.ToUInt64(m_EepromData, COEFFICIENTEINDEX);//43
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    // Uses the same short-then-first-byte copy as PotsData, so on a little-endian
                    // host the stored byte is the flag value itself.
                    Buffer.BlockCopy(
                        BitConverter.GetBytes((short)ValidCoefficients), 0, m_EepromData, VALIDCOEFFSINDEX, 1);
                    // Each coefficient is copied as a full 8 bytes. The offsets are 8 apart, so
                    // neighbouring coefficients neither overlap nor leave gaps.
                    Buffer.BlockCopy(BitConverter.GetBytes(CoefficientA), 0, m_EepromData, COEFFICIENTAINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoefficientB), 0, m_EepromData, COEFFICIENTBINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoefficientC), 0, m_EepromData, COEFFICIENTCINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoefficientD), 0, m_EepromData, COEFFICIENTDINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoefficientE), 0, m_EepromData, COEFFICIENTEINDEX, 8);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Always reads false, and writes are discarded. Init also nulls AuxOutAAmp and
        /// AuxOutASwitch.
        /// </summary>
        public override bool SecondLOAuxOutA
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Always reads -1, and writes are discarded. Init nulls REFDB_300MNltlAlcLevelDac, so this
        /// override does not go through that latch.
        /// </summary>
        public override int NLTL300MALCRefVoltValue
        {
            get { return -1; }
            set { }
        }

        /// <summary>
        /// Same fixed -1 and ignored write as above. Init nulls REFDB_2400MNltlLevelDac1 and
        /// REFDB_2400MNltlLevelDac2.
        /// </summary>
        public override int NLTL2400MBiasVolt1Value
        {
            get { return -1; }
            set { }
        }

        public override int NLTL2400MBiasVolt2Value
        {
            get { return -1; }
            set { }
        }

        /// <summary>
        /// Reads back the latch Value cast to int, and writes pass the int straight to Set.
        /// </summary>
        public int Mult300MHzALCValue
        {
            get { return (int)REFDB_300MHzMultAlcLevelDac.Value; }
            set { REFDB_300MHzMultAlcLevelDac.Set(value); }
        }

        /// <summary>
        /// The getter returns the DAC's current value even after a -1 write, because -1 only clears
        /// m_SawAligned and leaves the DAC unchanged.
        /// </summary>
        public int Saw600MHzResValue
        {
            get { return (int)REFDB_600MHzSawTuneDac.Value; }
            set
            {
                //Cal uses '-1' to set to Low a constant '255' to set to high.
                if (value != -1)
                {
                    // Any value other than -1 goes to the DAC and marks the saw as aligned. This
                    // includes values above Saw600MHzResMaxValue, which are not checked here.
                    REFDB_600MHzSawTuneDac.Set(value);
                    m_SawAligned = true;
                }
                else
                {
                    // Nothing is sent to hardware on this path; only the aligned flag is cleared.
                    m_SawAligned = false;
                }
            }
        }

        /// <summary>
        /// False by default, and true after any Saw600MHzResValue write other than -1. The Init
        /// path always writes a byte from 0 to 255, so it is true after Init.
        /// </summary>
        public bool Saw600MHzAligned
        {
            get { return m_SawAligned; }
        }

        /// <summary>
        /// Matches the one-byte pot storage that ReadDigitalPotEEPROM returns, which ranges from 0
        /// to 255.
        /// </summary>
        public int Saw600MHzResMaxValue
        {
            get { return 255; }
        }

        public int Mod7200MHzALCValue
        {
            get { return (int)REFDB_7200MHzModTuneDac.Value; }
            set { REFDB_7200MHzModTuneDac.Set(value); }
        }

        #endregion

        // Callback for refreshing the cal file cache whenever the cal file is modified.
        protected virtual void RefPlusDbTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Index 0, the date row, matches neither branch below and is ignored.
            int tableIndex = e.Index;
            double calValue = e.Value;

            if (tableIndex == EepromCalFileIndex.ValidCoeffsIndex)
            {
                // Any value other than exactly 1.0, including 0 or 2, leaves the curve marked
                // invalid.
                m_TuningCurveCoefficientsValid = (calValue == 1) ? true : false;
            }
            else if (tableIndex > EepromCalFileIndex.ValidCoeffsIndex)
            {
                // For example, a change to row 4 with value 0.5 stores 0.5 in slot 2. Rows above 6
                // index past slot 4, so the inherited array must be long enough for every row the
                // file holds.
                m_TuningCurveCoefficients[(tableIndex - EepromCalFileIndex.CoefficientAIndex)] = calValue;
            }
        }

        #region Public methods

        // RefDb+ Extends implementation by providing access to the correct cal file

        public override BasicCalFile TuningCurveEepromCalFile
        {
            // The as-cast returns null when the factory's entry is not a BasicCalFile.
            get { return m_AlignDataFactory.GetCalFile("RefPlusDbTuningCurveCoefficients") as BasicCalFile; }
        }

        public override bool TuningCurveCoefficientsValid
        {
            get { return m_TuningCurveCoefficientsValid; }
        }

        /// <summary>
        /// base.Bind runs first, so the inherited latches are bound before this class adds its own.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            REFDB_300MHzMultAlcLevelDac.Bind(hwMgr);
            REFDB_600MHzSawTuneDac.Bind(hwMgr);
            REFDB_7200MHzModTuneDac.Bind(hwMgr);
            RefDbTuningCurveEepromLatch.Bind(hwMgr);

            // Both connections are found by name. SelectRefFreqToLO and Init use them without a
            // null check, so these names must exist in the hardware manager.
            m_RefToLOAmpOn = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
            m_RefToLOSelect = hwMgr.GetHardware("Ref4800MHz7200MHzSwitch") as SignalConnection;
        }

        public override void Init()
        {
            // Getting the cal files loaded allows setting up of the system from the cal file, optimizing boot up time.
            base.Init();

            // Perform custom RefDB cal file override of RefDb settings
            Latch4800MHZDROALCEeprom = null;
            // These assignments run after base.Init has returned, so only code running later sees
            // these inherited references as null.
            Latch4800MHZREFALCEeprom = null;
            DROTuneSelectLatch = null;
            AuxOutAAmp = null;
            AuxOutASwitch = null;
            REFDB_300MNltlAlcLevelDac = null;
            REFDB_2400MNltlLevelDac1 = null;
            REFDB_2400MNltlLevelDac2 = null;

            // RefDB+
            Mult300MHzALCValue = ReadDigitalPotEEPROM(EepromCalDataEnum.MULT300MHzALCPotIndex);
            // ReadDigitalPotEEPROM returns a byte, never -1, so this always reaches the DAC and
            // sets m_SawAligned to true.
            Saw600MHzResValue = ReadDigitalPotEEPROM(EepromCalDataEnum.SAW600MHzResPotIndex);
            Mod7200MHzALCValue = ReadDigitalPotEEPROM(EepromCalDataEnum.MOD7200MHzALCPotIndex);

            // Turn on Ref 4.8 to LO amp
            m_RefToLOAmpOn.SignalOn = true;

            // The flag reflects only what the cal file listener has seen so far. Simulated
            // hardware skips the error so that a run without a valid EEPROM curve can still start.
            if (!TuningCurveCoefficientsValid && !SimulatedHardware)
            {
                insertError(ReportEnumType.SecondLOTuningCurveInvalid, "SecondLO Tuning curve coefficients invalid, " +
                    "run 'SecondLOTuningCurvePretest' alignment and SERV:CAL:STOR 627");
            }
        }

        // RefDbs calls AttachCallbacks from its overloaded Init method. However, it doesn't suppress 
        // refreshing of custom cal files like the ones it uses for Genova, so they are abandoned. 
        // We need to very specifically target which CalFile we wish to update, we can't refresh everything.
        protected override void AttachCalFileListeners()
        {
            // A direct cast, unlike the as-casts below, so a factory entry of another type throws
            // instead of being skipped; a null result just skips the subscription.
            BasicCalFile bcf = (BasicCalFile)m_AlignDataFactory.GetCalFile("RefPlusDbTuningCurveCoefficients");
            if (bcf != null)
            {
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefPlusDbTuningCurveRowChanged);
            }

            // Frontend-specific for RefDB+
            bcf = AlignDataFactory.Instance.GetCalFile("REFDBSecondLOPhaseDetSensitivity") as BasicCalFile;
            // Each lookup is null-checked, so a cal file that is absent leaves its handler
            // unsubscribed without failing.
            if (bcf != null)
            {
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPhaseDetSensitivityRowChanged);
            }

            bcf = AlignDataFactory.Instance.GetCalFile("RefDbPlusSecondLoPllGainRange") as BasicCalFile;
            if (bcf != null)
            {
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPllGainRangeRowChanged);
            }

            bcf = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
            if (bcf != null)
            {
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOLoopBandwidthRowChanged);
            }
        }

        /// <summary>
        /// Selects which reference (4800MHz or 7200MHz) is routed to the second LO by setting
        /// the reference switch.
        /// </summary>
        /// <param name="refFreqSelect">Switch position selecting the reference</param>
        public void SelectRefFreqToLO(Int32 refFreqSelect)
        {
            // Passes the value through unchanged to the switch on the connection that Bind
            // resolved from "Ref4800MHz7200MHzSwitch".
            m_RefToLOSelect.m_Switch1.Set(refFreqSelect);
        }

        // In Genova, PLL Gain switch moved from HI and LO states (PLLGainDriveLevel values 1 & 0) to 
        // Ratios ((SecondLO_PhaseDetSensitivity/PLLGain). Formula is provided below
        protected override void Calculate4800MHZPllGainSetting()
        {
            // The gain ratio is 150000 / (PhaseDetSensitivity * slope), then divided by this
            // constant and converted to dB. For example, when PhaseDetSensitivity * slope is
            // 150000, the ratio is 1, then about 0.1274, and 20 * log10 gives about -17.9 dB.
            const double fourGHzRangeMixerDrv = 7.852320000000001;
            // The slope comes from the cached tuning-curve coefficients, so this depends on the
            // listener having filled m_TuningCurveCoefficients.
            double ratio = 150000.0 / (PhaseDetSensitivity * DetermineSlopeAtTuneVoltage());

            //4GHz range
            ratio /= fourGHzRangeMixerDrv;
            double ratioDb = 20.0 * Math.Log10(ratio);

            // FindBestRatio maps the dB value to a RatioIndex, and only its Index is kept as the
            // drive level.
            RatioIndex pick = FindBestRatio(ratioDb);
            PLLGainDriveLevel = pick.Index;
        }

        /// <summary>
        /// Evaluates the slope (derivative) of the tuning curve polynomial at the DRO tune voltage,
        /// guarding against a zero result.
        /// </summary>
        /// <returns>The slope of the tuning curve, or 120k if the slope or the tune voltage is 0.</returns>
        private double DetermineSlopeAtTuneVoltage()
        {
            // Differentiates the polynomial sum of c[i] * V^i at the DRO tune voltage V. Slot 0 is
            // the constant term and drops out.
            double value = 0.0d;
            double tuneVoltage = DROTuneVoltage;

            int z = 1;
            // z always equals i here, so each pass adds c[i] * i * V^(i-1). For example, with c =
            // {5, 2, 3} and V = 2, the result is 2*1*1 + 3*2*2 = 14.
            for (int i = 1; i < m_TuningCurveCoefficients.Length; i++)
            {
                // Accumulate the derivative of the polynomial.
                value += m_TuningCurveCoefficients[i] * z * Math.Pow(tuneVoltage, (z - 1));

                // Keeps the power in step with the coefficient index for the next term.
                z++;
            }

            // If we don't find the value > 0 then we are in danger of using 0MHz as our estimated hi side LO
            // frequency, everything blows up in the first division. So if we get a 0, return 120k.
            if (value == 0 || tuneVoltage == 0)
            {
                // A tune voltage of 0 also takes this branch, even when c[1] alone would give a
                // nonzero slope.
                return 120000.0;
            }

            return value;
        }

        private int ReadDigitalPotEEPROM(EepromCalDataEnum digPotSelection)
        {
            // The buffer starts at zero, so a selection that matches no case returns 0.
            byte[] buffer = new byte[1];

            // Each case reads a single byte at that pot's offset in the pots EEPROM image, the
            // same offsets PotsData uses.
            switch (digPotSelection)
            {
                case EepromCalDataEnum.MULT300MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, buffer, MULT300MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.REF2400MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, buffer, REF2400MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.SAW600MHzResPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, buffer, SAW600MHZRESINDEX);
                        break;
                    }
                case EepromCalDataEnum.MOD7200MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, buffer, MOD7200MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.LO4800MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, buffer, LO4800MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.LO2400MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, buffer, LO2400MHZALCINDEX);
                        break;
                    }
            }

            // The byte widens to an int from 0 to 255, so callers never see a negative value.
            return buffer[0];
        }

        /// <summary>
        /// The file number picks the EEPROM writer. 614 reuses the inherited fault-detective writer
        /// with REFDB_FaultDetLatch.
        /// </summary>
        public override void WriteCalFile(Int32 fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case 622:
                    {
                        WritePotsAdjust(file);
                        break;
                    }
                case 614:
                    {
                        WriteFaultDetectiveData(file, REFDB_FaultDetLatch);
                        break;
                    }
                case 615:
                    {
                        WriteLoPhaseDetSenseAdjust(file);
                        break;
                    }
                case 627:
                    {
                        WriteTuningCurveEeprom(file);
                        break;
                    }
                // An unknown file number is only traced at Information level; nothing is written
                // and no exception is thrown.
                default:
                    {
                        PhysicsTrace.Trace(TraceEventType.Information,
                            String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported",
                            fileN));
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors WriteCalFile, sending each file number to the reader for the same EEPROM region.
        /// </summary>
        public override void ReadCalFile(Int32 fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case 622:
                    {
                        ReadPotsAdjust(file);
                        break;
                    }
                case 614:
                    {
                        ReadFaultDetectiveData(file, REFDB_FaultDetLatch);
                        break;
                    }
                case 615:
                    {
                        ReadLoPhaseDetSenseAdjust(file);
                        break;
                    }
                case 627:
                    {
                        ReadTuningCurveEeprom(file);
                        break;
                    }
                // As in WriteCalFile, an unknown number is traced, not thrown, and the file is
                // left unchanged.
                default:
                    {
                        PhysicsTrace.Trace(TraceEventType.Information,
                            String.Format("SecondLoPlus.ReadCalFile: File number {0} not supported",
                            fileN));
                        break;
                    }
            }
        }

        // Modified to match Enums defined in Second LO Plus RefDB+, slightly diverges from reference files as it has
        // several more pots stored in the eeprom.
        private void WritePotsAdjust(BasicCalFile file)
        {
            // Exactly seven rows are required, matching the date plus the six pots. Together with
            // the throwing default case, this means the rows must be indices 0 through 6.
            if (((file.Indices == null) || (file.Indices.Count != 7)))
            {
                string textError = String.Format("SecondLoPlus.WritePotsAdjust: {0}; DataTable count error",
                    file.FileName);
                throw new Exception(textError);
            }

            // A new image starts from the buffer's initial contents. Every field is then set from
            // the file, and the loop does not read the EEPROM first.
            PotsData data = new PotsData(REFDB_PotsAdjustLatch);

            foreach (int tableIndex in file.Indices)
            {
                // The (byte) casts below truncate the fraction, so 127.9 becomes 127; only values
                // from 0 to 255 fit in a pot byte.
                double calValue = file[tableIndex];
                switch (tableIndex)
                {
                    case EepromCalFileIndex.DateTimeIndex:
                        {
                            data.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    case (int)EepromCalDataEnum.MULT300MHzALCPotIndex:
                        {
                            data.Mult300MHzAlcPot = (byte)calValue;
                            break;
                        }
                    case (int)EepromCalDataEnum.REF2400MHzALCPotIndex:
                        {
                            data.Ref2400MHzAlcPot = (byte)calValue;
                            break;
                        }
                    case (int)EepromCalDataEnum.SAW600MHzResPotIndex:
                        {
                            data.Saw600MHzResPot = (byte)calValue;
                            break;
                        }
                    case (int)EepromCalDataEnum.MOD7200MHzALCPotIndex:
                        {
                            data.Mod7200MHzAlcPot = (byte)calValue;
                            break;
                        }
                    case (int)EepromCalDataEnum.LO4800MHzALCPotIndex:
                        {
                            data.Lo4800MHzAlcPot = (byte)calValue;
                            break;
                        }
                    case (int)EepromCalDataEnum.LO2400MHzALCPotIndex:
                        {
                            data.Lo2400MHzAlcPot = (byte)calValue;
                            break;
                        }
                    // Any index outside 0 to 6 aborts the whole write before data.Write, so the
                    // EEPROM keeps its earlier contents.
                    default:
                        {
                            string textError = String.Format("SecondLoPlus.WritePotsAdjust: {0}; DataTable overflow",
                                file.FileName);
                            throw new Exception(textError);
                        }
                }
            }

            // Calculate check sum and update data
            data.CheckSum = System.Net.IPAddress.HostToNetworkOrder(data.ComputeCheckSum());

            // Write runs only after every field and the checksum are set, so a throw in the loop
            // never leaves a partial image on the device.
            data.Write();
        }

        /// <summary>
        /// Validates the file shape first, so a badly shaped file fails before any EEPROM access.
        /// </summary>
        private void ReadPotsAdjust(BasicCalFile file)
        {
            if (((file.Indices == null) || (file.Indices.Count != 7)))
            {
                string textError = String.Format("SecondLoPlus.ReadPotsAdjust: {0}; DataTable count error",
                    file.FileName);
                throw new Exception(textError);
            }

            PotsData data = new PotsData(REFDB_PotsAdjustLatch);
            // Read fills the image from the latch, and the checksum test below runs before any
            // file row changes.
            data.Read();

            // The stored checksum is swapped back from network byte order before it is compared,
            // which mirrors HostToNetworkOrder on the write side.
            if (System.Net.IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
            {
                string textError = String.Format("SecondLoPlus.ReadPotsAdjust: {0} Checksum failure",
                    REFDB_PotsAdjustLatch.Name);
                throw new Exception(textError);
            }

            // Each row is overwritten from the EEPROM fields; the date goes through
            // EepromConverter and the pots go in as plain numbers from 0 to 255.
            foreach (int tableIndex in file.Indices)
            {
                switch (tableIndex)
                {
                    case EepromCalFileIndex.DateTimeIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
                            break;
                        }
                    case (int)EepromCalDataEnum.MULT300MHzALCPotIndex:
                        {
                            file[tableIndex] = data.Mult300MHzAlcPot;
                            break;
                        }
                    case (int)EepromCalDataEnum.REF2400MHzALCPotIndex:
                        {
                            file[tableIndex] = data.Ref2400MHzAlcPot;
                            break;
                        }
                    case (int)EepromCalDataEnum.SAW600MHzResPotIndex:
                        {
                            file[tableIndex] = data.Saw600MHzResPot;
                            break;
                        }
                    case (int)EepromCalDataEnum.MOD7200MHzALCPotIndex:
                        {
                            file[tableIndex] = data.Mod7200MHzAlcPot;
                            break;
                        }
                    case (int)EepromCalDataEnum.LO4800MHzALCPotIndex:
                        {
                            file[tableIndex] = data.Lo4800MHzAlcPot;
                            break;
                        }
                    case (int)EepromCalDataEnum.LO2400MHzALCPotIndex:
                        {
                            file[tableIndex] = data.Lo2400MHzAlcPot;
                            break;
                        }
                    default:
                        {
                            string textError = String.Format("SecondLoPlus.ReadPotsAdjust: {0}; DataTable overflow",
                                file.FileName);
                            throw new Exception(textError);
                        }
                }
            }
        }

        /// <summary>
        /// Reverse of WriteTuningCurveEeprom: reads and verifies the latch image, then fills rows 0
        /// to 6 of the file. RefPlusDbTuningCurveRowChanged refreshes the cache only when that file
        /// raises ItemChanged.
        /// </summary>
        protected void ReadTuningCurveEeprom(BasicCalFile file)
        {
            if (((file.Indices == null) || (file.Indices.Count != 7)))
            {
                string textError = String.Format("SecondLoPlus.Read10MHzFreqDACAdjust: {0}; DataTable count error",
                    file.FileName);
                throw new Exception(textError);
            }

            // Uses RefDbTuningCurveEepromLatch, so the 51-byte layout applies, not the pots
            // layout.
            TuningCurveData data = new TuningCurveData(RefDbTuningCurveEepromLatch);
            data.Read();

            // A mismatch throws before any row is touched, so the file keeps its previous
            // coefficients.
            if (System.Net.IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
            {
                string textError = String.Format("SecondLoPlus.ReadTuningCurveEeprom: {0} Checksum failure - 627",
                    RefDbTuningCurveEepromLatch.Name);
                throw new Exception(textError);
            }

            // The row order is set by EepromCalFileIndex. Coefficients pass back through
            // EepromConverter, the inverse of the write-side conversion.
            foreach (int tableIndex in file.Indices)
            {
                switch (tableIndex)
                {
                    case EepromCalFileIndex.DateTimeIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
                            break;
                        }
                    case EepromCalFileIndex.ValidCoeffsIndex:
                        {
                            // The raw flag byte goes into the file unchanged, and the listener
                            // accepts only 1 as valid.
                            file[tableIndex] = data.ValidCoefficients;
                            break;
                        }
                    case EepromCalFileIndex.CoefficientAIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.CoefficientA);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientBIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.CoefficientB);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientCIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.CoefficientC);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientDIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.CoefficientD);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientEIndex:
                        {
                            file[tableIndex] = EepromConverter.ConvertEepromDataToCalData(data.CoefficientE);
                            break;
                        }
                    default:
                        {
                            string textError = String.Format("SecondLoPlus.TuningCurveCoefficients: {0}; DataTable overflow",
                                file.FileName);
                            throw new Exception(textError);
                        }
                }
            }
        }

        /// <summary>
        /// Builds the 51-byte tuning-curve image from exactly seven cal file rows, adds the
        /// checksum and writes it to RefDbTuningCurveEepromLatch.
        /// </summary>
        protected void WriteTuningCurveEeprom(BasicCalFile file)
        {
            if (((file.Indices == null) || (file.Indices.Count != 7)))
            {
                string textError = String.Format("SecondLoPlus.WriteTuningCurveEeprom: {0}; DataTable count error",
                    file.FileName);
                throw new Exception(textError);
            }

            // The EEPROM is not read first; every field comes from the file.
            TuningCurveData data = new TuningCurveData(RefDbTuningCurveEepromLatch);

            foreach (int tableIndex in file.Indices)
            {
                // Reads through GetValue rather than the indexer that WritePotsAdjust uses; each
                // row is converted by the case that matches its index.
                double calValue = file.GetValue(tableIndex);
                switch (tableIndex)
                {
                    case EepromCalFileIndex.DateTimeIndex:
                        {
                            data.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    case EepromCalFileIndex.ValidCoeffsIndex:
                        {
                            // Truncates the fraction, so a stored 1.0 stays 1. A value such as 0.9
                            // becomes 0 and would make the listener treat the curve as invalid
                            // after a later read.
                            data.ValidCoefficients = (byte)calValue;
                            break;
                        }
                    case EepromCalFileIndex.CoefficientAIndex:
                        {
                            // Each coefficient goes through EepromConverter as UInt64 so that it
                            // fits its 8-byte slot in the image.
                            data.CoefficientA = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientBIndex:
                        {
                            data.CoefficientB = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientCIndex:
                        {
                            data.CoefficientC = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientDIndex:
                        {
                            data.CoefficientD = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    case EepromCalFileIndex.CoefficientEIndex:
                        {
                            data.CoefficientE = (ulong)EepromConverter.ConvertCalDataToEepromData(
                                calValue, EepromConverter.EepromDataType.UInt64);
                            break;
                        }
                    default:
                        {
                            string textError = String.Format("SecondLoPlus.WriteTuningCurveEeprom: {0}; DataTable overflow",
                                file.FileName);
                            throw new Exception(textError);
                        }
                }
            }

            // Calculate check sum and update data
            data.CheckSum = System.Net.IPAddress.HostToNetworkOrder(data.ComputeCheckSum());

            // Write runs only after all seven rows are converted and the checksum is set, so a bad
            // row never reaches the device.
            data.Write();
        }

        #endregion Public methods
    }
}
