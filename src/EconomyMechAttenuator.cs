namespace HADS
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Mechanical Attenuator object for the Economy hardware
    /// </summary>
    public class EconomyMechAttenuator : Gain
    {
        /// <summary>
        /// The value is two bits: bit 1 is the 10 dB section and bit 0 is the 20 dB section.
        /// Setting both gives 3, which is 30 dB.
        /// </summary>
        private const uint m_maxLatchSetting = 3;
        private const uint m_minLatchSetting = 0;
        /// <summary>
        /// This is the sentinel for a failed lookup, and it must differ from every latch value
        /// stored in the map.
        /// </summary>
        private const uint InvalidLatchValue = 15;
        
        private enum AttenLatchBitsValue
        {
            EnableMatt10Bits = 0x2, // bit-1
            EnableMatt20Bits = 0x1, // bit-0
            Matt10Shift = 1,
            Matt20Shift = 0,
        }

        /// <summary>
        /// fields
        /// </summary>
        public ManagedLatch MechAtt10Latch;
        public ManagedLatch MechAtt20Latch;
        protected double m_SettlingInMilliSecsFixedAtt10dB;
        protected double m_SettlingInMilliSecsFixedAtt20dB;
        private HardwareStatistics m_hardwareStatistics;
        
        /// <summary>
        /// constructor
        /// </summary>
        public EconomyMechAttenuator() : base()
        {
            // setting are between 0 to 3, increamental little by little
            base.InitValueMap(30, 3);
            // The 20 dB entry sets bit 0 and the 10 dB entry sets bit 1, so the dB value and the
            // latch value are not in numeric order.
            base.InitValueMap(20, 1);
            base.InitValueMap(10, 2);
            base.InitValueMap(0, 0);

            base.MaxValueInDB = 30;
            base.MinValueInDB = 0;
            // With a 10 dB step, any request is rounded down to a multiple of 10. For example, 25
            // dB uses the 20 dB section.
            base.StepValueInDB = 10;

            // This stays null until Bind runs. A setting change before Bind, or a Bind that does
            // not find HardwareStatistics, fails at the counter increment.
            m_hardwareStatistics = null;
        }

        #region Gain Abstract member implementation

        /// <summary>
        /// CurrentValueInDB property, getter & setter, 
        /// value is in dB
        /// </summary>
        public override double CurrentValueInDB
        {
            get
            {
                double dbValue = 0.0;

                // read latch
                uint latchRead1 = 0;
                this.MechAtt10Latch.Get(ref latchRead1);
                uint latchRead2 = 0;
                this.MechAtt20Latch.Get(ref latchRead2);

                // The 10 dB latch goes to bit 1 and the 20 dB latch to bit 0, matching the map's
                // encoding. A value not found in the map reads as 0 dB.
                uint attLatch = (latchRead1 << (int)AttenLatchBitsValue.Matt10Shift) |
                    (latchRead2 << (int)AttenLatchBitsValue.Matt20Shift);

                foreach (KeyValuePair<double, int> entry in base.m_ValueMap)
                {
                    if (entry.Value == attLatch)
                    {
                        dbValue = entry.Key;
                        break;
                    }
                }

                return dbValue;
            }

            set
            {
                this.SetAttValueInDBToHw(value);
            }
        } // CurrentValueInDB

        #endregion // Gain member implementation

        /// <summary>
        /// Public accessor. SettlingInMilliSecsFixedAtt10dB property
        /// </summary>
        public virtual double SettlingInMilliSecsFixedAtt10dB
        {
            get { return m_SettlingInMilliSecsFixedAtt10dB; }
            set { m_SettlingInMilliSecsFixedAtt10dB = value; }
        } //SettlingInMilliSecsFixedAtt10dB
        
        /// <summary>
        /// Public accessor. SettlingInMilliSecsFixedAtt20dB property
        /// </summary>
        public virtual double SettlingInMilliSecsFixedAtt20dB
        {
            get { return m_SettlingInMilliSecsFixedAtt20dB; }
            set { m_SettlingInMilliSecsFixedAtt20dB = value; }
        } //SettlingInMilliSecsFixedAtt20dB


        /// <summary>
        /// Bind methods, to bind required subsystem and hw in this module
        /// but, for higher level hw access must come from higher level entity
        /// </summary>
        /// <param name="hwMgr">HardwareManager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            MechAtt10Latch.Bind(hwMgr);
            MechAtt20Latch.Bind(hwMgr);
            // The cast uses "as", so a missing or mismatched entry leaves this null rather than
            // throwing here.
            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
        } // Bind
        
        
        /// <summary>
        /// init method, to allow object to set its own initialised state
        /// </summary>
        /// 
        public override void Init()
        {
            base.m_sync = true;
            // put it back to original st for now
            CurrentValueInDB = 10.0;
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
            int value = (int)InvalidLatchValue;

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
                // The request is rounded down to a step multiple. For example, 19 dB gives index 1
                // and key 10, which is latch 2.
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
            // If either latch is locked, the whole change is refused, so the two sections are
            // never set to mismatched values.
            if (MechAtt10Latch.Lock || MechAtt20Latch.Lock)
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
            this.MechAtt10Latch.Get(ref attLatchRead1);
            uint attLatchRead2 = 0;
            this.MechAtt20Latch.Get(ref attLatchRead2);
            
            uint attLatchReadBits = (attLatchRead1 << (int)AttenLatchBitsValue.Matt10Shift) |
                (attLatchRead2 << (int)AttenLatchBitsValue.Matt20Shift);
            
            if (latchSettingFromMap != attLatchReadBits)
            {
                // Settling time must be computed before the writes, while the read-back still
                // holds the old setting.
                double settlingTime = this.GetSettlingTime(attLatchReadBits, latchSettingFromMap);
                
                uint latchWriteValue = latchSettingFromMap & (uint)AttenLatchBitsValue.EnableMatt20Bits;
                // The 20 dB latch is written before the 10 dB latch. Each latch receives a single
                // bit shifted down to bit 0.
                MechAtt20Latch.Set(latchWriteValue);
                latchWriteValue = (latchSettingFromMap & (uint)AttenLatchBitsValue.EnableMatt10Bits )>>
                    (int)AttenLatchBitsValue.Matt10Shift;
                MechAtt10Latch.Set(latchWriteValue);
                
                if (settlingTime > 0.0)
                {
                    // convert msec to usec for phys layer
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec( (UInt32)(settlingTime * 1000.0));
                }
                
                // Each mechanical section whose bit changes adds one to its wear counter. A change
                // from 10 to 20 dB flips both bits and so counts both.
                if (this.CheckAttenCards(attLatchReadBits, latchSettingFromMap, (uint)AttenLatchBitsValue.EnableMatt10Bits) == true)
                {
                    m_hardwareStatistics.Increment10dBAtten();
                }
                
                if (this.CheckAttenCards(attLatchReadBits, latchSettingFromMap, (uint)AttenLatchBitsValue.EnableMatt20Bits) == true)
                {
                    m_hardwareStatistics.Increment20dBAtten();
                }               
                
            }
            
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
            double maxSettlingTime = 0.0;
            
            // The wait is the longer of the two sections' settling times, taken only over the
            // sections that change.
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt10Bits, maxSettlingTime, m_SettlingInMilliSecsFixedAtt10dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt20Bits, maxSettlingTime, m_SettlingInMilliSecsFixedAtt20dB);
            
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
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
            {
                if (maxSettlingTime < currAttBitSettlingTime)
                {
                    maxSettlingTime = currAttBitSettlingTime;
                }
            }
            
            return maxSettlingTime;
        }  // CompareSettlingTime
        
        protected bool CheckAttenCards(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits)
        {
            // This returns true only when the masked bits differ. The wear counters depend on that
            // to count real switch operations.
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
            {
                return true;
            }
            return false;
        }  // CheckAttenCards
        
    } // EconomyMechAttenuator

} // namespace HADS
