namespace HADS
{
    /// <summary>
    /// A Fibonacci linear feedback shift register of Length bits (at most 31). Each step gives out
    /// the lowest bit, and the parity of the tapped bits enters at the top. ManzanitaAdc reads
    /// Length bits ahead from it to build its dither and chop values, then puts Current back.
    /// </summary>
    public class Lfsr
    {
        private readonly int m_Length;
        private readonly int m_Taps;
        private int m_Current;

        /// <param name="length">Register length in bits, 1 to 31.</param>
        /// <param name="taps">Mask of the bits whose parity is fed back.</param>
        /// <param name="seed">Start state; an all-zero state would never leave zero.</param>
        public Lfsr(int length, int taps, int seed)
        {
            m_Length = length;
            m_Taps = taps & Mask;
            Current = seed;
        }

        private int Mask
        {
            get { return (int)((1u << m_Length) - 1); }
        }

        /// <summary>The register state, kept to Length bits.</summary>
        public int Current
        {
            get { return m_Current; }
            set { m_Current = value & Mask; }
        }

        public int Length
        {
            get { return m_Length; }
        }

        /// <summary>Steps the register once and returns the bit shifted out.</summary>
        public bool NextBit()
        {
            int tapped = m_Current & m_Taps;
            int parity = 0;
            while (tapped != 0)
            {
                parity ^= tapped & 1;
                tapped >>= 1;
            }
            bool output = (m_Current & 1) != 0;
            m_Current = (m_Current >> 1) | (parity << (m_Length - 1));
            return output;
        }
    }
}
