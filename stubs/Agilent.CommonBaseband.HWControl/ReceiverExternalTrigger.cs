// Stand-in for the receiver API's external trigger select (outside HADS): which line a receiver
// channel set to an external trigger source listens to (off, one of the three internal trigger
// lines, or Feldspar soft trigger A).
namespace Agilent.CommonBaseband.HWControl
{
    public enum ReceiverExternalTrigger
    {
        ExtTrigSelect_Off,
        ExtTrigSelect_Int_Trigger_1,
        ExtTrigSelect_Int_Trigger_2,
        ExtTrigSelect_Int_Trigger_3,
        FeldsparSoftTriggerA
    }
}
