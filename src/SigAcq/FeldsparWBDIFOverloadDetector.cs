namespace HADS.SigAcq
{
    /// <summary>
    /// ADC overload reporting of the wideband digital IF receivers. The generators hand it the
    /// over-range flag of each acquisition; like the B2 detector it tells the status reporter only
    /// when the overload starts or ends.
    /// </summary>
    public class FeldsparWBDIFOverloadDetector : B2OverloadDetector
    {
    }
}
