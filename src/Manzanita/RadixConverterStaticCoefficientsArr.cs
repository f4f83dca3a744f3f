/*
 * Holds an array of radix converter static coefficient registers. Bind and Synchronize each walk
 * the items in index order and call the same method on every entry. Items must be assigned, with
 * no null entries, before either call.
 */
using Agilent.Physics;
using System.ComponentModel;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class to implement an array of the RadixConverterStaticCoefficients class
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RadixConverterStaticCoefficientsArr : LogicalMeasHW
    {
        private RadixConverterStaticCoefficients[] m_items;

        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                m_items[i].Bind(hwMgr);
            }
        }

        /// <summary>
        /// The work is left to each register's own Synchronize, called once per item in array
        /// order.
        /// </summary>
        public void Synchronize()
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Synchronize();
            }
        }

        public RadixConverterStaticCoefficients[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }

}
