/*
 * Describes a baseband IQ input route: read-only views of the current route, per-input
 * configuration and impedance arrays and input counts, and a settable calibrator output. Two setup
 * methods each report success as a bool, and a hash key is built from input, impedance and gain.
 */
using Agilent.SAPhysics.BBIQ;

namespace HADS
{
    public interface IBBIQSignalRoute 
    {
        BBIQSignalRouteEnums.BBIQInputRouteEnum InputMode { get;}
        InputConfigEnum[] InputConfiguration { get;}
        InputImpedanceEnum[] InputImpedance { get;}
        CalOutputEnum CalibratorOut { get; set; }
        int NumberOfInputs { get;}
        int NumberOfInputPorts { get; }
        bool SetupInputSignalRoute(InputModeEnum[] inputMode, InputConfigEnum[] inputConfiguration, InputImpedanceEnum[] inputImpedance);
        bool SetupInputSignalRoute(BBIQSignalRouteEnums.BBIQInputRouteEnum inputRoute, InputConfigEnum[] inputConfiguration, InputImpedanceEnum[] inputImpedance);
        int GenerateHashKey(BBIQSignalRouteEnums.BBIQInputEnum input, InputImpedanceEnum impedance, double gain);
    }
}
