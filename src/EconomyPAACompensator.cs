/*
 * Declares a CompensatorHw subclass with only an empty constructor, adding nothing to base
 * behaviour.
 */
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces19;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.Physics;
using Agilent.SAPhysics.ExternalSourceDriver;
using Agilent.SAPhysics;



namespace HADS
{
    public class EconomyPAACompensator:CompensatorHw
    {
    
        public EconomyPAACompensator()
        {
        }


    }
}
