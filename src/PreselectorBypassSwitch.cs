namespace HADS
{
    /// <summary>
    /// The switch that routes the signal around the microwave preselector (YIG filter): closed goes through the
    /// filter, opened bypasses it.
    /// </summary>
    public class PreselectorBypassSwitch : BasicSwitch
    {
        /// <summary>Whether this hardware offers the bypass route at all.</summary>
        public bool PreselectorBypass;
    }
}
