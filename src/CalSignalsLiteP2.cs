/*
 * Extends the base calibrator control for hardware where the 50 MHz drive level may come from a
 * CALSource. The comb signal is switched through a front-end object and the comb drive level goes
 * through a diagnostics object, all looked up by name in Bind. Bind chooses which 50 MHz cal file
 * to follow by whether a CALSource was found, and both choices feed one row handler. The class
 * also keeps the 50 MHz reference calibration in a 16-byte EEPROM record. WriteCalFile and
 * ReadCalFile accept only file 601 and convert four cal-file rows to and from network-order
 * fixed-point fields checked by a checksum.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class CalSignalsLiteP2 : CalSignalsLite
    {
        #region Private Enums
        /// <summary>
        /// EEPROM image of the 50 MHz reference record. Synchronize copies between the byte array
        /// and the fields: DateTime takes 8 bytes at offset 2, and FreqDac, Amplitude and
        /// Temperature take 2 bytes each at 10, 12 and 14. That fills offsets 2 to 15 and leaves 0
        /// and 1 alone. Callers put field values into network order, and BitConverter copies them
        /// as they stand.
        /// </summary>
        private class Cal50MHzData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt16 FreqDac;
            public Int16 Amplitude;
            public Int16 Temperature;

            public Cal50MHzData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, CAL50MHzBYTELEN) { }

            public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalData.EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    FreqDac = BitConverter.ToUInt16(m_EepromData, FREQDACINDEX);
                    Amplitude = BitConverter.ToInt16(m_EepromData, AMPLITUDEINDEX);
                    Temperature = BitConverter.ToInt16(m_EepromData, TEMPRETUREINDEX);
                }
                else
                {
                    /* 
                     * CheckSum is not set - it is computed by ComputeCheckSum
                     */
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(FreqDac), 0, m_EepromData, FREQDACINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(Amplitude), 0, m_EepromData, AMPLITUDEINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(Temperature), 0, m_EepromData, TEMPRETUREINDEX, 2);
                }
            }
        }

        /// <summary>
        /// Values 1 to 3 are cal-file row indices, while 601 is the cal file number that
        /// WriteCalFile and ReadCalFile accept; row 0, the date, is matched as a literal 0.
        /// </summary>
        private enum EepromCalDataEnum
        {
            FreqDACIndex = 1,
            AmpLevelIndex = 2,
            TempretureAtTimeOfCalIndex = 3,
            Ref50MHzFreqFileNum = 601,
        }

        /// <summary>
        /// Offsets must match Synchronize and stay within CAL50MHzBYTELEN: the last 2-byte field
        /// starts at 14 and ends at 15.
        /// </summary>
        private const int CAL50MHzBYTELEN = 16; // All of the freqRef cal data has to fit into 16 bytes
        private const int FREQDACINDEX = 10;
        private const int AMPLITUDEINDEX = 12;
        private const int TEMPRETUREINDEX = 14;
        #endregion

        #region Private Variables
        /// <summary>
        /// Separate from the base class's private field of the same name; the overridden
        /// Cal50ALCDriveLevelTarget returns this one, so Init and cal50MHzControl use the value
        /// that CalibratorLevelRowChange stores.
        /// </summary>
        private int m_Cal50ALCDriveLevelTarget;
        /// <summary>
        /// Set by Bind; when non-null it takes over the 50 MHz drive level from
        /// Cal50ALCDriveLevelLatch and selects which cal file Bind follows.
        /// </summary>
        public CALSourceRev1 m_CALSource = null;
        /// <summary>
        /// Passed to each Cal50MHzData record; its Name appears in the checksum error.
        /// </summary>
        public ManagedEepromLatch Ref50MHzFreqDACAdjustLatch;
        //amptd dcdrift
        private EconomyRFPreampGainRev1 m_RFPreampGain1= null;

        //cal 322 comb for align
        private EconomyUWaveSAFrontEndRev3 m_UWFrontEnd3 = null;
        // diag mux
        private SAFecDiagnosticsEconUWRev1 m_SAFecDiagnosticsEconUWRev1 = null;
        //22.5MHZ Reading
        private SAFec22Pt5MHZReading m_SAFec22Pt5MHZReading = null;
        #endregion

        #region Public Properties
        public override int Cal50ALCDriveLevelTarget
        {
            get { return m_Cal50ALCDriveLevelTarget; }
        }

        /// <summary>
        /// Uses the CALSource DAC when one was bound and falls back to the latch; with neither, the
        /// getter returns 0 and the setter does nothing.
        /// </summary>
        public override int Cal50ALCDriveLevel
        {
            get
            {
                int b = 0;
                if (m_CALSource != null)
                {
                    b = m_CALSource.DACValue;
                }

                else if ((Cal50ALCDriveLevelLatch != null) && (Cal50ALCDriveLevelLatch.Bound))
                {
                    Cal50ALCDriveLevelLatch.Get(ref b);
                }
                return b;
            }
            set 
            {
                if (m_CALSource != null)
                {
                    m_CALSource.DACValue = value;
                }
                else if ((Cal50ALCDriveLevelLatch != null) && (Cal50ALCDriveLevelLatch.Bound))
                {
                    Cal50ALCDriveLevelLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// Goes to PSControl without a null check, so Bind must have found a SAFecDiagnostics of
        /// this type before use. The setter casts to short, keeping the low 16 bits: 150 stays 150,
        /// but 70000 becomes 4464.
        /// </summary>
        public override int Cal22pt5CombDriveLevel
        {
            get
            {
                return m_SAFecDiagnosticsEconUWRev1.PSControl;
            }
            set
            {
                m_SAFecDiagnosticsEconUWRev1.PSControl = (short)value;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Replaces the base Bind rather than calling it, binding its own set of latches and
        /// finding hardware by name; an entry of another type yields null through the as cast. The
        /// 22.5 MHz handler is always subscribed, while for 50 MHz just one of two files is
        /// followed, chosen by whether a CALSource was found.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            Cal50OutputLatch.Bind(hwMgr);
            DiagADCChan0Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
            Cal50ALCDriveLevelLatch.Bind(hwMgr);
            Ref50MHzFreqDACAdjustLatch.Bind(hwMgr);
            m_CALSource = hwMgr.GetHardware("CALSource") as CALSourceRev1;
            m_UWFrontEnd3 = hwMgr.GetHardware("FrontEnd") as EconomyUWaveSAFrontEndRev3;
            m_RFPreampGain1 =  hwMgr.GetHardware("RFPreampGain") as EconomyRFPreampGainRev1;
            m_SAFecDiagnosticsEconUWRev1 =hwMgr.GetHardware("SAFecDiagnostics") as SAFecDiagnosticsEconUWRev1;
            m_alignmentSequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_SAFec22Pt5MHZReading = hwMgr.GetHardware("SAFec22Pt5MHZReading") as SAFec22Pt5MHZReading;
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("CalibratorLevel22Pt5MHz") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += this.CalibratorLevel22Pt5MHzRowChanged;
            }

            if (m_CALSource == null)
            {
                calFile = AlignDataFactory.Instance.GetCalFile("CalibratorLevel50MHz") as BasicCalFile;
                if (calFile != null)
                {
                    calFile.ItemChanged += this.CalibratorLevel50MHzRowChanged;
                }
            }
            else
            {
                calFile = AlignDataFactory.Instance.GetCalFile("CALSourceCalibratorLevel50MHz") as BasicCalFile;
                if (calFile != null)
                {
                    calFile.ItemChanged += this.CALSourceCalibratorLevel50MHzRowChanged;
                }
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// With a CALSource, enabling saves its state, then loads the drive target, sets 50 MHz and
        /// turns RF on, all before the output latch is set; disabling restores the saved state.
        /// Unlike the base version, it leaves Cal50or22pt5SwitchLatch and the settling time alone,
        /// so the CalSignalState setter queues whatever time was set last.
        /// </summary>
        protected override
            void cal50MHzControl(bool state)
        {
            if (state == true)
            {
                if (m_CALSource != null)
                {
                    m_CALSource.SaveCurrentState();
                    m_CALSource.DACValue = Cal50ALCDriveLevelTarget;
                    m_CALSource.OutputFrequency = 50E6;
                    m_CALSource.CALSourceRFOn = true;
                }
                Cal50OutputLatch.Set(0x01);
            }
            else
            {
                if (m_CALSource != null)
                {
                    m_CALSource.RecallCurrentState();
                }
                Cal50OutputLatch.Set(0x00);
            }


        }
        /// <summary>
        /// Switches the comb through the front end instead of Cal50or22pt5SwitchLatch.
        /// m_UWFrontEnd3 is not null-checked, so Bind must have found a FrontEnd of this type.
        /// Enabling keeps the generator's current sequence.
        /// </summary>
        protected override 
            void cal22pt5MHzCombForAlignControl(bool state)
        {
            if (state == true)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                m_UWFrontEnd3.EnableCalibratorForAifFlatnessPhase();
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                m_UWFrontEnd3.DisableCalibratorForAifFlatnessPhase();
            }
            Cal50OutputLatch.Set(0x00);
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Same as the for-align path, except that enabling first selects the default alignment
        /// sequence.
        /// </summary>
        protected override 
            void cal22pt5MHzCombControl(bool state)
        {
            if (state == true)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                m_UWFrontEnd3.EnableCalibratorForAifFlatnessPhase();
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                m_UWFrontEnd3.DisableCalibratorForAifFlatnessPhase();
            }

            Cal50OutputLatch.Set(0x00);
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Ignores diagMuxSelection and reads channel 3 directly, so Cal50ALCDriveVoltage and
        /// Cal50DetVoltage both return this channel's count times their scale here.
        /// </summary>
        protected override
            double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            double volts = 0.0f;
            UInt32 reading = 0;

            DiagADCChan3Latch.Get(ref reading);
            volts = reading * scalingValue;
            return volts;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Row 1 is applied from the file only when the reading hardware is of type
        /// SAFec22Pt5MHZReading1; otherwise a fixed 150 is written whatever the row holds. Row 2
        /// sets the amplitude target, and other rows are ignored.
        /// </summary>
        void CalibratorLevel22Pt5MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            int value = (int)e.Value;

            switch (idx)
            {
                case 1: // drive level
                    if (m_SAFec22Pt5MHZReading is SAFec22Pt5MHZReading1)
                    {
                        Cal22pt5CombDriveLevel = value;
                    }

                    //default, since SAFec22Pt5MHz doesn't exist for economy:
                    else
                    {
                        Cal22pt5CombDriveLevel = 150;
                    }
                    break;
                case 2: // amplitude level target
                    Cal22Pt5MHzAmplitudeTarget = e.Value;
                    break;
            }
        }

        /// <summary>
        /// Both 50 MHz handlers share one body, so rows mean the same whichever file Bind
        /// subscribed to.
        /// </summary>
        void CalibratorLevel50MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            CalibratorLevelRowChange(sender, e);
        }

        void CALSourceCalibratorLevel50MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            CalibratorLevelRowChange(sender, e);
        }
        /// <summary>
        /// Row 1 is truncated to int and stored as this class's drive target, then applied through
        /// Cal50ALCDriveLevel, which goes to the CALSource when present; row 2 sets the amplitude
        /// target.
        /// </summary>
        private void CalibratorLevelRowChange(object sender, CalFileChangedEventArgs e)
        {
            int idx = e.Index;
            double value = e.Value;

            switch (idx)
            {
                case 1:
                    m_Cal50ALCDriveLevelTarget = (int)value;
                    Cal50ALCDriveLevel = m_Cal50ALCDriveLevelTarget;
                    break;
                case 2:
                    Cal50MHzAmplitudeTarget = value;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Only file 601 is written; any other number is traced at Information level and ignored
        /// without an exception.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            switch ((EepromCalDataEnum)fileN)
            {
                 case EepromCalDataEnum.Ref50MHzFreqFileNum:  // 601
                    WriteRef50MHzFreqDACAdjust(file);
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Loads file 601 from EEPROM into the cal file; other numbers are traced and skipped as in
        /// WriteCalFile.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch ((EepromCalDataEnum)fileN)
            {
                case EepromCalDataEnum.Ref50MHzFreqFileNum:  // 601
                    ReadRef50MHzFreqDACAdjust(file);
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Requires exactly four rows, else throws. Each row becomes a fixed-point field in network
        /// order: temperature is multiplied by 100 with 0.5 added before truncation (25.25 gives
        /// 2525), and amplitude by 1000 with 0.5 taken off (1.25 gives 1249). A row index outside 0
        /// to 3 throws, and a repeated index leaves the missing field at 0. The checksum is
        /// computed only after every field is set.
        /// </summary>
        protected virtual
            void WriteRef50MHzFreqDACAdjust(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != 4)
            {
                string errage = String.Format("GenovaFrequencyReference::WriteRefl50MHzFreqDACAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(errage);
            }

            Cal50MHzData ref50MHzCalData = new Cal50MHzData(this.Ref50MHzFreqDACAdjustLatch);

            double calData;
            foreach (int i in file.Indices)
            {
                calData = file.GetValue(i);
                switch (i)
                {
                    case 0:
                        ref50MHzCalData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt64);
                        break;

                    case (int)EepromCalDataEnum.TempretureAtTimeOfCalIndex:
                        ref50MHzCalData.Temperature = (Int16)IPAddress.HostToNetworkOrder((Int16)(calData * 100.0 + 0.5));
                        break;

                    case (int)EepromCalDataEnum.FreqDACIndex:
                        // Truncated to UInt16 (300.7 gives 300) and reinterpreted as Int16 so the
                        // Int16 HostToNetworkOrder overload can reorder its bytes.
                        ref50MHzCalData.FreqDac = (UInt16)IPAddress.HostToNetworkOrder((Int16)(UInt16)calData);
                        break;

                    case (int)EepromCalDataEnum.AmpLevelIndex:
                        ref50MHzCalData.Amplitude = (Int16)IPAddress.HostToNetworkOrder((Int16)(calData * 1000.0 - 0.5));
                        break;

                    default:
                        string errage = String.Format("GenovaFrequencyReference::WriteRefl50MHzFreqDACAdjust: {0}; DataTable overflow", file.FileName);
                        throw new Exception(errage);
                }
            }

            ref50MHzCalData.CheckSum = IPAddress.HostToNetworkOrder(ref50MHzCalData.ComputeCheckSum());
            ref50MHzCalData.Write();
        }

        /// <summary>
        /// Throws on a row count other than four, then reads the record and throws on a checksum
        /// mismatch before any row is assigned, so a bad record leaves the cal file unchanged. Each
        /// field is put back in host order and unscaled: a stored 2525 gives a temperature of
        /// 25.25, and -1500 gives an amplitude of -1.5.
        /// </summary>
        protected virtual
            void ReadRef50MHzFreqDACAdjust(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != 4)
            {
                string errage = String.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(errage);
            }

            Cal50MHzData ref50MHzCalData = new Cal50MHzData(this.Ref50MHzFreqDACAdjustLatch);
            
            ref50MHzCalData.Read();
            if (IPAddress.NetworkToHostOrder(ref50MHzCalData.CheckSum) != ref50MHzCalData.ComputeCheckSum())
            {
                string errage = String.Format("GenovaFrequencyReference::ReadRef50MHzFreqDACAdjust: {0} Checksum failure", Ref50MHzFreqDACAdjustLatch.Name);

                throw new Exception(errage);
            }

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(ref50MHzCalData.DateTime);
                        break;

                    case (int)EepromCalDataEnum.TempretureAtTimeOfCalIndex:
                        file[i] = (double)IPAddress.NetworkToHostOrder(ref50MHzCalData.Temperature) / 100.0;
                        break;

                    case (int)EepromCalDataEnum.FreqDACIndex:
                        // The stored UInt16 goes into the helper, and its byte order is reversed
                        // through Int16Field to match the Int16 overload used when writing, so the
                        // row gets the unsigned value back.
                        LogicalMeasHW.Int16ToUInt16 freqDACInt16ToUInt16 = new LogicalMeasHW.Int16ToUInt16();
                        freqDACInt16ToUInt16.UInt16Field = ref50MHzCalData.FreqDac;
                        freqDACInt16ToUInt16.Int16Field = IPAddress.NetworkToHostOrder(freqDACInt16ToUInt16.Int16Field);
                        file[i] = (double)freqDACInt16ToUInt16.UInt16Field;
                        break;

                    case (int)EepromCalDataEnum.AmpLevelIndex:
                        file[i] = (double)IPAddress.NetworkToHostOrder(ref50MHzCalData.Amplitude) / 1000.0;
                        break;

                    default:
                        string errage = String.Format("GenovaFrequencyReference::Read50MHzFreqDACAdjust: {0}; DataTable overflow", file.FileName);
                        throw new Exception(errage);
                }
            }
        }
    }
}
