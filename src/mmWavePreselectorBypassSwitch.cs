namespace HADS
{
    /// <summary>
    /// The switch that routes the signal around the millimetre-wave preselector (YIG filter): closed goes through the
    /// filter, opened bypasses it.
    /// </summary>
    public class mmWavePreselectorBypassSwitch : BasicSwitch
    {
        /// <summary>Whether this hardware offers the bypass route at all.</summary>
        public bool PreselectorBypass;
    }
}
