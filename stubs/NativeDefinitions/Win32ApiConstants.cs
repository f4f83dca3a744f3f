// Stand-in for the native driver's Win32 constants (outside HADS) as code that imports the
// namespace NativeDefinitions names them: the values of Agilent.Physics.RawHardware.NativeDefinitions.
using Raw = Agilent.Physics.RawHardware.NativeDefinitions.Win32ApiConstants;

namespace NativeDefinitions
{
    public static class Win32ApiConstants
    {
        public const int WaitObject_0 = Raw.WaitObject_0;
        public const int WaitTimeout = Raw.WaitTimeout;
        public const int Error_Operation_Aborted = Raw.Error_Operation_Aborted;
        public const int Infinite = Raw.Infinite;
    }
}
