namespace HADS.SigAcq
{
    /// <summary>
    /// Kinds of IF bandwidth filter, as the IfBwTypeSELECT values of a config's IfBwType. Analog
    /// is the Gaussian filter, the digital copy of the analog IF filters, whose swept response the
    /// bucket generator corrects for.
    /// </summary>
    public static class IfBwTypes
    {
        public const IfBwTypeSELECT Analog = IfBwTypeSELECT.ifbwGAUSSIAN;
    }
}
