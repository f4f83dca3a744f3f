/*
 * Updates PSoC firmware over a JTAG chain whose device selection is held in a shared latch. The
 * JTAG base class adds the chain-select and CPLD latches, a static lock, and a static table with
 * the code version last read at each of four chain positions; the PSoC subclass fills its own slot
 * whenever its version is read. An update lowers the run state when the PSoCs are past
 * FPGA_Networked, selects the PSoC chain under the lock, programs its position, restores the full
 * chain and resets the PSoCs, falling back to a board reset. Init must run before an update
 * because it creates the lock.
 */
using System;
using System.Threading;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class Aif255JtagUpdate : FPGAUpdate
    {
        ///////////////////////////////////////////
        // Hardware Allocation
        ///////////////////////////////////////////
        public ManagedLatch m_JtagChainSelect;
        public ManagedLatch m_CPLDRevision;
        protected enum JtagChainAccess
        {
            NoDevices = 0,
            XilinxDevices = 1,
            PsocDevices = 2,
            /// <summary>
            /// Combines both device flags into the value 3, so both device groups are reached
            /// together.
            /// </summary>
            AllDevices = (PsocDevices | XilinxDevices)
        }

        public enum PSoCJTAGChainDevice
        {
            PSoCA = 1,
            PSoCMA = 2,
            PSoCMD = 3,
            PSoCD = 4,
            /// <summary>
            /// Chain length equals the last position, 4; it sizes the version table and is passed
            /// as the device count to the bus update.
            /// </summary>
            Aif255PSoC3ChainDevices = PSoCD
        }

        /// <summary>
        /// Shared by every instance: the first Init to run creates it and sets the chain select,
        /// and later Inits skip both. UpdateAssembly uses it to serialize chain-select changes
        /// across all instances.
        /// </summary>
        protected static object sm_LockObject = null;
        protected Aif255PSoCControl m_Aif255PSoCControl;
        /// <summary>
        /// One slot per chain position, indexed by position minus 1; it is static so AllPSoCsMatch
        /// can compare versions recorded by different objects.
        /// </summary>
        protected static short[] PSoCVersions = new short[(int)PSoCJTAGChainDevice.Aif255PSoC3ChainDevices];
        protected Aif255JtagUpdate()
        {
            m_Aif255PSoCControl = null;
        }
        /// <summary>
        /// With a bound version latch, a failed read raises an exception only if the CPLD revision
        /// also cannot be read. Without that latch, it throws only when the JTAG port is missing or
        /// unbound as well, and otherwise returns 0.
        /// </summary>
        public override UInt16 ControlCodeVersion
        {
            get
            {
                UInt16 version = 0;
                if ((null != m_FPGAVersion) && m_FPGAVersion.Bound)
                {
                    if (!m_FPGAVersion.Get(ref version))
                    {
                        byte versionCpld = 0;
                        if ((null == m_CPLDRevision) || (false == m_CPLDRevision.Bound) || !m_CPLDRevision.Get(ref versionCpld))
                        {
                            throw new Exception("Aif255JtagUpdate.ControlCodeVersion() - CPLD access error");
                        }
                    }
                }
                else if ((null == m_JTAGPort) || (false == m_JTAGPort.Bound))
                {
                    throw new Exception("Aif255JtagUpdate.ControlCodeVersion() - Latch allocation error");
                }
                return version;
            }
        }
        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);
            // Both latches are required; the PSoC control lookup can still yield null, which later
            // code checks before use.
            if ((null != m_JtagChainSelect) && (null != m_CPLDRevision))
            {
                m_JtagChainSelect.Bind(hardwareManager);
                m_CPLDRevision.Bind(hardwareManager);
                m_Aif255PSoCControl = hardwareManager.GetHardware("Aif255PSoCControl") as Aif255PSoCControl;
            }
            else
            {
                throw new Exception("Aif255JtagUpdate.Bind() - Failure");
            }
        }
        public override void Init()
        {
            base.Init();
            if (null == sm_LockObject)
            {
                sm_LockObject = new object();
                // Set to "All" initially
                if (false == m_JtagChainSelect.Set((byte)JtagChainAccess.AllDevices))
                  {
                    throw new Exception("Aif255JtagUpdate.Init() - JTAG chain latch error");
                  }
            }
        }
        /// <summary>
        /// True only when slot 0 is nonzero and each neighbouring pair is equal, which makes all
        /// four equal: {5,5,5,5} gives true, while {5,5,0,5} or all zeros give false.
        /// </summary>
        protected bool AllPSoCsMatch()
        {
          bool retVal = (0 != PSoCVersions[0]);
          Int32 index;
          for (index = 1; index < (int)PSoCJTAGChainDevice.Aif255PSoC3ChainDevices; ++index)
            {
              retVal &= ((PSoCVersions[index - 1] == PSoCVersions[index]));
            }
          return retVal;
        }
    }

    public class Aif255PsocUpdate : Aif255JtagUpdate
    {
        public ManagedLatch m_PSoCsReset;
        public ManagedLatch m_BoardReset;
        public PSoCJTAGChainDevice m_DevicePosition;
        protected enum PSoCConsts
        {
            PullReset = 0,
            ReleaseReset = 1,
            ResetCompletePollWait = 2,
            PSoCResetMaxWait = 10,
            BoardResetMaxWait = 50
        }
        /// <summary>
        /// Reading the version also records it in this device's slot, which is how the polling in
        /// resetComplete refreshes AllPSoCsMatch.
        /// </summary>
        public override UInt16 ControlCodeVersion
        {
            get
            {
                UInt16 version = base.ControlCodeVersion;
                // Positions 1 to 4 map to slots 0 to 3, so PSoCA fills slot 0.
                PSoCVersions[(int)m_DevicePosition - 1] = (short)version;
                return version;
            }
        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            if ((null != m_PSoCsReset) && (null != m_BoardReset))
            {
                m_PSoCsReset.Bind(hwMgr);
                m_BoardReset.Bind(hwMgr);
            }
            else
            {
                throw new Exception("Aif255PsocUpdate::Bind() failure");
            }
        }
        public override void UpdateAssembly(string srcFile)
        {
            if (m_IsProgramable)
            {
                // Slot 0 becomes nonzero only after a nonzero version has been read for PSoCA, so
                // the run-state drop is skipped until then.
                if (0 != PSoCVersions[0])
                {
                    if (null != m_Aif255PSoCControl)
                    {
                        // A run state numerically above FPGA_Networked is lowered to
                        // All_PSoCs_Networked before programming. If that fails, the error builder
                        // is cleared so the logged transition errors do not remain, and
                        // programming continues.
                        if ((int)PSoCRunStates.FPGA_Networked < (int)m_Aif255PSoCControl.CurrentPSoCRunState)
                        {
                            if (!m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.All_PSoCs_Networked))
                            {
                                HadsErrorBuilder.Instance.Clear();
                            }
                        }
                    }
                }
                // Monitor.Enter throws on a null lock, so Init must already have run on some
                // instance.
                System.Threading.Monitor.Enter(sm_LockObject);
                try
                {
                    if (false == m_JtagChainSelect.Set((byte)JtagChainAccess.PsocDevices))
                        {
                            throw new Exception("AIF255 JTAG Chain Latch error -> PSoC");
                        }
                    try
                    {
                     m_BusCtrl.AssemblyUpdate(srcFile, m_JTAGPort, UpdateDevice.PSoC3Flash, (int)PSoCJTAGChainDevice.Aif255PSoC3ChainDevices, (int)m_DevicePosition);
                    }
                    finally
                    {
                        // Placed in finally so the chain returns to all devices and the PSoCs are
                        // reset even when programming throws; an exception thrown here replaces
                        // the one from AssemblyUpdate.
                        if (false == m_JtagChainSelect.Set((byte)JtagChainAccess.AllDevices))
                        {
                            throw new Exception("AIF255 JTAG Chain Latch error -> All");
                        }
                        // The PSoC reset gets a wait of 10, and only its failure triggers a board
                        // reset with 50. If both fail, the code throws, and includes the run state
                        // and error status when the control object exists.
                        if (false == resetComplete(m_PSoCsReset, (int)PSoCConsts.PSoCResetMaxWait))
                        {
                            if (false == resetComplete(m_BoardReset, (int)PSoCConsts.BoardResetMaxWait))
                            {
                                if (m_Aif255PSoCControl != null)
                                {
                                    string errorString = string.Format("AIF255 Reset Recovery Error: Run-state: {0}; Run-state Error: {1}", m_Aif255PSoCControl.CurrentPSoCRunState, m_Aif255PSoCControl.PSoCRunStateErrorStatus);
                                    throw new Exception(errorString);
                                } else
                                {
                                    throw new Exception("AIF255 Reset Recovery Error");
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(sm_LockObject);
                }
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }
        public override string UpdateFormat()
        {
            return "hex";
        }
        /// <summary>
        /// Both writes of the low-then-high pulse are attempted because &amp;= does not
        /// short-circuit, and either failure throws. Polling then runs every 2 units until the
        /// run-state value reaches 7 or more, which returns true, or the timer ends, which returns
        /// false.
        /// </summary>
        private bool resetComplete(ManagedLatch resetLatch, int timeout)
        {
            DelayTimer startupTimeout = new DelayTimer();
            bool foundSolution = false;
            bool success = true;
            PSoCRunStates currentRunState = PSoCRunStates.PSoC_Bias_On;
            success &= resetLatch.Set((byte)PSoCConsts.PullReset);
            success &= resetLatch.Set((byte)PSoCConsts.ReleaseReset);
            if (false == success)
            {
                throw new Exception("AIF255 CPLD Latch error");
            }
            startupTimeout.SetDelay(timeout);
            while (((false == foundSolution) &&
                    ((startupTimeout.DelayDone()) == false)))
            {
                if (7 <= (int)currentRunState)
                {
                    foundSolution = true;
                    break;
                }
                SystemTimer.Tarry((int)PSoCConsts.ResetCompletePollWait);
                // The version read refreshes this device's slot before the match test.
                UInt16 codeRevisionTemp = ControlCodeVersion;
                // While versions disagree or the control object is missing, the run state is not
                // read; the loop sleeps the rest of the timeout minus one poll, 8 for a PSoC wait
                // of 10, and then reports success.
                if ((m_Aif255PSoCControl != null) && AllPSoCsMatch())
                {
                    currentRunState = m_Aif255PSoCControl.CurrentPSoCRunState;
                    if (PSoCRunStates.PSoC_Bias_On == currentRunState)
                    {
                        // A PSoC_Bias_On reading clears the error builder, dropping errors logged
                        // during the reset.
                        HadsErrorBuilder.Instance.Clear();
                    }
                }
                else
                {
                    SystemTimer.Tarry((int)(timeout - (int)PSoCConsts.ResetCompletePollWait));
                    foundSolution = true;
                }
                codeRevisionTemp = ControlCodeVersion;
            }
            return foundSolution;
        }
    }
}
