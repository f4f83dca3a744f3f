using System;

using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Base class for RF and RFIO8 software control.
    /// </summary>
    public class RFIO8AnalogIOControl : LogicalMeasHW
    {
        /// <summary>
        /// Logical Control registers for the RFIO8PortSwitches_0_1_2_3 on the RFIO8
        /// </summary>
        public ManagedLatch m_Rfio8Portswitches0123;

        /// <summary>
        /// Logical Control registers for the RFIO8PortSwitches_4_5_6_7 on the RFIO8
        /// </summary>
        public ManagedLatch m_Rfio8Portswitches4567;

        /// <summary>
        /// Logical Control registers for the RFIO8CalHotSwitchesAll_RF0_RF1_RF2_RF3 on the RFIO8
        /// </summary>
        public ManagedLatch m_Rfio8CalHotSwitchesAll;

        /// <summary>
        /// Status registers for the RFIO8PortSwitches_0_1_2_3 on the RFIO8
        /// </summary>
        public ManagedLatch m_Rfio8Portswitches0123Current;

        /// <summary>
        /// Status registers for the RFIO8PortSwitches_4_5_6_7 on the RFIO8
        /// </summary>
        public ManagedLatch m_Rfio8Portswitches4567Current;

        private bool m_LoopbackTestOn;
        private uint[] m_TxHopRamStepData;
        private RFIO8PwrDetector m_RFIO8PwrDetector;
        private int m_MaxLoopbackTestStepNumber;

        /// <summary>
        /// All eight calibration switch bits set to break, or all cleared to through.
        /// </summary>
        protected static uint CHSALLBREAK = 0xFF;
        protected static uint CHSALLTHRU = 0;

        private enum CalHotSwitches : int
        {
            CHSTHRU = 0,
            CHSBREAK = 1,
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public RFIO8AnalogIOControl()
        {
            m_LoopbackTestOn = false;
            m_TxHopRamStepData = null;
        }

        /// <summary>
        /// MAsk or set loopback test status
        /// </summary>
        public bool LoopbackTestOn
        {
            set { m_LoopbackTestOn = value; }
            get { return m_LoopbackTestOn; }
        }

        /// <summary>
        /// Maximum loopback iq source test step number
        /// </summary>
        public int MaxLoopbackTestStepNumber
        {
            set { m_MaxLoopbackTestStepNumber = value; }
            get { return m_MaxLoopbackTestStepNumber;}
        }

        #region LogicalMeasHW Overrides
        /// <summary>
        /// First phase of initialization.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Grab the latch objects
            m_Rfio8Portswitches0123.Bind(hwMgr);
            m_Rfio8Portswitches4567.Bind(hwMgr);
            m_Rfio8CalHotSwitchesAll.Bind(hwMgr);
            m_Rfio8Portswitches0123Current.Bind(hwMgr);
            m_Rfio8Portswitches4567Current.Bind(hwMgr);


            m_RFIO8PwrDetector = hwMgr.GetHardware("RFIO8PwrDetector") as RFIO8PwrDetector; 
        }

        /// <summary>
        /// //Stuff that needs done before executing a measurement.
        /// </summary>
        public virtual void DoOrderedInit()
        {
            //Turn off all tx and rx ports
            m_Rfio8Portswitches0123.Set((int)48059);  //Both Tx and Rx off
            m_Rfio8Portswitches4567.Set((int)48059);
            m_Rfio8CalHotSwitchesAll.Set(CHSALLTHRU);
            m_LoopbackTestOn = false;
        }

        /// <summary>
        /// Enable one RFIO8 rx port
        /// </summary>
        /// <param name="port">the port number which gonna be enalbe. -1 means disable all rx ports.</param>
        public virtual void EnableRxPort(int port)
        {
            if (-1 == port) //No rx enabled
            {
                // Mask 0x8888 covers bit 3 of every nibble, the rx enable bit for each of the four
                // ports in a latch.
                SetMask(m_Rfio8Portswitches0123, (uint)0, (uint)0x8888);
                SetMask(m_Rfio8Portswitches4567, (uint)0, (uint)0x8888);
            }
            else
            {
                if (port < 4)
                {
                    // Each port takes one nibble, so port 2 gives 0x8 << 8 = 0x800. Only one rx
                    // port across both latches is enabled at a time.
                    uint mask = ((uint)0x8 << (port << 2));
                    SetMask(m_Rfio8Portswitches0123, mask, (uint)0x8888);
                    SetMask(m_Rfio8Portswitches4567, (uint)0, (uint)0x8888);
                }
                else
                {
                    // Ports 4 to 7 go into the second latch; port 5 gives 0x8 << 4 = 0x80. Ports
                    // above 7 shift past 16 bits and are dropped by the mask.
                    uint mask = ((uint)0x8 << ((port - 4) << 2));
                    SetMask(m_Rfio8Portswitches0123, (uint)0, (uint)0x8888);
                    SetMask(m_Rfio8Portswitches4567, mask, (uint)0x8888);
                }
            }
        }

        /// <summary>
        /// Enable RFIO8 multiple tx ports
        /// </summary>
        /// <param name="externalTxOutOn">array save the tx ports info</param>
        /// <param name="lowPowerPathOn">use high power or low power path</param>
        public virtual void EnableTxPorts(bool[] externalTxOutOn, bool lowPowerPathOn)
        {
            // Bit 0 of each nibble is tx enable. externalTxOutOn needs at least 8 entries.
            // lowPowerPathOn is not used.
            uint mask = 0, mask2 = 0;
            if (externalTxOutOn[0] == true) mask |= (uint)0x1;
            if (externalTxOutOn[1] == true) mask |= (uint)0x10;
            if (externalTxOutOn[2] == true) mask |= (uint)0x100;
            if (externalTxOutOn[3] == true) mask |= (uint)0x1000;
            if (externalTxOutOn[4] == true) mask2 |= (uint)0x1;
            if (externalTxOutOn[5] == true) mask2 |= (uint)0x10;
            if (externalTxOutOn[6] == true) mask2 |= (uint)0x100;
            if (externalTxOutOn[7] == true) mask2 |= (uint)0x1000;
            SetMask(m_Rfio8Portswitches0123, mask, (uint)0x1111);
            SetMask(m_Rfio8Portswitches4567, mask2, (uint)0x1111);
        }

        /// <summary>
        /// Disable all TX ports in rfio8
        /// </summary>
        public virtual void DisableAllTxPorts()
        {
            SetMask(m_Rfio8Portswitches0123, (uint)0, (uint)0x1111);
            SetMask(m_Rfio8Portswitches4567, (uint)0, (uint)0x1111);
        }

        /// <summary>
        /// RF IO8 specific method that sets antenna switches to route source appropriately.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="lockOn">From Física perspective, lock == 0 -- unlock path, 1 -- setup and lock the RTE path in the Lyrtech board.</param>
        /// <param name="lowPowerPathOn">Enable/disable low power path in the Lyrtech board.</param>
        public virtual bool SetupLoopbackLockTxRx(int port, bool lockOn, bool lowPowerPathOn)
        {
            bool returnStatus = true;

            // The latches are unlocked first so the Set calls below take effect; they are locked
            // again only when a path is set up.
            m_Rfio8Portswitches0123.Lock = false;
            m_Rfio8Portswitches4567.Lock = false;

            if (lockOn == false)
            {
                // Turn off all tx and rx ports
                m_Rfio8Portswitches0123.Set((int)48059);  //Both Tx and Rx off
                returnStatus = m_Rfio8Portswitches4567.Set((int)48059);
            }
            else
            {
                if (port == 0)
                {
                    m_Rfio8Portswitches0123.Set((int)1);
                    returnStatus = m_Rfio8Portswitches4567.Set((int)0);
                }
                else if (port == 4)
                {
                    m_Rfio8Portswitches0123.Set((int)0);
                    returnStatus = m_Rfio8Portswitches4567.Set((int)1);
                }
                else
                {
                    // Only ports 0 and 4 can be looped back; other ports leave both latches
                    // unchanged but still lock them.
                    returnStatus = false;
                }

                m_Rfio8Portswitches0123.Lock = true;
                m_Rfio8Portswitches4567.Lock = true;
            }

            return returnStatus;
        }

        /// <summary>
        /// RF IO8 specific method that gets the port for is on
        /// </summary>
        /// <param name="port">The port.</param>
        public virtual bool CheckTxPortOn(int port)
        {
            bool checkStatus = false;  //false -- port is not on, true -- port is on
            uint actualValue = 0;
            uint refValue = 0;

            if (port == 0)
            {
                m_Rfio8Portswitches0123Current.Get(ref actualValue);
                refValue = 0x1;
            }
            else if (port == 1)
            {
                m_Rfio8Portswitches0123Current.Get(ref actualValue);
                refValue = 0x10;
            }
            else if (port == 2)
            {
                m_Rfio8Portswitches0123Current.Get(ref actualValue);
                refValue = 0x100;
            }
            else if (port == 3)
            {
                m_Rfio8Portswitches0123Current.Get(ref actualValue);
                refValue = 0x1000;
            }

            if (port == 4)
            {
                m_Rfio8Portswitches4567Current.Get(ref actualValue);
                refValue = 0x1;
            }
            else if (port == 5)
            {
                m_Rfio8Portswitches4567Current.Get(ref actualValue);
                refValue = 0x10;
            }
            else if (port == 6)
            {
                m_Rfio8Portswitches4567Current.Get(ref actualValue);
                refValue = 0x100;
            }
            else if (port == 7)
            {
                m_Rfio8Portswitches4567Current.Get(ref actualValue);
                refValue = 0x1000;
            }

            // Ports outside 0 to 7 give refValue 0, so the check is always true.
            checkStatus = ((actualValue & refValue) == refValue);

            return checkStatus;
        }

        /// <summary>
        /// Save IQ source loopback test Tx hop ram data
        /// Save hop ram frequency step register address/data pair. 
        /// We will save step register address/data(0x3) or step length register address/data(0x1) or step length register address/data(0x2).
        /// This information is used to support calculation performed in TX analysis while using the Lyrtech loopback test method.
        /// We can not use the CachedLatch method because the Lyrtech is an indepedant device.
        /// </summary>
        /// <param name="steps">hop ram step data buffer.</param>
        /// <param name="stepCount">add hop ram step count.</param>
        /// <param name="numElementsPerStep">add hop ram step number elements per step.</param>
        public void SaveTxHopRamData(uint[] steps, int stepCount, int numElementsPerStep)
        {
            // The buffer is sized once from the current MaxLoopbackTestStepNumber; setting that
            // property later does not resize it.
            if (null == m_TxHopRamStepData)
                m_TxHopRamStepData = new uint[m_MaxLoopbackTestStepNumber * 2];

            int index = 0;
            // Two words, address and data, are kept from each step of numElementsPerStep entries.
            // The stepCount entries must fit in 2 * MaxLoopbackTestStepNumber.
            for (int i = 0; i < stepCount; i += numElementsPerStep)
            {
                m_TxHopRamStepData[index++] = steps[i];
                m_TxHopRamStepData[index++] = steps[i + 1];
            }
        }

        /// <summary>
        /// Get the IQ source loopback test Tx hop ram data
        /// </summary>
        /// <param name="stepData">the array saving the hop ram data.</param>
        public void GetTxHopRamData(uint[] stepData)
        {
            for (int i = 0; i < m_MaxLoopbackTestStepNumber * 2; i++)
            {
                // Throws if SaveTxHopRamData has never run, since the buffer is still null.
                stepData[i] = m_TxHopRamStepData[i];
            }
        }

        /// <summary>
        /// Trigger rf io8 adc
        /// </summary>
        /// <param name="powerLevel">the array saving all eight ports power level</param>
        public virtual void ReadPowerLevel(int[] powerLevel)
        {
            uint Rfio8Portswitches0123Current = 0;
            uint Rfio8Portswitches4567Current = 0;

            //Save current value
            m_Rfio8Portswitches0123Current.Get(ref Rfio8Portswitches0123Current);
            m_Rfio8Portswitches4567Current.Get(ref Rfio8Portswitches4567Current);

            //Coupling on
            SetMask(m_Rfio8Portswitches0123, (uint)0x4444, (uint)0x6666);
            SetMask(m_Rfio8Portswitches4567, (uint)0x4444, (uint)0x6666);

            // Waits 10 ms for the switches to settle before the ADC is sampled.
            SystemTimer.Tarry(10*1E-3);

            m_RFIO8PwrDetector.GetPortPowerLevelAdcTick(powerLevel);

            //Restore to previous value
            m_Rfio8Portswitches0123.Set(Rfio8Portswitches0123Current);
            m_Rfio8Portswitches4567.Set(Rfio8Portswitches4567Current);
        }

        /// <summary>
        /// Method which writes value to specific portion of a text latch.
        /// </summary>
        /// <param name="latch">The latch to be written</param>
        /// <param name="value">Data to write</param>
        /// <param name="mask">The mask used to validate bits modified by <paramref name="value"/></param>
        protected void SetMask(ManagedLatch latch, uint value, uint mask)
        {
            UInt32 currentValue = 0;
            latch.Get(ref currentValue);
            // Read-modify-write: only the mask bits change. For example, current 0xBBBB with value
            // 0x8 and mask 0x8888 gives 0x333B.
            uint newValue = (currentValue & ~mask) | ((value) & mask);
            latch.Set(newValue);
        }
        #endregion
    }
}
