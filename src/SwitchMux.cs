namespace HADS
{
    /// <summary>
    /// Select codes of the DIF40 IF path mux.
    /// </summary>
    public static class SwitchMux
    {
        public static class RoutingCode
        {
            /// <summary>Straight through, bypassing the AIF path (which is code 1).</summary>
            public const int Bypass = 0;
        }
    }
}
