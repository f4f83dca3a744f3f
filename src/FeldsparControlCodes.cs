namespace HADS
{
    using System;
    using Agilent.Physics;
    public class FeldsparControlCodes
    {
        /*
         * Note: These definitions should match what is in 
         *       FeldsparControlCodes.h
         * which is found in 
         * UERACore/Shared/Feldspar/
         */
        public static readonly UInt32 FeldsparIobReset = NonTransparentBridgeDeviceInfoWrapper.FeldsparIOBReset;

    }//class FeldsparControlCodes()
}//namespace HADS
