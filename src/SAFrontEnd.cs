/*
 * Serves as the common base for front-end hardware classes: it looks up named DACs, gain blocks
 * and latches, turns calibration-table edits into DAC writes and path-delay values, and moves
 * calibration tables between BasicCalFile rows and checksummed EEPROM latch images. Bind must run
 * first, because it subscribes the row-change handlers, binds every latch field and resolves the
 * hardware objects that Init, SetFEControlLatches and SetLOPowerAndMixerBias then null-check and
 * drive. The row-change handlers fill m_lo2PowerDac and the five path-delay fields, which
 * GetSystemDelay and SetLOPowerAndMixerBias later read. ReadCalFile and WriteCalFile pick a
 * handler by file number; each handler pairs a nested EepromCalData subclass, whose Synchronize
 * fixes the byte layout, with row-range checks, scaling and big-endian conversion. Derived classes
 * supply the route word, IsElecAttenRoute and the route properties, which throw here.
 */
using System;
using System.Net;
using System.Linq;
using System.Text;
using Agilent.Physics.Logging;
using Agilent.PhysicsFramework;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Derived classes must implement the no-argument GetFERouteLatchSetting and override
    /// IsElecAttenRoute and the three route properties that throw here. The public latch fields are
    /// never assigned in this class, so whoever builds the object must set all eleven before Bind,
    /// which dereferences each one without a null check.
    /// </summary>
    public abstract class SAFrontEnd : FrontEnd
    {
        /// <summary>
        /// Inclusive row range accepted by RFPathDelaysRowChanged; rows 1 through 5 map one-to-one
        /// onto the five m_RfPathDelay fields, and any other row is ignored.
        /// </summary>
        private const int sm_startRFPathDelayIndex = 1;
        private const int sm_stopRFPathDelayIndex = 5;

        /// <summary>
        /// Mixer bias image: 10 bytes in all, with the 7 DAC bytes copied from offset 2, so they
        /// occupy bytes 2 through 8. Synchronize never touches bytes 0, 1 or 9.
        /// </summary>
        private const int MIXERBIASBYTELEN = 10;
        private const int MIXERBIASINDEX = 2;
        private const int MBDACLEN = 7;

        /// <summary>
        /// IF amp bias image is 4 bytes, with the current DAC value in byte 2 and the voltage DAC
        /// value in byte 3; each value is a single byte.
        /// </summary>
        private const int IFAMPBIASBYTELEN = 4;
        private const int IFAMPBIASCURRENTINDEX = 2;
        private const int IFAMPBIASVOLTAGEINDEX = 3;

        /// <summary>
        /// Detector offset image: 8 bytes, with 5 one-byte offsets from offset 2, so bytes 2
        /// through 6. Byte 7 is not written by Synchronize.
        /// </summary>
        private const int DETOFFSETBYTELEN = 8;
        private const int DETOFFSETINDEX = 2;
        private const int DOFSTLEN = 5;

        /// <summary>
        /// Internal LO power image: 18 bytes, which is offset 2 plus 8 shorts of 2 bytes each, so
        /// the powers fill bytes 2 through 17 exactly.
        /// </summary>
        private const int INTLOPWRBYTELEN = 18;
        private const int INTLOPWRINDEX = 2;
        private const int INTLOPWRLEN = 8;

        /// <summary>
        /// Pretest image: 42 bytes. Temperature is a short in bytes 2-3, seven ints fill bytes 4
        /// through 31 (7 × 4 = 28), and five shorts fill bytes 32 through 41 (5 × 2 = 10), ending
        /// at the last byte.
        /// </summary>
        private const int PRETESTBYTELEN = 42;
        private const int PRETESTTEMPINDEX = 2;
        private const int PRETESTCURRENTINDEX = 4;
        private const int PRETESTCURRENTLEN = 7;
        private const int PRETESTVOLTAGEINDEX = 32;
        private const int PRETESTVOLTAGELEN = 5;

        /// <summary>
        /// LO frequency defaults image: 18 bytes, made of offset 2 plus 8 shorts, the same layout
        /// as the internal LO power table.
        /// </summary>
        private const int LOFREQBYTELEN = 18;
        private const int LOFREQINDEX = 2;
        private const int LOFREQLEN = 8;

        /// <summary>
        /// LO voltage defaults image: 18 bytes, made of offset 2 plus 8 shorts.
        /// </summary>
        private const int LOVOLTBYTELEN = 18;
        private const int LOVOLTINDEX = 2;
        private const int LOVOLTLEN = 8;

        /// <summary>
        /// LO power defaults image: 20 bytes. A short temperature interval sits in bytes 2-3, then
        /// 8 shorts fill bytes 4 through 19.
        /// </summary>
        private const int LOPWRBYTELEN = 20;
        private const int LOPWRTEMPINDEX = 2;
        private const int LOPWRINDEX = 4;
        private const int LOPWRLEN = 8;

        /// <summary>
        /// Generic data image: 482 bytes, which is offset 2 plus 120 UInt32 values of 4 bytes each
        /// (480 bytes), ending at byte 481.
        /// </summary>
        private const int GENERICBYTELEN = 482;
        private const int GENERICINDEX = 2;
        private const int GENERICLEN = 120;

        /// <summary>
        /// Receives the combined route and attenuator word in SetFEControlLatches. That method
        /// checks it for null and Bound before use, but SABaseBind calls Bind on it
        /// unconditionally.
        /// </summary>
        public ManagedLatch SwitchControlAllLatch;
        /// <summary>
        /// Each EEPROM latch below backs one calibration table; the Read/Write helpers pass it with
        /// the matching byte-length constant to the nested data class for that table.
        /// </summary>
        public ManagedEepromLatch SafeFaultDetLatch;
        public ManagedEepromLatch SafeMixerBiasAdjustLatch;
        public ManagedEepromLatch SafeFirstIFAmpBiasAdjustLatch;
        public ManagedEepromLatch SafeDetectorOffsetAdjustLatch;
        public ManagedEepromLatch SafeInternalLOPwrAdjustLatch;
        public ManagedEepromLatch SafePretestDataLatch;
        public ManagedEepromLatch SafeLOAlignFreqDefaultLatch;
        public ManagedEepromLatch SafeLOAlignVoltDefaultLatch;
        public ManagedEepromLatch SafeLOAlignPwrDefaultLatch;
        public ManagedEepromLatch SafeGenericDataLatch;

        /// <summary>
        /// Last route word written to SwitchControlAllLatch. SetFEControlLatches compares against
        /// it so an unchanged route is not rewritten. It starts at 0, so a first computed route of
        /// 0 counts as unchanged.
        /// </summary>
        protected uint               m_feRoute;
        /// <summary>
        /// Multiplied by 1000 and truncated to whole microseconds in SetFEControlLatches. A value
        /// of 0 or below queues no settling time at all.
        /// </summary>
        protected double             m_settlingTimeInMilliSecs = 4.0; // 4mSec compatible with X-Series nominal value

        // Electric attenuator
        protected Gain m_ElecAtten = null;
        /// <summary>
        /// Multiplier applied to the attenuator's latch mapping before it is ORed into the route
        /// word. With 4, a mapping of 5 becomes 20, which is the mapping moved up two bit
        /// positions.
        /// </summary>
        protected uint m_attShift = 4;              // for increment 0.5 dB
        protected uint m_clearAttenBits = 16131;    // for increment 0.5 dB

        // Mixer Bias DAC
        protected Dac8Bit m_MixerBiasDac = null;
        /// <summary>
        /// Per-band mixer bias DAC values, indexed by the band enum cast to int and sized in the
        /// constructor. SetLOPowerAndMixerBias reads from this array.
        /// </summary>
        protected int[] m_mixerBiasDac;

        // LO2 Power DAC
        protected int[] m_lo2PowerDac;

        /// <summary>
        /// Resolved by name with an "as" cast in SABaseBind, so each stays null when the hardware
        /// manager has no such entry or it has another type. Every user checks for null first.
        /// </summary>
        private Dac8Bit m_LO1PowerControlDac;
        private Dac8Bit m_IFAmpBiasCurrentDac;
        private Dac8Bit m_IFAmpBiasVoltageDac;
        private Dac12Bit m_LO2SweptPowerControlDac;
        private Gain m_RFPreampGain;
        private Gain m_UWPreampGain;

        /// <summary>
        /// Path-delay terms filled from RFPathDelays rows 1-5 by RFPathDelaysRowChanged and summed
        /// by GetSystemDelay. They remain 0 until the matching rows change.
        /// </summary>
        private double m_RfPathDelayLowPathNormal;
        private double m_RfPathDelayLowPathEAtten;
        private double m_RfPathDelayLowPathPreamp;
        private double m_RfPathDelayHighPathNormal;
        private double m_RfPathDelayHighPathPreamp;

        // Alignment data supporting variables
        protected enum EepromCalDataEnum {
            /// <summary>
            /// Holds two kinds of values: calibration row ranges used as switch labels and as the
            /// subtrahend that turns a row into an array slot, and calibration file numbers matched
            /// by ReadCalFile and WriteCalFile. Many names share a value (several are 1), which C#
            /// allows, so casting a number back to this enum does not identify a unique name.
            /// </summary>
            FirstMixerBiasIndex =  1,                       LastMixerBiasIndex         =   7, MixerBiasFileNum             = 200,
                                 IFAmpBiasCurrentIndex =    1, IFAmpBiasVoltageIndex   =   2, FirstIFAmpBiasFileNum       = 201,
                FirstDetOfstIndex = 1,                       LastDetOfstIndex           =   5, DetectorOffsetFileNum        = 202,
             FirstLOIntPwrIndex =   1,                       LastLOIntPwrIndex          =   8, InternalLOPowerMicroDataFileNum= 204,
                PretestTempIndex = 1, FirstPretestCurrentIndex = 2,
                LastPretestCurrentIndex = 8,                 FirstPretestVoltageIndex = 9, LastPretestVoltageIndex = 13,
                                                                                               PretestDataFileNum       = 205,
                                           FirstLOFreqIndex = 1,                              LastLOFreqIndex       = 8,
                                           FirstLOVoltIndex = 1,                              LastLOVoltIndex       = 8,
                                                                                               LOPwrTempIndex = 0,
                                           FirstLOPwrIndex  = 1,                              LastLOPwrIndex        = 8,
                                                                                             FirstGenericIndex   = 1,                                LastGenericIndex = 120,
                                                                                             GenericPretestDataFileNum = 223,
                                                                                             FaultDetectiveFileNum = 230,
                                                                                             InternalLOFrequencyFileNum = 236,
                                                                                             InternalLOVoltageFileNum = 237,
                                                                                             InternalLOPowerFileNum = 239,
                                                                                             mmWaveMixerBiasFileNum = 294,
                                                                                             mmWaveInternalLOPowerMicroDataFileNum = 295,
                                                                                             mmWaveInternalLOFrequencyFileNum = 296,
                                                                                             mmWaveFaultDetectiveFileNum = 297
        }

        /// <summary>
        /// Holds the seven mixer bias DAC bytes for rows 1-7 of the mixer bias file.
        /// WriteMixerBiasData and ReadMixerBiasData are the only code that creates it.
        /// </summary>
        private class MixerBiasData : EepromCalData
        {
            #region User Data

            public byte[] MixerBias;

            #endregion

            #region Data Access

            /// <summary>
            /// FromByteArrayToFields copies image bytes 2-8 into MixerBias; any other direction
            /// copies the array back to the same bytes. No byte swap is needed because each value
            /// is one byte.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.MIXERBIASINDEX, MixerBias, 0, MixerBias.Length);
                }
                else
                {
                    Buffer.BlockCopy(MixerBias, 0, this.m_EepromData, SAFrontEnd.MIXERBIASINDEX, MixerBias.Length);
                }
            }

            #endregion

            #region Initization
            /// <summary>
            /// The array length, MBDACLEN (7), must match rows FirstMixerBiasIndex through
            /// LastMixerBiasIndex, because the row minus 1 indexes it.
            /// </summary>
            public MixerBiasData(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                MixerBias = new byte[SAFrontEnd.MBDACLEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds the two one-byte bias values for rows 1 and 2 of the first IF amp bias file.
        /// </summary>
        private class IfAmpBiasData : EepromCalData
        {
            #region User Data

            public byte IfAmpBiasCurrent;
            public byte IfAmpBiasVoltage;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    IfAmpBiasCurrent = this.m_EepromData[SAFrontEnd.IFAMPBIASCURRENTINDEX];
                    IfAmpBiasVoltage = this.m_EepromData[SAFrontEnd.IFAMPBIASVOLTAGEINDEX];
                }
                else
                {
                    // BitConverter.GetBytes of a short yields two bytes in host order, and only
                    // the first is copied. On a little-endian host that first byte is the low
                    // byte, which is the original byte value.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)IfAmpBiasCurrent), 0, this.m_EepromData, SAFrontEnd.IFAMPBIASCURRENTINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)IfAmpBiasVoltage), 0, this.m_EepromData, SAFrontEnd.IFAMPBIASVOLTAGEINDEX, 1);
                }
            }

            #endregion

            #region Initization
            public IfAmpBiasData(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
            }
            #endregion
        }

        /// <summary>
        /// Holds five detector offsets stored as bytes scaled by 100, for rows 1-5 of the detector
        /// offset file.
        /// </summary>
        private class DetectorOffsetData : EepromCalData
        {
            #region User Data

            public byte [] DetectorOffsets;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // A direct byte copy of bytes 2-6. The 0.01 scaling is applied by the
                    // Read/Write helpers, not here.
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.DETOFFSETINDEX, DetectorOffsets, 0, DetectorOffsets.Length);
                }
                else
                {
                    Buffer.BlockCopy(DetectorOffsets, 0, this.m_EepromData, SAFrontEnd.DETOFFSETINDEX, DetectorOffsets.Length);
                }
            }

            #endregion

            #region Initization
            public DetectorOffsetData(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                DetectorOffsets = new byte[SAFrontEnd.DOFSTLEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds the eight internal LO power values as shorts. The helpers put them in network
        /// (big-endian) order before Write, so this class copies raw bytes and never swaps.
        /// </summary>
        private class InternalLoPwrData : EepromCalData
        {
            #region User Data

            public short[] LoPower;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Copies 16 bytes (8 shorts × 2) from offset 2 straight into the short array.
                    // The values stay in stored byte order until ReadLOPowerData swaps them.
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.INTLOPWRINDEX, LoPower, 0, LoPower.Length * 2);
                }
                else
                {
                    // The fields-to-bytes direction stages the short array in a temporary byte
                    // array of the same length, then places it at offset 2.
                    byte[] tempBytes = new byte[LoPower.Length * 2];
                    Buffer.BlockCopy(LoPower, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.INTLOPWRINDEX, tempBytes.Length);
                }
            }

            #endregion

            #region Initization
            public InternalLoPwrData(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                LoPower = new short[SAFrontEnd.INTLOPWRLEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds one temperature short, seven current ints and five voltage shorts, all kept in
        /// network byte order by WritePretestData and swapped back by ReadPretestData.
        /// </summary>
        private class PretestData : EepromCalData
        {
            #region User Data

            public short PretestTemp;
            public int[] PretestCurrent;

            // Voltage signed, scale by 100 and round
            public short[] PretestVoltage;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // BitConverter.ToInt16 reads bytes 2-3 in host order, so on a little-endian
                    // host the short comes out byte-reversed. ReadPretestData undoes this with
                    // NetworkToHostOrder.
                    PretestTemp = BitConverter.ToInt16(this.m_EepromData, SAFrontEnd.PRETESTTEMPINDEX);
                    // Currents take 28 bytes from offset 4 and voltages take 10 bytes from offset
                    // 32, matching PRETESTCURRENTINDEX and PRETESTVOLTAGEINDEX. The two ranges
                    // touch but do not overlap.
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.PRETESTCURRENTINDEX, PretestCurrent, 0, PretestCurrent.Length * 4);
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.PRETESTVOLTAGEINDEX, PretestVoltage, 0, PretestVoltage.Length * 2);
                }
                else
                {
                    // Writes both bytes of the already-swapped temperature back to bytes 2-3, so a
                    // round trip through both directions leaves the image unchanged.
                    Buffer.BlockCopy(BitConverter.GetBytes(PretestTemp), 0, this.m_EepromData, SAFrontEnd.PRETESTTEMPINDEX, sizeof(short));

                    byte[] tempBytes = new byte[PretestCurrent.Length * 4];
                    Buffer.BlockCopy(PretestCurrent, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.PRETESTCURRENTINDEX, tempBytes.Length);
                    tempBytes = new byte[PretestVoltage.Length * 2];
                    Buffer.BlockCopy(PretestVoltage, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.PRETESTVOLTAGEINDEX, tempBytes.Length);
                }
            }

            #endregion

            #region Initization
            public PretestData(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                PretestCurrent = new int[SAFrontEnd.PRETESTCURRENTLEN];
                PretestVoltage = new short[SAFrontEnd.PRETESTVOLTAGELEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds eight LO frequency defaults as shorts scaled by 100 and stored big-endian by the
        /// helpers.
        /// </summary>
        private class LoFreqDefault : EepromCalData
        {
            #region User Data

            public short[] LoFreq;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.LOFREQINDEX, LoFreq, 0, LoFreq.Length * 2);
                }
                else
                {
                    byte[] tempBytes = new byte[LoFreq.Length * 2];
                    Buffer.BlockCopy(LoFreq, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.LOFREQINDEX, tempBytes.Length);
                }
            }

            #endregion

            #region Initization
            public LoFreqDefault(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                LoFreq = new short[SAFrontEnd.LOFREQLEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds eight LO voltage defaults as shorts scaled by 1000 and stored big-endian by the
        /// helpers.
        /// </summary>
        private class LoVoltDefault : EepromCalData
        {
            #region User Data

            public short[] LoVolt;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.LOVOLTINDEX, LoVolt, 0, LoVolt.Length * 2);
                }
                else
                {
                    byte[] tempBytes = new byte[LoVolt.Length * 2];
                    Buffer.BlockCopy(LoVolt, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.LOVOLTINDEX, tempBytes.Length);
                }
            }

            #endregion

            #region Initization
            public LoVoltDefault(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                LoVolt = new short[SAFrontEnd.LOVOLTLEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds the temperature interval (scaled by 100) and eight LO power shorts, all
        /// big-endian. Unlike the other tables, row 0 of this file carries data.
        /// </summary>
        private class LoPowerDefault : EepromCalData
        {
            #region User Data

            public short LoPowerTempInterval;
            public short[] LoPower;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The temperature interval comes from bytes 2-3 and the eight powers from
                    // bytes 4-19. Both stay in stored byte order for ReadLOPwrDefaults to swap.
                    LoPowerTempInterval = BitConverter.ToInt16(this.m_EepromData, SAFrontEnd.LOPWRTEMPINDEX);
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.LOPWRINDEX, LoPower, 0, LoPower.Length * 2);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(LoPowerTempInterval), 0, this.m_EepromData, SAFrontEnd.LOPWRTEMPINDEX, sizeof(short));

                    byte[] tempBytes = new byte[LoPower.Length * 2];
                    Buffer.BlockCopy(LoPower, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.LOPWRINDEX, tempBytes.Length);
                }
            }

            #endregion

            #region Initization
            public LoPowerDefault(ManagedEepromLatch latch, int byteCount) :
                base(latch, byteCount)
            {
                LoPower = new short[SAFrontEnd.LOPWRLEN];
            }
            #endregion
        }

        /// <summary>
        /// Holds 120 four-byte values for rows 1-120 of the generic pretest file. This class stores
        /// whatever UInt32 EepromConverter produced, without a swap of its own.
        /// </summary>
        private class GenericData : EepromCalData
        {
            #region User Data

            public UInt32[] FloatVal;

            #endregion

            #region Data Access

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Copies 480 bytes (120 × 4) from offset 2, which fills the 482-byte image to
                    // its end.
                    Buffer.BlockCopy(this.m_EepromData, SAFrontEnd.GENERICINDEX, FloatVal, 0, FloatVal.Length * 4);
                }
                else
                {
                    byte[] tempBytes = new byte[FloatVal.Length * 4];
                    Buffer.BlockCopy(FloatVal, 0, tempBytes, 0, tempBytes.Length);
                    Buffer.BlockCopy(tempBytes, 0, this.m_EepromData, SAFrontEnd.GENERICINDEX, tempBytes.Length);
                }
            }

            #endregion

            #region Initization
            public GenericData(ManagedEepromLatch eepromLatch, int byteCount) :
                base(eepromLatch, byteCount)
            {
                FloatVal = new UInt32[SAFrontEnd.GENERICLEN];
            }
            #endregion
        }

        // This was added in Blackhawk: 
        protected abstract UInt32 GetFERouteLatchSetting();

		#region Constructor for BlackHawk and Venus
		/// <summary>
		/// The defaults set here match the field initializers, so creating an object leaves these
		/// three fields at 4, 16131 and 4.
		/// </summary>
		public SAFrontEnd()
		{
			m_attShift = 4;
			m_clearAttenBits = 16131;
			m_settlingTimeInMilliSecs = 4; // 4mSec compatible with X-Series nominal value

			PhysicsTrace.Trace(
				System.Diagnostics.TraceEventType.Information,
				"Constructing SAFrontEnd object");

			// Enum.GetValues returns one entry per declared enum member, so the arrays get one
			// slot per band. Indexing them by (int)band later works only for bands whose numeric
			// value is below that count.
			MixFreqBandRouteSelectEnum[] tempMixFreqBandEnumList =
				(MixFreqBandRouteSelectEnum[])Enum.GetValues(typeof(MixFreqBandRouteSelectEnum));

			// Both arrays start all zero. Until calibration data arrives, Init and
			// SetLOPowerAndMixerBias drive the DACs with 0.
			m_mixerBiasDac = new Int32[tempMixFreqBandEnumList.Length];
			m_lo2PowerDac = new Int32[tempMixFreqBandEnumList.Length];

			// A virtual call from the constructor: an override in a derived class runs here,
			// before that derived class's own constructor body has run.
			this.SetPreampEnabledBandList();
		}
		#endregion

		#region FESignalRoute Properties

        /// <summary>
        /// Every access throws, so any concrete front end that reads or writes this route must
        /// override it.
        /// </summary>
        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            set
            {
                throw new Exception("set_ElecAttenRoute does not have an implementation in the base class!");
            }

            get
            {
                throw new Exception("set_ElecAttenRoute does not have an implementation in the base class!");
            }            
        } 

        /// <summary>
        /// Clamps the requested attenuation to the attenuator's range before storing it. With a
        /// range of 0 to 30 dB, a request of 35 is stored as 30 and a request of -2 as 0.
        /// </summary>
        public override double ElecAttenValueInDB
        {
            get { return m_ElecAttenValueInDB; }
            set
            {
                // Before Bind finds "ElecAttenuator", or when it is absent, the setter ignores the
                // value and the getter keeps returning the previous one.
                if (m_ElecAtten != null)
                {
                    if (value > m_ElecAtten.MaxValueInDB)
                    {
                        value = m_ElecAtten.MaxValueInDB;
                    }
                    if (value < m_ElecAtten.MinValueInDB)
                    {
                        value = m_ElecAtten.MinValueInDB;
                    }
                    m_ElecAttenValueInDB = value;
                    // This only updates the gain object. The latch bits are taken from
                    // m_ElecAtten.CurrentValueInDB the next time SetFEControlLatches writes a
                    // changed route.
                    m_ElecAtten.CurrentValueInDB = m_ElecAttenValueInDB;
                }
            }
        }

        /// <summary>
        /// Like ElecAttenRoute, both accessors throw until a derived class overrides them.
        /// </summary>
        public override FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            set
            {
                throw new Exception("set_PreampRoute does not have an implementation in the base class!");
            }

            get
            {
                throw new Exception("get_PreampRoute does not have an implementation in the base class!");
            }
        } 

        /// <summary>
        /// Both accessors throw; the calibration route is left entirely to derived classes.
        /// </summary>
        public override FESignalRoute.ECalRouteSelectEnum ECalRoute
        {
            set
            {
                throw new Exception("set_ECalRoute does not have an implementation in the base class!");    
            }
            get
            {
                throw new Exception("get_ECalRoute does not have an implementation in the base class!");
            }
        }

        /// <summary>
        /// The base ignores writes and always reports InvalidBand. InternalLOPowerRowChanged
        /// compares this value against a band index, so live LO2 updates depend on a derived
        /// override.
        /// </summary>
        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            set
            {
            }
            get
            {
                return MixFreqBandRouteSelectEnum.InvalidBand;
            }
        }

        #endregion

        #region New Properties

        /// <summary>
        /// Reads and writes the same field that SetFEControlLatches converts to microseconds;
        /// setting 0 turns off the queued settling delay.
        /// </summary>
        public double SettlingInMilliSecs
        {
            set 
            {
                m_settlingTimeInMilliSecs = value;    
            }
            get
            {
                return m_settlingTimeInMilliSecs;
            }
        }
        #endregion

		#region Bind
		/// <summary>
		/// All binding goes through SABaseBind, so derived classes can override Bind and still
		/// reuse the shared steps.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
            //Common base Bind method for all SAFrontEnd derived implementations
            SABaseBind(hwMgr);
		}

        /// <summary>
        /// Common base Bind method all SAFrontEnd derived implementations
        /// </summary>
        /// <param name="hwMgr"></param>
        protected void SABaseBind(HardwareManager hwMgr)
        {
            // Register alignment data change event
            BasicCalFile firstIfAmpBias = AlignDataFactory.Instance.GetCalFile("FirstIFAmpBias") as BasicCalFile;
            // Each handler is attached only when the factory returns a BasicCalFile by that name.
            // Every call to this method adds another subscription, so calling Bind twice makes
            // each change run the handler twice.
            if (firstIfAmpBias != null)
            {
                firstIfAmpBias.ItemChanged += this.FirstIFAmpBiasRowChanged;
            }
            BasicCalFile internalLoPwr = AlignDataFactory.Instance.GetCalFile("InternalLOPower") as BasicCalFile;
            if (internalLoPwr != null)
            {
                internalLoPwr.ItemChanged += this.InternalLOPowerRowChanged;
            }
            BasicCalFile rfPathDelays = AlignDataFactory.Instance.GetCalFile("RFPathDelays") as BasicCalFile;
            if (rfPathDelays != null)
            {
                rfPathDelays.ItemChanged += this.RFPathDelaysRowChanged;
            }

            // All eleven latch fields must already be assigned; a null field throws here, after
            // the event subscriptions above have already been made.
            SwitchControlAllLatch.Bind(hwMgr);
            SafeFaultDetLatch.Bind(hwMgr);
            SafeMixerBiasAdjustLatch.Bind(hwMgr);
            SafeFirstIFAmpBiasAdjustLatch.Bind(hwMgr);
            SafeDetectorOffsetAdjustLatch.Bind(hwMgr);
            SafeInternalLOPwrAdjustLatch.Bind(hwMgr);
            SafePretestDataLatch.Bind(hwMgr);
            SafeLOAlignFreqDefaultLatch.Bind(hwMgr);
            SafeLOAlignVoltDefaultLatch.Bind(hwMgr);
            SafeLOAlignPwrDefaultLatch.Bind(hwMgr);
            SafeGenericDataLatch.Bind(hwMgr);

            // Names that are missing, or map to a different type, leave the field null; the
            // methods that use these fields skip the hardware write in that case.
            m_MixerBiasDac = hwMgr.GetHardware("MixerBiasDac") as Dac8Bit;
            m_LO1PowerControlDac = hwMgr.GetHardware("LO1PowerControlDac") as Dac8Bit;
            m_IFAmpBiasCurrentDac = hwMgr.GetHardware("IFAmpBiasCurrentDac") as Dac8Bit;
            m_IFAmpBiasVoltageDac = hwMgr.GetHardware("IFAmpBiasVoltageDac") as Dac8Bit;
            m_LO2SweptPowerControlDac = hwMgr.GetHardware("LO2SweptPowerControlDac") as Dac12Bit;
            m_ElecAtten = hwMgr.GetHardware ("ElecAttenuator") as Gain;
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
        }
        #endregion

        #region Access Methods

        /// <summary>
        /// Should run after Bind, since m_LO2SweptPowerControlDac is null before then and the call
        /// would do nothing. It uses ForceCurrentDacValue rather than CurrentDacValue for this
        /// first write.
        /// </summary>
        public override void Init()
        {
            //==================================================
            // Initialize LO2 DAC voltage immediately to avoid 
            // a large transient voltage at power on by identifying
            // the 1st entry in the array of DAC settings as the
            // lowest frequency (800-900MHz) band.
            //--------------------------------------------------
            if (null != m_LO2SweptPowerControlDac)
            {
                // Takes the RFBand0 slot of m_lo2PowerDac, which this class fills only through
                // InternalLOPowerRowChanged; before any such row arrives the value written is 0.
                m_LO2SweptPowerControlDac.ForceCurrentDacValue = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.RFBand0];
            }
        }

        /// <summary>
        /// Adds the calibrated delay terms for the chosen path. For RFBand0 with normal 10,
        /// attenuator 2 and preamp 3, an active attenuator and preamp give 10 + 2 + 3 = 15, and
        /// bypassing both gives 10.
        /// </summary>
        public override double GetSystemDelay(MixFreqBandRouteSelectEnum band, FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
        {
            double delay = 0;
            switch (band)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    delay = m_RfPathDelayLowPathNormal;
                    if (eAtten != FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass )
                    {
                        delay = delay + this.m_RfPathDelayLowPathEAtten;
                    }
                    // The low path adds its preamp term for any preamp route other than
                    // PreampBypass, while the high path below adds it only when the route equals
                    // Preamp exactly.
                    if (preamp != FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                    {
                        delay = delay + this.m_RfPathDelayLowPathPreamp;
                    }
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                case MixFreqBandRouteSelectEnum.UWBand2:
                case MixFreqBandRouteSelectEnum.UWBand3:
                case MixFreqBandRouteSelectEnum.UWBand4:
                    // UWBand1 through UWBand4 share one high-path delay; the electronic attenuator
                    // route does not affect them.
                    delay = m_RfPathDelayHighPathNormal;
                    if (preamp == FESignalRoute.PreampRouteSelectEnum.Preamp)
                    {
                        delay = delay + this.m_RfPathDelayHighPathPreamp;
                    }
                    break;
                // UWBand5, UWBand6, the ExMx bands and InvalidBand fall through here and return a
                // delay of 0.
                default:
                    break; // do nothing
            }

            return delay;
        }

        /// <summary>
        /// Rebuilds the shared static band list in FrontEnd, reusing the existing list object when
        /// there is one, so every front-end instance sees the last rebuild.
        /// </summary>
        public override void SetPreampEnabledBandList()
        {
            if (FrontEnd.m_PreampEnabledBandList == null)
            {
                FrontEnd.m_PreampEnabledBandList = new System.Collections.ArrayList();
            }
            else
            {
                FrontEnd.m_PreampEnabledBandList.Clear();
            }

            // Each option is tested on its own and adds to the same list, so two matching options
            // produce repeats; P26 together with P13 gives UWBand4, 3, 2, 1, 2, 1.
            PathModelOptions po = PathModelOptions.Instance;
            //PreAmp option
            if (po.IsOption("P50") || po.IsOption("P44") || po.IsOption("P43") || po.IsOption("P40"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand6);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            // P32 covers bands 5 down to 1, one band fewer than the P50/P44/P43/P40 group; lower
            // options cover fewer bands again.
            if (po.IsOption("P32"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            if (po.IsOption("P26")) 
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            if (po.IsOption("P13"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            if (po.IsOption("P08"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            if (po.IsOption("P07"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            if (po.IsOption("P06"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns 0 in the base regardless of its arguments. SetFEControlLatches calls the
        /// abstract no-argument overload instead, so only an override of this one has any effect.
        /// </summary>
        public virtual UInt32 GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute,
												   FESignalRoute.PreampRouteSelectEnum preampRoute,
												   FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute,
												   MixFreqBandRouteSelectEnum mixBand)
        {
            return 0;
        }

        /// <summary>
        /// Enable or disable preamp switch
        /// </summary>
        protected virtual void SetHBPreampSwitch(bool arg)
        {
            // Turns the high-band preamp fully on (maximum gain) or off (minimum gain), and writes
            // only when the current gain differs, which avoids a redundant hardware write.
            if (null != m_UWPreampGain)
            {
                switch (arg)
                {
                    case false:
                        if (m_UWPreampGain.CurrentValueInDB != m_UWPreampGain.MinValueInDB)
                        {
                            m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
                        }
                        break;
                    case true:
                        if (m_UWPreampGain.CurrentValueInDB != m_UWPreampGain.MaxValueInDB)
                        {
                            m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MaxValueInDB;
                        }
                        break;
                    default:
                        break;
                }
            }
        } // SetHBPreampSwitch/2

        /// <summary>
        /// Retreive preamp status and return value
        /// </summary>
        /// <returns>Current route state of post-amp attenuator</returns>
        protected virtual FESignalRoute.PreampRouteSelectEnum GetHBPreampRoute()
        {
            // Reports Preamp whenever the gain is anything other than exactly 0 dB. When the gain
            // block was never bound, the default PreampBypass is returned.
            FESignalRoute.PreampRouteSelectEnum uwPreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            if (null != m_UWPreampGain)
            {
                switch (m_UWPreampGain.CurrentValueInDB == 0)
                {
                    case true:
                        uwPreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                        break;
                    case false:
                    default:
                        uwPreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
                        break;
                }
            }
            return uwPreampRoute;
        } // GetHBPreampRoute/2
		/// <summary>
		/// Picks the mixer bias and LO2 power DAC values stored for the band and writes each to its
		/// DAC if that DAC was bound. The LO2 path uses the 12-bit swept-power DAC.
		/// </summary>
		protected void SetLOPowerAndMixerBias(MixFreqBandRouteSelectEnum mixBandArg)
		{
			Int32 mixerBiasDac = 0;
			Int32 lo2PowerDac = 0;
			switch (mixBandArg)
			{
				case MixFreqBandRouteSelectEnum.RFBand0:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.RFBand0];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.RFBand0];
					break;
				case MixFreqBandRouteSelectEnum.UWBand1:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand1];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand1];
					break;
				case MixFreqBandRouteSelectEnum.UWBand2:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand2];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand2];
					break;
				case MixFreqBandRouteSelectEnum.UWBand3:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand3];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand3];
					break;
				case MixFreqBandRouteSelectEnum.UWBand4:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand4];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand4];
					break;
				case MixFreqBandRouteSelectEnum.UWBand5:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand5];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand5];
					break;
				case MixFreqBandRouteSelectEnum.UWBand6:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand6];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand6];
					break;
				// The four ExMx bands get a DAC value of 1 instead of a table entry; per the notes
				// beside them, 0 is not a supported setting.
				case MixFreqBandRouteSelectEnum.ExMxBandX1:
				case MixFreqBandRouteSelectEnum.ExMxBandX2:
				case MixFreqBandRouteSelectEnum.ExMxBandX2A:
				case MixFreqBandRouteSelectEnum.ExMxBandX2B:
					mixerBiasDac = 1;   // Unsupported setting 0
					lo2PowerDac  = 1;   // Unsupported setting 0
					break;
				// Any band without its own case, such as InvalidBand, reuses the UWBand4 entries,
				// so this method never indexes the arrays with an out-of-range band.
				default:
					mixerBiasDac = m_mixerBiasDac[(int)MixFreqBandRouteSelectEnum.UWBand4];
					lo2PowerDac = m_lo2PowerDac[(int)MixFreqBandRouteSelectEnum.UWBand4];
					break;
			}
			if (null != m_MixerBiasDac)
			{
				m_MixerBiasDac.CurrentDacValue = mixerBiasDac;
			}
            if (null != m_LO2SweptPowerControlDac)
			{
                m_LO2SweptPowerControlDac.CurrentDacValue = lo2PowerDac;
			}
		} // SetLOPowerAndMixerBias/2

        /// <summary>
        /// Recomputes the route word and writes it together with the attenuator bits only when it
        /// differs from the cached m_feRoute. After the write it queues settling time and updates
        /// the cache.
        /// </summary>
        protected virtual void SetFEControlLatches()
        {
            UInt32 tempFeRouteSetting = GetFERouteLatchSetting();
            // Nothing is written or cached when the attenuator is missing or the latch is absent
            // or unbound, so the comparison runs again on the next call.
            if ((m_feRoute != tempFeRouteSetting)
                && (null != m_ElecAtten)
                && (null != this.SwitchControlAllLatch) && this.SwitchControlAllLatch.Bound)
            {
                UInt32 tempFeSwitchSetting;
                // On an electronic attenuator route the current attenuation is mapped to latch
                // bits; for example, a mapping of 3 times m_attShift 4 gives 12, which is ORed
                // into the route word.
                if (this.IsElecAttenRoute(tempFeRouteSetting))
                {
                    tempFeSwitchSetting =
                        (UInt32)(tempFeRouteSetting | (UInt32)(m_ElecAtten.GetLatchMapping(m_ElecAtten.CurrentValueInDB) * this.m_attShift));
                }
                else
                {
                    // On any other route the mapping for the maximum attenuation is used, so the
                    // attenuator bits are still well defined while it is out of the signal path.
                    tempFeSwitchSetting =
                        (UInt32)(tempFeRouteSetting | (UInt32)(m_ElecAtten.GetLatchMapping(m_ElecAtten.MaxValueInDB) * this.m_attShift));
                }
                this.SwitchControlAllLatch.Set(tempFeSwitchSetting);
                
                // Settling time for the front-end for implemenation specific amount
                // but apply extra settling time if requested
                if (m_settlingTimeInMilliSecs > 0)
                {
                    // Converts milliseconds to whole microseconds by truncation: 4.0 ms becomes
                    // 4000 µs and 0.0015 ms becomes 1 µs.
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec(
                        (UInt32)(m_settlingTimeInMilliSecs * 1000));  // convert millisec to microsec
                }
                
                // Stores the route without the attenuator bits, so the next comparison is between
                // route words only.
                m_feRoute = tempFeRouteSetting;
            }
        }

        /// <summary>
        /// BlackHawk and Venus each implement this fucntion.
        /// </summary>
        /// <param name="feRoute"></param>
        /// <returns></returns>
        protected virtual bool IsElecAttenRoute(UInt32 feRoute)
        {
            // Throws in the base; SetFEControlLatches calls this, so a derived class that uses
            // that method must override it.
            throw new Exception("SAFrontEnd cannot define IsElecAttenRoute as the routing is specifac to the HW!");    
        }

        #endregion

        #region Calibration Data Handlers

        /// <summary>
        /// Copies an edited first IF amp bias row directly to its DAC. Row 1 goes to the current
        /// DAC and row 2 to the voltage DAC; row 0, negative rows and rows above 2 are ignored.
        /// </summary>
        private void FirstIFAmpBiasRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (0 < rowIndex)
            {
                double calData = e.Value;
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.IFAmpBiasCurrentIndex:
                        if (null != m_IFAmpBiasCurrentDac)
                        {
                            // The cast truncates toward zero, so 37.9 drives the DAC with 37.
                            m_IFAmpBiasCurrentDac.CurrentDacValue = (int)calData;
                        }
                        break;

                    case (int)EepromCalDataEnum.IFAmpBiasVoltageIndex:
                        if (null != this.m_IFAmpBiasVoltageDac)
                        {
                            m_IFAmpBiasVoltageDac.CurrentDacValue = (int)calData;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Maps InternalLOPower rows to DACs in two steps. Row 1 goes to the LO1 power DAC, and row
        /// k ≥ 2 is stored in m_lo2PowerDac[k − 2]; for example, row 3 fills slot 1.
        /// </summary>
        private void InternalLOPowerRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (0 < rowIndex)
            {
                double calData = e.Value;
                // After this subtraction, 0 means file row 1, the LO1 entry; every later row is
                // shifted down once more below.
                rowIndex = rowIndex - 1;

                
                switch (rowIndex)
                {
                    case 0:
                        if (null != m_LO1PowerControlDac)
                        {
                            m_LO1PowerControlDac.CurrentDacValue = (int)calData;
                        }
                        break;
                    default:
                        // Second subtraction, so file row 2 becomes band slot 0 (RFBand0, as used
                        // by Init).
                        rowIndex = rowIndex - 1;

                        // Rows beyond the number of bands are dropped silently.
                        if (rowIndex < this.m_lo2PowerDac.Length)
                        {
                            this.m_lo2PowerDac[rowIndex] = (int)calData;
                            // The swept DAC is rewritten at once only when the stored slot belongs
                            // to the band MixFreqBandRoute currently reports; other bands take
                            // effect at the next SetLOPowerAndMixerBias.
                            if (((int)this.MixFreqBandRoute == rowIndex) && (null != this.m_LO2SweptPowerControlDac))
                            {
                                this.m_LO2SweptPowerControlDac.CurrentDacValue = this.m_lo2PowerDac[rowIndex];
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Stores RFPathDelays rows 1-5 into the five delay fields that GetSystemDelay sums; rows
        /// outside that range leave every field unchanged.
        /// </summary>
        private void RFPathDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if ((sm_startRFPathDelayIndex <= rowIndex) && (sm_stopRFPathDelayIndex >= rowIndex))
            {
                double calData = e.Value;
                switch (rowIndex)
                {
                    case 1: this.m_RfPathDelayLowPathNormal  = calData; break;
                    case 2: this.m_RfPathDelayLowPathEAtten  = calData; break;
                    case 3: this.m_RfPathDelayLowPathPreamp  = calData; break;
                    case 4: this.m_RfPathDelayHighPathNormal = calData; break;
                    case 5: this.m_RfPathDelayHighPathPreamp = calData;	break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses the EEPROM writer from the calibration file number. The fault detective file
        /// goes to WriteFaultDetectiveData with SafeFaultDetLatch, and each of the other nine
        /// numbers goes to a writer in this class.
        /// </summary>
        public override void WriteCalFile(Int32 fileN, BasicCalFile file)
        {
            switch ((EepromCalDataEnum)fileN)
            {
                case EepromCalDataEnum.MixerBiasFileNum:
                    WriteMixerBiasData(file);
                    break;

                case EepromCalDataEnum.FirstIFAmpBiasFileNum:
                    WriteFirstIFAmpBiasData(file);
                    break;

                case EepromCalDataEnum.DetectorOffsetFileNum:
                    WriteDetectorOffsetData(file);
                    break;

                case EepromCalDataEnum.InternalLOPowerMicroDataFileNum:
                    WriteLOPowerData(file);
                    break;

                case EepromCalDataEnum.PretestDataFileNum:
                    WritePretestData(file);
                    break;

                case EepromCalDataEnum.GenericPretestDataFileNum:
                    WriteGenericData(file);
                    break;

                case EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, this.SafeFaultDetLatch);
                    break;

                case EepromCalDataEnum.InternalLOFrequencyFileNum:
                    WriteLOFreqDefaults(file);
                    break;

                case EepromCalDataEnum.InternalLOVoltageFileNum:
                    WriteLOVoltDefaults(file);
                    break;

                case EepromCalDataEnum.InternalLOPowerFileNum:
                    WriteLOPwrDefaults(file);
                    break;

                // Any other number, including the mmWave file numbers in EepromCalDataEnum, is
                // only traced at Information level, and no exception is thrown.
                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, string.Format("SAFrontEnd::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Mirrors WriteCalFile with the same ten file numbers, filling the file from EEPROM
        /// instead.
        /// </summary>
        public override void ReadCalFile(Int32 fileN, BasicCalFile file)
        {
            switch ((EepromCalDataEnum)fileN)
            {
                case EepromCalDataEnum.MixerBiasFileNum:
                    ReadMixerBiasData(file);
                    break;

                case EepromCalDataEnum.FirstIFAmpBiasFileNum:
                    ReadFirstIFAmpBiasData(file);
                    break;

                case EepromCalDataEnum.DetectorOffsetFileNum:
                    ReadDetectorOffsetData(file);
                    break;

                case EepromCalDataEnum.InternalLOPowerMicroDataFileNum:
                    ReadLOPowerData(file);
                    break;

                case EepromCalDataEnum.PretestDataFileNum:
                    ReadPretestData(file);
                    break;

                case EepromCalDataEnum.GenericPretestDataFileNum:
                    ReadGenericData(file);
                    break;

                case EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, this.SafeFaultDetLatch);
                    break;

                case EepromCalDataEnum.InternalLOFrequencyFileNum:
                    ReadLOFreqDefaults(file);
                    break;

                case EepromCalDataEnum.InternalLOVoltageFileNum:
                    ReadLOVoltDefaults(file);
                    break;

                case EepromCalDataEnum.InternalLOPowerFileNum:
                    ReadLOPwrDefaults(file);
                    break;

                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, string.Format("SAFrontEnd::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Requires exactly 8 rows: row 0, which is skipped, and rows 1-7, which map to DAC bytes
        /// 0-6. Any throw happens before Write, so a rejected file leaves the EEPROM unchanged.
        /// </summary>
        protected void WriteMixerBiasData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 8
            if (null == file.Indices || 8 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteMixerBiasData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            // A fresh image starts zeroed, so the checksum covers only the values taken from this
            // file.
            MixerBiasData mixerBiasData = new MixerBiasData(this.SafeMixerBiasAdjustLatch, MIXERBIASBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file.GetValue(rowIndex);
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstMixerBiasIndex:      // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case (int)EepromCalDataEnum.LastMixerBiasIndex:      // = 7;
                        // Row r goes to byte r − 1, and the double is truncated to a byte; only
                        // values 0-255 fit.
                        mixerBiasData.MixerBias[rowIndex - (int)EepromCalDataEnum.FirstMixerBiasIndex] = (byte)calData;
                        break;
                    // Row 0 has no EEPROM slot and is skipped; any row above 7, or below 0, throws
                    // as overflow.
                    case 0: break;
                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteMixerBiasData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

            // The checksum is stored in network (big-endian) order, and every reader swaps it back
            // before comparing.
            mixerBiasData.CheckSum = IPAddress.HostToNetworkOrder(mixerBiasData.ComputeCheckSum());
            mixerBiasData.Write();
        }

        /// <summary>
        /// Validates the row count, reads the latch and verifies the checksum before touching any
        /// row, so a checksum failure leaves the file as it was.
        /// </summary>
        protected void ReadMixerBiasData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 8
            if (null == file.Indices || 8 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadMixerBiasData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            MixerBiasData mixerBiasData = new MixerBiasData(this.SafeMixerBiasAdjustLatch, MIXERBIASBYTELEN);
            mixerBiasData.Read();
            if (IPAddress.NetworkToHostOrder(mixerBiasData.CheckSum) != mixerBiasData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadMixerBiasData: {0} Checksum failure", this.SafeMixerBiasAdjustLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstMixerBiasIndex:    // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case (int)EepromCalDataEnum.LastMixerBiasIndex:     // = 7;
                        // Each stored byte is widened to a double and written through the indexer,
                        // whereas row 0 below uses SetValue with its flag false.
                        file[rowIndex] = (Double)mixerBiasData.MixerBias[rowIndex - (int)EepromCalDataEnum.FirstMixerBiasIndex];                      
                        break;

                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadMixerBiasData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 3 rows: row 0 (skipped), row 1 for the current and row 2 for the
        /// voltage. Values are truncated to single bytes.
        /// </summary>
        protected void WriteFirstIFAmpBiasData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 3
            if (null == file.Indices || 3 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteFirstIFAmpBiasData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            IfAmpBiasData ifAmpBiasData = new IfAmpBiasData(this.SafeFirstIFAmpBiasAdjustLatch, IFAMPBIASBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file.GetValue(rowIndex);
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.IFAmpBiasCurrentIndex:
                        ifAmpBiasData.IfAmpBiasCurrent = (byte)calData;
                        break;

                    case (int)EepromCalDataEnum.IFAmpBiasVoltageIndex:
                        ifAmpBiasData.IfAmpBiasVoltage = (byte)calData;
                        break;

                    case 0: break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteFirstIFAmpBiasData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

            ifAmpBiasData.CheckSum = IPAddress.HostToNetworkOrder(ifAmpBiasData.ComputeCheckSum());
            ifAmpBiasData.Write();
        }

        /// <summary>
        /// Reads and checks the checksum, then sets rows 1 and 2 with SetValue and the flag false
        /// as well, unlike the other readers that use the indexer for their data rows.
        /// </summary>
        protected void ReadFirstIFAmpBiasData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 3
            if (null == file.Indices || 3 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadFirstIFAmpBiasData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            IfAmpBiasData ifAmpBiasData = new IfAmpBiasData(this.SafeFirstIFAmpBiasAdjustLatch, IFAMPBIASBYTELEN);
            ifAmpBiasData.Read();
            if (IPAddress.NetworkToHostOrder(ifAmpBiasData.CheckSum) != ifAmpBiasData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadFirstIFAmpBiasData: {0} Checksum failure", this.SafeFirstIFAmpBiasAdjustLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.IFAmpBiasCurrentIndex:
                        file.SetValue(rowIndex, (Double)ifAmpBiasData.IfAmpBiasCurrent, false);  // Prevent fire event
                        break;

                    case (int)EepromCalDataEnum.IFAmpBiasVoltageIndex:
                        file.SetValue(rowIndex, (Double)ifAmpBiasData.IfAmpBiasVoltage, false);  // Prevent fire event
                        break;

                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadFirstIFAmpBiasData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 6 rows: row 0 (skipped) and rows 1-5, stored as bytes scaled by 100.
        /// </summary>
        protected void WriteDetectorOffsetData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 6
            if (null == file.Indices || 6 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteDetectorOffsetData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            DetectorOffsetData detOfstData = new DetectorOffsetData(this.SafeDetectorOffsetAdjustLatch, DETOFFSETBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file.GetValue(rowIndex);
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstDetOfstIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case (int)EepromCalDataEnum.LastDetOfstIndex: // = 5;
                        // Scales by 100 and adds 0.5 before truncating, which rounds non-negative
                        // values: 0.376 gives 38.1 and becomes 38. Only offsets from 0 to 2.55 map
                        // into a byte.
                        detOfstData.DetectorOffsets[rowIndex - (int)EepromCalDataEnum.FirstDetOfstIndex] = (byte)(calData * 100 + 0.5);
                        break;
                    case 0: break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteDetectorOffsetData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

            detOfstData.CheckSum = IPAddress.HostToNetworkOrder(detOfstData.ComputeCheckSum());
            detOfstData.Write();
        }

        /// <summary>
        /// Verifies the 6-row shape and the checksum, then divides each stored byte by 100, so 38
        /// reads back as 0.38.
        /// </summary>
        protected void ReadDetectorOffsetData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 6
            if (null == file.Indices || 6 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadDetectorOffsetData: {0}; DataTable count error", SafeDetectorOffsetAdjustLatch.Name);
                throw new Exception(excMsg);
            }

            DetectorOffsetData detOfstData = new DetectorOffsetData(this.SafeDetectorOffsetAdjustLatch, DETOFFSETBYTELEN);
            detOfstData.Read();
            if (IPAddress.NetworkToHostOrder(detOfstData.CheckSum) != detOfstData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadDetectorOffsetData: {0} Checksum failure", SafeDetectorOffsetAdjustLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstDetOfstIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case (int)EepromCalDataEnum.LastDetOfstIndex: // = 5;
                        file[rowIndex] = (Double)detOfstData.DetectorOffsets[rowIndex - (int)EepromCalDataEnum.FirstDetOfstIndex] / 100;
                        break;

                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadDetectorOffsetData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 9 rows: row 0 (skipped) and rows 1-8, one short per row.
        /// </summary>
        protected void WriteLOPowerData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteLOPowerData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            InternalLoPwrData intLoPwrData = new InternalLoPwrData(this.SafeInternalLOPwrAdjustLatch, INTLOPWRBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file.GetValue(rowIndex);
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstLOIntPwrIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOIntPwrIndex: // = 8;
                        // The value is truncated to a short with no rounding (−3.7 gives −3) and
                        // swapped to network order before storage.
                        intLoPwrData.LoPower[rowIndex - (int)EepromCalDataEnum.FirstLOIntPwrIndex] = IPAddress.HostToNetworkOrder((short)(calData));
                        break;
                    case 0: break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteLOPowerData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

            intLoPwrData.CheckSum = IPAddress.HostToNetworkOrder(intLoPwrData.ComputeCheckSum());
            intLoPwrData.Write();
        }

        /// <summary>
        /// After the checksum passes, each short is swapped back to host order and returned
        /// unscaled.
        /// </summary>
        protected void ReadLOPowerData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadLOPowerData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            InternalLoPwrData intLoPwrData = new InternalLoPwrData(this.SafeInternalLOPwrAdjustLatch, INTLOPWRBYTELEN);
            intLoPwrData.Read();
            if (IPAddress.NetworkToHostOrder(intLoPwrData.CheckSum) != intLoPwrData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadLOPowerData: {0} Checksum failure", this.SafeInternalLOPwrAdjustLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstLOIntPwrIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOIntPwrIndex: // = 8;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(intLoPwrData.LoPower[rowIndex - (int)EepromCalDataEnum.FirstLOIntPwrIndex]);
                        break;
                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadLOPowerData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 14 rows: row 0 (skipped), row 1 for temperature, rows 2-8 for seven
        /// currents and rows 9-13 for five voltages, all stored × 100 in network order.
        /// </summary>
        protected void WritePretestData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 14
            if (null == file.Indices || 14 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WritePretestData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            PretestData pretestData = new PretestData(this.SafePretestDataLatch, PRETESTBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file[rowIndex];
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.PretestTempIndex:  // = 1;
                        // Temperature rounds by adding 0.5 with no sign branch: 25.376 becomes
                        // 2538.1 and is stored as 2538.
                        pretestData.PretestTemp = IPAddress.HostToNetworkOrder((short)(calData * 100 + 0.5));
                        break;

                    case (int)EepromCalDataEnum.FirstPretestCurrentIndex: // = 2;
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastPretestCurrentIndex: // = 8;
                        // Currents use ints rather than shorts, so scaled values beyond the short
                        // range still fit; 1.234 becomes 123.9 and is stored as 123.
                        pretestData.PretestCurrent[rowIndex - (int)EepromCalDataEnum.FirstPretestCurrentIndex] = IPAddress.HostToNetworkOrder((int)(calData * 100 + 0.5));
                        break;

                    case (int)EepromCalDataEnum.FirstPretestVoltageIndex: // = 9;
                    case 10:
                    case 11:
                    case 12:
                    case (int)EepromCalDataEnum.LastPretestVoltageIndex: // = 13;
                        // Voltages round half away from zero: −1.236 gives −124.1 and is stored as
                        // −124, while 1.236 gives 124.1 and is stored as 124. The sign branch
                        // exists because the cast truncates toward zero.
                        if (0 > calData)
                        {
                            pretestData.PretestVoltage[rowIndex - (int)EepromCalDataEnum.FirstPretestVoltageIndex] = IPAddress.HostToNetworkOrder((short)(calData * 100 - 0.5));
                        }
                        else
                        {
                            pretestData.PretestVoltage[rowIndex - (int)EepromCalDataEnum.FirstPretestVoltageIndex] = IPAddress.HostToNetworkOrder((short)(calData * 100 + 0.5));
                        }
                        break;

                    case 0: break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WritePretestData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }                                
        
            pretestData.CheckSum = IPAddress.HostToNetworkOrder(pretestData.ComputeCheckSum());
            pretestData.Write();
        }

        /// <summary>
        /// Verifies the 14-row shape and checksum, then swaps each value to host order and divides
        /// by 100, so 2538 reads back as 25.38.
        /// </summary>
        protected void ReadPretestData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 14
            if (null == file.Indices || 14 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadPretestData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            PretestData pretestData = new PretestData(this.SafePretestDataLatch, PRETESTBYTELEN);
            pretestData.Read();
            if (IPAddress.NetworkToHostOrder(pretestData.CheckSum) != pretestData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadPretestData: {0} Checksum failure", this.SafePretestDataLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.PretestTempIndex:  // = 1;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(pretestData.PretestTemp) / 100;
                        break;

                    case (int)EepromCalDataEnum.FirstPretestCurrentIndex: // = 2;
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastPretestCurrentIndex: // = 8;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(pretestData.PretestCurrent[rowIndex - (int)EepromCalDataEnum.FirstPretestCurrentIndex]) / 100;
                        break;

                    case (int)EepromCalDataEnum.FirstPretestVoltageIndex: // = 9;
                    case 10:
                    case 11:
                    case 12:
                    case (int)EepromCalDataEnum.LastPretestVoltageIndex: // = 13;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(pretestData.PretestVoltage[rowIndex - (int)EepromCalDataEnum.FirstPretestVoltageIndex]) / 100;
                        break;

                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadPretestData: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 9 rows: row 0 (skipped) and rows 1-8, each stored as a short scaled by
        /// 100.
        /// </summary>
        protected void WriteLOFreqDefaults(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteLOFreqDefaults: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            LoFreqDefault loFreqData = new LoFreqDefault(this.SafeLOAlignFreqDefaultLatch, LOFREQBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file[rowIndex];
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstLOFreqIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOFreqIndex: // = 8;
                        // 12.345 becomes 1235.0 after scaling and rounding, and is stored as 1234
                        // or 1235 depending on floating-point rounding of the product. Values
                        // above 327.67 exceed the short range.
                        loFreqData.LoFreq[rowIndex - (int)EepromCalDataEnum.FirstLOFreqIndex] = IPAddress.HostToNetworkOrder((short)(calData * 100 + 0.5));
                        break;
                    case 0: break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteLOFreqDefaults: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

            loFreqData.CheckSum = IPAddress.HostToNetworkOrder(loFreqData.ComputeCheckSum());
            loFreqData.Write();
        }

        /// <summary>
        /// Reverses WriteLOFreqDefaults: swaps each short to host order and divides by 100.
        /// </summary>
        protected void ReadLOFreqDefaults(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadLOFreqDefaults: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            LoFreqDefault loFreqData = new LoFreqDefault(this.SafeLOAlignFreqDefaultLatch, LOFREQBYTELEN);
            loFreqData.Read();
            if (IPAddress.NetworkToHostOrder(loFreqData.CheckSum) != loFreqData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadLOFreqDefaults: {0} Checksum failure", this.SafeLOAlignFreqDefaultLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstLOFreqIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOFreqIndex: // = 8;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(loFreqData.LoFreq[rowIndex - (int)EepromCalDataEnum.FirstLOFreqIndex]) / 100;
                        break;

                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadLOFreqDefaults: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

        }

        /// <summary>
        /// Requires exactly 9 rows: row 0 (skipped) and rows 1-8, each stored as a short scaled by
        /// 1000.
        /// </summary>
        protected void WriteLOVoltDefaults(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteLOVoltDefaults: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            LoVoltDefault loVoltData = new LoVoltDefault(this.SafeLOAlignVoltDefaultLatch, LOVOLTBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file[rowIndex];
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstLOVoltIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOVoltIndex: // = 8;
                        // The finer 1000 scale limits the range: 2.5 becomes 2500.5 and is stored
                        // as 2500, and only values up to 32.767 fit in a short.
                        loVoltData.LoVolt[rowIndex - (int)EepromCalDataEnum.FirstLOVoltIndex] = IPAddress.HostToNetworkOrder((short)(calData * 1000 + 0.5));
                        break;
                    case 0: break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteLOVoltDefaults: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }

            loVoltData.CheckSum = IPAddress.HostToNetworkOrder(loVoltData.ComputeCheckSum());
            loVoltData.Write();
        }

        /// <summary>
        /// Reverses WriteLOVoltDefaults by dividing by 1000; row 0 is set to 0 through the indexer.
        /// </summary>
        protected void ReadLOVoltDefaults(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadLOVoltDefaults: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            LoVoltDefault loVoltData = new LoVoltDefault(this.SafeLOAlignVoltDefaultLatch, LOVOLTBYTELEN);
            loVoltData.Read();
            if (IPAddress.NetworkToHostOrder(loVoltData.CheckSum) != loVoltData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadLOVoltDefaults: {0} Checksum failure", this.SafeLOAlignVoltDefaultLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.FirstLOVoltIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOVoltIndex: // = 8;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(loVoltData.LoVolt[rowIndex - (int)EepromCalDataEnum.FirstLOVoltIndex]) / 1000;
                        break;

                    case 0:
                        file[rowIndex] = 0;
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadLOVoltDefaults: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 9 rows, but here row 0 is data: it holds the temperature interval. Rows
        /// 1-8 are LO powers; there is no skipped row.
        /// </summary>
        protected void WriteLOPwrDefaults(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteLOPwrDefaults: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            LoPowerDefault loPwrData = new LoPowerDefault(this.SafeLOAlignPwrDefaultLatch, LOPWRBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file[rowIndex];
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.LOPwrTempIndex: // = 0;
                        // The interval is scaled by 100 and rounded up from .5: 2.5 gives 250.5
                        // and is stored as 250.
                        loPwrData.LoPowerTempInterval = IPAddress.HostToNetworkOrder((short)(calData * 100 + 0.5));
                        break;

                    case (int)EepromCalDataEnum.FirstLOPwrIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOPwrIndex: // = 8;
                        // Powers are truncated to shorts without scaling, as in WriteLOPowerData.
                        loPwrData.LoPower[rowIndex - (int)EepromCalDataEnum.FirstLOPwrIndex] = IPAddress.HostToNetworkOrder((short)(calData));
                        break;

                    // Only rows 0-8 are accepted; a negative row or a row above 8 throws before
                    // anything is written.
                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::WriteLOPwrDefaults: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
                                
        
            loPwrData.CheckSum = IPAddress.HostToNetworkOrder(loPwrData.ComputeCheckSum());
            loPwrData.Write();
        }

        /// <summary>
        /// Row 0 returns the interval divided by 100, and rows 1-8 return the unscaled powers, each
        /// swapped to host order after the checksum passes.
        /// </summary>
        protected void ReadLOPwrDefaults(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 9
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadLOPwrDefaults: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            LoPowerDefault loPwrData = new LoPowerDefault(this.SafeLOAlignPwrDefaultLatch, LOPWRBYTELEN);
            loPwrData.Read();
            if (IPAddress.NetworkToHostOrder(loPwrData.CheckSum) != loPwrData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadLOPwrDefaults: {0} Checksum failure", this.SafeLOAlignPwrDefaultLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case (int)EepromCalDataEnum.LOPwrTempIndex: // = 0;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(loPwrData.LoPowerTempInterval) / 100;
                        break;

                    case (int)EepromCalDataEnum.FirstLOPwrIndex: // = 1;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case (int)EepromCalDataEnum.LastLOPwrIndex: // = 8;
                        file[rowIndex] = (Double)IPAddress.NetworkToHostOrder(loPwrData.LoPower[rowIndex - (int)EepromCalDataEnum.FirstLOPwrIndex]);
                        break;

                    default:
                        // Exception, data overflow
                        excMsg = string.Format("SAFrontEnd::ReadLOPwrDefaults: {0}; DataTable overflow", file.FileName);
                        throw new Exception(excMsg);
                }
            }
        }

        /// <summary>
        /// Requires exactly 121 rows: row 0 (skipped) and rows 1-120, each converted by
        /// EepromConverter to a UInt32.
        /// </summary>
        protected void WriteGenericData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 121
            if (null == file.Indices || 121 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::WriteGenericData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            GenericData genericData = new GenericData(this.SafeGenericDataLatch, GENERICBYTELEN);
            foreach (int rowIndex in file.Indices)
            {
                double calData = file[rowIndex];
                switch (rowIndex)
                {
                    case 0: break;

                    default:
                        // The range test replaces a long case list: rows 1-120 fill slots 0-119,
                        // and any row outside that range throws.
                        if (((int)EepromCalDataEnum.FirstGenericIndex <= rowIndex) && ((int)EepromCalDataEnum.LastGenericIndex >= rowIndex))
                        {
                            // This method applies no HostToNetworkOrder to the value, unlike the
                            // short and int tables; only the checksum is swapped.
                            genericData.FloatVal[rowIndex - (int)EepromCalDataEnum.FirstGenericIndex] =
                                (UInt32)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt32);
                        }
                        else
                        {
                            // Exception, data overflow
                            excMsg = string.Format("SAFrontEnd::WriteGenericData: {0}; DataTable overflow", file.FileName);
                            throw new Exception(excMsg);
                        }
                        break;
                }
            }

            genericData.CheckSum = IPAddress.HostToNetworkOrder(genericData.ComputeCheckSum());
            genericData.Write();
        }

        /// <summary>
        /// Checks the 121-row shape and the checksum, then returns each UInt32 through
        /// EepromConverter, the reverse of WriteGenericData.
        /// </summary>
        protected void ReadGenericData(BasicCalFile file)
        {
            string excMsg;

            // Item count must be 121
            if (null == file.Indices || 121 != file.Indices.Count)
            {
                excMsg = string.Format("SAFrontEnd::ReadGenericData: {0}; DataTable count error", file.FileName);
                throw new Exception(excMsg);
            }

            GenericData genericData = new GenericData(this.SafeGenericDataLatch, GENERICBYTELEN);
            genericData.Read();
            if (IPAddress.NetworkToHostOrder(genericData.CheckSum) != genericData.ComputeCheckSum())
            {
                excMsg = string.Format("SAFrontEnd::ReadGenericData: {0} Checksum failure", this.SafeGenericDataLatch.Name);
                throw new Exception(excMsg);
            }

            foreach (int rowIndex in file.Indices)
            {
                switch (rowIndex)
                {
                    case 0:
                        file.SetValue(rowIndex, 0, false);  // Prevent fire event
                        break;

                    default:
                        if (((int)EepromCalDataEnum.FirstGenericIndex <= rowIndex) && ((int)EepromCalDataEnum.LastGenericIndex >= rowIndex))
                        {
                            // Slot row − 1 is converted back to a calibration value and stored
                            // through the indexer; row 0 is handled separately with SetValue.
                            file[rowIndex] = (Double)EepromConverter.ConvertEepromDataToCalData(genericData.FloatVal[rowIndex - (int)EepromCalDataEnum.FirstGenericIndex]);
                        }
                        else
                        {
                            // Exception, data overflow
                            excMsg = string.Format("SAFrontEnd::ReadGenericData: {0}; DataTable overflow", file.FileName);
                            throw new Exception(excMsg);
                        }
                        break;
                }
            }
        }
        #endregion   
	}
}
