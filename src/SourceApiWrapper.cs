using System;
using System.Text;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using NativePCIE = NativeWrapper;
using System.Threading;
using Source = Agilent.CommonBaseband.HWControl.Source;

namespace HADS
{
    /// <summary>
    /// Receiver wrapper extended with the signal-generator board's registers, its source API, the
    /// serial bus lock handle and the IQ DAC. Registers are bound in Bind, and the source API
    /// exists only after Init.
    /// </summary>
    public class SourceApiWrapper : ReceiverApiWrapper
    {
        #region Member Variables
        // Source Registers
        public ManagedLatch FeldsparDRAMDataLatch;
        /// <summary>
        /// Every source latch declared here must also be bound in Bind and added to latchList, or
        /// it stays unbound and absent from the simulator list.
        /// </summary>
        public ManagedLatch FeldsparDma0LocalAddress;
        public ManagedLatch FeldsparDmaControl;
        public ManagedLatch FeldsparDmaCmd;
        public ManagedLatch FeldsparDma1Free;
        public ManagedLatch FeldsparDma2Cnt;
        public ManagedLatch FeldsparDma3Cnt;
        public ManagedLatch FeldsparCrfsData;
        public ManagedLatch FeldsparCrfsWrite;
        public ManagedLatch FeldsparFadeFilter;
        public ManagedLatch FeldsparBlockRam;
        public ManagedLatch FeldsparFieldParameters;
        public ManagedLatch FeldsparFieldLength;
        public ManagedLatch FeldsparFieldStartAddress;
        public ManagedLatch FeldsparSequenceList;
        public ManagedLatch FeldsparSequenceRepeats;
        public ManagedLatch FeldsparSymbolMap;

        public SRCCAnalog testSRCC;

        // Mutex Lock mechansim used to ensure that only one client has
        // access to the source API control stream at a time
        private  Mutex m_ControlStreamModeLock;

        /// <summary>
        /// Null until Init runs InstantiateSourceApi, so SourceApi and IQDac return null before
        /// then.
        /// </summary>
        private Source m_SourceApi;
        private SlugBus m_SlugILB;
        private CrfsSerialDeviceInfo m_SerialIlbDevice;
        private IQDac m_IQDac;
        private SRCCPllLockStatus m_pllLockStatus;

        /// <summary>
        /// Cast straight to BaudRate when the slug bus write rate is set, so it must hold a defined
        /// BaudRate value before Init.
        /// </summary>
        public int DefaultBridgeBaudRate;
        #endregion

        #region Constructors
        public SourceApiWrapper():base()
        {
            // A named mutex is shared by every process that opens the same name, so the control
            // stream lock also serialises other processes, not just threads here.
            m_ControlStreamModeLock = new Mutex(false, "TxControlStreamModeLock");
        }
        #endregion

        #region Accessors (read-only)
        public Source SourceApi
        {
            get { return m_SourceApi; }
        }
        public IQDac IQDac
        {
            get { return m_IQDac; }
        }
        #endregion

        #region ReceiverHardware methods

        /// <summary>
        /// Called on HADS initialization to bind LogicalHardware to physical hardware
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // First bind receiver specific physical registers
            FeldsparPLLLVDSLatch.Bind(hwMgr);
            VersionLatch.Bind(hwMgr);
            ReceiverRegisters.Bind(hwMgr);
            FeldsparControlRegisters.Bind(hwMgr);
            FeldsparPllRegisters.Bind(hwMgr);
            FeldsparGateARegisters.Bind(hwMgr);
            FeldsparGateBRegisters.Bind(hwMgr);
            FeldsparFilt2Registers.Bind(hwMgr);
            FeldsparFilt1Registers.Bind(hwMgr);

