/*
 * Names the two encodings of histogram data: normal and packed.
 */
namespace HADS.SigAcq
{
    #region Enumerations

    public enum HistogramEncodingType
    {
        Normal = 0,
        Packed = 1,
    }

}
#endregion
