using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.Manzanita;

namespace HADS
{
    /// <summary>
    /// Keeps the ADC's correction coefficients in the Aif255AdcCoefficients cal file and writes them
    /// into the coefficient registers. The dynamic LC, static LC, RC, static RC and SHF compensators
    /// in Compensators.cs hold no state of their own and switch their group here. As in the powerup
    /// compensator, each coefficient has a calibrated slot followed by a default slot: the calibrated
    /// value is live while its group's compensation is on, the default value while it is off. One cal
    /// value goes to every slice (every item of the register array).
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator,
        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaCoefficientsCompensator : Compensator
    {
        private enum CalFileIndex
        {
            LcHd2 = 0,
            LcHd2Default,
            LcHd3,
            LcHd3Default,
            StaticLCOffset,
            StaticLCOffsetDefault,
            RCCoeff,
            RCCoeffDefault,
            StaticRCOffset,
            StaticRCOffsetDefault,
            ShfDither,
            ShfDitherDefault,
            ShfGain,
            ShfGainDefault,
            ShfOffset,
            ShfOffsetDefault,
            ShfTiming,
            ShfTimingDefault,
            CalFileEnd
        }

        private LCAndSHFControlRegisterArr m_LCAndSHFControlRegisterArr;
        private CmosPipelineCoefficientsArr m_CmosPipelineCoefficientsArr;
        private FlashAdcStageCoefficientsArr m_FlashAdcStageCoefficientsArr;
        private RadixConverterStaticCoefficientsArr m_RadixConverterStaticCoefficientsArr;
        private BasicCalFile m_calFile;

        private bool m_DynamicLC = true;
        private bool m_StaticLC = true;
        private bool m_RC = true;
        private bool m_StaticRC = true;
        private bool m_ShfDither = true;
        private bool m_ShfGain = true;
        private bool m_ShfOffset = true;
        private bool m_ShfTiming = true;

        public bool DynamicLCCompensationState { get { return m_DynamicLC; } set { SetState(ref m_DynamicLC, value, CalFileIndex.LcHd2, CalFileIndex.LcHd3); } }
        public bool StaticLCCompensationState { get { return m_StaticLC; } set { SetState(ref m_StaticLC, value, CalFileIndex.StaticLCOffset); } }
        public bool RCCompensationState { get { return m_RC; } set { SetState(ref m_RC, value, CalFileIndex.RCCoeff); } }
        public bool StaticRCCompensationState { get { return m_StaticRC; } set { SetState(ref m_StaticRC, value, CalFileIndex.StaticRCOffset); } }
        public bool ShfDitherCompensationState { get { return m_ShfDither; } set { SetState(ref m_ShfDither, value, CalFileIndex.ShfDither); } }
        public bool ShfGainCompensationState { get { return m_ShfGain; } set { SetState(ref m_ShfGain, value, CalFileIndex.ShfGain); } }
        public bool ShfOffsetCompensationState { get { return m_ShfOffset; } set { SetState(ref m_ShfOffset, value, CalFileIndex.ShfOffset); } }
        public bool ShfTimingCompensationState { get { return m_ShfTiming; } set { SetState(ref m_ShfTiming, value, CalFileIndex.ShfTiming); } }

        /// <summary>
        /// The registers are looked up by the names ManzanitaAdc binds them under.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_LCAndSHFControlRegisterArr = hwMgr.GetHardware("ManzanitaLCAndSHFControlRegisterArr") as LCAndSHFControlRegisterArr;
            m_CmosPipelineCoefficientsArr = hwMgr.GetHardware("ManzanitaCmosPipelineCoefficientsArr") as CmosPipelineCoefficientsArr;
            m_FlashAdcStageCoefficientsArr = hwMgr.GetHardware("ManzanitaFlashAdcStageCoefficientsArr") as FlashAdcStageCoefficientsArr;
            m_RadixConverterStaticCoefficientsArr = hwMgr.GetHardware("ManzanitaRadixConverterStaticCoefficientsArr") as RadixConverterStaticCoefficientsArr;
            m_calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcCoefficients");
        }

