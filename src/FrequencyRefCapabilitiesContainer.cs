using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ReferenceCapabilities;
using System;
using System.Collections;

namespace HADS
{
	/// <summary>
	/// This class is used as a logical container for the frequency reference
	/// capabilities of the hardware.  The values are kept in a hash table and
	/// the external reference limits are kept in sync with the HW capabilities
	/// calibration data.
	/// </summary>
	public class FrequencyRefCapabilitiesContainer : LogicalMeasHW
	{
        /// <summary>
        /// Holds every capability value keyed by property name, and values are boxed objects that
        /// the typed getters unbox.
        /// </summary>
        private Hashtable m_HashTable;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FrequencyRefCapabilitiesContainer()
		{
            m_HashTable = new Hashtable();
            //set defaults
            RefTimebaseDACBitness = 14;
		}

        /// <summary>
        /// If the ReferenceTimebase DAC is not available, the DAC on the
        /// AA (26 bit) is used instead.  Otherwise, this is 14 bit.
        /// </summary>
        public virtual int RefTimebaseDACBitness
        {
            // A missing key or a stored value of another type reads back as 0, which is why the
            // constructor stores a default of 14.
            get { return GetIntValue("RefTimebaseDACBitness"); }
            set { SetValue("RefTimebaseDACBitness", value); }
        }

    	/// <summary>
        /// Is the External reference lock bandwidth path wide available?
        /// </summary>
        public virtual bool IsExtRefLockBWPathWideAvailable
        {
            get { return GetBoolValue("IsExtRefLockBWPathWideAvailable"); }
            set { SetValue("IsExtRefLockBWPathWideAvailable", value); }
        }
		/// <summary>
		/// Is the External reference lock bandwidth path x wide available?
		/// </summary>
		public virtual bool IsExtRefLockBWPathXWideAvailable
		{
			get { return GetBoolValue("IsExtRefLockBWPathXWideAvailable"); }
			set { SetValue("IsExtRefLockBWPathXWideAvailable", value); }
		}
        /// <summary>
        /// Is the external reference pulse capable?
        /// </summary>
        public virtual bool ExtRefPulseCapable
        {
            get { return GetBoolValue("ExtRefPulseCapable"); }
            set { SetValue("ExtRefPulseCapable", value); }
        }
			
		/// <summary>
		/// Specifies the allowed list of reference frequency sources
		/// </summary>
		public virtual FrequencyReferenceType[] RefFreqSource
		{
			// Returns null when the key is missing or the stored value is not a
			// FrequencyReferenceType array.
			get {return GetFreqSourceArray("RefFreqSource");}
			set { SetValue("RefFreqSource", value); }
		}

        /// <summary>
        /// This is the minimum supported externally fed refernce frequency value
        /// </summary>
        public virtual double MinExtRefFreq
        {
            // Reads 0.0 until it is set or until a HWCapabilities row change event arrives.
            get { return GetDoubleValue("MinExtRefFreq"); }
            set { SetValue("MinExtRefFreq", value); }
        }

        /// <summary>
        /// This is the maximum supported externally fed refernce frequency value
        /// </summary>
        public virtual double MaxExtRefFreq
        {
            get { return GetDoubleValue("MaxExtRefFreq"); }
            set { SetValue("MaxExtRefFreq", value); }
        }

		/// <summary>
		/// This method binds the hardware manager to this object
		/// </summary>
		/// <param name="hardwareManager">HardwareManager object</param>
		public override void Bind(HardwareManager hardwareManager)
		{
			//subscribe to the HwCapabilitiesCalFile element changed event
			HwCapabilitiesCalFile hw_table = (HwCapabilitiesCalFile)m_AlignDataFactory.GetCalFile("HWCapabilities");
            // Values are only pushed on change events, and nothing reads the current table at bind
            // time, so the limits stay at their defaults until the first change.
            hw_table.ItemChanged += new HwCapabilitiesCalFile.ItemChangedEventHandler(HWCapabilitiesRowChanged);
		}

		/// <summary>
		/// This method init's the object
		/// </summary>
		public override void Init()
		{}

        /// <summary>
        /// This returns the live table rather than a copy, so edits by callers bypass SetValue and
        /// show through every property.
        /// </summary>
        public Hashtable GetHashTable()
        {
            return m_HashTable;
        }

        private void SetValue(string key, object newValue)
        {
            // Inserts the key on first use and replaces the value afterwards, so duplicate keys
            // never throw.
            if (m_HashTable.ContainsKey(key))
            {
                m_HashTable[key] = newValue;
            }
            else
            {
                m_HashTable.Add(key, newValue);
            }
        }

        private string GetStringValue(string key)
        {
            string result;
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // The as operator yields null instead of throwing for a non-string value, so a
                    // wrong type returns null rather than an empty string.
                    result = m_HashTable[key] as string;
                }
                catch
                {
                    result = "";
                }
            }
            else
            {
               result = "";
            }

            return result;
        }

        private int GetIntValue(string key)
        {
            int result;
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // Unboxing needs an exact int, so a stored long or short throws and falls back
                    // to 0.
                    result = (int)m_HashTable[key];
                }
                catch
                {
                    result = 0;
                }
            }
            else
            {
                result = 0;
            }

            return result;
        }

        private double GetDoubleValue(string key)
        {
            double result;
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // Unboxing needs an exact double, so an int stored under a double key reads
                    // back as 0.0.
                    result = (double)m_HashTable[key];
                }
                catch
                {
                    result = 0.0;
                }
            }
            else
            {
                result = 0.0;
            }

            return result;
        }

        private bool GetBoolValue(string key)
        {
            bool result;
            if (m_HashTable.Contains(key))
            {
                try
                {
                    // A missing key and a value of the wrong type both read as false, so a false
                    // result cannot tell an absent capability from an unset one.
                    result = (bool)m_HashTable[key];
                }
                catch
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        private FrequencyReferenceType[] GetFreqSourceArray(string key)
        {
            FrequencyReferenceType[] result;

            if (m_HashTable.Contains(key))
            {
                try
                {
                    result = m_HashTable[key] as FrequencyReferenceType[];
                }
                catch
                {
                    result = null;
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

		/// <summary>
		///This method is the event handler for changes in the Hw data, intended to keep the
        ///extref data min/max values synced to HwCapabilities.
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The HwCapabilitiesChangedEventArgs object</param>
		private void HWCapabilitiesRowChanged(object sender, HwCapabilitiesChangedEventArgs e)
		{
			// Only the min/max external reference limits are copied, and the other capabilities
			// are left untouched by row changes.
			if(e!=null)
			{
				//grab new values for extref and pass them along to the updated subscribers
				this.MinExtRefFreq = e.Row.MinExtRefFreq;
				this.MaxExtRefFreq = e.Row.MaxExtRefFreq;		
			}
		}
	}
}
