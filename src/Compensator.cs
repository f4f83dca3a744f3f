using System;
using System.Collections;
using Agilent.Physics;



namespace HADS
{
	public abstract class Compensator : LogicalMeasHW 
	{
        public string CorrectionName;
        /// <summary>
        /// Compensation starts on until a subclass or RecallState changes it.
        /// </summary>
        protected bool m_CompensationState = true;
        private CompensatorTypeAttribute m_TypeAttribute;

        /// <summary>
        /// Constructor
        /// </summary>
        public Compensator()
            : base()
        {

            // Read once per instance from the concrete subclass, so a subclass without the
            // attribute reports the Unknown types below.
            m_TypeAttribute = Attribute.GetCustomAttribute(GetType(), typeof(CompensatorTypeAttribute)) as CompensatorTypeAttribute;
        }

        /// <summary>
        /// Determines whether metrology is compensated by this Compensator.
        /// True if compensation is on.
        /// </summary>
        public virtual bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                m_CompensationState = value;
            }
        }

        /// <summary>
        /// Categorical purpose of the affect of this compensator type (see CompensatorType for types).
        /// </summary>
        public virtual CompensatorAttributeType.CompensatorType CompensationType
        {
            get
            {
                CompensatorAttributeType.CompensatorType type = CompensatorAttributeType.CompensatorType.UnknownCompensator;
                if (null != m_TypeAttribute)
                {
                    type = m_TypeAttribute.CompensationType;
                }
                return type;
            }
        }

        /// <summary>
        /// FPGA Implementation purpose (see CompensatorImplementationType for types)
        /// </summary>
        public virtual CompensatorAttributeType.CompensatorImplementationType ImplementationType
        {
            get
            {
                CompensatorAttributeType.CompensatorImplementationType type = CompensatorAttributeType.CompensatorImplementationType.UnknownCompensation;
                if (null != m_TypeAttribute)
                {
                    type = m_TypeAttribute.ImplementationType;
                }
                return type;
            }
        }

        /// <summary>
        /// Saves the compensation state to the stateTable
        /// </summary>
        /// <param name="stateTable">Hash table in which to save compensation state.</param>
        public virtual void SaveState(Hashtable stateTable)
        {
            // Hashtable.Add throws on a duplicate key, so two compensators sharing a Name cannot
            // both save into one table.
            stateTable.Add(Name, CompensationState);
        }

        /// <summary>
        /// Gets the saved  microwave instrument compensation state from 
        /// the stateTable
        /// </summary>
        /// <param name="stateTable">stateTable from which to load compensation state</param>
        public virtual void RecallState(Hashtable stateTable)
        {
            // A name missing from the table leaves the current state unchanged rather than
            // resetting it.
            if (stateTable.ContainsKey(Name))
            {
                // The stored value must be a bool; the cast throws for any other type, and for
                // null.
                CompensationState = (bool)stateTable[Name];
            }
        }
	}
}
