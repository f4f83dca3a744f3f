using Agilent.SAPhysics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.NonVolatileData;
using System;

namespace HADS
{
    /// <summary>
    /// This class represents the logical hardware for the second LO P3 PLL controller. 
    /// </summary>
    public class SecondLOPLLControllerP3 : SecondLOPLLControllerP2
    {
        public SecondLOPLLControllerP3()
            : base()
        { }

        private double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            double voltage = 0.0;
            UInt32 count = 0;

            // Read the diaganostic latch.
            DiagMuxLatch.Set(diagMuxSelection);
            switch (diagMuxSelection)
            {
                // Selection 7 is read on ADC channel 3 and every other selection on channel 1. The
                // mux must be set before the read.
                case 7:
                    DiagADCChan3Latch.Get(ref count);
                    break;

                default:
                    DiagADCChan1Latch.Get(ref count);
                    break;
            }

            // Scale the voltage and return it
            voltage = count * DiagADCCountToVoltScaling;
            voltage *= scalingValue;

            return (voltage);
        }
    }
}