            // Now bind the source specific physical registers
            FeldsparDRAMDataLatch.Bind(hwMgr);
            FeldsparDma0LocalAddress.Bind(hwMgr);
            FeldsparDmaControl.Bind(hwMgr);
            FeldsparDmaCmd.Bind(hwMgr);
            FeldsparDma1Free.Bind(hwMgr);
            FeldsparDma2Cnt.Bind(hwMgr);
            FeldsparDma3Cnt.Bind(hwMgr);
            FeldsparCrfsData.Bind(hwMgr);
            FeldsparCrfsWrite.Bind(hwMgr);
            FeldsparFadeFilter.Bind(hwMgr);
            FeldsparBlockRam.Bind(hwMgr);
            FeldsparFieldParameters.Bind(hwMgr);
            FeldsparFieldLength.Bind(hwMgr);
            FeldsparFieldStartAddress.Bind(hwMgr);
            FeldsparSequenceList.Bind(hwMgr);
            FeldsparSequenceRepeats.Bind(hwMgr);
            FeldsparSymbolMap.Bind(hwMgr);

            // The cast throws if the hardware manager returns a different type under this name,
            // and InstantiateSourceApi reads m_pllLockStatus without a null check.
            testSRCC = (SRCCAnalog)hwMgr.GetHardware("SRCCAnalog");
            m_pllLockStatus = (SRCCPllLockStatus)hwMgr.GetHardware("SRCCPllLockStatus");

            // Construct a list of registers that are needed by the Rccssim simulator
            latchList.Add(ReceiverRegisters);
            // Same receiver registers as bound above. Both lists must change together when a
            // register is added.
            latchList.Add(FeldsparControlRegisters);
            latchList.Add(FeldsparPllRegisters);
            latchList.Add(FeldsparGateARegisters);
            latchList.Add(FeldsparGateBRegisters);
            latchList.Add(FeldsparFilt1Registers);
            latchList.Add(FeldsparFilt2Registers);

            // Add the additional Tx related registers to the simulator latch list
            latchList.Add(FeldsparDRAMDataLatch);
            latchList.Add(FeldsparDma0LocalAddress);
            latchList.Add(FeldsparDmaControl);
            latchList.Add(FeldsparDmaCmd);
            latchList.Add(FeldsparDma1Free);
            latchList.Add(FeldsparDma2Cnt);
            latchList.Add(FeldsparDma3Cnt);
            latchList.Add(FeldsparCrfsData);
            latchList.Add(FeldsparCrfsWrite);
            latchList.Add(FeldsparFadeFilter);
            latchList.Add(FeldsparBlockRam);
            latchList.Add(FeldsparFieldParameters);
            latchList.Add(FeldsparFieldLength);
            latchList.Add(FeldsparFieldStartAddress);
            latchList.Add(FeldsparSequenceList);
            latchList.Add(FeldsparSequenceRepeats);
            latchList.Add(FeldsparSymbolMap);
            // We are done registering latches:
            latchList.Finish();

            if (!SimulatedHardware)
            {
                // Only real hardware gets a native session. In simulation DevicePort keeps its own
                // handle and device info.
                NativePCIE.IOSession ioSession = new NativePCIE.IOSession(DeviceName, Suffix);

                // Replace the native code provided session object with our managed session object
                DevicePort.SetDeviceHandle(ioSession);
                // Called after the session is set and after latchList.Finish, so the port sees the
                // finished list.
                DevicePort.SetLatchList(latchList);

                DevicePort.SetDeviceInfo(
                    new ManagedNonTransparentBridgeDeviceInfo(HardwareManagerWrapper.GetDeviceExtensionPointer(DeviceName, Suffix)) );
            }
            // Setup parallel-to-serial bridge info
            m_SerialIlbDevice = new CrfsSerialDeviceInfo("FeldsparSRCCDigitalSerialBus", Suffix);
        }

        /// <summary>
        /// Called on HADS initialization before FpgaInit and after the system PLLs are set to their 
        /// defaults 
        /// </summary>
        public override void Init()
        {
             // Do common receiver initialization
            base.Init();
            // Instantiate source-specific API's
            InstantiateSourceApi();
        }

