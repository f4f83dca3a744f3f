namespace HADS
{
    /// <summary>
    /// The switch that routes the signal around the microwave preselector on the wideband IF
    /// path: closed goes through the filter, opened bypasses it.
    /// </summary>
    public class WidebandPreselectorBypassSwitchControl : BasicSwitch
    {
        /// <summary>Whether this hardware offers the bypass route at all.</summary>
        public bool PreselectorBypass;
    }
}
