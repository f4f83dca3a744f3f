// Stand-in for the native driver's constants (outside framework, not part of HADS). The Win32
// values are the operating system's; the control codes only have to be distinct, since the
// simulated device in stubs/HADS is the only driver that reads them.
namespace Agilent.Physics.RawHardware
{
    public class NativeDefinitions
    {
        public static class Win32ApiConstants
        {
            public const int Error_Success = 0;
            public const int WaitObject_0 = 0;
            public const int WaitTimeout = 258;
            public const int Error_Operation_Aborted = 995;
            public const int Error_Io_Incomplete = 996;
            public const int Error_Io_Pending = 997;
            public const int Infinite = -1;
        }

        public static class GlobalControlCodes
        {
            public const int AbortIoCtrl = 0x100;
            public const int IlbBufferQuery = 0x101;
            public const int IlbBufferEnable = 0x102;
            public const int IlbBufferDisable = 0x103;
            public const int GetShadowVal = 0x104;
            public const int IoRegisterCtrl = 0x105;
            public const int CRFSSerialRegisterType = 0x106;
            public const int CRFSSerialStreamState = 0x107;
            // Register types that CRFSSerialRegisterType answers.
            public const int CRFSSerial8 = 0x1008;
            public const int CRFSSerial16 = 0x1010;
            public const int CRFSSerial32 = 0x1020;
            public const int CRFSPresto = 0x1040;
            public const int CRFSPresto64 = 0x1080;
        }

        public static class DeviceDriverControlCodes
        {
            public const int SpieID = 0x200;
            public const int SpieLSRQSet = 0x201;
            public const int SpieLSRQWait = 0x202;
            /// <summary>USB device latches: read the latched (event) value.</summary>
            public const int UsbReadLatchedValue = 0x000;
            public const int Agilent_Pci_Ioctrl_WBDIF_Bind = 0x203;
            public const int Agilent_Pci_Ioctrl_Dma_Channel = 0x204;
            public const int Agilent_Pci_Ioctrl_Interrupt_Signal = 0x205;
            public const int Agilent_Pci_Ioctrl_Clear_Interrupts = 0x206;
            /// <summary>Wideband IF board channel: number of reply bytes waiting on the channel.</summary>
            public const int Feldspar_Wbdif_Ioctrl_Num_Read = 0x220;
            /// <summary>Wideband IF board channel: waits for the board's completion message (exit status).</summary>
            public const int Feldspar_Wbdif_Ioctrl_Get_Iob_Message = 0x221;
        }
    }
}
