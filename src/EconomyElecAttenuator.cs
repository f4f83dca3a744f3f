/*
 * Drives a 0-30 dB attenuator in 2 dB steps by spreading an 8-bit code over three latches: bits
 * 0-3 go to LowBandElecAttLatch, bits 4-5 to HighBandElecAtt2And16Latch and bits 6-7 to
 * HighBandElecAtt4And8Latch. Writing CurrentValueInDB goes through SetAttValueInDBToHw. That
 * method maps dB to a code with GetLatchMapping, rebuilds the current code from the latches and
 * writes only when the two differ. Before writing it gets, through GetSettlingTime and
 * CompareSettlingTime, the longest settling time among the code bits that change, and queues it.
 * Reading CurrentValueInDB rebuilds the code the same way and looks it up in the map. Bind passes
 * the HardwareManager to the same three latches that both directions use.
 */
namespace HADS
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Elecrical Attenuator object for the Economy hardware
    /// </summary>
    public class EconomyElecAttenuator : Gain
    {
        /// <summary>
        /// GetLatchMapping returns this for any request at or above MaxValueInDB. It equals the
        /// code the constructor maps to 30 dB, so a request of 30 or more lands on the same bits as
        /// an exact 30.
        /// </summary>
        private const uint m_maxLatchSetting = 255;
        /// <summary>
        /// Returned for any request at or below MinValueInDB, such as -5. It equals the code mapped
        /// to 0 dB.
        /// </summary>
        private const uint m_minLatchSetting = 0;
        /// <summary>
        /// GetLatchMapping's result starts at this value, and SetAttValueInDBToHw refuses to write
        /// when the mapping comes back equal to it. It is not one of the codes in this class's map.
        /// </summary>
        private const uint InvalidLatchValue = 102;

        /// <summary>
        /// Holds two kinds of constants. The combined masks and shifts split the 8-bit code into
        /// the three latch fields. The single-bit masks are used only to compare an old code with a
        /// new one when choosing a settling time.
        /// </summary>
        private enum AttenLatchBitsValue
        {
            EnableHighEatt4And8Bits = 0xC0, // bit-6 and bit-7
            EnableHighEatt2And16Bits = 0x30, // bit-4 and bit-5
            EnableLowEattAllBits = 0xF, // bit-0 through bit-3
            EnableHighEatt2Bits = 0x20, // bit-5
            EnableHighEatt4Bits = 0x80, // bit-7
            EnableHighEatt8Bits = 0x40, // bit-6
            EnableHighEatt16Bits = 0x10, // bit-4
            EnableLowEatt2Bits = 0x8, // bit-3
            EnableLowEatt4Bits = 0x4, // bit-2
            EnableLowEatt8Bits = 0x1, // bit-0
            EnableLowEatt16Bits = 0x2, // bit-1
            /// <summary>
            /// These are shift counts, not masks. Shifting a latch reading left by them puts the
            /// field back in its place in the 8-bit code. Shifting a masked code right by them
            /// extracts the field for writing.
            /// </summary>
            HighEatt4And8Shift = 6,
            HighEatt2And16Shift = 4,
            LowEattShift = 0,
        }

        /// <summary>
        /// fields
        /// </summary>
        public ManagedLatch LowBandElecAttLatch;
        /// <summary>
        /// Carries bits 4-5 of the code as a value from 0 to 3. The low band latch carries bits 0-3
        /// as a value from 0 to 15.
        /// </summary>
        public ManagedLatch HighBandElecAtt2And16Latch;
        /// <summary>
        /// Carries bits 6-7 of the code as a value from 0 to 3.
        /// </summary>
        public ManagedLatch HighBandElecAtt4And8Latch;
        /// <summary>
        /// These eight fields hold per-bit settling times in milliseconds and are read only by
        /// GetSettlingTime. They stay 0.0 unless set through the properties below, and a 0.0 bit
        /// adds no wait.
        /// </summary>
        protected double m_SettlingInMilliSecsLowBandAtt2dB;
        protected double m_SettlingInMilliSecsLowBandAtt4dB;
        protected double m_SettlingInMilliSecsLowBandAtt8dB;
        protected double m_SettlingInMilliSecsLowBandAtt16dB;
        protected double m_SettlingInMilliSecsHighBandAtt2dB;
        protected double m_SettlingInMilliSecsHighBandAtt4dB;
        protected double m_SettlingInMilliSecsHighBandAtt8dB;
        protected double m_SettlingInMilliSecsHighBandAtt16dB;

        /// <summary>
        /// constructor
        /// </summary>
        public EconomyElecAttenuator() : base()
        {
            // setting are between 0 to 255, increamental little by little
            base.InitValueMap(30, 255);
            base.InitValueMap(28, 215);
            base.InitValueMap(26, 123);
            base.InitValueMap(24, 83);
            base.InitValueMap(22, 190);
            // Worked split: 20 dB maps to 150 (0x96). Bits 6-7 give 2 for the 4-and-8 latch, bits
            // 4-5 give 1 for the 2-and-16 latch, and bits 0-3 give 6 for the low band latch.
            base.InitValueMap(20, 150);
            base.InitValueMap(18, 58);
            base.InitValueMap(16, 18);
            base.InitValueMap(14, 237);
            base.InitValueMap(12, 197);
            base.InitValueMap(10, 105);
            base.InitValueMap(8, 65);
            base.InitValueMap(6, 172);
            base.InitValueMap(4, 132);
            base.InitValueMap(2, 40);
            base.InitValueMap(0, 0);

            // GetLatchMapping uses these three values. Because the step is 2, an odd or fractional
            // request falls to the even key below it.
            base.MaxValueInDB = 30;
            base.MinValueInDB = 0;
            base.StepValueInDB = 2;
        }

        #region Gain Abstract member implementation

        /// <summary>
        /// CurrentValueInDB property, getter & setter
        /// value is in dB
        /// </summary>
        public override double CurrentValueInDB
        {
            get
            {
                // This stays 0.0 when the latches hold a combination that matches no map code, so
                // such a state reads the same as a real 0 dB.
                double dbValue = 0.0;

                // read latch
                uint latchRead1 = 0;
                // Each Get fills its variable by ref. The three readings are then shifted into one
                // code that has the same layout the setter writes.
                this.HighBandElecAtt2And16Latch.Get(ref latchRead1);
                uint latchRead2 = 0;
                this.HighBandElecAtt4And8Latch.Get(ref latchRead2);
                uint latchRead3 = 0;
                this.LowBandElecAttLatch.Get(ref latchRead3);

                // canceling bits we do not control
                uint attLatch =
                    ((latchRead2 << (int)AttenLatchBitsValue.HighEatt4And8Shift) |
                    (latchRead1 << (int)AttenLatchBitsValue.HighEatt2And16Shift) |
                    (latchRead3 << (int)AttenLatchBitsValue.LowEattShift));

                // This is a reverse lookup, because the map is keyed by dB. The sixteen codes are
                // all different, so the first match is the only one. For example, a rebuilt code
                // of 150 returns 20.
                foreach (KeyValuePair<double, int> entry in base.m_ValueMap)
                {
                    if (attLatch == entry.Value)
                    {
                        dbValue = entry.Key;
                        break;
                    }
                }

                return dbValue;
            }

            set
            {
                // The bool result is dropped, so a locked latch or a rejected mapping leaves the
                // hardware unchanged without telling the caller.
                this.SetAttValueInDBToHw(value);
            }
        } // CurrentValueInDB

        #endregion // Gain member implementation

        /// <summary>
        /// Public accessor. SettlingInMilliSecsLowBandAtt2dB property
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt2dB
        {
            // All eight settling properties are plain stores in milliseconds. A new value takes
            // effect at the next write that changes the matching bit.
            get { return m_SettlingInMilliSecsLowBandAtt2dB; }
            set { m_SettlingInMilliSecsLowBandAtt2dB = value; }
        } //SettlingInMilliSecsLowBandAtt2dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsLowBandAtt4dB property
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt4dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt4dB; }
            set { m_SettlingInMilliSecsLowBandAtt4dB = value; }
        } //SettlingInMilliSecsLowBandAtt4dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsLowBandAtt8dB property
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt8dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt8dB; }
            set { m_SettlingInMilliSecsLowBandAtt8dB = value; }
        } //SettlingInMilliSecsLowBandAtt8dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsLowBandAtt16dB property
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt16dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt16dB; }
            set { m_SettlingInMilliSecsLowBandAtt16dB = value; }
        } // SettlingInMilliSecsLowBandAtt16dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsHighBandAtt2dB property
        /// </summary>
        public virtual double SettlingInMilliSecsHighBandAtt2dB
        {
            get { return m_SettlingInMilliSecsHighBandAtt2dB; }
            set { m_SettlingInMilliSecsHighBandAtt2dB = value; }
        } // SettlingInMilliSecsHighBandAtt2dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsHighBandAtt4dB property
        /// </summary>
        public virtual double SettlingInMilliSecsHighBandAtt4dB
        {
            get { return m_SettlingInMilliSecsHighBandAtt4dB; }
            set { m_SettlingInMilliSecsHighBandAtt4dB = value; }
        } // SettlingInMilliSecsHighBandAtt4dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsHighBandAtt8dB property
        /// </summary>
        public virtual double SettlingInMilliSecsHighBandAtt8dB
        {
            get { return m_SettlingInMilliSecsHighBandAtt8dB; }
            set { m_SettlingInMilliSecsHighBandAtt8dB = value; }
        } // SettlingInMilliSecsHighBandAtt8dB

        /// <summary>
        /// Public accessor. SettlingInMilliSecsHighBandAtt16dB property
        /// </summary>
        public virtual double SettlingInMilliSecsHighBandAtt16dB
        {
            get { return m_SettlingInMilliSecsHighBandAtt16dB; }
            set { m_SettlingInMilliSecsHighBandAtt16dB = value; }
        } // SettlingInMilliSecsHighBandAtt16dB


        /// <summary>
        /// Bind methods, to bind required subsystem and hw in this module
        /// but, for higher level hw access must come from higher level entity
        /// </summary>
        /// <param name="hwMgr">HardwareManager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The value getter and setter call Get and Set on these same three latches, so each
            // field must already hold a latch object when Bind runs.
            LowBandElecAttLatch.Bind(hwMgr);
            HighBandElecAtt2And16Latch.Bind(hwMgr);
            HighBandElecAtt4And8Latch.Bind(hwMgr);
        } // Bind


        /// <summary>
        /// init method, to allow object to set its own initialised state
        /// </summary>
        public override void Init()
        {
            // The write of 0 dB is bracketed by m_sync. It goes through SetAttValueInDBToHw, so it
            // writes code 0 to all three latches unless they already read back as 0.
            base.m_sync = true;
            CurrentValueInDB = 0.0;
            base.m_sync = false;
        } // Init

        #region LatchAssignable member implementation

        /// <summary>
        /// GetLatchMapping method, to return value of provided arg
        /// by finding the mapping in the Map<>
        /// </summary>
        /// <param name="arg">double</param>
        /// <returns>value, int</returns>
        public override int GetLatchMapping(double arg)
        {
            // Each of the three branches below replaces this starting value.
            int value = (int)InvalidLatchValue;

            // Requests are clamped before any map lookup, so only values strictly between 0 and 30
            // reach the dictionary.
            if (arg >= m_MaxValueInDB)
            {
                value = (int)m_maxLatchSetting;
            }
            else if (arg <= m_MinValueInDB)
            {
                value = (int)m_minLatchSetting;
            }
            else
            {
                // Rounds down to a step multiple. For example, 7 gives floor(3.5) = 3, then key 6,
                // then code 172. The product is a double, which matches the double keys the map
                // stores.
                int index = (int)Math.Floor(arg / m_StepValueInDB);
                value = m_ValueMap[m_StepValueInDB * index];
            }

            return value;
        } // GetLatchMapping

        #endregion // Latch member implementation

        /// <summary>
        /// protected method
        /// </summary>
        /// <param name="arg">double</param>
        /// <returns>true, bool</returns>
        protected bool SetAttValueInDBToHw(double arg)
        {
            // The whole write is refused if any of the three latches is locked, so this method
            // never writes one field of the code without the others.
            if (LowBandElecAttLatch.Lock ||
                HighBandElecAtt2And16Latch.Lock ||
                HighBandElecAtt4And8Latch.Lock )
            {
                return false;
            }

            uint latchSettingFromMap = (uint)this.GetLatchMapping(arg);

            if (latchSettingFromMap == InvalidLatchValue)
            {
                return false;
            }

            // for settling time, only update if update latch bits isn't the same
            // canceling bits we do not control
            uint attLatchRead1 = 0;
            this.HighBandElecAtt2And16Latch.Get(ref attLatchRead1);
            uint attLatchRead2 = 0;
            this.HighBandElecAtt4And8Latch.Get(ref attLatchRead2);
            uint attLatchRead3 = 0;
            this.LowBandElecAttLatch.Get(ref attLatchRead3);

            // canceling bits we do not control
            uint attLatchReadBits =
                ((attLatchRead2 << (int)AttenLatchBitsValue.HighEatt4And8Shift) |
                (attLatchRead1 << (int)AttenLatchBitsValue.HighEatt2And16Shift) |
                (attLatchRead3 << (int)AttenLatchBitsValue.LowEattShift));

            // If the requested code already matches the latches, nothing is written and no
            // settling is queued, but the method still returns true.
            if (latchSettingFromMap != attLatchReadBits)
            {
                // The settling time is computed from the old code before the writes, because
                // afterwards the latches would read back the new code.
                double settlingTime = this.GetSettlingTime(attLatchReadBits, latchSettingFromMap);
                // This splits the code across the three latches: the low nibble as is, bits 4-5
                // shifted down by 4 and bits 6-7 shifted down by 6. For example, 150 becomes 6, 1
                // and 2.
                uint latchWriteValue = latchSettingFromMap & (uint)AttenLatchBitsValue.EnableLowEattAllBits;
                LowBandElecAttLatch.Set(latchWriteValue);
                latchWriteValue = (latchSettingFromMap & (uint)AttenLatchBitsValue.EnableHighEatt2And16Bits) >>
                                (int)AttenLatchBitsValue.HighEatt2And16Shift;
                HighBandElecAtt2And16Latch.Set(latchWriteValue);
                latchWriteValue = (latchSettingFromMap & (uint)AttenLatchBitsValue.EnableHighEatt4And8Bits) >>
                                (int)AttenLatchBitsValue.HighEatt4And8Shift;
                HighBandElecAtt4And8Latch.Set(latchWriteValue);
                // The millisecond value times 1000 is cast to UInt32, which drops any fraction.
                // For example, 1.25 ms queues 1250 and 0.0015 ms queues 1.
                if (settlingTime > 0.0)
                {
                    // convert msec to usec for phys layer
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec( (UInt32)(settlingTime * 1000.0));
                }
            }

            // True means the latches now hold the code, either because they were written or
            // because they already matched.
            return true;
        } //SetAttValueInDBToHw


        /// <summary>
        /// protected method
        /// </summary>
        /// <param name="oldLatchSetting">uint</param>
        /// <param name="newLatchSetting">uint</param>
        /// <returns>maxSettlingTime, double</returns>
        protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting)
        {
            // Returns the largest settling time among the eight bits that differ between the two
            // codes, or 0.0 if none differ. For example, going from 0 dB (code 0) to 2 dB (code
            // 40, 0x28) changes bits 0x20 and 0x08. That gives the larger of the high band 2 dB
            // time and the low band 2 dB time.
            double maxSettlingTime = 0.0;

            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt2Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt2dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt4Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt4dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt8Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt8dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt16Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt16dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt2Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt2dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt4Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt4dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt8Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt8dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt16Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt16dB);

            return maxSettlingTime;
        } //GetSettlingTime

        /// <summary>
        /// protected method
        /// </summary>
        /// <param name="oldLatchSetting">uint</param>
        /// <param name="newLatchSetting">uint</param>
        /// <param name="enableLatchBits">uint</param>
        /// <param name="maxSettlingTime">double</param>
        /// <param name="currAttBitSettlingTime">double</param>
        /// <returns>maxSettlingTime, double</returns>
        protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
        {
            // A bit's time is considered only if that bit changes. A candidate equal to the
            // running maximum leaves it unchanged.
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
            {
                if (maxSettlingTime < currAttBitSettlingTime)
                {
                    maxSettlingTime = currAttBitSettlingTime;
                }
            }

            return maxSettlingTime;
        }  // CompareSettlingTime
    } // EconomyElecAttenuator
}  // namespace HADS
