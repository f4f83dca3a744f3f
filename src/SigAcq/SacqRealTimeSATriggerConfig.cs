/*
 * Trigger configuration for real-time spectrum analysis that adds two updates-per-trigger counts,
 * one a user value and one stored separately, plus a trigger delay counted in slices. copyFrom
 * copies the base trigger fields first, then these three only when the source is the same type, so
 * copying from a plain trigger config leaves them unchanged.
 */
using System.ComponentModel;
using Agilent.Physics;

#pragma warning disable CS1591 

namespace HADS.SigAcq
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show this object's properties as an
    /// expandable node.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SacqRealTimeSATriggerConfig : SacqTriggerConfig
    {
        #region public properties
        public uint UserUpdatesPerTrigger
        {
            get { return m_UserUpdatesPerTrigger; }
            set { m_UserUpdatesPerTrigger = value; }
        }
        public uint UpdatesPerTrigger
        {
            get { return m_UpdatesPerTrigger; }
            set { m_UpdatesPerTrigger = value; }
        }
        public uint TriggerDelaySlices
        {
            get { return m_TriggerDelaySlices; }
            set { m_TriggerDelaySlices = value; }
        }
        #endregion
        #region private properties
        private uint m_UpdatesPerTrigger;
        private uint m_UserUpdatesPerTrigger;
        private uint m_TriggerDelaySlices;
        #endregion

        #region public functions

        public override void copyFrom(SacqTriggerConfig source)
        {
            base.copyFrom(source);
            SacqRealTimeSATriggerConfig s = source as SacqRealTimeSATriggerConfig;
            if (s != null)
            {
                m_UpdatesPerTrigger = s.UpdatesPerTrigger;
                m_UserUpdatesPerTrigger = s.UserUpdatesPerTrigger;
                m_TriggerDelaySlices = s.TriggerDelaySlices;
            }
        }

        #endregion
    }
}
