// Stand-in for the framework's basic math helpers (outside HADS).
namespace Agilent.Physics.BasicMath
{
    public static class MathFunctions
    {
        /// <summary>
        /// The nearest multiple of multiple at or above value (the callers size buffers with it),
        /// e.g. 100 and 64 give 128, 128 and 64 give 128.
        /// </summary>
        public static uint RoundToNearestMultiple(uint value, uint multiple)
        {
            return (value + multiple - 1) / multiple * multiple;
        }

        /// <summary>
        /// x raised to a whole power by repeated squaring (the callers evaluate polynomials with
        /// it), e.g. 2 and 5 give 32.
        /// </summary>
        public static double FastPow(double x, int power)
        {
            double result = 1.0;
            double factor = x;
            int n = power;
            while (n > 0)
            {
                if ((n & 1) != 0)
                    result *= factor;
                factor *= factor;
                n >>= 1;
            }
            return result;
        }

        /// <summary>The base-2 logarithm of value.</summary>
        public static double logTwo(double value)
        {
            return System.Math.Log(value, 2.0);
        }

        /// <summary>value clamped to the range low..high.</summary>
        public static double Bound(double value, double low, double high)
        {
            if (value < low)
                return low;
            if (value > high)
                return high;
            return value;
        }
    }
}
