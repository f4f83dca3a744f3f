// Stand-in for the framework's discovery-requirements factory (outside framework, not part of HADS);
// HADS only hands it on to HardwareManagerWrapper.Build.
namespace Agilent.Physics
{
    public class HardwareDiscoveryRequirementsFactory
    {
    }
}
