/*
 * Wraps hardware latches behind typed value properties. LatchHelper.Bind picks one backend and
 * stores it in m_latch: a single named latch, a coarse/fine latch pair joined by
 * ManzanitaSplitField, or a region of the register held by LatchHelperHardwareManager, given by
 * Start and Bits. Subclasses read that backend as unsigned, two's-complement signed, on/off,
 * 64-bit signed or fixed-point values, and their Bind overrides compute default ranges from Bits.
 * The signed and unsigned helpers also expose Exponent and Mantissa views for FloatLatchHelper.
 * The array and matrix classes bind their elements in order, and Bind must run before any Value
 * access.
 */
using System;
using System.Xml.Serialization;
using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// Carries both sources Bind needs: the hardware manager for named latches and the register for
    /// register-backed fields.
    /// </summary>
    public class LatchHelperHardwareManager
    {
        private HardwareManager m_hwMgr;
        private ManzanitaRegister m_reg;
        public LatchHelperHardwareManager(HardwareManager hwMgr, ManzanitaRegister reg)
        {
            m_hwMgr = hwMgr;
            m_reg = reg;
        }

        public HardwareManager HardwareManager
        {
            get
            {
                return m_hwMgr;
            }
        }

        public ManzanitaRegister ManzanitaRegister
        {
            get
            {
                return m_reg;
            }
        }

    }

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class LatchHelper
    {
        public LatchHelper()
        {
        }

        public LatchHelper(ushort bits)
        {
            m_bits = bits;
        }


        /// <summary>
        /// The backend is chosen by precedence. A set LatchName wins even when coarse and fine
        /// names are also set. The split pair needs both names. Otherwise the helper falls back to
        /// Start and Bits inside the register. If a named latch fails to bind,
        /// ManzanitaRegisterException is thrown before m_latch is assigned.
        /// </summary>
        public virtual void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            if (LatchName != null)
            {
                ManagedLatch tempLatch = new ManagedLatch(LatchName);
                tempLatch.Bind(lhHwMgr.HardwareManager);
                if (tempLatch.Bound)
                {
                    m_latch = new LatchImp(tempLatch);

                }
                else
                {
                    throw new ManzanitaRegisterException(String.Format("Unable to bind latch {0}", LatchName));
                }
            }
            else if (CoarseLatchName != null && FineLatchName != null)
            {
                ManagedLatch coarseLatch = new ManagedLatch(CoarseLatchName);
                ManagedLatch fineLatch = new ManagedLatch(FineLatchName);
                coarseLatch.Bind(lhHwMgr.HardwareManager);
                fineLatch.Bind(lhHwMgr.HardwareManager);
                if (coarseLatch.Bound && fineLatch.Bound)
                {
                    ManzanitaSplitField msf = new ManzanitaSplitField(coarseLatch,
                        fineLatch, CoarseBits, FineBits);
                    m_latch = new SplitFieldImp(msf);

                }
                else
                {
                    // If the coarse latch bound, the fine one must have failed. Otherwise the
                    // coarse name is reported, including when both failed.
                    string failedToBind = coarseLatch.Bound ?
                        fineLatch.Name : coarseLatch.Name;

                    throw new ManzanitaRegisterException(String.Format("Unable to bind latch {0}", failedToBind));

                }
                // The split width replaces any configured Bits, so overrides that derive ranges
                // from Bits after base.Bind see the combined width. For example, CoarseBits 4 and
                // FineBits 8 give Bits 12.
                Bits = (ushort)(CoarseBits + FineBits);
            }
            else
            {
                // Start is read only on this path; the named-latch paths ignore it.
                m_latch = new BufferImp(lhHwMgr.ManzanitaRegister,
                    Start, Bits);

            }
        }

        #region Members

        /// <summary>
        /// Null until Bind assigns a backend; each Value accessor in the subclasses dereferences
        /// it.
        /// </summary>
        protected ILatch m_latch;

        // latch name
        private string m_latchName;

        // xml serializer can't handle properties of type ILatch

        [System.ComponentModel.Browsable(false)]
        public string LatchName
        {
            get
            {
                return m_latchName;
            }
            set
            {
                m_latchName = value;
            }
        }

        private string m_coarseLatchName;
        [System.ComponentModel.Browsable(false)]
        public string CoarseLatchName
        {
            get
            {
                return m_coarseLatchName;
            }
            set
            {
                m_coarseLatchName = value;
            }
        }

        private string m_fineLatchName;
        [System.ComponentModel.Browsable(false)]
        public string FineLatchName
        {
            get
            {
                return m_fineLatchName;
            }
            set
            {
                m_fineLatchName = value;
            }
        }

        /// <summary>
        /// Field width that several subclasses use for default ranges and sign extension.
        /// </summary>
        private ushort m_bits;
        [System.ComponentModel.Browsable(false)]
        public ushort Bits
        {
            get
            {
                return m_bits;
            }
            set
            {
                m_bits = value;
            }
        }

        private ushort m_start;
        [System.ComponentModel.Browsable(false)]
        public ushort Start
        {
            get
            {
                return m_start;
            }
            set
            {
                m_start = value;
            }
        }

        private ushort m_coarseBits;
        [System.ComponentModel.Browsable(false)]
        public ushort CoarseBits
        {
            get
            {
                return m_coarseBits;
            }
            set
            {
                m_coarseBits = value;
            }
        }

        private ushort m_fineBits;
        [System.ComponentModel.Browsable(false)]
        public ushort FineBits
        {
            get
            {
                return m_fineBits;
            }
            set
            {
                m_fineBits = value;
            }
        }




        #endregion

    }

    public class UnsignedLatchHelper : LatchHelper,
        IExponent, IMantissa
    {
        public UnsignedLatchHelper()
        {
        }

        public UnsignedLatchHelper(ushort bits)
            : base(bits)
        {
        }

        /// <summary>
        /// Defaults apply only while both bounds are zero, so values placed in CustomMax or
        /// CustomMin before Bind are kept. The shift is done in long so Bits 32 yields 4294967295;
        /// Bits 8 yields 255.
        /// </summary>
        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            if (m_max == 0 && m_min == 0)
            {
                m_max = (uint)((1L << ((int)Bits)) - 1L);
                m_min = 0;
            }
        }


        public override string ToString()
        {
            return String.Format("Value = {0}, Max = {1}, Min = {2}",
                Value, Max, Min);
        }

        public uint Value
        {
            get
            {
                uint val = 0;
                // A failed read throws, so callers never receive the 0 placeholder.
                if (!(m_latch.Get(ref val)))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                return val;
            }
            set
            {
                if (!(m_latch.Set(value)))
                    throw new ManzanitaRegisterException("Could not set the latch.");
            }
        }

        /// <summary>
        /// m_min backs Min and m_max backs Max despite where they are declared. CustomMin and
        /// CustomMax read and write the same two fields.
        /// </summary>
        private uint m_min;
        public uint Max
        {
            get
            {
                return m_max;
            }
        }

        private uint m_max;
        public uint Min
        {
            get
            {
                return m_min;
            }
        }

        private bool m_exponentNegate;
        public bool ExponentNegate
        {
            get
            {
                return m_exponentNegate;
            }
            set
            {
                m_exponentNegate = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public uint CustomMax
        {
            get
            {
                return m_max;
            }
            set
            {
                m_max = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public uint CustomMin
        {
            get
            {
                return m_min;
            }
            set
            {
                m_min = value;
            }
        }

        /// <summary>
        /// With ExponentNegate set, the latch holds the magnitude: raw 3 reads as -3, and writing
        /// -3 stores 3.
        /// </summary>
        public virtual int Exponent
        {
            get
            {
                int val = (int)this.Value;
                return m_exponentNegate ? -val : val;
            }
            set
            {
                value = m_exponentNegate ? -value : value;
                this.Value = (uint)value;
            }
        }

        /// <summary>
        /// Negation also flips the range. A raw range of 0..7 gives ExponentMax 0 and ExponentMin
        /// -7.
        /// </summary>
        public virtual int ExponentMax
        {
            get
            {
                return m_exponentNegate ?
                    -((int)Min) : (int)Max;
            }
        }

        public virtual int ExponentMin
        {
            get
            {
                return m_exponentNegate ?
                    -((int)Max) : (int)Min;
            }
        }


        public virtual double Mantissa
        {
            set
            {
                // Convert.ToUInt32 rounds to the nearest integer with ties to even, and throws
                // OverflowException for values outside the uint range, such as -1. The mantissa
                // range is not checked here.
                Value = Convert.ToUInt32(value);
            }
            get
            {
                return Value;
            }
        }

        public virtual double MantissaMax
        {
            get
            {
                return Max;
            }
        }

        public virtual double MantissaMin
        {
            get
            {
                return Min;
            }
        }
    }

    /// <summary>
    /// LatchHelper object that assumes the encoding for 0-->Off, 1--> OOn
    /// to emulate an on/off switch
    /// </summary>

    public class OnOffLatchHelper : UnsignedLatchHelper
    {
        /// <summary>
        /// A width of 1 makes the default range 0..1 once bound.
        /// </summary>
        public OnOffLatchHelper()
            : base(1)
        {
        }

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
        }

        /// <summary>
        /// The raw latch value is cast to Enable, and back to uint on write, with no range check.
        /// </summary>
        public Enable Assert
        {
            get
            {
                return (Enable)Value;
            }
            set
            {
                Value = (uint)value;
            }
        }
        public override string ToString()
        {
            return String.Format("Assert = {0}", Assert.ToString());
        }
    }

    public class SignedLatchHelper : LatchHelper,
        IExponent, IMantissa
    {
        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            if (m_max == 0 && m_min == 0)
            {
                // The default range is the full two's-complement span: Bits 8 gives max 127 and
                // min ~127 = -128.
                m_max = ((1 << (Bits - 1)) - 1);
                m_min = ~m_max;
            }
        }


        public override string ToString()
        {
            return String.Format("Value = {0}, Max = {1}, Min = {2}",
                Value, Max, Min);
        }

        public int Value
        {
            get
            {
                uint val = 0;
                if (!(m_latch.Get(ref val)))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                int ret = (int)val;

                // Convert from m_bits bit 2's complement
                // (binary xor is its own inverse)
                int negator = 1 << (Bits - 1);
                // Example with Bits 4 and negator 8: raw 14 gives (14 ^ 8) − 8 = 6 − 8 = −2, while
                // raw 5 gives 13 − 8 = 5.
                ret = (ret ^ negator) - negator;
                return ret;
            }
            set
            {
                // Negative values are passed to the latch as their 32-bit two's-complement
                // pattern; for example, −2 becomes 0xFFFFFFFE.
                if (!(m_latch.Set((uint)value)))
                    throw new ManzanitaRegisterException("Could not set the latch.");
            }
        }

        /// <summary>
        /// As in UnsignedLatchHelper, m_min backs Min and m_max backs Max.
        /// </summary>
        private int m_min;
        public int Max
        {
            get
            {
                return m_max;
            }
        }

        private int m_max;
        public int Min
        {
            get
            {
                return m_min;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public int CustomMax
        {
            get
            {
                return m_max;
            }
            set
            {
                m_max = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public int CustomMin
        {
            get
            {
                return m_min;
            }
            set
            {
                m_min = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual int Exponent
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual int ExponentMax
        {
            get
            {
                return Max;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual int ExponentMin
        {
            get
            {
                return Min;
            }
        }


        [System.ComponentModel.Browsable(false)]
        public virtual double Mantissa
        {
            set
            {
                // Convert.ToInt32 rounds ties to even, so 2.5 becomes 2 and 3.5 becomes 4. It
                // throws OverflowException outside the int range.
                Value = Convert.ToInt32(value);
            }
            get
            {
                return Value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual double MantissaMax
        {
            get
            {
                return Max;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual double MantissaMin
        {
            get
            {
                return Min;
            }
        }
    }

    /// <summary>
    /// Has no Bind override and no setter, so it only reads whichever backend the base Bind picked.
    /// </summary>
    public class ReadOnlyLatchHelper : LatchHelper
    {
        public uint Value
        {
            get
            {
                uint val = 0;
                if (!(m_latch.Get(ref val)))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                return val;
            }
        }

        public override string ToString()
        {
            return String.Format("Value = {0}",
                Value);
        }

    }

    // For latches with bitwidth >= 32 clk ie. (CtrEnClockCounter, CtrEpClockCounter, CtrSysClockCounter)
    public class ReadOnlyBigLatchHelper : LatchHelper
    {
        long m_mask;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);

            // The mask is the field's sign bit. It stays zero until Bind runs, and with a zero
            // mask Value returns the raw bits unchanged.
            m_mask = (1L << (Bits - 1));
        }

        public override string ToString()
        {
            return String.Format("Value = {0}",
                Value);
        }

        public long Value
        {
            get
            {
                ulong val = 0;
                // Uses the 64-bit Get so that fields wider than 32 bits are read whole.
                if (!(m_latch.Get(ref val)))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                long ret = (long)val;
                // Sign-extends the read. With Bits 40 the mask is 2^39, so a raw value with only
                // bit 39 set reads as −2^39.
                ret = (ret ^ m_mask) - m_mask;
                return ret;
            }
        }

    }

    /// <summary>
    /// Hides the base Max and Min with fractional values and routes Mantissa through FloatValue, so
    /// a FloatLatchHelper built on this helper works in scaled units rather than raw counts.
    /// </summary>
    public class UnsignedFixedPointLatchHelper : UnsignedLatchHelper
    {
        byte m_fractionalBits;
        double m_multiplier;
        double m_max;
        double m_min;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            // FractionalBits must be set before Bind; later changes do not update the multiplier
            // or the range. Example: Bits 12 and FractionalBits 4 give multiplier 16 and max
            // (uint)(4095 / 16) = 255, dropping the .9375.
            m_multiplier = Math.Pow(2, FractionalBits);
            m_max = (uint)(base.Max/m_multiplier);
            // Min is zero here whatever CustomMin holds on the base.
            m_min = 0;
        }


        public override string ToString()
        {
            return String.Format("Value = {0}, Max = {1}, Min = {2}",
                FloatValue, Max, Min);
        }

        public double FloatValue
        {
            get
            {
                double val = Value;
                val /= m_multiplier;
                return val;
            }
            set
            {
                // Rounds to the nearest count: 3.3 × 16 = 52.8 becomes 53, which reads back as 53
                // / 16 = 3.3125. Math.Round sends ties to even.
                uint val = (uint)Math.Round(value * m_multiplier);
                this.Value = val;
            }
        }

        public double Max
        {
            get
            {
                return m_max;
            }
        }

        public double Min
        {
            get
            {
                return m_min;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public byte FractionalBits
        {
            get
            {
                return m_fractionalBits;
            }
            set
            {
                m_fractionalBits = value;
            }
        }

        public override double Mantissa
        {
            set
            {
                FloatValue = value;
            }
            get
            {
                return FloatValue;
            }
        }

        public override double MantissaMax
        {
            get
            {
                return Max;
            }
        }

        public override double MantissaMin
        {
            get
            {
                return Min;
            }
        }
    }

    public class SignedFixedPointLatchHelper : SignedLatchHelper
    {
        byte m_fractionalBits;
        double m_multiplier;
        double m_max;
        double m_min;
        /// <summary>
        /// Set only by the Max and Min setters, so bounds assigned before Bind survive it.
        /// </summary>
        bool m_maxInitialized;
        bool m_minInitialized;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            m_multiplier = Math.Pow(2, FractionalBits);
            if (!m_maxInitialized)
            {
                // Unlike the unsigned variant, the scaled bounds keep their fraction. Bits 8 and
                // FractionalBits 4 give 127 / 16 = 7.9375 and −128 / 16 = −8.
                m_max = (base.Max / m_multiplier);
            }
            if (!m_minInitialized)
            {
                m_min = (base.Min / m_multiplier);
            }
        }


        public override string ToString()
        {
            return String.Format("Value = {0}, Max = {1}, Min = {2}",
                FloatValue, Max, Min);
        }

        public double FloatValue
        {
            get
            {
                double val = Value;
                val /= m_multiplier;
                return val;
            }
            set
            {
                // Rounded, then written through the signed Value setter; for example, −1.25 with
                // multiplier 16 writes −20.
                int val = (int)Math.Round(value * m_multiplier);
                this.Value = val;
            }
        }

        public double Max
        {
            get
            {
                return m_max;
            }
            set
            {
                m_maxInitialized = true;
                m_max = value;
            }
        }

        public double Min
        {
            get
            {
                return m_min;
            }
            set
            {
                m_minInitialized = true;
                m_min = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public byte FractionalBits
        {
            get
            {
                return m_fractionalBits;
            }
            set
            {
                m_fractionalBits = value;
            }
        }

        public override double Mantissa
        {
            set
            {
                FloatValue = value;
            }
            get
            {
                return FloatValue;
            }
        }

        public override double MantissaMax
        {
            get
            {
                return Max;
            }
        }

        public override double MantissaMin
        {
            get
            {
                return Min;
            }
        }
    }

    ///
    /// Latch Helper Arrays
    ///

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UnsignedLatchHelperArr
    {
        private UnsignedLatchHelper[] m_items;

        /// <summary>
        /// Binds elements in index order. An exception from one element stops the loop and leaves
        /// later elements unbound. Items must be assigned before this is called.
        /// </summary>
        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int i = 0; i < Items.Length; ++i)
                Items[i].Bind(lhHwMgr);
        }

        public UnsignedLatchHelper[] Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }
    }

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class SignedLatchHelperArr
    {
        private SignedLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int i = 0; i < Items.Length; ++i)
                Items[i].Bind(lhHwMgr);
        }

        /// <summary>
        /// The returned arrays hold the same helper objects, not copies, so exponent and mantissa
        /// writes through them reach the bound latches. Their types match the parallel arrays that
        /// FloatLatchHelperArr takes.
        /// </summary>
        public IExponent[] GetExponentArray()
        {
            IExponent[] ret = new IExponent[Items.Length];
            for (int i = 0; i < Items.Length; ++i)
                ret[i] = Items[i];
            return ret;
        }

        public IMantissa[] GetMantissaArray()
        {
            IMantissa[] ret = new IMantissa[Items.Length];
            for (int i = 0; i < Items.Length; ++i)
                ret[i] = Items[i];
            return ret;
        }

        public SignedLatchHelper[] Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }
    }

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class OnOffLatchHelperArr
    {
        private OnOffLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int i = 0; i < Items.Length; ++i)
                Items[i].Bind(lhHwMgr);
        }

        public OnOffLatchHelper[] Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }
    }

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UnsignedFixedPointLatchHelperArr
    {
        private UnsignedFixedPointLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int i = 0; i < Items.Length; ++i)
                Items[i].Bind(lhHwMgr);
        }

        public UnsignedFixedPointLatchHelper[] Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }
    }

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class SignedFixedPointLatchHelperArr
    {
        private SignedFixedPointLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int i = 0; i < Items.Length; ++i)
                Items[i].Bind(lhHwMgr);
        }

        public SignedFixedPointLatchHelper[] Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }
    }

    ///
    /// Latch Helper Matrices
    ///

    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]

    public class OnOffLatchHelperMat
    {
        private OnOffLatchHelperArr[] m_items;

        /// <summary>
        /// Each row's Bind binds its own elements, so the matrix is bound row by row.
        /// </summary>
        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int i = 0; i < Items.Length; ++i)
                Items[i].Bind(lhHwMgr);
        }

        public OnOffLatchHelperArr[] Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }
    }

    ///
    /// Exceptions
    ///

    public class ManzanitaRegisterException : Exception
    {
        /// <summary>
        /// Thrown by LatchHelper.Bind when a named latch fails to bind, and by the Value accessors
        /// when a latch read or write reports failure.
        /// </summary>
        public ManzanitaRegisterException(string msg)
            : base(msg)
        {
        }
    }



}