        /// <summary>
        /// Called on HADS shutdown
        /// </summary>
        public override void Shutdown()
        {
            // Receiver shutdown runs first, and the serial bus lock is released afterwards.
            base.Shutdown();

            // Remove our handler from the serial bus device info *before...*
            m_SerialIlbDevice.SetLockHandle(IntPtr.Zero);
            // Because the API will find the mutex in the next line and uninitialize it
            m_SourceApi.TxFpga.SerialBus.Mutex.SafeWaitHandle.DangerousRelease(); // release the Mutex
        }

        #endregion
        /// <summary>Enables or disables control stream updates to the hardware status</summary>
        public void SetControlStreamMode(bool mode)
        {
            // Takes the same lock as the status readers, so the mode cannot change in the middle
            // of a status read. An exception from Enabled would leave the mutex held, because no
            // finally is used here.
            LockControlStreamMode();
            SourceApi.ControlStream.Enabled = mode;
            UnlockControlStreamMode();
        }

        /// <summary>Gets the current control stream mode</summary>
        public bool GetCurrentControlStreamMode()
        {
            // No lock here. Callers that need a stable answer must hold LockControlStreamMode
            // around it, as the status readers do.
            return SourceApi.ControlStream.Enabled;
        }

        // Sets the control stream mode lock using Mutex
        public void LockControlStreamMode()
        {
            // Blocks with no timeout. Because the mutex is named, a holder in another process
            // blocks this one too.
            m_ControlStreamModeLock.WaitOne();
        }

         // Releases the control stream mode lock using Mutex
        public void UnlockControlStreamMode()
        {  
           // Throws ApplicationException if the calling thread does not own the mutex, so it must
           // pair with LockControlStreamMode on the same thread.
           m_ControlStreamModeLock.ReleaseMutex();
        }

        /// <summary>returns various status information</summary>
        public string StatusString()
        {
            StringBuilder status = new StringBuilder();  // Used to return the status to a client
            try
            {
                // Taken inside try so the finally always releases it. The mode check and the
                // hardware read must be under one hold of the lock.
                LockControlStreamMode();

                // Only the update the STATUS information is we are not streaming.  This way we don't corrupt the output stream
                if (GetCurrentControlStreamMode() == false)
                {                 
                    // One hardware read refreshes the snapshot, and all the Status fields below
                    // come from that same read.
                    SourceApi.TxFpga.UpdateFromHardware();

                    status.Append( "FeldStat : "  );  status.Append(SourceApi.TxFpga.Status.FeldStat.ToString() );  status.Append( '\n' );
                    status.Append( "Stall : "     );  status.Append(SourceApi.TxFpga.Status.Stall.ToString()    );  status.Append( '\n' );
                    status.Append( "Timer : "     );  status.Append(SourceApi.TxFpga.Status.Timer.ToString()    );  status.Append( '\n' );
                    status.Append( "CrfsDone : "  );  status.Append(SourceApi.TxFpga.Status.CrfsDone.ToString() );  status.Append( '\n' );
                    status.Append( "CrfsRfd : "   );  status.Append(SourceApi.TxFpga.Status.CrfsRfd.ToString()  );  status.Append( '\n' );
                    status.Append( "Arm : "       );  status.Append(SourceApi.TxFpga.Status.Arm.ToString()      );  status.Append( '\n' );
                    status.Append( "Pause : "     );  status.Append(SourceApi.TxFpga.Status.Pause.ToString()    );  status.Append( '\n' );
                    status.Append( "Stop : "      );  status.Append(SourceApi.TxFpga.Status.Stop.ToString()     );  status.Append( '\n' );
                    status.Append( "Sync : "      );  status.Append(SourceApi.TxFpga.Status.Sync.ToString()     );  status.Append( '\n' );
                    status.Append( "Idle : "      );  status.Append(SourceApi.TxFpga.Status.Idle.ToString()     );  status.Append( '\n' );
                    status.Append( "Run : "       );  status.Append(SourceApi.TxFpga.Status.Run.ToString()      );  status.Append( '\n' );
                    status.Append( "Trig : "      );  status.Append(SourceApi.TxFpga.Status.Trig.ToString()     );  status.Append( '\n' );
                }
            }
            finally
            {
                UnlockControlStreamMode();
            }
            // Empty string while the control stream is enabled, since no fields are read then.
            return status.ToString();
        }

