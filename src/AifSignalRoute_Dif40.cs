using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.SAPhysics.VsaMath;


using HADS;


/// <summary>
/// Summary of class AifSignalRoute_Dif40
/// </summary>
namespace HADS
{
    /// <summary>
    /// Summary of class AifSignalRoute
    /// </summary>
    #region Class Dif40SignalRoute

    /// <summary>
    /// This child class applies to ti/sa_architecture (and later) only.
    /// It encapsulates all signal routing settings on the DIF40.
    /// </summary>
    public class Dif40SignalRoute : AifSignalRoute
    {
        #region "Private objects"

        private Gain m_Dif40VariableAttenuator;             // DIF40 variable attenuator
        private BasicMux m_Dif40IfPathMux;                  // Selects IF signal path straight through or via AIF230
        private BasicSwitch m_Aif140IfPathSwitch;           // Switch on aif140 that controls IF path to the AIF 230
        private Aif255SignalRoute m_Aif255SignalRoute;
        private double m_IFGainAdjustment;                  // IF gain change from fix value, used for Source Cal
        #endregion "Private objects"


        /// <summary>
        /// Default constructor
        /// </summary>
        public Dif40SignalRoute()
        {
            m_IFGainAdjustment = 0.0;
        }

        /// <summary>
        /// DIF40 variable attenuator dB value
        /// </summary>
        public override double AifVarAttenInDB
        {
            get
            {
                if (m_Dif40VariableAttenuator != null)
                {
                    return m_Dif40VariableAttenuator.CurrentValueInDB;
                }
                else
                {
                    // With no attenuator bound, reads give 0 dB and writes are ignored.
                    return 0.0;
                }
            }
            set
            {
                if (m_Dif40VariableAttenuator != null)
                {
                    m_Dif40VariableAttenuator.CurrentValueInDB = value;
                }
            }
        }

        public override double IFGainAdjust
        {
            get
            {
                return m_IFGainAdjustment;
            }
        }

        #region "Overriden methods"
        /// <summary>
        /// Attaches to physics spectrum analyzer
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            // Each "as" cast gives null if the name is missing or the type differs;
            // SetupIFSignalPath checks each for null.
            m_Dif40VariableAttenuator = hardwareManager.GetHardware("Dif40VarAttenuator") as Gain;
            m_Dif40IfPathMux = hardwareManager.GetHardware("Dif40IfPathMux") as BasicMux;
            m_Aif140IfPathSwitch = hardwareManager.GetHardware("Aif140IFPathSwitch") as BasicSwitch;
            m_Aif255SignalRoute = hardwareManager.GetHardware("WideBandAifSignalRoute") as Aif255SignalRoute;
        }

        // Method completely overrides that of the AifSignalRoute base class
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            // Set the IF signal path in the hardware.
            if (m_Aif140IfPathSwitch != null)
            {
                // The AIF140 path switch is always closed, whatever ifPath is passed.
                m_Aif140IfPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            }
            // Route the AIF255 straight through to the SA (bypassing the AIF230 and the AIF 260)
            if (m_Aif255SignalRoute != null)
            {
                m_Aif255SignalRoute.IfSignalRoute = Aif255IfSignalRoutes.IfInputToIfBypassOutput;
            }

            // Setup the IF mux
            if (m_Dif40IfPathMux != null)
            {
                // The mux is always set to bypass; ifPath is not read.
                m_Dif40IfPathMux.CurrentMuxValue = SwitchMux.RoutingCode.Bypass;
            }
            else
            {
                // Only a missing mux is reported; a missing switch or AIF255 route is skipped
                // silently.
                insertError(ReportEnumType.Failure, "Dif40SignalRoute::SetupIFSignalPath() - DIF40 IF mux hardware is unavailable");
            }
            // Stores the configured IF gain as the adjustment reported by IFGainAdjust; aifConfig
            // must not be null.
            m_IFGainAdjustment = aifConfig.IFGain;
        }
        #endregion "Overriden methods"
    }
    #endregion
}
