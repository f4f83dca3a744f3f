/*
 * Groups LC and SHF control registers so that Bind and Synchronize reach each one in array order;
 * Items must be set before either call.
 */
using Agilent.Physics;
using Agilent.SAPhysics.ExternalTiming;

namespace HADS.Manzanita
{
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]              
	public class LCAndSHFControlRegisterArr : LogicalMeasHW
	{
		/// <summary>
		/// Protected so subclasses can fill or read the array directly; Bind uses this field and
		/// Synchronize uses the Items property, which return the same array.
		/// </summary>
		protected LCAndSHFControlRegister[] m_items;

		public override void Bind(HardwareManager hwMgr)
		{
			for (int ii = 0; ii < m_items.Length; ii++)
			{
				m_items[ii].Bind(hwMgr);
			}
		}

		public void Synchronize()
		{
			for (int ii = 0; ii < Items.Length; ii++)
			{
				Items[ii].Synchronize();
			}
		}

		public LCAndSHFControlRegister[] Items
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
