/*
 * Groups coefficient registers so that Bind and Synchronize reach each one in array order; Items
 * must be assigned before either call, and an empty array does nothing.
 */
using Agilent.Physics;
using Agilent.SAPhysics.ExternalTiming;

namespace HADS.Manzanita
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand this object to show its Items.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]              
	public class FlashAdcStageCoefficientsArr : LogicalMeasHW
	{
		private FlashAdcStageCoefficients[] m_items;
        public override void Bind(HardwareManager hwMgr)
		{
			for (int ii = 0; ii < Items.Length; ii++)
			{
				Items[ii].Bind(hwMgr);
			}
		}

		public void Synchronize()
		{
			for (int ii = 0; ii < Items.Length; ii++)
			{
				Items[ii].Synchronize();
			}
		}

		public FlashAdcStageCoefficients[] Items
		{
			set
			{
			    m_items = value;
			}
			get
			{
				return m_items;
			}
		}
	}
}
