using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// This class is responsible for setting 8 bit DAC values and settling times.
	/// </summary>
	public class Dac8Bit : LogicalMeasHW
	{
		// ---------------------------------------------
		//                Instance Variables
		// ---------------------------------------------
		public ManagedLatch DacLatch;
        /// <summary>
        /// This is the latch write width in bytes: 1, 2, 4 or 8 pick a typed Set, and any other
        /// value writes the int.
        /// </summary>
        protected int m_Size;
		int m_MinDacValue;
		int m_MaxDacValue;
		// Milliseconds
		double m_SettlingInMilliSecs;

		// ---------------------------------------------
		//                Class Methods
		// ---------------------------------------------
		
        /// <summary>
		/// Constructor.
		/// </summary>
		public Dac8Bit()
		{
            m_Size = 1;
			m_MinDacValue = 0;
			m_MaxDacValue = 255;
		}

        /// <summary>
        /// Returns the current DAC value.  Setting a value limits it to
        /// m_MinDacValue..m_MaxDacValue and queues the defined settling time
        /// (see <see cref="SetCurrentDacValue"/>).
        /// </summary>
		public int CurrentDacValue
		{
            get
            {
                int readVal = 0;
                // This reads back the latch value and does not return the limited value last
                // requested.
                DacLatch.Get(ref readVal);
                return readVal;
            }
			set
			{
				this.SetCurrentDacValue(value, false);
				
			}
		}

        /// <summary>
        /// This is a way of forcing the setting even if the value
        /// does not change.  Useful for setting startup parameters.
        /// </summary>
		public int ForceCurrentDacValue
        {
			set
			{
				// Limits the value to the configured range, for example 300 becomes 255 on an
				// 8-bit DAC, and then always writes, with no change check, lock check or settling
				// time.
				if( value > m_MaxDacValue)
				{
					value = m_MaxDacValue;
				}
				if( value < m_MinDacValue)
				{
					value = m_MinDacValue;
				}
                switch (m_Size)
                {
                    case 1:
                        {
                            DacLatch.Set((byte)value);
                            break; 
                        }
                    case 2:
                        {
                            DacLatch.Set((ushort)value);
                            break;
                        }
                    case 4:
                        {
                            DacLatch.Set((uint)value);
                            break;
                        }
                    case 8:
                        {
                            DacLatch.Set((ulong)value);
                            break;
                        }
                    default:
                        {
                            DacLatch.Set(value);
                            break;
                        }
                }
            }
        }

		/// <summary>
		/// Returns the minimum value of a DAC or allows setting
		/// the minimum.
		/// </summary>
		public int MinDacValue
		{
			get	{return m_MinDacValue;}
			set
			{
                // With Sync set, the value is stored even when it is unchanged, and when unchanged
                // it is a no-op either way.
                if (value != m_MinDacValue || this.Sync) 
				{
					m_MinDacValue = value;
				}
			}
		}

		/// <summary>
		/// Returns the maximum value of a dac or allows setting
		/// its maximum value.
		/// </summary>
		public int MaxDacValue
		{
			get	{return m_MaxDacValue;}
			set
			{
                if (value != m_MaxDacValue || this.Sync) 
				{
					m_MaxDacValue = value;
				}
			}
		}

		/// <summary>
		/// Returns the settling time of a DAC or allows
		/// setting of the settling time.
		/// </summary>
		public double SettlingInMilliSecs
		{
			get {return m_SettlingInMilliSecs;}
			set
			{
				if( value != m_SettlingInMilliSecs || m_sync)
				{
					m_SettlingInMilliSecs = value;
				}
			}
		}

		/// <summary>
		/// Binds the ManagedLatch instance variables.
		/// </summary>
		/// <param name="hardwareManager">the hardware manager instance</param>
		public override void Bind(HardwareManager hardwareManager)
		{
			DacLatch.Bind(hardwareManager);
		}

    	/// <summary>
    	/// This method sets the current DAC value.  When the value changes,
    	/// the settling time is either waited for now or queued.
    	/// </summary>
    	/// <param name="value">The dac value to set, note that this value
    	/// is limited to the minimum or maximum value of the dac</param>
    	/// <param name="settleNow">Forces the big bang to settle for
    	/// the dac settling time now (bypasses the queue)</param>
        public void SetCurrentDacValue(int value, bool settleNow) 
    	{
			// A locked latch causes this method to return without writing anything or queuing any
			// settling time.
			if( DacLatch.Lock ) 
			{
				return;
			}

            if(value > m_MaxDacValue)
            {
                value = m_MaxDacValue;
            }
            if (value < m_MinDacValue)
			{
                value = m_MinDacValue;
			}

            int prevVal = 0;
            DacLatch.Get(ref prevVal);
			// When the limited value equals the latch contents, nothing is written and no settling
			// time is queued.
			if( prevVal != value ) 
			{
                switch (m_Size)
                {
                    case 1:
                        {
                            DacLatch.Set((byte)value);
                            break;
                        }
                    case 2:
                        {
                            DacLatch.Set((ushort)value);
                            break;
                        }
                    case 4:
                        {
                            DacLatch.Set((uint)value);
                            break;
                        }
                    case 8:
                        {
                            DacLatch.Set((ulong)value);
                            break;
                        }
                    default:
                        {
                            DacLatch.Set(value);
                            break;
                        }
                }

			    if( this.SettlingInMilliSecs > 0 ) 
			    {
                    if (settleNow)
                    {
                        FlushIoBuffers();
					    // The milliseconds are converted to seconds for Tarry, for example 3 ms
					    // becomes 0.003 s, and the buffers are flushed first so the write has
					    // reached hardware before the wait.
					    SystemTimer.Tarry(this.SettlingInMilliSecs / 1000.0);
                    }
                    else
                    {
                        // The milliseconds are converted to microseconds, for example 3 ms becomes
                        // 3000 µs, and the cast truncates any fraction.
                        m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(this.SettlingInMilliSecs * 1000));
                    }
			    }
			}
    	} // end of SetCurrentDacValue(int value)
	}
}