        /// <summary>return current source Error Status </summary>
        public string ErrorString()
        {
            StringBuilder status = new StringBuilder();  // Used to return the Error to a client
            try
            {
                LockControlStreamMode();

                // Only the update the ERROR information is we are not streaming.  This way we don't corrupt the output stream
                if (GetCurrentControlStreamMode() == false)
                {                 
                // Same rule as StatusString: read hardware only while streaming is off. Otherwise
                // an empty string is returned.
                SourceApi.TxFpga.UpdateFromHardware();

                status.Append( "SlugErr : "    );  status.Append( SourceApi.TxFpga.Error.SlugErr.ToString()  ); status.Append( '\n' );
                status.Append( "DspDrop : "    );  status.Append( SourceApi.TxFpga.Error.DspDrop.ToString()  ); status.Append( '\n' );
                status.Append( "FadeDrop : "   );  status.Append( SourceApi.TxFpga.Error.FadeDrop.ToString() ); status.Append( '\n' );
                status.Append( "FadeOvld : "   );  status.Append( SourceApi.TxFpga.Error.FadeOvld.ToString() ); status.Append( '\n' );
                status.Append( "FeldPll : "    );  status.Append( SourceApi.TxFpga.Error.FeldPll.ToString()  ); status.Append( '\n' );
                status.Append( "FeldDcm : "    );  status.Append( SourceApi.TxFpga.Error.FeldDcm.ToString()  ); status.Append( '\n' );
                status.Append( "FeldInPll : "  );  status.Append( SourceApi.TxFpga.Error.FeldInPll.ToString()); status.Append( '\n' );
                status.Append( "MrkErr : "     );  status.Append( SourceApi.TxFpga.Error.MrkErr.ToString()   ); status.Append( '\n' );
                status.Append( "DacDrop : "    );  status.Append( SourceApi.TxFpga.Error.DacDrop.ToString()  ); status.Append( '\n' );
                status.Append( "DacOvld : "    );  status.Append( SourceApi.TxFpga.Error.DacOvld.ToString()  ); status.Append( '\n' );
                status.Append( "IlbErr : "     );  status.Append( SourceApi.TxFpga.Error.IlbErr.ToString()   ); status.Append( '\n' );
                }
            }
            finally
            {
                UnlockControlStreamMode();
            }
            return status.ToString();
        }

