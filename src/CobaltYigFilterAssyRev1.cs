/*
 * DESCRIPTION: Physics driver for Cobalt YIG Filter Assembly Instruments
 */
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System;

namespace HADS
{
    /// <summary>
    /// Drives the YIG filter bias board and heater registers on top of the inherited EEPROM
    /// calibration handling. Heater settings arrive as rows of the "CobaltBiasBoardConfig" cal file
    /// through CobaltBiasBoardConfigRowChanged and are converted into register counts.
    /// </summary>
    public class CobaltYigFilterAssyRev1 : CobaltYigFilterAssy
    {
        public ManagedLatch YtfBiasBoardSelect;             //  0: Dbg 1: Tune
        public ManagedLatch YtfThermistor;                  //  ADC value in volts
        public ManagedLatch YtfHeaterEnable;                //  0: Off Off  1: Start Up/Idle  2: Start Up/On 3: Temp Comp
        public ManagedLatch YtfHeaterPulseWidth;            //  (100ns*(N+1))
        public ManagedLatch YtfHeaterDitherLevel;           //  HeaterCurrentDitherLevelInAmps = (Peak^2-1)*.1uA
        public ManagedLatch YtfHeaterOnPowerRatio;          //  (N/65536)*[(Vh*Vh)/Rh]/MaxPower
        public ManagedLatch YtfHeaterTargetPower;           //  (N/65536)*[(Vh*Vh)/Rh]/MaxPower
        public ManagedLatch YtfTempCompSlope;               //  25.7/2^27 * YTF_offset

        public ManagedLatch YtfHeaterTempCoefficient;       //  Cn = [2^17*Pn/Imax^2]*[1/Rn-1/(Rn*[1+TC*T])]
        private FecSpecs m_FecSpecification;

        /// <summary>
        /// Called in the Bind to cause the HAL Latch's name to be set to the logical name
        /// which was assigned to them in the Bind function. If the latch does not exist,
        /// the name assignment will fail silently and the latch.Name property will be null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind in the base class
            base.Bind(hwMgr);

            // The as-cast leaves this null when the hardware manager has no
            // "FrontEndControllerSpecs" entry or that entry is not a FecSpecs.
            m_FecSpecification = hwMgr.GetHardware("FrontEndControllerSpecs") as FecSpecs;

            YtfBiasBoardSelect.Bind(hwMgr);
            YtfThermistor.Bind(hwMgr);
            YtfHeaterEnable.Bind(hwMgr);
            YtfHeaterPulseWidth.Bind(hwMgr);
            YtfHeaterDitherLevel.Bind(hwMgr);
            YtfHeaterOnPowerRatio.Bind(hwMgr);
            YtfHeaterTargetPower.Bind(hwMgr);
            YtfTempCompSlope.Bind(hwMgr);
            YtfHeaterTempCoefficient.Bind(hwMgr);

