namespace HADS.SigAcq
{
    /// <summary>
    /// Times of the real-time slices of a capture, kept apart for the spectrogram and the PvT
    /// buffers.
    /// </summary>
    public class SliceTimeInfo
    {
        /// <summary>
        /// The buffer a slice belongs to.
        /// </summary>
        public enum SliceType
        {
            Spectrogram,
            PvT
        }
    }
}
