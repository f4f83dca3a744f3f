namespace HADS
{
    /// <summary>
    /// Window applied to FFT acquisitions.
    /// </summary>
    public enum FFTWindowType
    {
        BlackmanHarris
    }
}
