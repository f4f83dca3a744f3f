namespace HADS.SigAcq
{
    /// <summary>
    /// ADC (time data) acquisition request: the decimation from the ADC rate, the trigger delay,
    /// the output format, and whether the ADC's test ramp replaces the signal.
    /// </summary>
    public class SacqADCConfig : SacqBaseConfig
    {
        /// <summary>Units of the captured samples.</summary>
        public enum ADCFormatType
        {
            ADCVolts
        }

        private int m_DecimationRatio = 1;
        private double m_TriggerDelaySec;
        private ADCFormatType m_ADCFormat = ADCFormatType.ADCVolts;
        private bool m_UseRamp;

        public SacqADCConfig()
        {
            m_SacqReqType = SacqReqTypes.ADCAcq;
        }

        public int DecimationRatio
        {
            get { return m_DecimationRatio; }
            set { m_DecimationRatio = value; }
        }

        /// <summary>Delay from the trigger to the first sample, in seconds.</summary>
        public double TriggerDelaySec
        {
            get { return m_TriggerDelaySec; }
            set { m_TriggerDelaySec = value; }
        }

        public ADCFormatType ADCFormat
        {
            get { return m_ADCFormat; }
            set { m_ADCFormat = value; }
        }

        public bool UseRamp
        {
            get { return m_UseRamp; }
            set { m_UseRamp = value; }
        }

        /// <summary>
        /// The ADC settings are copied only from another ADC config; an I/Q config the ADC data is
        /// taken for gives its trigger delay.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqADCConfig s = source as SacqADCConfig;
            if (s != null)
            {
                m_DecimationRatio = s.m_DecimationRatio;
                m_TriggerDelaySec = s.m_TriggerDelaySec;
                m_ADCFormat = s.m_ADCFormat;
                m_UseRamp = s.m_UseRamp;
            }
            SacqIQConfig iq = source as SacqIQConfig;
            if (iq != null)
            {
                m_TriggerDelaySec = iq.TriggerDelaySec;
            }
        }
    }
}
