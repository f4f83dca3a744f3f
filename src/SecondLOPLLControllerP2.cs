using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.Physics.Timing;
using System;

namespace HADS
{
    /// <summary>
    /// This class represents the logical hardware for the second LO P2 PLL controller. 
    /// </summary>
    public class SecondLOPLLControllerP2 : SecondLOPLLController
    {
        #region Enumerations
        private enum FEInterrupts
        {
            SRQEnable = 0x01,
            SecondLOUnlocked = 0x02,
            SecondLORelocked = 0x04,
            /// <summary>
            /// The unlock and relock bits. SRQEnable (bit 0) is kept separate and is never cleared
            /// through the clear register.
            /// </summary>
            MaskUnusedIntBits = 0x06
        }
        #endregion

        #region Public Data Elements

        // Interrupt Latches.
        public ManagedLatch InterruptsStatusLatch;
        public ManagedLatch SRQ_StatusLatch;

        public ManagedLatch InterruptsEnableLatch;
        public ManagedLatch SRQ_EnableLatch;
        public ManagedLatch Unlock_EnableLatch;
        public ManagedLatch Relock_EnableLatch;

        public ManagedLatch InterruptsClearLatch;

        // Lock status
        public ManagedLatch SecondLOStatusLatch;
        private const double LockWaitPeriod = 0.2;
        #endregion

        public SecondLOPLLControllerP2()
        {
            SecondLOFreqInHz = 0d;
            bh = global::StatusReporter.Instance;
        }

        #region Properties
        protected ushort FEInterruptEnableMask
        {
            get
            {
                // Read but don't return any unused interrupt events in the FEInterruptEnable register
                return (m_FE_SRQnMask);
            }

            set
            {
                // Disable MSB before changing any of the other bits
                SRQ_EnableLatch.Set((ushort)0);

                // Mask the utility interrupt bits
                value &= (ushort)FEInterrupts.MaskUnusedIntBits;

                // Write the external IF interrupt mask.
                ushort intMask = m_FE_SRQnMask = (ushort)(value & ~(ushort)FEInterrupts.SRQEnable);

                // IRQ Enable
                if (intMask != 0)
                {
                    intMask |= (ushort)FEInterrupts.SRQEnable;
                }

                // Enable/Disable MSB and determine if a valid interrupt sequence was requested
                if ((intMask & (ushort)FEInterrupts.SRQEnable) != 0)
                {
                    SRQ_EnableLatch.Set((ushort)1);
                }
                else
                {
                    SRQ_EnableLatch.Set((ushort)0);
                }

                // Unlock bit
                if ((intMask & (ushort)FEInterrupts.SecondLOUnlocked) != 0)
                {
                    Unlock_EnableLatch.Set((ushort)1);
                }
                else
                {
                    Unlock_EnableLatch.Set((ushort)0);
                }

                // Relock bit
                if ((intMask & (ushort)FEInterrupts.SecondLORelocked) != 0)
                {
                    Relock_EnableLatch.Set((ushort)1);
                }
                else
                {
                    Relock_EnableLatch.Set((ushort)0);
                }
            }
        }

        protected ushort FEInterruptRegister
        {
            get
            {
                // Add utility interrupt bit status
                ushort value = 0;
                InterruptsStatusLatch.Get(ref value);

                // Mask out un-enabled interrupts
                value &= (ushort)FEInterrupts.MaskUnusedIntBits;

                return (value);
            }
        }

        protected ushort SRQStatus
        {
            get
            {
                ushort value = 0;
                SRQ_StatusLatch.Get(ref value);
                return (value);
            }
        }

        protected ushort FEInterruptClear
        {
            set
            {
                // Do not allow clearing of MSB (IRQ pin status bit)
                value = (ushort)(value & ~(ushort)FEInterrupts.SRQEnable);

                if (value == 0)
                {
                    // If 0 was passed in, clear only the unmasked FEInterrupts
                    value = FEInterruptRegister;

                    // Mask out un-enabled interrupts
                    value &= (ushort)FEInterrupts.MaskUnusedIntBits;

                    if (value != 0)
                    {
                        InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    value &= (ushort)FEInterrupts.MaskUnusedIntBits;
                    InterruptsClearLatch.Set(value);
                }
            }
        }
        #endregion

        #region Initialization

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);

            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            Unlock_EnableLatch.Bind(hwMgr);
            Relock_EnableLatch.Bind(hwMgr);

            InterruptsClearLatch.Bind(hwMgr);

            SecondLOStatusLatch.Bind(hwMgr);
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if (m_BusCtrl != null)
            {
                // The handler is kept in m_EventHandler so the same delegate can be removed later.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
            }
        }

        public override void Init()
        {
            // Do NOT reset any of the latch definitions - they are always on.
            m_sync = true;
            // The setters write to the hardware during this sequence because m_sync is true.
            Init2LOAndSetupInterruptRegisters();
            m_sync = false;
        }

        #endregion

