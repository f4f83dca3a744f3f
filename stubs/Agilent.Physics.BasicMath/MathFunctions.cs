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
    }
}
