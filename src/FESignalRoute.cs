namespace HADS
{
    /// <summary>
    /// Base of the front-end signal routes: the route choices of the RF front end (input,
    /// coupling, preamp, electronic attenuator, ECal).
    /// </summary>
    public abstract class FESignalRoute : LogicalMeasHW
    {
        public enum InputRouteSelectEnum
        {
            UserInput,
            Cal
        }

        public enum CouplingRouteSelectEnum
        {
            AC,
            DC
        }

        public enum PreampRouteSelectEnum
        {
            Preamp,
            PreampBypass,
            RFPreampOnly,
            Bypass,
            AlwaysPreamp
        }

        public enum ElecAttenRouteSelectEnum
        {
            ElecAtten,
            ElecAttenBypass,
            ElecAttenApply,
            InputAttenutator
        }

        public enum ECalRouteSelectEnum
        {
            FEInput,
            ECal
        }
    }
}