            // The handler is attached only if the config file exists as a BasicCalFile. Without
            // it, coil resistance stays zero, so max coil power stays zero and the heater power
            // registers are never written.
            BasicCalFile bcf = AlignDataFactory.Instance.GetCalFile("CobaltBiasBoardConfig") as BasicCalFile;
            if (bcf != null)
            {
                bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CobaltBiasBoardConfigRowChanged);
            }
        }

        public override void Init()
        {
            // Order matters here. Both power values must be computed before InitializeHeaterPower
            // reads them. The initialized flag is set last, so config rows that arrive earlier
            // only store their values instead of recalculating.
            base.Init();
            BiasBoardSelect = 1; // Tune

            // Without the specs, m_heaterMaxCoilCurrent stays 0. Max coil power then becomes 0,
            // and the heater power registers and the slope register are not written.
            if (m_FecSpecification != null)
            {
                m_heaterMaxCoilCurrent = m_FecSpecification.MaxPreselectorCurrent;
            }

            CalculateMaxCoilPowerInWatts();
            CalculateHeaterOnPowerInWatts();
            InitializeHeaterPower();

            m_heaterConfigInitialized = true;
        }

        private void InitializeHeaterPower()
        {
            // Each register is written only when its latch is bound and max coil power is
            // positive. The ratio is scaled to a 16-bit fraction and rounded: 2 W on-power over 8
            // W max gives 0.25 × 65536 = 16384.
            if (YtfHeaterOnPowerRatio != null && YtfHeaterOnPowerRatio.Bound == true && m_maxCoilPowerInWatts > 0.0)
            {
                uint regValue = (uint)Math.Round((m_heaterOnPowerInWatts / m_maxCoilPowerInWatts) * Math.Pow(2.0, 16.0));
                YtfHeaterOnPowerRatio.Set(regValue);
            }

            if (YtfHeaterTargetPower != null && YtfHeaterTargetPower.Bound == true && m_maxCoilPowerInWatts > 0.0)
            {
                uint regValue = (uint)Math.Round((m_heaterCoilTotalTargetPower / m_maxCoilPowerInWatts) * Math.Pow(2.0, 16.0));
                YtfHeaterTargetPower.Set(regValue);
            }

            if (YtfHeaterTempCoefficient != null && YtfHeaterTempCoefficient.Bound == true && m_maxCoilPowerInWatts > 0.0)
            {
                // Applies the latch formula with T fixed at 32. A positive max power means Imax is
                // nonzero and Rn is nonzero here. Unlike the two ratios above, the cast truncates
                // instead of rounding.
                uint regValue = (uint)(Math.Pow(2.0, 17.0) * (m_heaterOnPowerInWatts / Math.Pow(m_heaterMaxCoilCurrent, 2.0)) * ((1.0 / m_coilResistance) - (1.0 / (m_coilResistance * (1.0 + (m_heaterTempCoefficient * 32.0))))));
                YtfHeaterTempCoefficient.Set(regValue);
            }

            // Assigning the property to itself reruns its setter, so the slope register is
            // recomputed with the current m_heaterMaxCoilCurrent.
            YtfTempCompSlopeInMHzPerDegC = YtfTempCompSlopeInMHzPerDegC;
        }

        /// <summary>
        /// This routine recalculates power and updates the heater power registers
        /// </summary>
        private void SetupHeaterPower()
        {
            // Before Init this does nothing. Init later reads the stored fields, so config values
            // delivered early still take effect.
            if (m_heaterConfigInitialized == true)
            {
                CalculateMaxCoilPowerInWatts();
                CalculateHeaterOnPowerInWatts();
                InitializeHeaterPower();
            }
        }

        /// <summary>
        /// This routine calculates Huzzah's max coil power in watts
        /// </summary>
        private void CalculateMaxCoilPowerInWatts()
        {
            // P = I²R, so 0.5 A through 10 Ω gives 2.5 W. A zero current or resistance gives 0,
            // which blocks all three heater power writes.
            m_maxCoilPowerInWatts = m_heaterMaxCoilCurrent * m_heaterMaxCoilCurrent * m_coilResistance;
        }

        /// <summary>
        /// This routine calculates Huzzah's heater on power in watts
        /// </summary>
        private void CalculateHeaterOnPowerInWatts()
        {
            // P = V²/R for the heater in its on state, so 5 V across 10 Ω gives 2.5 W.
            m_heaterOnPowerInWatts = m_heaterOnVoltage * m_heaterOnVoltage / m_heaterOnResistance;
        }

        private void CobaltBiasBoardConfigRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Indexes of zero or below are ignored. So are 5, 9 and anything above 11, which match
            // no case.
            if (index <= 0)
            {
                return;
            }
            double value = e.Value;
            switch (index)
            {
                case 1:
                    {
                        // The value is truncated to an int, so 2.7 selects mode 2.
                        HeaterEnable = (int)value;
                        break;
                    }
                case 2:
                    {
                        HeaterPulseWidthInSeconds = value;
                        break;
                    }
                case 3:
                    {
                        HeaterDitherLevel = value;
                        break;
                    }
                // Rows 4, 6, 7, 8 and 11 feed the power calculation. Each stores its value and
                // then reruns SetupHeaterPower to refresh all three power registers together.
                case 4:
                    {
                        m_coilResistance = value;
                        SetupHeaterPower();
                        break;
                    }
                case 6:
                    {
                        m_heaterOnVoltage = value;
                        SetupHeaterPower();
                        break;
                    }
                case 7:
                    {
                        m_heaterOnResistance = value;
                        SetupHeaterPower();
                        break;
                    }
                case 8:
                    {
                        m_heaterCoilTotalTargetPower = value;
                        SetupHeaterPower();
                        break;
                    }
                case 10:
                    {
                        YtfTempCompSlopeInMHzPerDegC = value;
                        break;
                    }
                case 11:
                    {
                        m_heaterTempCoefficient = value;
                        SetupHeaterPower();
                        break;
                    }
            }
        }

        /// <summary>
        /// This property returns our single coil power.
        /// </summary>
        public double MaxCoilPowerInWatts
        {
            get { return m_maxCoilPowerInWatts; }
        }
        /// <summary>
        /// This property returns our heater on power.
        /// </summary>
        public double HeaterOnPowerInWatts
        {
            get { return m_heaterOnPowerInWatts; }
        }
        /// <summary>
        /// This property returns our hot Huzzah on heater resistance.
        /// </summary>
        public double HeaterOnResistance
        {
            get { return m_heaterOnResistance; }
        }
        /// <summary>
        /// This property returns our target power in watts.
        /// </summary>
        public double TargetPowerInWatts
        {
            get { return m_heaterCoilTotalTargetPower; }
        }
        /// <summary>
        /// This property returns our heater temperature coefficient.
        /// </summary>
        public double HeaterTempCoefficient
        {
            get { return m_heaterTempCoefficient; }
        }
        public double YtfTempCompSlopeInMHzPerDegC
        {
            get { return m_ytfTempCompSlopeInMHzPerDegC; }
            set
            {
                // The value is cached only when the latch is bound. With an unbound latch, the
                // getter keeps returning the previous slope.
                if (this.YtfTempCompSlope != null && this.YtfTempCompSlope.Bound == true)
                {
                    Int16 ls = 0;
                    // Converts MHz/°C into a count scaled by 2^27. With 1 MHz/°C and a 1 A max
                    // current, the result is −1.08 / 1000 / 82 × 134217728 ≈ −1767.75, which
                    // truncates to −1767.
                    ls = (Int16)(-1.0 * value * 5.4e10 / 5e10 / (m_heaterMaxCoilCurrent * 1000.0) / 82.0 * Math.Pow(2.0, 27));
                    // With no max current the register is left unchanged, though the value is
                    // still cached below.
                    if (m_heaterMaxCoilCurrent > 0.0)
                    {
                        YtfTempCompSlope.Set((int)ls);
                    }
                    m_ytfTempCompSlopeInMHzPerDegC = value;
                }
            }
        }
        private int BiasBoardSelect
        {
            get { return m_biasBoardSelect; }
            set
            {
                // The register and the cached value change together, and only when the latch is
                // bound. Otherwise the set is dropped.
                if (this.YtfBiasBoardSelect != null && this.YtfBiasBoardSelect.Bound == true)
                {
                    this.YtfBiasBoardSelect.Set(value);
                    m_biasBoardSelect = value;
                }
            }
        }
        private int HeaterEnable
        {
            get { return m_heaterEnable; }
            set
            {
                if (this.YtfHeaterEnable != null && this.YtfHeaterEnable.Bound == true)
                {
                    this.YtfHeaterEnable.Set(value);
                    m_heaterEnable = value;
                }
            }
        }
        private double HeaterPulseWidthInSeconds
        {
            get { return m_heaterPulseWidthInSeconds; }
            set
            {
                if (this.YtfHeaterPulseWidth != null && this.YtfHeaterPulseWidth.Bound == true)
                {
                    m_heaterPulseWidthInSeconds = value;
                    const double c = 1e-7;
                    // The register counts 100 ns periods minus one, so 1 µs maps to 10 − 1 = 9
                    // before the uint cast truncates any fraction.
                    uint ls = (uint)((value / c) - 1);
                    this.YtfHeaterPulseWidth.Set(ls);
                }
            }
        }
        private double HeaterDitherLevel
        {
            get { return m_heaterDitherLevel; }
            set
            {
                if (this.YtfHeaterDitherLevel != null && this.YtfHeaterDitherLevel.Bound == true)
                {
                    // The raw level goes to the register, while the cached value is a current in
                    // amps of (2^N − 1) × 1e-7. For example, level 4 caches 15 × 1e-7 = 1.5e-6.
                    m_heaterDitherLevel = (Math.Pow(2.0, value) - 1) * 1e-7;
                    this.YtfHeaterDitherLevel.Set((uint)value);
                }
            }
        }

        /// <summary>
        /// Stays false until Init completes, and gates SetupHeaterPower.
        /// </summary>
        bool m_heaterConfigInitialized;
        int m_biasBoardSelect;
        int m_heaterEnable;
        double m_heaterPulseWidthInSeconds;
        double m_heaterDitherLevel;
        /// <summary>
        /// These all default to zero until Init or a config row sets them.
        /// </summary>
        double m_coilResistance;
        double m_heaterMaxCoilCurrent;
        double m_heaterOnVoltage;
        double m_heaterOnResistance;
        double m_heaterCoilTotalTargetPower;
        double m_heaterTempCoefficient;
        double m_maxCoilPowerInWatts;
        double m_heaterOnPowerInWatts;
        double m_ytfTempCompSlopeInMHzPerDegC;
    }
}
