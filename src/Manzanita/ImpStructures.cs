/*
 * Three ILatch adapters, each with one backing: a managed latch, a split field, or a bit range
 * inside a register's buffer. Every method passes straight through and returns the backing
 * object's bool result. All methods are virtual, so subclasses can intercept them.
 */
namespace HADS.Manzanita
{
    public class LatchImp : ILatch
	{
		private ManagedLatch	m_latch;

        public LatchImp(ManagedLatch latch)
		{
			m_latch = latch;
		}

		public virtual bool Get(ref uint value)
		{
			return m_latch.Get(ref value);
		}

		public virtual bool Get(ref ulong value)
		{
			return m_latch.Get(ref value);
		}

		public virtual bool Set(uint value)
		{
			return m_latch.Set(value);
		}
    }

	public class SplitFieldImp : ILatch
	{
		private ManzanitaSplitField	m_splitLatch;

	    public SplitFieldImp(ManzanitaSplitField latch)
		{
			m_splitLatch = latch;
		}

        public virtual bool Get(ref uint value)
		{
			return m_splitLatch.Get(ref value);
		}

		public virtual bool Get(ref ulong value)
		{
			return m_splitLatch.Get(ref value);
		}

		public virtual bool Set(uint value)
		{
			return m_splitLatch.Set(value);
		}
	}

	public class BufferImp : ILatch
	{
		private ManzanitaRegister   m_register;
		private ushort              m_start;
		private ushort              m_width;

		/// <summary>
		/// start and width select the bit range; they are stored as ushort, widened to uint for Get
		/// and passed unchanged to Set.
		/// </summary>
		public BufferImp(ManzanitaRegister mreg, ushort start, ushort width)
		{
			m_register = mreg;
			m_start    = start;
			m_width    = width;
		}

		public virtual bool Get(ref uint value)
		{
			return m_register.Get(ref value, (uint)m_start, (uint)m_width);
		}

		public virtual bool Get(ref ulong value)
		{
			return m_register.Get(ref value, (uint)m_start, (uint)m_width);
		}

		public virtual bool Set(uint value)
		{
			return m_register.Set(value, m_start, m_width);
		}
	}
}
