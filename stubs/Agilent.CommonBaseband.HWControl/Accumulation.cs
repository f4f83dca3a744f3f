// Stand-in for the receiver API's channel accumulation settings (outside HADS), as a plain simulated
// device: it keeps the accumulation mode.
namespace Agilent.CommonBaseband.HWControl
{
    public class Accumulation
    {
        public AccumulationModes Mode { get; set; }
    }
}
