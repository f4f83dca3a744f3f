using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Keeps the ADC's aligned clock delays in the Aif255AdcClock cal file and writes them into the
    /// analog timing register. As in the powerup and coefficients compensators, each delay has a
    /// calibrated slot followed by a default slot: the calibrated value is live while compensation
    /// is on, the default value while it is off. One cal value goes to every item of the per-slice
    /// delays.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator,
        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaClockCompensator : Compensator
    {
        private enum CalFileIndex
        {
            RefDelayAdj = 0,
            RefDelayAdjDefault,
            Ck2gTH1CmDel,
            Ck2gTH1CmDelDefault,
            Ck2gDDACDel,
            Ck2gDDACDelDefault,
            Ck1gDDMxDelay,
            Ck1gDDMxDelayDefault,
            Ck6mDelay,
            Ck6mDelayDefault,
            Ck3mADCDelay,
            Ck3mADCDelayDefault,
            Ck3mTH2Delay,
            Ck3mTH2DelayDefault,
            Ck3mSXClkDelay,
            Ck3mSXClkDelayDefault,
            CkPhaseRefDelay,
            CkPhaseRefDelayDefault,
            CalFileEnd
        }

        private ManzanitaAdc m_manzanita = null;
        private BasicCalFile m_calFile = null;

        /// <summary>
        /// Setting a new value rewrites every delay from the cal file, so that the calibrated or the
        /// default set takes effect. Setting the same value again writes nothing.
        /// </summary>
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                if (m_CompensationState != value)
                {
                    m_CompensationState = value;
                    Synchronize();
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcClock");
        }

        /// <summary>
        /// Later edits to the cal file reach the register through the handler.
        /// </summary>
        public override void Init()
        {
            m_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ClockItemChanged);
        }

        /// <summary>
        /// The cal file outlives this object, so the handler is taken off it again.
        /// </summary>
        public override void Shutdown()
        {
            if (m_calFile != null)
            {
                m_calFile.ItemChanged -= new BasicCalFile.ItemChangedEventHandler(ClockItemChanged);
            }
        }

        /// <summary>
        /// Writes every live delay, the calibrated or the default one of each pair. Used at power-up,
        /// once the ADC has analog power and has been initialized.
        /// </summary>
        public void Synchronize()
        {
            for (CalFileIndex ii = CalFileIndex.RefDelayAdj; ii < CalFileIndex.CalFileEnd; ii++)
            {
                ClockItemChanged(this, new CalFileChangedEventArgs((int)ii, m_calFile[(int)ii]));
            }
        }

        /// <summary>
        /// Writes a changed item only when it is the live slot of its pair; a change to the other
        /// slot stays in the cal file.
        /// </summary>
        private void ClockItemChanged(object sender, CalFileChangedEventArgs e)
        {
            CalFileIndex index = (CalFileIndex)e.Index;
            if (index < CalFileIndex.RefDelayAdj || index >= CalFileIndex.CalFileEnd)
            {
                return;
            }
            bool isDefault = ((int)index % 2) == 1;
            if (m_CompensationState == isDefault)
            {
                return;
            }
            CalFileIndex delay = isDefault ? index - 1 : index;
            HADS.Manzanita.AnalogTimingRegister timing = m_manzanita.AnalogTimingRegister;

            switch (delay)
            {
                case CalFileIndex.RefDelayAdj:
                    timing.RefDelayAdj.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.Ck2gTH1CmDel:
                    timing.Ck2gTH1CmDel.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.Ck2gDDACDel:
                    timing.Ck2gDDACDel.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.Ck1gDDMxDelay:
                    timing.Ck1gDDMxDelay.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.Ck6mDelay:
                    foreach (HADS.Manzanita.UnsignedLatchHelper item in timing.Ck6mDelay.Items)
                        item.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.Ck3mADCDelay:
                    foreach (HADS.Manzanita.UnsignedLatchHelper item in timing.Ck3mADCDelay.Items)
                        item.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.Ck3mTH2Delay:
                    // The only signed delay.
                    foreach (HADS.Manzanita.SignedLatchHelper item in timing.Ck3mTH2Delay.Items)
                        item.Value = Convert.ToInt32(e.Value);
                    break;
                case CalFileIndex.Ck3mSXClkDelay:
                    timing.Ck3mSXClkDelay.Value = Convert.ToUInt32(e.Value);
                    break;
                case CalFileIndex.CkPhaseRefDelay:
                    timing.CkPhaseRefDelay.Value = Convert.ToUInt32(e.Value);
                    break;
            }
            // Fields kept in the register buffer reach the chip here.
            timing.Synchronize();
        }
    }
}
