/*
 * Defines the Add, Remove and Sort actions that a hardware discovery source raises through its
 * NewAction event. It also holds global signal acquisition limits, such as four detectors, two VBW
 * counts and four acquisition buffers.
 */
using System;

namespace HADS
{
    public enum LogicalHardwareDiscoveryAction
    { 
        Add,
        Remove,
        Sort
    };

    public interface ILogicalHardwareDiscovery
    {
        event Action<LogicalHardwareDiscoveryAction> NewAction;
    }
}

public static class GlobalMembersSigAcqDefs
{
	public const int sacqMaxDetectorCOUNT = 4;
	public const int sacqMaxVbwCOUNT = 2;
	public const int sacqMaxAvgTypeCOUNT = 2;
	public const int sacqDetectorsPerVbw = 2;
	public const int sacqMaxAcqVecCOUNT = 4;   /* 4 acquisition buffers */
	public const int sacqMaxUserTraceCOUNT = 3;
} // public static class GlobalMembersSigAcqDefs
