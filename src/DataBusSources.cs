/*
 * Selects the data bus feed: DataReceiver or SimpleArb, each direct or through memory.
 */
namespace HADS
{
    public enum DataBusSources
    {
        DataReceiver = 0,
        SimpleArb = 1,
        DataReceiverViaMemory = 2,
        SimpleArbViaMemory = 3
    }
}
