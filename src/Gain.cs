//This file contains the following classes:
// 1. Gain

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Base for stepped gain/attenuator parts: maps dB values to latch codes through m_ValueMap and
    /// handles settling.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "Grandfathered in")]
    public abstract class Gain : LogicalMeasHW
    {

        #region public data member
        public ManagedLatch SettlingLatch;
        public ManagedLatch ValueLatch;

        /// <summary>
        /// A mapping table for value to latch setting
        /// </summary>
        /// <remarks>
        /// <para><b>ValueMap</b> indicates the value-latch setting relation.</para>
        /// </remarks>
        protected SerializableDictionary<double,int> m_ValueMap;                // End protected member
        protected double m_MinValueInDB;
        protected double m_MaxValueInDB;

        protected double m_HwMinValueInDB;
        protected double m_HwMaxValueInDB;
        
        protected double m_RefValueInDB;
        protected double m_StepValueInDB;
        protected int m_NumberOfAttenuatorSteps;
 
        protected int m_MinLatchSetting;
        protected int m_MaxLatchSetting;
        protected double m_SettlingInMilliSecs;

        /// <summary>
        /// The 1.6 microsecond default is the tick used to turn SettlingInMilliSecs into a
        /// settling-latch count.
        /// </summary>
        protected double m_SettlingPeriodDurationInSecs;
        
        #endregion

        #region constructor

        public Gain() :base()
        {
            m_ValueMap = new SerializableDictionary<double,int>();
            // Limits start at the double extremes, so no clamp applies until Min and Max are set.
            m_MinValueInDB = Double.MinValue;
            m_MaxValueInDB = Double.MaxValue;

            m_HwMinValueInDB = Double.MinValue;
            m_HwMaxValueInDB = Double.MaxValue;

            m_RefValueInDB = Double.MinValue;
            m_StepValueInDB = 0;
            m_NumberOfAttenuatorSteps = 0;  
            
            

            // Values that can eventually be initialized from HAD.cs file
            m_SettlingPeriodDurationInSecs = 1.6e-06;
   
        }

        #endregion

        #region properties

        #region properties CurrentValueInDB [public virtual double, read-write]

        public virtual double CurrentValueInDB
        {
            get
            {
                return GetCurrentValueInDB();
                
            } // End get
            
            set
            {
                SetCurrentValueInDB(value,false);

            } // End set
                
        } // End property

        #endregion

        #region property MinValueInDB [public virtual double, read-write]

        /// <summary>
        /// Specifies the minimum value of gain
        /// </summary>
        /// <remarks>
        /// <para><b>MinValueInDB</b> indicates the minimum value of gain.</para>
        /// <para>On set, look up the matching latch setting.</para>
        /// </remarks>
        public virtual double MinValueInDB
        {
            get
            {
                return m_MinValueInDB;
                
            } // End get
            
            set
            {
                if( ( value != m_MinValueInDB ) || ( Sync ) )
                {
                    m_MinValueInDB = value;
                    // A value missing from the map makes TryGetValue write 0, so the min latch
                    // setting becomes 0; fill the map first.
                    m_ValueMap.TryGetValue(value, out m_MinLatchSetting);
                }

            } // End set
                
        } // End property

        #endregion

        #region property MaxValueInDB [public, virtual double, read-write]

        /// <summary>
        /// Specifies the maximum value of gain
        /// </summary>
        /// <remarks>
        /// <para><b>MaxValueInDB</b> indicates the maximum value of gain.</para>
        /// <para>On set, look up the matching latch setting.</para>
        /// </remarks>
        public virtual double MaxValueInDB
        {
            get
            {
                return m_MaxValueInDB;
                
            } // End get
            
            set
            {
                if( ( value != m_MaxValueInDB ) || ( Sync ) )
                {
                    m_MaxValueInDB = value;
                    // Same rule as MinValueInDB: the map must hold the value or the latch setting
                    // silently becomes 0.
                    m_ValueMap.TryGetValue(value, out m_MaxLatchSetting);
                }

            } // End set
                
        } // End property

        #endregion

        #region HwMinValueInDB [public, virtual double, read-write]

        /// <summary>
        /// Provides hardware minimum limit
        /// </summary>
        public virtual double HwMinValueInDB
        {
            get
            {
                return m_HwMinValueInDB;
                
            } // End get
            
            set
            {
                if( ( value != m_HwMinValueInDB ) || ( Sync ) )
                {
                    m_HwMinValueInDB = value;
                }

            } // End set
                
        } // End property 

        #endregion

        #region HwMaxValueInDB [public, virtual double, read-write]

        /// <summary>
        /// Provides hardware maximum limit
        /// </summary>
        public virtual double HwMaxValueInDB
        {
            get
            {
                return m_HwMaxValueInDB;
                
            } // End get
            
            set
            {
                if( ( value != m_HwMaxValueInDB ) || ( Sync ) )
                {
                    m_HwMaxValueInDB = value;
                    
                }

            } // End set
                
        } // End property 

        #endregion

        #region property RefValueInDB [public virtual double, read-write]

        /// <summary>
        /// Represents the reference value of gain
        /// </summary>
        /// <remarks>
        /// <para><b>RefValueInDB</b> indicates the reference value of gain.</para>
        /// </remarks>
        public virtual double RefValueInDB
        {
            get
            {
                return m_RefValueInDB;
                
            } // End get
            
            set
            {
                if( ( value != m_RefValueInDB ) || ( Sync ) )
                {
                    m_RefValueInDB = value;
                }

            } // End set
                
        } // End property

        #endregion

        #region property StepValueInDB [public virtual double, read-write]

        /// <summary>
        /// Indicates the step size of gain
        /// </summary>
        /// <remarks>
        /// <para><b>StepValueInDB</b> indicates the step size of gain.</para>
        /// </remarks>
        public virtual double StepValueInDB
        {
            get
            {
                return m_StepValueInDB;
                
            } // End get
            
            set
            {
                if( ( value != m_StepValueInDB ) || ( Sync ) )
                {
                    m_StepValueInDB = value;
                        
                    
                }
            } // End set
                
        } // End property

        #endregion
		
		#region property NumberOfAttenuatorSteps [public, virtual int, read-only]

        public virtual int NumberOfAttenuatorSteps
        {
            get
            {
                // Inclusive count; e.g. 0 to 30 dB in 2 dB steps gives 16. A zero step makes the
                // division infinite or NaN.
                int noOfGainSteps = (int)( (m_MaxValueInDB - m_MinValueInDB) / m_StepValueInDB) + 1;

                return noOfGainSteps;
                
            } // End get
            
        } // End property

        #endregion

        #region property SettlingInMilliSecs [public virtual short, read-write]

        /// <summary>
        /// Gets/Sets the settling time number, in body if a settling latch is emitted on
        /// target, the value will be scaled to latch setting before assigned.
        /// </summary>
        /// <remarks>
        /// <para><b>SettlingInMilliSecs</b> indicates the settling time.</para>
        /// </remarks>
        public virtual double SettlingInMilliSecs
        {
            get
            {
                return m_SettlingInMilliSecs;
                
            } // End get
            
            set
            {
                // The millisecond value is stored even when no settling latch is bound.
                m_SettlingInMilliSecs = value;

                if( SettlingLatch != null && SettlingLatch.Bound )
                {
                    // Scale the settling time as a factor of the the latch
                    // period duration...
                    ulong settlingDuration = (ulong)(value/1000/m_SettlingPeriodDurationInSecs);

                    // Flush the latch with the latest value...
                    SettlingLatch.Set(settlingDuration);

                }   // End if... SettlingLatch
                
            } // End set
                
        } // End property

        #endregion

        #region property Locked [public virtual bool, read-write]

        /// <summary>
        /// Gets/lock/unlocks the attenuator setting
        /// </summary>
        /// <remarks>
        /// <para>While <b>Locked</b> is true, any atteunator set call should return
        /// directly.</para>
        /// </remarks>
        public virtual bool Locked
        {
            get
            {
                // Reports unlocked when the value latch is null or unbound, and setting the lock
                // then does nothing.
                bool lockState = false;

                if( ValueLatch != null && ValueLatch.Bound )
                {
                    lockState = ValueLatch.Lock;

                }   // End if... bound

                return lockState;

            }   // End get

            set
            {
                if( ValueLatch != null && ValueLatch.Bound )
                {
                    ValueLatch.Lock = value;

                }   // End if... bound

            }   // End set

        }   // End property

        #endregion

        #region property SettlingPeriodDurationInSecs [public, double, read-write]

        public double SettlingPeriodDurationInSecs
        {
            get
            {
                return m_SettlingPeriodDurationInSecs;
                
            } // End get
            
            set
            {
                m_SettlingPeriodDurationInSecs = value;
            } // End set
                
        } // End property

        #endregion
        
        #region property ValueMap [public SerializableDictionary, read-write]
        /// <summary>
        /// A mapping table for value to latch setting
        /// </summary>
        /// <remarks>
        /// <para><b>ValueMap</b> indicates the value-latch setting relation.</para> 
        /// </remarks>
        public SerializableDictionary<double,int> ValueMap
        {
            get
            {
                return m_ValueMap;
                
            } // End get
            
            set
            {
                m_ValueMap = value;
            } // End set
                
        } // End property
        #endregion
        #endregion

        #region Bind method

        public override void Bind( HardwareManager hardwareManager )
        {
            BindBaseLatches( hardwareManager ); 

        }                                                   // End bind method

        #endregion

        #region public virtual methods

        #region public virtual double GetCurrentValueInDB()

        /// <summary>
        /// Reads the latch back and maps it to dB, so the result reflects hardware, not the last
        /// requested value.
        /// </summary>
        public virtual double GetCurrentValueInDB()
        {
            double attenuationInDB = 0;
            int    latchSetting = 0;

            latchSetting = GetLatchValue();

            latchSetting = MaskOutDontCareBits(latchSetting);
            
            attenuationInDB = GetValueMapping(latchSetting);

            return attenuationInDB;
        }

        #endregion

        #region public virtual void SetCurrentValueInDB(double valueInDB, bool settleNow)

        /// <remarks>
        /// <para><b>SetValueInDB</b> set the gain setting to the <paramref name="valueInDB"/></para>
        /// </remarks>	
        public virtual void SetCurrentValueInDB(double valueInDB, bool settleNow)
        {
            // if is locked, just return
            if( Locked )
            {
                return;
            }

            //get the latch settings and set only when out of range
            if (valueInDB >= m_MaxValueInDB) 
            {
                valueInDB = m_MaxValueInDB;  
            } 
            else if(valueInDB <= m_MinValueInDB)
            {
                valueInDB = m_MinValueInDB;
            }

            int oldLatchValue = GetLatchValue();

            // A value between map entries maps to the latch setting of the nearest map entry.
            int newLatchValue = GetLatchMapping(valueInDB);

            // Don't set the latch for nothing...
            if( oldLatchValue != newLatchValue )
            {
                SetLatch(newLatchValue);

                if(SettlingInMilliSecs > 0)
                {

                    // Without a settling latch the delay comes from software: wait now, or queue
                    // microseconds for later.
                    if( null == SettlingLatch )
                    {
                        if( settleNow )
                        {
                            FlushIoBuffers();

                            // Wait for settling time passed... in second
                            SystemTimer.Tarry(m_SettlingInMilliSecs/1000.0);

                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint) (m_SettlingInMilliSecs*1000) );
                        }   // End if... else... settleNow

                    }
                    else
                    {

                        // With a settling latch the hardware times the delay, so only the IO flush
                        // is needed.
                        FlushIoBuffers();

                    }   // End if... else... latch not null

                }   // End if... settling necessary

            }   // End if... latch changed

        } // End SetCurrentValueInDB

        #endregion

        #region public virtual int GetLatchValue()

        public virtual int GetLatchValue()
        {
            Int32 latchPatternInt = 0;

            ValueLatch.Get(ref latchPatternInt);

            return latchPatternInt;
        }

        #endregion

        #region public virtual void SetLatchValue(int latchValue)

        public virtual void SetLatchValue(int latchValue)
        {
            SetLatchValue( latchValue, false );
        }

        #endregion

        #region public virtual void SetLatchValue(int latchValue, bool settleNow)

        public virtual void SetLatchValue(int latchValue, bool settleNow)
        {
            // Latch codes not in the map trip the debug assert and are ignored in release builds.
            System.Diagnostics.Debug.Assert( m_ValueMap.ContainsValue(latchValue) );

            // if is locked, just return
            if( Locked )
            {
                return;
            }

            if( m_ValueMap.ContainsValue(latchValue) )
            {
                SetLatch(latchValue);

                if(SettlingInMilliSecs > 0)
                {
                    if( null == SettlingLatch )
                    { 
                        if( settleNow )
                        {
                            FlushIoBuffers();

                            // Wait for settling time passed...
                            SystemTimer.Tarry(m_SettlingInMilliSecs/1000.0);
                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint) (m_SettlingInMilliSecs*1000) );
                        }   // End if... else... settleNow

                    }
                    else
                    {

                        FlushIoBuffers();

                    }   // End if... else... latch not null

                }   // End if... settling necessary

            } // End if... contain

        }

        #endregion

        public virtual int GetLatchMapping(double valueInDB)
        {
            int latchValue = 0;

            // Out-of-range values use the cached min/max latch settings rather than the map.
            if (valueInDB >= m_MaxValueInDB) 
            {
                latchValue = m_MaxLatchSetting;
            } 
            else if (valueInDB <= m_MinValueInDB)
            {
                latchValue = m_MinLatchSetting; 
            }    
            else
            {
                if (!m_ValueMap.TryGetValue(valueInDB, out latchValue))
                {
                    double nearestDistance = Double.MaxValue;
                    foreach (KeyValuePair<double,int> kvp in m_ValueMap)
                    {
                        if (Math.Abs(kvp.Key - valueInDB) < nearestDistance)
                        {
                            nearestDistance = Math.Abs(kvp.Key - valueInDB);
                            latchValue = kvp.Value;
                        }
                    }
                }
            }

            return latchValue;
        }


        public virtual double GetValueMapping(int latchValue)
        {
        	double valueInDB = 0;

            // Assumes latch codes rise with dB; maps with a reversed ordering need an override.
            if (latchValue >= m_MaxLatchSetting) 
            {
                valueInDB = m_MaxValueInDB;
            } 
            else if (latchValue <= m_MinLatchSetting)
            {
                valueInDB = m_MinValueInDB;
            } 
            else
            {
                // Linear reverse lookup; an unmapped code returns 0 dB.
                foreach (KeyValuePair<double,int> kvp in m_ValueMap)
                {
                    if (kvp.Value == latchValue)
                    {
                        valueInDB = kvp.Key;
                        break;
                    }   
                }
            }

        	return valueInDB;
        }

        #region protected virtual int MaskOutDontCareBits(int latchValue)
        
        protected virtual int MaskOutDontCareBits(int latchValue)
        {
            return latchValue;
        }

        #endregion

        #region public virtual double GetAttenuatorSettingFromIndex(int index)

        public virtual double GetAttenuatorSettingFromIndex(int index)
        {
            return 0.0; 
        }

        #endregion
        #region public methods

        #region protected virtual void SetLatch(int latchValue)

        protected virtual void SetLatch(int latchValue)
        {
            ValueLatch.Set(latchValue);
        }

        #endregion

        #endregion

        #region protected methods

        #region protected void BindBaseLatches( HardwareManager hardwareManager )

        protected void BindBaseLatches( HardwareManager hardwareManager )
        {
            ValueLatch.Bind( hardwareManager );

            if( null != SettlingLatch )
            {
                SettlingLatch.Bind( hardwareManager );
            }

        }                                                   // End BindBaseLatches

        #endregion


        #region protected void InitValueMap(double valueInDB, int latchValue)

        protected void InitValueMap(double valueInDB, int latchValue)
        {
            // Assigns by key, so a duplicate dB value overwrites the earlier latch code.
            m_ValueMap[valueInDB] = latchValue;
        }
        #endregion
               #endregion
        #endregion



    }
}
