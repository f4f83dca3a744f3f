using System;
using System.Collections;
using Agilent.Physics;
using Agilent.Physics.Compensation;
using Agilent.Physics.Compensation.Attribute;
using Agilent.PhysicsServices.AlignDataManager;
using HADS;
using Agilent.Physics.Tags;

namespace HADS
{
	/// <summary>
	/// Keeps snapshots of the receiver flatness corrections for each step.
	/// </summary>
	[CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class FeldsparFlatnessSetCompensator : Compensator
	{
		public string ReceiverApiName;

		protected ReceiverApiWrapper m_ReceiverApi;
		/// <summary>
		/// Indexed by step, where a slot holding null or a non-flatness object counts as empty.
		/// </summary>
		private ArrayList m_set;

		public FeldsparFlatnessSetCompensator()
		{
			m_set = new ArrayList();
		}

		public override bool CompensationState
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

		public ArrayList FlatnessSet
		{
			get
			{
				return m_set;
			}
		}

		public override void Bind( HardwareManager hwMgr )
		{
			m_ReceiverApi = hwMgr.GetHardware( ReceiverApiName ) as ReceiverApiWrapper;
		}

		public override void Init()
		{
			m_CompensationState = true;
		}

		// Stores a copy of the current sets that are applied in
		// hardware under index "step"
		public void StoreSet( int step )
		{
			// Negative steps are ignored.
			if ( step >= 0 )
			{
				ReceiverFlatnessSet set = null;
				if ( step < m_set.Count )
				{
					set = m_set[step] as ReceiverFlatnessSet;
				}

				if ( set == null )
				{
					set = m_ReceiverApi.CurrentReceiverFlatnessSet.Clone() as ReceiverFlatnessSet;
					// An existing empty slot is replaced in place; otherwise Insert adds the set. It
					// throws when step is greater than Count, so steps must be stored without
					// gaps.
					if ( step < m_set.Count )
						m_set[step] = set;
					else
						m_set.Insert( step, set );
				}
				else
				{
					// Reuses the existing snapshot by copying into it instead of allocating a new
					// one.
					m_ReceiverApi.CurrentReceiverFlatnessSet.Copy( set );
				}
			}
		}

		//remove ll sets from hardware if there was a compenation correction down stream
		public void Flush()
		{
			// The stored snapshots in FlatnessSet are not affected.
			m_ReceiverApi.CurrentReceiverFlatnessSet = null;
		}

	}
}
