namespace HADS
{
    /// <summary>
    /// One band break of the LO band table: the frequency range (Hz) the band covers and its
    /// priority, which decides where a span that fits two overlapping bands crosses over.
    /// </summary>
    public class BandBreakInfo
    {
        public double Start;
        public double Stop;
        public int Priority;
    }
}
