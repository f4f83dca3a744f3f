// Stand-in for the external source driver library's instrument interface kinds (outside HADS):
// ILB is the analyzer's internal bus, the prefix of an internal source's address.
namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public enum VisaInterfaceType
    {
        ILB
    }
}
