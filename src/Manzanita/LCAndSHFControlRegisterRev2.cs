/*
 * Extends the base LC and SHF control register with latch helpers for the past-2 and past-3 dither
 * corrections, a timing correction and four dynamic linearity coefficients with a shared scale
 * exponent. Callers assign each helper through its setter, and set TimingPrescale, before calling
 * Bind. Bind then binds every helper to one LatchHelperHardwareManager for this register. It also
 * builds three float views, each pairing a signed correction helper with an unsigned scale helper
 * and a prescale. CalculateDynamicLinearityCorrectorCoeffs uses the helpers' Min and Max ranges to
 * turn four raw coefficients into scaled values and one exponent.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace HADS.Manzanita
{
    public class LCAndSHFControlRegisterRev2 : LCAndSHFControlRegister
    {
        /// <summary>
        /// Each Corr/Scale pair below (past 2, past 3, timing) is combined in Bind into the
        /// matching FloatLatchHelper field.
        /// </summary>
        private SignedLatchHelper m_shfDitherCorrPast2;
        private UnsignedLatchHelper m_shfDitherScalePast2;
        private SignedLatchHelper m_shfDitherCorrPast3;
        private UnsignedLatchHelper m_shfDitherScalePast3;
        private SignedLatchHelper m_shfTimingCorr;
        private UnsignedLatchHelper m_shfTimingScale;
        private SignedFixedPointLatchHelper m_shfHDDp;
        private SignedFixedPointLatchHelper m_shfHDpDp;
        private SignedFixedPointLatchHelper m_shfHDDDp;
        private SignedFixedPointLatchHelper m_shfHDDpDp;
        private SignedLatchHelper m_shfHDDScale;
        private FloatLatchHelper m_shfDitherPast2Float;
        private FloatLatchHelper m_shfDitherPast3Float;
        private FloatLatchHelper m_shfTimingFloat;
        /// <summary>
        /// Only read by Bind, as an int passed by value, so changing it after Bind does not affect
        /// m_shfTimingFloat.
        /// </summary>
        private int m_timingPrescale;

        public LCAndSHFControlRegisterRev2()
            : base()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // One manager instance is shared by all eleven helpers, so each of them is tied to
            // this register.
            LatchHelperHardwareManager lh = new LatchHelperHardwareManager(hwMgr, this);
            // Each field must already be assigned, or this call on null throws
            // NullReferenceException.
            m_shfDitherCorrPast2.Bind(lh);
            m_shfDitherScalePast2.Bind(lh);
            m_shfDitherCorrPast3.Bind(lh);
            m_shfDitherScalePast3.Bind(lh);
            m_shfTimingCorr.Bind(lh);
            m_shfTimingScale.Bind(lh);
            m_shfHDDp.Bind(lh);
            m_shfHDpDp.Bind(lh);
            m_shfHDDDp.Bind(lh);
            m_shfHDDpDp.Bind(lh);
            m_shfHDDScale.Bind(lh);

            // The float views are rebuilt on every Bind and stay null before the first one, so
            // these getters return null until then.
            m_shfDitherPast2Float = new FloatLatchHelper(m_shfDitherCorrPast2, m_shfDitherScalePast2, this.ShfPrescale);
            m_shfDitherPast3Float = new FloatLatchHelper(m_shfDitherCorrPast3, m_shfDitherScalePast3, this.ShfPrescale);
            m_shfTimingFloat = new FloatLatchHelper(m_shfTimingCorr, m_shfTimingScale, this.TimingPrescale);
        }

        public SignedLatchHelper ShfDitherCorrPast2
        {
            get { return m_shfDitherCorrPast2; }
            set { m_shfDitherCorrPast2 = value; }
        }

        public UnsignedLatchHelper ShfDitherScalePast2
        {
            get { return m_shfDitherScalePast2; }
            set { m_shfDitherScalePast2 = value; }
        }

        public FloatLatchHelper ShfDitherPast2Float
        {
            get
            {
                return m_shfDitherPast2Float;
            }
        }

        public SignedLatchHelper ShfDitherCorrPast3
        {
            get { return m_shfDitherCorrPast3; }
            set { m_shfDitherCorrPast3 = value; }
        }

        public UnsignedLatchHelper ShfDitherScalePast3
        {
            get { return m_shfDitherScalePast3; }
            set { m_shfDitherScalePast3 = value; }
        }

        public FloatLatchHelper ShfDitherPast3Float
        {
            get
            {
                return m_shfDitherPast3Float;
            }
        }

        public SignedLatchHelper ShfTimingCorr
        {
            get { return m_shfTimingCorr; }
            set { m_shfTimingCorr = value; }
        }

        public UnsignedLatchHelper ShfTimingScale
        {
            get { return m_shfTimingScale; }
            set { m_shfTimingScale = value; }
        }

        public FloatLatchHelper ShfTimingFloat
        {
            get
            {
                return m_shfTimingFloat;
            }
        }

        public SignedFixedPointLatchHelper ShfHDDp
        {
            get { return m_shfHDDp; }
            set { m_shfHDDp = value; }
        }

        public SignedFixedPointLatchHelper ShfHDpDp
        {
            get { return m_shfHDpDp; }
            set { m_shfHDpDp = value; }
        }

        public SignedFixedPointLatchHelper ShfHDDDp
        {
            get { return m_shfHDDDp; }
            set { m_shfHDDDp = value; }
        }

        public SignedFixedPointLatchHelper ShfHDDpDp
        {
            get { return m_shfHDDpDp; }
            set { m_shfHDDpDp = value; }
        }

        public SignedLatchHelper ShfHDDScale
        {
            get { return m_shfHDDScale; }
            set { m_shfHDDScale = value; }
        }

        public int TimingPrescale
        {
            get { return m_timingPrescale; }
            set { m_timingPrescale = value; }
        }

        /// <summary>
        /// The four coefficients are rewritten in place; HDDScale returns the power-of-two exponent
        /// they were multiplied by.
        /// </summary>
        public void CalculateDynamicLinearityCorrectorCoeffs(ref double HDDp, ref double HDpDp, ref double HDDDp, ref double HDDpDp, out int HDDScale)
        {
            // Starts from the largest allowed exponent to keep as much precision as the ranges
            // allow, then backs off.
            HDDScale = this.ShfHDDScale.Max;
            double DScale = Math.Pow(2, HDDScale);
            HDDp = HDDp * DScale;
            HDpDp = HDpDp * DScale;
            HDDDp = HDDDp * DScale;
            HDDpDp = HDDpDp * DScale;

            // Each pass lowers the exponent by one and halves all four values, so value /
            // 2^HDDScale stays equal to the input. For example, with Max exponent 3 and HDDp = 5,
            // HDDp becomes 40. If ShfHDDp.Max were 15, it would go to 20 at exponent 2 and 10 at
            // exponent 1, where the loop stops. If the exponent reaches ShfHDDScale.Min, the loop
            // ends even when a value is still out of range, and the value is returned as it is.
            while (HDDScale > this.ShfHDDScale.Min &&
              (HDDp > this.ShfHDDp.Max || HDDp < this.ShfHDDp.Min ||
               HDpDp > this.ShfHDpDp.Max || HDpDp < this.ShfHDpDp.Min ||
               HDDDp > this.ShfHDDDp.Max || HDDDp < this.ShfHDDDp.Min ||
               HDDpDp > this.ShfHDDpDp.Max || HDDpDp < this.ShfHDDpDp.Min))
            {
                HDDScale -= 1;
                HDDp *= 0.5;
                HDpDp *= 0.5;
                HDDDp *= 0.5;
                HDDpDp *= 0.5;
            }
        }
    }

    /// <summary>
    /// Lets a property grid expand the array into its items.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LCAndSHFControlRegisterRev2Arr : LCAndSHFControlRegisterArr
    {
        public LCAndSHFControlRegisterRev2[] Items2
        {
            // The as cast yields null whenever the stored array's runtime type is not
            // LCAndSHFControlRegisterRev2[].
            get { return m_items as LCAndSHFControlRegisterRev2[]; }
            set
            {
                m_items = value;
            }
        }
    }
}
