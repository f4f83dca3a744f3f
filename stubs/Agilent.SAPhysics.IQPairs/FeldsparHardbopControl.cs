// Stand-in for the I/Q pairs library's hardbop request (outside HADS): the client's tables of the
// receiver's state. CurrentStateTable is filled with the settings as they are, NewStateTable holds
// the settings the client wants changed (key: FeldsparHardbopContext string form, value: the
// setting), and DoApply asks for the changes to be sent to the hardware at once.
using System.Collections;

namespace Agilent.SAPhysics.IQPairs
{
    public class FeldsparHardbopControl
    {
        private readonly Hashtable m_CurrentStateTable = new Hashtable();
        private readonly Hashtable m_NewStateTable = new Hashtable();

        public FeldsparHardbopControl()
        {
            DoApply = true;
        }

        public Hashtable CurrentStateTable
        {
            get { return m_CurrentStateTable; }
        }

        public Hashtable NewStateTable
        {
            get { return m_NewStateTable; }
        }

        public bool DoApply { get; set; }

        public void ClearCurrentState()
        {
            m_CurrentStateTable.Clear();
        }

        public void ClearNewState()
        {
            m_NewStateTable.Clear();
        }
    }
}
