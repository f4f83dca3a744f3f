/*
 * Holds an array of radix converter control registers and binds each one in index order. Items
 * must be assigned, with no null entries, before Bind runs. An empty array binds nothing.
 */
using Agilent.Physics;
using System.ComponentModel;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class to implement an array of the RadixConverterControlRegister class
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RadixConverterControlRegisterArr : LogicalMeasHW
    {
        private RadixConverterControlRegister[] m_items;

        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                m_items[i].Bind(hwMgr);
            }
        }

        public RadixConverterControlRegister[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }

}
