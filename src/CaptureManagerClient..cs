/*
 * Abstract base for hardware that lists stored captures and accepts new ones to store.
 */
using System.Collections.Generic;
using Agilent.SAPhysics.CapturePlayback;

namespace HADS
{
    public abstract class CaptureManagerClient:LogicalMeasHW
    {
        public abstract List<Capture> GetCaptures();
        public abstract void StoreCapture(Capture cap);
    }
}
