/*
 * Groups a pipeline's coefficient array, gain and offset into one register, and collects such
 * registers in an array. Binding flows downward: the array passes the hardware manager to each
 * register, which binds itself first and then binds its three latch helpers through a
 * LatchHelperHardwareManager built around itself. All three latch helpers and the items array must
 * be assigned before Bind or Synchronize runs.
 */
using System.Linq;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class CmosPipelineCoefficients : ManzanitaRegister
    {
        private SignedFixedPointLatchHelperArr m_coeffs;
        private SignedFixedPointLatchHelper m_gain;
        private SignedFixedPointLatchHelper m_offset;

        public CmosPipelineCoefficients()
        {

        }

        // Bind: Creates a LatchHelperHardwareManager object from the given hwMgr object and this object.
        // This latch helper manager object is then used to bind the subsequent objects in this class.
        public override void Bind(HardwareManager hwMgr)
        {
            // Base binding runs before any helper binds, so the register is set up before the
            // wrapper built from it is used.
            base.Bind(hwMgr);
            LatchHelperHardwareManager hwm = new LatchHelperHardwareManager(hwMgr, this);
            m_coeffs.Bind(hwm);
            m_gain.Bind(hwm);
            m_offset.Bind(hwm);
        }

        public SignedFixedPointLatchHelperArr Coeffs
        {
            get { return m_coeffs; }
            set { m_coeffs = value; }
        }
        
        public SignedFixedPointLatchHelper Gain
        {
            get { return m_gain; }
            set { m_gain = value; }
        }
        
        public SignedFixedPointLatchHelper Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }
    }

    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand this array to show its items.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CmosPipelineCoefficientsArr: LogicalMeasHW
    {
        private CmosPipelineCoefficients[] m_items;
        
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                m_items[i].Bind(hwMgr);
            }
        }
        
        public void Synchronize()
        {
            // Items are synchronized in array order; an empty array does nothing.
            for (int idx = 0; idx < Items.Length; idx++)
            {
                Items[idx].Synchronize();
            }
        }

        public CmosPipelineCoefficients[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
   }
}
