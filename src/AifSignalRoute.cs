/*
 * Abstract base for AIF signal routes; subclasses supply attenuation, IF gain adjust, hardware
 * binding and IF path setup.
 */
using Agilent.Physics;

namespace HADS
{
    public abstract class AifSignalRoute : LogicalMeasHW
    {
        public abstract double AifVarAttenInDB
        {
            get;
            set;
        }
        public abstract double IFGainAdjust { get; }
        public abstract override void Bind(HardwareManager hardwareManager);
        public abstract void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig);
    }

}