        #region Interrupt Control
        /// <summary>
        /// Initializes the VCO and the interrupt registers.
        /// </summary>
        public virtual void Init2LOAndSetupInterruptRegisters()
        {
            // Initial Settings
            ushort FEInterruptEnable = 0;

            // Initialize the oscillator to 4.0 GHz
            SetupSecondLOFreq(4e9);

            // Disable interrupts
            FEInterruptEnableMask = 0;
            // Disabling the mask has already set SRQ to 0. This writes it again directly.
            SRQ_EnableLatch.Set(0u);

            // Test the lock status
            if (WaitForSecondLOLock(0.8))
            {
				bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Locked);
                // Second LO is locked.
                FEInterruptClear = 0;
                FEInterruptEnableMask = (ushort)(FEInterruptEnable | (ushort)FEInterrupts.SecondLOUnlocked);
            }
            else
            {
				bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Unlocked);
                // Second LO is open, i.e. the combination of
                // SCSI, FE, or cabling problems has prevented the SecondLO from acheiving lock
                FEInterruptClear = 0;
                FEInterruptEnableMask = (ushort)(FEInterruptEnable | (ushort)FEInterrupts.SecondLORelocked);
            }
        }
        #endregion

        #region Status Change Interrupt Handler

        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            // Ignores the event unless some interrupt is armed and the SRQ line is asserted.
            if ((m_FE_SRQnMask != 0) && (SRQStatus != 0))
            {
                // To start with, we need to disable the SRQ. This is so that our code doesn't get dragged into a loop when
                // it clears the SRQ at the end of this function.
                SRQ_EnableLatch.Set((ushort)0);

                // Get the bits reporting the reason of the interrupt
                ushort FEIntReg = FEInterruptRegister;

                // Mask only relevant bits from the interrupt register
                FEIntReg &= FEInterruptEnableMask;

                // Were we causing the interrupt??
                if ((FEIntReg & (ushort)FEInterrupts.SecondLOUnlocked) != 0)
                {
                    bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Unlocked);

                    // Clear the interrupt
                    FEInterruptClear = (ushort)(FEInterruptRegister & (ushort)FEInterrupts.SecondLOUnlocked);
                    // Swaps the armed event from unlock to relock. The mask setter turns SRQ back
                    // on because one bit stays set.
                    FEInterruptEnableMask = (ushort)((FEInterruptEnableMask & ~(ushort)FEInterrupts.SecondLOUnlocked) | (ushort)FEInterrupts.SecondLORelocked);
                }
                else
                {
                    if ((FEIntReg & (ushort)FEInterrupts.SecondLORelocked) != 0)
                    {
                        bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Locked);

                        // Clear the interrupt
                        FEInterruptClear = (ushort)(FEInterruptRegister & (ushort)FEInterrupts.SecondLORelocked);

                        FEInterruptEnableMask = (ushort)((FEInterruptEnableMask & ~(ushort)FEInterrupts.SecondLORelocked) | (ushort)FEInterrupts.SecondLOUnlocked);
                    }
                    else
                    {
                        // clear other unexpected interrupts.
                        FEInterruptClear = (ushort)(FEIntReg & ~(ushort)FEInterrupts.MaskUnusedIntBits);
                        FEInterruptEnableMask &= (ushort)FEInterrupts.MaskUnusedIntBits;
                    }
                }
            }
        }
        #endregion

        #region Private Data Elements
        private System.EventHandler m_EventHandler = null;

        private ushort m_FE_SRQnMask = 0;

        private ILBControl m_BusCtrl = null;
        #endregion

        #region Private Methods

        /// <summary>
        /// This method will wait until the second lo has either locked or timed-out.
        /// </summary>
        /// <param name="timeoutSeconds"></param>
        /// <returns></returns>
        private bool WaitForSecondLOLock(double timeoutSeconds)
        {
            ushort status = 0;
            bool retVal = false;
            int count = 0;
            // For example, 0.8 s at a 0.2 s period gives 4 polls after the initial 1 s settle. A
            // negative timeout is treated as positive.
            int lockWaitCount = (int)Math.Ceiling(Math.Abs(timeoutSeconds) / LockWaitPeriod);
            SystemTimer.Tarry(1.0);

            while ((count++ < lockWaitCount))
            {
                SecondLOStatusLatch.Get(ref status);

                // A nonzero status means the loop is not locked yet.
                if (status != 0)
                {
                    // Once per wait, at poll count/2 (poll 2 of 4), the synthesizer is
                    // reprogrammed. The same-frequency guard skips this unless the margin flag is
                    // set.
                    if ((count - 1) == (lockWaitCount / 2))
                    {
                        // We are half way done with the lock wait and the second LO is still not locked. Re-set the
                        // second LO by programming it again.
                        SetupSecondLOFreq(SecondLOFreqInHz);
                    }
                    SystemTimer.Tarry(LockWaitPeriod);
                }
                else // Loop has locked!
                {
                    retVal = true;
                    break;
                }
            }
            return (retVal);
        }
        #endregion
    }
}
