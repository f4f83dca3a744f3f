/*
 * Extends the base ADC with four more registers and a bypass flag fed from a calibration file.
 * Bind looks the registers up by name and subscribes to item changes of the bypass-alignment cal
 * file. Init runs the base initialisation only when all four registers were found.
 * SynchronizeRegisters synchronises three of them after the base registers. ChopFilterBypass sets
 * or tests the same bypass bits across the unshared register and every slice register.
 */
using System;

using HADS.Manzanita;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class ManzanitaAdcRevB : ManzanitaAdc
    {
        private LCAndSHFControlRegisterRev2Arr m_LCAndSHFControlRegisterRev2Arr;
        private ChopFilterControlRegisterArr m_ChopFilterControlRegisterArr;
        private ChopFilterUnsharedControlRegister m_ChopFilterUnsharedControlRegister;
        private TimingFilterRegister m_TimingFilterRegister;
        /// <summary>
        /// Stays false until the cal file reports a change at index 1; nothing else writes it.
        /// </summary>
        private bool m_BypassAdcAlignments;

        public ManzanitaAdcRevB()
        {            
            m_BypassAdcAlignments = false;
        }

        public override bool BypassAdcAlignments
        {
            get
            {
                return m_BypassAdcAlignments;
            }
        }
         
        public LCAndSHFControlRegisterRev2Arr LCAndSHFControlRegisterRev2Arr
        {
            get
            {
                return m_LCAndSHFControlRegisterRev2Arr;
            }
        }

        public ChopFilterControlRegisterArr ChopFilterControlRegisterArr
        {
            get
            {
                return m_ChopFilterControlRegisterArr;
            }
        }

        public ChopFilterUnsharedControlRegister ChopFilterUnsharedControlRegister
        {
            get
            {
                return m_ChopFilterUnsharedControlRegister;
            }
        }

        public TimingFilterRegister TimingFilterRegister
        {
            get
            {
                return m_TimingFilterRegister;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);

            // The as casts yield null for a missing name or a different type instead of throwing.
            // Init checks for this.
            m_LCAndSHFControlRegisterRev2Arr = hardwareManager.GetHardware("ManzanitaLCAndSHFControlRegisterArr") as HADS.Manzanita.LCAndSHFControlRegisterRev2Arr;
            m_ChopFilterControlRegisterArr = hardwareManager.GetHardware("ManzanitaChopFilterControlRegisterArr") as ChopFilterControlRegisterArr;
            m_ChopFilterUnsharedControlRegister = hardwareManager.GetHardware("ManzanitaChopFilterUnsharedControlRegister") as ChopFilterUnsharedControlRegister;
            m_TimingFilterRegister = hardwareManager.GetHardware("ManzanitaTimingFilterRegister") as TimingFilterRegister;

            // A direct cast: a null result skips the subscription and the flag keeps its default,
            // but an object of another type throws InvalidCastException.
            BasicCalFile tempBasicCalFile = (BasicCalFile)m_AlignDataFactory.GetCalFile("Aif255ADCBypassAlignments");
            if (tempBasicCalFile != null)
            {
                tempBasicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Aif255ADCBypassAlignmentsItemChanged);
            }

        }

        public override void Init()
        {
            // If any lookup failed, base initialisation is skipped without an error.
            if ((null != m_LCAndSHFControlRegisterRev2Arr) &&
                (null != m_ChopFilterControlRegisterArr) &&
                (null != m_ChopFilterUnsharedControlRegister) &&
                (null != m_TimingFilterRegister))
            {
                base.Init();
            }
        }

        // handler for when calfile items change
        private void Aif255ADCBypassAlignmentsItemChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            // Only item 1 is read; its value is cast to int, and any nonzero value turns the
            // bypass on.
            if (index == 1)
            {
                int iValue = (int)e.Value;
                m_BypassAdcAlignments = (iValue == 0) ? false : true;
            }
        }

        public override void SynchronizeRegisters()
        {
            // Base registers are synchronised first, then the three held here.
            base.SynchronizeRegisters();
            m_ChopFilterControlRegisterArr.Synchronize();
            m_ChopFilterUnsharedControlRegister.Synchronize();
            m_TimingFilterRegister.Synchronize();
        }

        public bool ChopFilterBypass
        {
            get
            {
                bool retVal = true;
                // Starts true and stays true only if every bypass bit is On. The loop stops at the
                // first Off, and with no slices only the unshared bit decides.
                retVal &= m_ChopFilterUnsharedControlRegister.FullRateBypass.Assert == Enable.On;
                for (int i = 0; retVal && i < m_ChopFilterControlRegisterArr.Items.Length; ++i)
                {
                    retVal &= m_ChopFilterControlRegisterArr.Items[i].SliceRateBypass.Assert == Enable.On;
                    retVal &= m_ChopFilterControlRegisterArr.Items[i].FullRateBypass.Assert == Enable.On;
                }
                return retVal;
            }
            set
            {
                Enable assert = value ?
                    Enable.On :
                    Enable.Off;

                // Every bypass bit receives the same state, and SynchronizeRegisters is called
                // once at the end.
                m_ChopFilterUnsharedControlRegister.FullRateBypass.Assert = assert;
                for (int i = 0; i < m_ChopFilterControlRegisterArr.Items.Length; ++i)
                {
                    m_ChopFilterControlRegisterArr.Items[i].SliceRateBypass.Assert = assert;
                    m_ChopFilterControlRegisterArr.Items[i].FullRateBypass.Assert = assert;
                }
                this.SynchronizeRegisters();
            }
        }
    }
}
