/*
 * Builds a variable gain table from all 256 latch codes by evaluating a fixed formula in dB for
 * each code, tracking the smallest and largest results as the gain limits, and reports a step size
 * of zero.
 */
using System;
using Agilent.Physics.Logical;

namespace HADS
{
    public class AifVarGain : Gain
    {
        public AifVarGain()
            : base()
        {
            double value = 0;
            InitValueMap(value, 0); // default value if there is no HW is 0.0

            for (int lsd = 0; lsd <= 0xff; lsd++) //lsd is the latch setting data
            {
                // For example, code 0 gives 20·log10(192/1370.88), about -17.07 dB, and code 255
                // gives 20·log10(2117.25/2117.37), just below 0 dB.
                value = 20 * Math.Log10(((lsd * 7.14 + lsd * 0.41 + 192) /
                                         (lsd * 7.14 * 0.41 + 1370.88)));
                InitValueMap(value, lsd);
                // Code 0 seeds both limits, so the 0.0 entry added before the loop never counts
                // toward them.
                if (lsd == 0)
                {
                    MinValueInDB = value;
                    MaxValueInDB = value;
                }
                if (value < MinValueInDB)
                {
                    MinValueInDB = value;
                }
                if (value > MaxValueInDB)
                {
                    MaxValueInDB = value;
                }
            }
        }

        /// <summary>
        /// Always reports a step of 0.0 and discards any assignment.
        /// </summary>
        override public double StepValueInDB
        {
            get { return 0.0; }
            set { }
        }
    }
}
