// Stand-in for the native I/O wrapper's overlapped-I/O context (outside HADS): it keeps the last
// transfer of the simulated driver that was begun with it, so the session can finish it later.
namespace NativeWrapper
{
    public class OverlapInfoBase
    {
        internal IOResult Result;

        /// <summary>Forgets the last transfer, ready for a new one.</summary>
        public void ClearOverlap()
        {
            Result = null;
        }
    }
}
