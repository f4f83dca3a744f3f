/*
 * Joins two latches into one wider field: the coarse latch holds the high bits and the fine latch
 * holds the low FineBits bits. Set splits a value and writes coarse, then fine. The Get overloads
 * read both parts and reassemble them. Any failure raises ManzanitaRegisterException, so these
 * methods return true or throw.
 */
using System.Xml.Serialization;
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class ManzanitaSplitField
    {
        private ushort m_fineBits;
        private ushort m_coarseBits;

        private ManagedLatch ml_fine;
        private ManagedLatch ml_coarse;

        public ManzanitaSplitField(ManagedLatch coarseLatch,
            ManagedLatch fineLatch, ushort coarseBits,
            ushort fineBits)
        {
            ml_coarse = coarseLatch;
            ml_fine = fineLatch;

            m_coarseBits = coarseBits;
            m_fineBits = fineBits;
        }

        public bool Set(uint val)
        {
            uint fineMask = ((uint)(1 << m_fineBits)) - 1;
            uint coarseMask = ((uint)(1 << m_coarseBits)) - 1;

            // Example with CoarseBits 4 and FineBits 8: 0xABC splits into fine 0xBC and coarse
            // 0xA. Bits above the combined width are dropped.
            uint finevalue = val & fineMask;
            uint coarseValue = val >> m_fineBits;
            coarseValue &= coarseMask;

            // Short-circuit: if the coarse write fails, the fine latch is not written.
            if (!(ml_coarse.Set(coarseValue)) ||
                !(ml_fine.Set(finevalue)))
            {
                throw new ManzanitaRegisterException("Could not set the latch.");
            }

            return true;
        }

        public bool Get(ref uint val)
        {
            uint finevalue = 0;
            uint coarseValue = 0;
            if (!(ml_coarse.Get(ref coarseValue)) ||
                !(ml_fine.Get(ref finevalue)))
            {
                throw new ManzanitaRegisterException("Could not query the latch.");
            }

            val = ((coarseValue << m_fineBits) |
                (finevalue));
            return true;
        }

        public bool Get(ref ulong val)
        {
            uint finevalue = 0;
            uint coarseValue = 0;
            if (!(ml_coarse.Get(ref coarseValue)) ||
                !(ml_fine.Get(ref finevalue)))
            {
                throw new ManzanitaRegisterException("Could not query the latch.");
            }

            // Widened before shifting so coarse bits pushed past bit 31 are kept.
            val = (((ulong)coarseValue << m_fineBits) |
                (finevalue));
            return true;
        }
    }
}
