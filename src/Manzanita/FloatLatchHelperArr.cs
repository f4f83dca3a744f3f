/*
 * Expresses a real number as a mantissa latch and an exponent latch, where value = mantissa ×
 * 2^(exponent − preScale). FloatLatchHelper accepts any IMantissa and IExponent pair. When
 * writing, it searches for the smallest exponent whose scaled mantissa fits the mantissa range,
 * and clamps with an error report if none does. When reading, it multiplies the parts back
 * together. FloatLatchHelperArr builds one helper per index from three parallel arrays.
 */
using System;
using System.Xml.Serialization;
using Agilent.Physics;

namespace HADS.Manzanita
{
    [System.ComponentModel.TypeConverter(
        typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FloatLatchHelper
    {
        IMantissa m_mantissa;
        IExponent m_exponent;

        int m_preScale;

        double m_max; // maximum that can be handled without adjusting the exponent
        double m_min; // minimum that can be handled without adjusting the exponent

        public FloatLatchHelper(
            IMantissa mantissa,
            IExponent exponent,
            int preScale)
        {
            m_mantissa = mantissa;
            m_exponent = exponent;
            m_preScale = preScale;

            // calculate the max and mins based on current prescaler and exponent min
            m_max = m_mantissa.MantissaMax * Math.Pow(2,
                m_exponent.ExponentMax - m_preScale);
            // Both bounds use ExponentMax, so they give the mantissa limits scaled by
            // 2^(ExponentMax − preScale). They are computed once here.
            m_min = m_mantissa.MantissaMin * Math.Pow(2,
                m_exponent.ExponentMax - m_preScale);
        }

        public double FloatValue
        {
            set
            {
                // Starts at the smallest exponent. Example: with preScale 0, exponent range 0..3
                // and mantissa range 0..255, the value 1000 gives mant 1000 at exp 0, then 500,
                // then 250 at exp 2, which fits.
                int exp = m_exponent.ExponentMin;
                double mant =
                    value *
                    Math.Pow(2,
                    m_preScale - exp);

                // Each step halves the mantissa and raises the exponent by one, so the product is
                // unchanged. The loop stops at ExponentMax even if the mantissa still does not
                // fit.
                while ((
                    (mant > m_mantissa.MantissaMax) ||
                    (mant < m_mantissa.MantissaMin))
                    && exp < m_exponent.ExponentMax)
                {
                    ++exp;
                    mant /= 2;
                    
                }

                if ((mant > m_mantissa.MantissaMax) ||
                   (mant < m_mantissa.MantissaMin))
                {
                    // The mantissa is clamped to its limits at the reached exponent, and the
                    // problem is reported rather than thrown.
                    double newMant = Math.Min(Math.Max(mant, m_mantissa.MantissaMin), m_mantissa.MantissaMax);
                    HadsErrorBuilder.Instance.insertReport(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, 
                        String.Format("FloatLatchHelper::set_FloatValue - value out of range at {0}, coercing to {1}", mant, newMant));
                    mant = newMant;
                }

                m_mantissa.Mantissa = mant;
                m_exponent.Exponent = exp;
            }
            get
            {
                // Reverses the setter: 250 × 2^(2 − 0) gives back 1000.
                return m_mantissa.Mantissa *
                    Math.Pow(2, m_exponent.Exponent - m_preScale);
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

        public override string ToString()
        {
            return String.Format("Value = {0}, Max = {1}, Min = {2}",
                FloatValue, Max, Min);
        }
    }

    [System.ComponentModel.TypeConverter(
      typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FloatLatchHelperArr
    {
        private FloatLatchHelper[] m_items;
        public FloatLatchHelperArr(IMantissa[] mantissas, IExponent[] exponents, int[] preScale)
        {
            // exponents and preScale are indexed up to mantissas.Length, so each must be at least
            // that long.
            m_items = new FloatLatchHelper[mantissas.Length];
            for (int i=0; i<mantissas.Length; ++i)
            {
                m_items[i] = new FloatLatchHelper(mantissas[i], exponents[i], preScale[i]);
            }
        }
        public FloatLatchHelper[] Items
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
}
