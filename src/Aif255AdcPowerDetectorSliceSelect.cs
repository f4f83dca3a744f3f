/*
 * Names detector slices 0 to 7 by index; value 8 selects all slices together.
 */
namespace HADS
{
    /// <summary>
    /// Slice selection 
    /// </summary>
    public enum Aif255AdcPowerDetectorSliceSelect
    {
        Slice0 = 0,
        Slice1 = 1,
        Slice2 = 2,
        Slice3 = 3,
        Slice4 = 4,
        Slice5 = 5,
        Slice6 = 6,
        Slice7 = 7,
        AllSlices= 8,
    }
}
