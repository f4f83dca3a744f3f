namespace HADS.SigAcq
{
    /// <summary>
    /// One resolution bandwidth of the digital IF: the bandwidth, the coarse and fine decimation
    /// (each stored minus one), the align code of the filter stage delays, the filter delays in
    /// 30 MHz samples for bucket, I/Q and gate captures, the noise bandwidth over the 3 dB
    /// bandwidth, and the factor that turns the bandwidth into the effective bandwidth of the
    /// swept-response correction.
    /// </summary>
    public struct ToronadoIfBwInfo
    {
        public double ifBw;
        public int coarseDec;
        public int fineDec;
        public int alignCode;
        public int rbwpdsfDelay;
        public int rbwIQDelay;
        public int rbwGateDelay;
        public double noiseBWFactor;
        public double overSwpComp;
    }
}
