using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// This type has special routing logic necessary to support the Scopa hardware type.
    /// </summary>
    public class SAFecSignalRouteEconomy : SAFecSignalRoute
    {
        /// <summary>
        /// Sets up the front end signal route.
        /// </summary>
        public override void SetupFESignalRoute(FESignalRouteConfig feConfig)
        {
            // Check for the IMLO route
            switch (feConfig.SignalInput)
            {
                case SignalInput.CalChoppingDifferenced:
                case SignalInput.CalChoppingSensitivity:
                case SignalInput.Intern:
                case SignalInput.BESFixedFrequency:
                    {
                        // Select the FE CAL route
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
                        InputRoute = FESignalRoute.InputRouteSelectEnum.Cal;
                        feConfig.IFMuxInput = IFMuxInput.MainIF;
                        break;
                    }
                case SignalInput.Calibrator:
                    {
                        // Select the Ecal route
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;

                        feConfig.IFMuxInput = IFMuxInput.MainIF;

                        break;
                    }
                case SignalInput.IqInput:
                    {
                        // Select the Ecal route
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;

                        feConfig.IFMuxInput = IFMuxInput.MainIF;

                        break;
                    }
                case SignalInput.DirectIFInput250:
                    {
                        feConfig.IFMuxInput = IFMuxInput.AuxIF;

                        break;
                    }

                case SignalInput.Input:
                default:
                    {
                        // Select for Input route.
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
                        InputRoute = FESignalRoute.InputRouteSelectEnum.UserInput;

                        // Select for Main IF by default
                        feConfig.IFMuxInput = IFMuxInput.MainIF;
                        break;
                    }
            }

            // This route sets only the input, ECal, coupling and attenuator paths; RFIO, the
            // external switch box, the IF mux, the switched IF filter and the bypass switches are
            // not touched.
            if (feConfig.DCCoupled)
            {
                // Select the DC route
                CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.DC;
            }
            else
            {
                // AC route by default
                CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.AC;
            }
            AutoFEGainEnabled = feConfig.AutoFEGainEnabled;
            AutoFEGainValueInDB = feConfig.AutoFEGain;

            if (!AutoFEGainEnabled)
            {
                MechAttenValueInDB = feConfig.MechAttenSetting;

                FrontEndAttenValueInDB = feConfig.FrontEndAttenSetting;

                // Here an electronic attenuation of exactly 0 dB selects bypass, instead of a
                // separate on/off flag, and returns at once.
                if (feConfig.EAttenSetting == 0.0d)
                {
                    // Select the Elec Atten bypass route
                    ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
                    return;
                }
                // A negative setting matches neither branch, so the electronic attenuator route
                // and value stay as they were.
                if (feConfig.EAttenSetting > 0.0d)
                {
                    // The value is written before the route is selected, the reverse of the order
                    // used in the base class.
                    ElecAttenValueInDB = feConfig.EAttenSetting;
                    // Select the Elec Atten route
                    ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
                }
            }
        }
    }
}