        /// <summary>returns source event information </summary>
        public string EventString()
        {
            StringBuilder status = new StringBuilder();  // Used to return the events a client
            try
            {
                LockControlStreamMode();

                // Only the update the EVENT information is we are not streaming.  This way we don't corrupt the output stream
                if (GetCurrentControlStreamMode() == false)
                {                 
                    // Same rule as StatusString: read hardware only while streaming is off.
                    // Otherwise an empty string is returned.
                    SourceApi.TxFpga.UpdateFromHardware();

                    status.Append( "Error : "    );  status.Append( SourceApi.TxFpga.Event.Error.ToString()    ); status.Append( '\n' );
                    status.Append( "SlugSrq : "  );  status.Append( SourceApi.TxFpga.Event.SlugSrq.ToString()  ); status.Append( '\n' );
                    status.Append( "CrfsDone : " );  status.Append( SourceApi.TxFpga.Event.CrfsDone.ToString() ); status.Append( '\n' );
                    status.Append( "CrfsEvent : ");  status.Append( SourceApi.TxFpga.Event.CrfsEvent.ToString()); status.Append( '\n' );
                    status.Append( "FeldStat : " );  status.Append( SourceApi.TxFpga.Event.FeldStat.ToString() ); status.Append( '\n' );
                    status.Append( "Stall : "    );  status.Append( SourceApi.TxFpga.Event.Stall.ToString()    ); status.Append( '\n' );
                    status.Append( "Timer : "    );  status.Append( SourceApi.TxFpga.Event.Timer.ToString()    ); status.Append( '\n' );
                    status.Append( "User1 : "    );  status.Append( SourceApi.TxFpga.Event.User1.ToString()    ); status.Append( '\n' );
                    status.Append( "User0 : "    );  status.Append( SourceApi.TxFpga.Event.User0.ToString()    ); status.Append( '\n' );
                    status.Append( "Arm : "      );  status.Append( SourceApi.TxFpga.Event.Arm.ToString()      ); status.Append( '\n' );
                    status.Append( "Pause : "    );  status.Append( SourceApi.TxFpga.Event.Pause.ToString()    ); status.Append( '\n' );
                    status.Append( "Stop : "     );  status.Append( SourceApi.TxFpga.Event.Stop.ToString()     ); status.Append( '\n' );
                    status.Append( "Sync : "     );  status.Append( SourceApi.TxFpga.Event.Sync.ToString()     ); status.Append( '\n' );
                    status.Append( "Idle : "     );  status.Append( SourceApi.TxFpga.Event.Idle.ToString()     ); status.Append( '\n' );
                    status.Append( "Run : "      );  status.Append( SourceApi.TxFpga.Event.Run.ToString()      ); status.Append( '\n' );
                    status.Append( "Trig : "     );  status.Append( SourceApi.TxFpga.Event.Trig.ToString()     ); status.Append( '\n' );
                    status.Append( "Dma3 : "     );  status.Append( SourceApi.TxFpga.Event.Dma3Done.ToString() ); status.Append( '\n' );
                    status.Append( "Dma2 : "     );  status.Append( SourceApi.TxFpga.Event.Dma2Done.ToString() ); status.Append( '\n' );
                    status.Append( "Dma1 : "     );  status.Append( SourceApi.TxFpga.Event.Dma1Done.ToString() ); status.Append( '\n' );
                    status.Append( "Dma0 : "     );  status.Append( SourceApi.TxFpga.Event.Dma0Done.ToString() ); status.Append( '\n' );
                }
            }
            finally
            {
                UnlockControlStreamMode();
            }
            return status.ToString();
        }

        #region Private Methods
        /// <summary>
        /// Called by the Init method at startup time
        /// </summary>
        private void InstantiateSourceApi()
        {
            // The port must be configured for the source before the Source API is built on it.
            DevicePort.ConfigureForSource();
            m_SourceApi = new Source(DevicePort, HardwareType.Feldspar);
            m_SourceApi.TxFpga.Initialize();

            // A PLL that fails to lock is reported as an error but does not stop initialization.
            if (m_pllLockStatus.AnyUnlocked)
            {
                insertError(ReportEnumType.SRCC_SYSPLL_FAIL, "One of the Source PLLs failed to lock");
            }

            m_SlugILB = m_SourceApi.TxFpga.SlugBus;
            m_IQDac = m_SourceApi.TxFpga.IQDac;

            // Get the Mutex that the Southbridge API created
            System.Threading.Mutex Mutex = m_SourceApi.TxFpga.SerialBus.Mutex;
            // Increment the encapsulated SafeWaitHandle stored in the Mutex internals - 
            //  Since we do not use the Mutex.WaitOne() method, this 'hack' is necessary
            //  to prevent the CLR from 'freeing' the encapuslated waitable handle
            bool dummy = false;
            // Adds a reference so the handle passed to native code stays valid even though this
            // code never waits on the mutex. Shutdown releases this reference with
            // DangerousRelease.
            Mutex.SafeWaitHandle.DangerousAddRef(ref dummy);
            // Get the encapsulated waitable handle from the bridge API
            IntPtr handle = Mutex.SafeWaitHandle.DangerousGetHandle();
            // Now set the low level handle for use by our interface class
            m_SerialIlbDevice.SetLockHandle(handle);
            // Do the initial frequency setting
            m_SlugILB.ReadRate = BaudRate._50_0Mbps;
            // The read rate is fixed, while the write rate comes from DefaultBridgeBaudRate and
            // must be set before Init.
            m_SlugILB.WriteRate = (BaudRate)(DefaultBridgeBaudRate);
        }

        #endregion
    }
}
