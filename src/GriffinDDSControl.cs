using System;

namespace HADS
{
    /// <summary>
    /// Control of the Griffin DDS board of the DDS first LO: its power and reset lines, the sweep
    /// state machine and training controls, the strobe, the VRef A/B DACs, the ADS1258 monitor ADC
    /// and the ADT7461 temperature sensor. The settings come from the DDSInitInfos cal file:
    /// rows 0..3 the ADC's configuration registers, rows 4 and 5 the VRef A and B DAC codes,
    /// rows 6..10 the temperature sensor's limits (local high, local THERM, external high,
    /// external THERM, THERM hysteresis, in degrees C).
    /// </summary>
    public class GriffinDDSControl : LogicalMeasHW
    {
        private const int AdcConfigRows = 4;
        private const int VRefARow = 4;
        private const int VRefBRow = 5;
        private const int TempLimitRow = 6;
        private const int TempLimitRows = 5;

        /// <summary>Supplies the power-up switches on: VDDA 3.3 V (bit 0) and VDD 1.8 V (bit 1).</summary>
        private const int SuppliesOn = 0x3;

        public ManagedLatch ml_Strobe = new ManagedLatch("MB_CTRL_GRIFFIN_STROBE");
        public ManagedLatch ml_CtrlSSMEn = new ManagedLatch("MB_CTRL_SSM_EN");
        public ManagedLatch ml_CtrlSwpRun = new ManagedLatch("MB_CTRL_SWP_RUN");
        public ManagedLatch ml_CtrlSwpRst = new ManagedLatch("MB_CTRL_SWP_RST");
        public ManagedLatch ml_CtrlIntSwpDc = new ManagedLatch("MB_CTRL_INT_SWP_DC");
        public ManagedLatch ml_CtrlSkewTrainingEn = new ManagedLatch("MB_CTRL_SKEW_TRAINING_EN");
        public ManagedLatch ml_CtrlBondingTrainingEn = new ManagedLatch("MB_CTRL_BONDING_TRAINING_EN");
        public ManagedLatch ml_CtrlGriffinFIFOClr = new ManagedLatch("MB_CTRL_GRIFFIN_FIFO_CLR");
        public ManagedLatch ml_CtrlDebugSelect = new ManagedLatch("MB_CTRL_DEBUG_SELECT");
        public ManagedLatch ml_CtrlGpio = new ManagedLatch("MB_CTRL_GRIFFIN_GPIO");
        public ManagedLatch ml_CtrlGriffinReset = new ManagedLatch("MB_CTRL_GRIFFIN_RESET");
        public ManagedLatch ml_VRefADac = new ManagedLatch("MB_VREF_A_DAC");
        public ManagedLatch ml_VRefBDac = new ManagedLatch("MB_VREF_B_DAC");
        public ManagedLatch ml_AdcConfig = new ManagedLatch("MB_ADC_CONFIG");
        public ManagedLatch ml_TempSensorLimits = new ManagedLatch("MB_TEMP_SENSOR_LIMITS");

        private readonly double[] m_InitInfos = new double[TempLimitRow + TempLimitRows];

        public GriffinDDSControl()
        {
            m_InitInfos[VRefARow] = 0xA410;
            m_InitInfos[VRefBRow] = 0xA410;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_Strobe.Bind(hwMgr);
            ml_CtrlSSMEn.Bind(hwMgr);
            ml_CtrlSwpRun.Bind(hwMgr);
            ml_CtrlSwpRst.Bind(hwMgr);
            ml_CtrlIntSwpDc.Bind(hwMgr);
            ml_CtrlSkewTrainingEn.Bind(hwMgr);
            ml_CtrlBondingTrainingEn.Bind(hwMgr);
            ml_CtrlGriffinFIFOClr.Bind(hwMgr);
            ml_CtrlDebugSelect.Bind(hwMgr);
            ml_CtrlGpio.Bind(hwMgr);
            ml_CtrlGriffinReset.Bind(hwMgr);
            ml_VRefADac.Bind(hwMgr);
            ml_VRefBDac.Bind(hwMgr);
            ml_AdcConfig.Bind(hwMgr);
            ml_TempSensorLimits.Bind(hwMgr);
        }

        /// <summary>Keeps an init-info row; rows outside the table are ignored.</summary>
        public void DDSInitInfosRowChanged(int index, double val)
        {
            if (0 <= index && index < m_InitInfos.Length)
                m_InitInfos[index] = val;
        }

        /// <summary>Switches both supplies of the DDS on.</summary>
        public void PowerUp()
        {
            ml_CtrlGpio.Set(SuppliesOn);
        }

        /// <summary>Pulses the DDS reset line.</summary>
        public void ResetGriffin()
        {
            ml_CtrlGriffinReset.Set(1);
            ml_CtrlGriffinReset.Set(0);
        }

        /// <summary>Writes the VRef A and B DAC codes.</summary>
        public void InitVRefAnB()
        {
            ml_VRefADac.Set((ushort)m_InitInfos[VRefARow]);
            ml_VRefBDac.Set((ushort)m_InitInfos[VRefBRow]);
        }

        /// <summary>Writes the monitor ADC's configuration registers.</summary>
        public void InitADCADS1258()
        {
            byte[] config = new byte[AdcConfigRows];
            for (int i = 0; i < AdcConfigRows; i++)
                config[i] = (byte)m_InitInfos[i];
            ml_AdcConfig.Set(AdcConfigRows, config, 0);
        }

        /// <summary>Writes the temperature sensor's limits.</summary>
        public void InitTempSensorADT7461()
        {
            byte[] limits = new byte[TempLimitRows];
            for (int i = 0; i < TempLimitRows; i++)
                limits[i] = (byte)m_InitInfos[TempLimitRow + i];
            ml_TempSensorLimits.Set(TempLimitRows, limits, 0);
        }

        /// <summary>
        /// The temperature sensor's limits as it holds them: local high, local THERM, external
        /// high, external THERM, THERM hysteresis.
        /// </summary>
        public int[] GetTemperatureSettings()
        {
            byte[] limits = new byte[TempLimitRows];
            ml_TempSensorLimits.Get(TempLimitRows, limits, 0);
            int[] temps = new int[TempLimitRows];
            for (int i = 0; i < TempLimitRows; i++)
                temps[i] = limits[i];
            return temps;
        }
    }
}
