/*
 * Holds one trigger output's requested settings: data type, trigger source, output type and
 * polarity. A new instance defaults to IQPairs, TriggerNone, Disabled and Normal. copyFrom
 * overwrites an existing instance in place, which lets a holder keep the same object and refresh
 * its contents. Equals and GetHashCode both work from the same four fields, so equal instances
 * hash alike.
 */
using System;

namespace HADS
{
    [Serializable]
    public class TriggerOutConfig
    {
        /// <summary>
        /// TriggerOutManager picks a router from this value. FreqCount and ListSequence have no
        /// case there and fall to its default branch.
        /// </summary>
        public enum TriggerOutDataType
        {
            SweptBuckets,
            IQPairs,
            FreqCount,
            BBIQ,
            WBIQ,
            ListSequence
        
        }//enum

        private TriggerOutDataType m_TriggerOutDataSetting;
        private Agilent.Physics.TriggerSource m_TriggerSourceSetting;
        private Agilent.Physics.TriggerOutType m_TriggerOutSetting;
        private Agilent.Physics.TriggerOutPolarity m_TriggerOutPolaritySetting;

        public TriggerOutConfig()
        {
            m_TriggerOutDataSetting = TriggerOutDataType.IQPairs;
            m_TriggerSourceSetting = Agilent.Physics.TriggerSource.TriggerNone;
            m_TriggerOutSetting = Agilent.Physics.TriggerOutType.Disabled;
            m_TriggerOutPolaritySetting = Agilent.Physics.TriggerOutPolarity.Normal;
        }

        public TriggerOutDataType TriggerOutDataSetting
        {
            get { return m_TriggerOutDataSetting; }
            set { m_TriggerOutDataSetting = value; }
            
        }
        public Agilent.Physics.TriggerSource TriggerSourceSetting
        {
            get { return m_TriggerSourceSetting; }
            set { m_TriggerSourceSetting = value; }

        }

        public Agilent.Physics.TriggerOutType TriggerOutSetting
        {
            get { return m_TriggerOutSetting; }
            set { m_TriggerOutSetting = value; }

        }

        public Agilent.Physics.TriggerOutPolarity TriggerOutPolaritySetting
        {
            get { return m_TriggerOutPolaritySetting; }
            set { m_TriggerOutPolaritySetting = value; }

        }

        /// <summary>
        /// A null source leaves this instance unchanged and throws nothing.
        /// </summary>
        public void copyFrom(TriggerOutConfig source)
        {
            if (source != null)
            {
                this.m_TriggerOutDataSetting = source.m_TriggerOutDataSetting;
                this.m_TriggerSourceSetting = source.m_TriggerSourceSetting;
                this.m_TriggerOutSetting = source.m_TriggerOutSetting;
                this.m_TriggerOutPolaritySetting = source.m_TriggerOutPolaritySetting;
            }
        }

        /// <summary>
        /// Returns false for null or for any object that is not a TriggerOutConfig; otherwise all
        /// four fields must match.
        /// </summary>
        public override bool Equals(object arg)
        {
            TriggerOutConfig other = arg as TriggerOutConfig;
            if (other == null)
            {
                return false;
            }
            return (((m_TriggerOutDataSetting == other.m_TriggerOutDataSetting) &&
                     (m_TriggerSourceSetting == other.m_TriggerSourceSetting) &&
                     (m_TriggerOutSetting == other.m_TriggerOutSetting) &&
                     (m_TriggerOutPolaritySetting == other.m_TriggerOutPolaritySetting)));
        }

        /// <summary>
        /// Packs the fields at bit offsets 0, 4, 12 and 20, OR-ing them together. For example, BBIQ
        /// (3) with source 0, type 0 and a polarity of value 1 gives 3 | (1 &lt;&lt; 20) = 1048579.
        /// Because the setters and copyFrom change these fields, an instance's hash changes with
        /// them.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = (int)m_TriggerOutDataSetting |
                       ((int)m_TriggerSourceSetting << 4) |
                       ((int)m_TriggerOutSetting << 12) |
                       ((int)m_TriggerOutPolaritySetting << 20);
            return hash;
        }
    }
}