        /// <summary>
        /// Later edits to the cal file reach the registers through the handler.
        /// </summary>
        public override void Init()
        {
            m_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CoefficientItemChanged);
        }

        /// <summary>
        /// The cal file outlives this object, so the handler is taken off it again.
        /// </summary>
        public override void Shutdown()
        {
            if (m_calFile != null)
            {
                m_calFile.ItemChanged -= new BasicCalFile.ItemChangedEventHandler(CoefficientItemChanged);
            }
        }

        /// <summary>
        /// Writes every live coefficient, the calibrated or the default one of each group. Used at
        /// power-up, after the ADC image has been loaded.
        /// </summary>
        public void Synchronize()
        {
            for (CalFileIndex ii = CalFileIndex.LcHd2; ii < CalFileIndex.CalFileEnd; ii++)
            {
                CoefficientItemChanged(this, new CalFileChangedEventArgs((int)ii, m_calFile[(int)ii]));
            }
        }

        /// <summary>
        /// A change of state rewrites the group's coefficients from the other slot; setting the same
        /// state again writes nothing.
        /// </summary>
        private void SetState(ref bool state, bool value, params CalFileIndex[] calibrated)
        {
            if (state != value)
            {
                state = value;
                foreach (CalFileIndex index in calibrated)
                {
                    int live = (int)index + (value ? 0 : 1);
                    CoefficientItemChanged(this, new CalFileChangedEventArgs(live, m_calFile[live]));
                }
            }
        }

        /// <summary>
        /// Writes a changed item only when it is the live slot of its group, then pushes the
        /// register array it belongs to.
        /// </summary>
        private void CoefficientItemChanged(object sender, CalFileChangedEventArgs e)
        {
            CalFileIndex index = (CalFileIndex)e.Index;
            if (index < CalFileIndex.LcHd2 || index >= CalFileIndex.CalFileEnd)
            {
                return;
            }
            bool isDefault = ((int)index % 2) == 1;
            CalFileIndex calibrated = isDefault ? index - 1 : index;
            if (GroupState(calibrated) == isDefault)
            {
                return;
            }
            double value = e.Value;

            switch (calibrated)
            {
                case CalFileIndex.LcHd2:
                    foreach (LCAndSHFControlRegister register in m_LCAndSHFControlRegisterArr.Items)
                        foreach (FloatLatchHelper hd2 in register.LcHd2Float.Items)
                            hd2.FloatValue = value;
                    m_LCAndSHFControlRegisterArr.Synchronize();
                    break;
                case CalFileIndex.LcHd3:
                    foreach (LCAndSHFControlRegister register in m_LCAndSHFControlRegisterArr.Items)
                        foreach (FloatLatchHelper hd3 in register.LcHd3Float.Items)
                            hd3.FloatValue = value;
                    m_LCAndSHFControlRegisterArr.Synchronize();
                    break;
                case CalFileIndex.StaticLCOffset:
                    foreach (CmosPipelineCoefficients register in m_CmosPipelineCoefficientsArr.Items)
                        register.Offset.FloatValue = value;
                    m_CmosPipelineCoefficientsArr.Synchronize();
                    break;
                case CalFileIndex.RCCoeff:
                    foreach (FlashAdcStageCoefficients register in m_FlashAdcStageCoefficientsArr.Items)
                        foreach (SignedFixedPointLatchHelper coeff in register.Coeffs.Items)
                            coeff.FloatValue = value;
                    m_FlashAdcStageCoefficientsArr.Synchronize();
                    break;
                case CalFileIndex.StaticRCOffset:
                    foreach (RadixConverterStaticCoefficients register in m_RadixConverterStaticCoefficientsArr.Items)
                        register.StOffset.FloatValue = value;
                    m_RadixConverterStaticCoefficientsArr.Synchronize();
                    break;
                case CalFileIndex.ShfDither:
                    foreach (LCAndSHFControlRegister register in m_LCAndSHFControlRegisterArr.Items)
                        register.ShfDitherFloat.FloatValue = value;
                    m_LCAndSHFControlRegisterArr.Synchronize();
                    break;
                case CalFileIndex.ShfGain:
                    foreach (LCAndSHFControlRegister register in m_LCAndSHFControlRegisterArr.Items)
                        register.ShfGainFloat.FloatValue = value;
                    m_LCAndSHFControlRegisterArr.Synchronize();
                    break;
                case CalFileIndex.ShfOffset:
                    foreach (LCAndSHFControlRegister register in m_LCAndSHFControlRegisterArr.Items)
                        register.ShfOffsetCorr.FloatValue = value;
                    m_LCAndSHFControlRegisterArr.Synchronize();
                    break;
                case CalFileIndex.ShfTiming:
                    // Only the revision 2 register has the timing correction.
                    foreach (LCAndSHFControlRegister register in m_LCAndSHFControlRegisterArr.Items)
                    {
                        LCAndSHFControlRegisterRev2 rev2 = register as LCAndSHFControlRegisterRev2;
                        if (rev2 != null)
                            rev2.ShfTimingFloat.FloatValue = value;
                    }
                    m_LCAndSHFControlRegisterArr.Synchronize();
                    break;
            }
        }

        private bool GroupState(CalFileIndex calibrated)
        {
            switch (calibrated)
            {
                case CalFileIndex.LcHd2:
                case CalFileIndex.LcHd3: return m_DynamicLC;
                case CalFileIndex.StaticLCOffset: return m_StaticLC;
                case CalFileIndex.RCCoeff: return m_RC;
                case CalFileIndex.StaticRCOffset: return m_StaticRC;
                case CalFileIndex.ShfDither: return m_ShfDither;
                case CalFileIndex.ShfGain: return m_ShfGain;
                case CalFileIndex.ShfOffset: return m_ShfOffset;
                default: return m_ShfTiming;
            }
        }
    }
}
