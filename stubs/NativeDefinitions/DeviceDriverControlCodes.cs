// Stand-in for the native driver's control codes (outside HADS) as code that imports the namespace
// NativeDefinitions names them: the values of Agilent.Physics.RawHardware.NativeDefinitions.
using Raw = Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes;

namespace NativeDefinitions
{
    public static class DeviceDriverControlCodes
    {
        public const int Agilent_Pci_Ioctrl_Dma_Channel = Raw.Agilent_Pci_Ioctrl_Dma_Channel;
        public const int Agilent_Pci_Ioctrl_Interrupt_Signal = Raw.Agilent_Pci_Ioctrl_Interrupt_Signal;
        public const int Agilent_Pci_Ioctrl_Clear_Interrupts = Raw.Agilent_Pci_Ioctrl_Clear_Interrupts;
    }
}
