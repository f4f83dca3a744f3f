using Agilent.SA.BackusDsp;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System;

namespace HADS
{
    /// <summary>
    /// This class represents the logical hardware for the second LO P2. 
    /// </summary>
    public class SecondLOP2 : SecondLO
    {
        public SecondLOP2()
        {
            // Row 0 of the gain-range table is a dummy, so only slots 1..15 take part in the
            // best-match search.
            m_rangeValues = new double[16];
            m_TuningCurveCoefficients = new double[8];
            PhaseDetSensitivity = 0d;
        }

        #region Properties

        public override SecondLO.DROTuneSource DROTuneSelection
        {
            get
            {
                return m_DROTuneSelection;
            }

            set
            {
                // m_sync forces the write during init even when the value has not changed.
                if (m_DROTuneSelection != value || m_sync)
                {
                    m_DROTuneSelection = value;
                    switch (m_DROTuneSelection)
                    {
                        case SecondLO.DROTuneSource.InternalPLL:
							// 0 selects internal analog tuning and 15 selects external static
							// tuning.
							DROTuneSelectLatch.Set(0); // internal, analog
                            break;

                        case SecondLO.DROTuneSource.StaticTune:
                            DROTuneSelectLatch.Set(15);			// external, analog
                            break;
                    }
                }
            }
        }

        public virtual double PhaseDetSensitivity
        {
            get
            {
                return m_PhaseDetSensitivity;
            }

            set
            {
                if (m_PhaseDetSensitivity != value || m_sync)
                {
                    m_PhaseDetSensitivity = value;
                }
            }
        }

        #endregion

        #region Hardware Profiles

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // A missing cal file is skipped silently, and the matching values then keep their
            // constructor defaults.
            BasicCalFile table = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
            if (table != null)
            {
				table.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOLoopBandwidthRowChanged);
            }

            table = AlignDataFactory.Instance.GetCalFile("SecondLOTuningCurve") as BasicCalFile;
            if (table != null)
            {
                table.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOTuningCurveRowChanged);
            }

            table = AlignDataFactory.Instance.GetCalFile("SecondLOPhaseDetSensitivity") as BasicCalFile;
            if (table != null)
            {
                table.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOPhaseDetSensitivityRowChanged);
            }

            table = AlignDataFactory.Instance.GetCalFile("SecondLOPllGainRange") as BasicCalFile;
            if (table != null)
            {
                table.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOPllGainRangeRowChanged);
            }
        }

        #endregion

        #region Calculate Gain for PLL

        protected override void Calculate4800MHZPllGainSetting()
        {
            double gainValue;
            // Only entries 0..14 are filled (values 1..15). FindBestRatio returns 1..15, so the
            // lookup subtracts 1.
            int[] gainSetting = new int[16];
            RatioIndex ratioIndex;

			/* 
			 * SPN: 5962-3033
			 * gain = 20log10( 30000 / ( SL * SNS ) )
			 * Voltage for bandwidth 1MHz.
			 * 
			 * where SL = Slope of tuning voltage
			 *       SNS= Phase Detector Sensitivity
			*/

			gainValue = ( 30000d / ( PhaseDetSensitivity * DetermineSlopeAtTuneVoltage() ) );  // in volts
			// For example, with a sensitivity of 0.15 and a slope of 200000, the ratio is 1, which
			// gives 0 dB. A sensitivity of 0 divides to infinity, so every range value ties and
			// index 1 is chosen.
			gainValue = 20d * Math.Log10(gainValue);
            for (int i = 0; i < 15; i++)
            {
                gainSetting[i] = (i + 1);
            }

            ratioIndex = FindBestRatio(gainValue);
            PLLGainDriveLevel = gainSetting[ratioIndex.Index - 1];
        }
        #endregion Calculate Gain for PLL

        #region Private Methods

		/// <summary>
		/// SecondLOTuningCurveRowChanged - This handler is called when the CalFile is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">The event.</param>
        protected void SecondLOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
			int row = e.Index;
			double value = e.Value;

			if (row > 0)
			{
				// Cal row n is stored at n-1. The slope sum then starts at stored index 1, so cal
				// row 1 is never used.
				m_TuningCurveCoefficients[row - 1] = value; // [0] is not used by the second LO tuning curve curvefit function
			}
        }

		/// <summary>
		/// SecondLOLoopBandwidthRowChanged - This handler is called when the CalFile is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">The event.</param>
        protected void SecondLOLoopBandwidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            double value = e.Value;
            int row = e.Index;

            // Any row above 0 replaces the tune voltage and recomputes the gain, so with several
            // rows the last one changed wins.
            if (row > 0)
            {
                // Index [0] is to NOT include it as a CalFileIndex.
                DROTuneVoltage = value;
                Calculate4800MHZPllGainSetting();
            }
        }

		/// <summary>
		/// SecondLOPhaseDetSensitivityRowChanged - This handler is called when the CalFile is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">The event.</param>
        protected void SecondLOPhaseDetSensitivityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            double value = e.Value;
            int row = e.Index;

            if (row > 0)
            {
                // Index [0] is to NOT include it as a CalFileIndex.
                PhaseDetSensitivity = value;
            }
        }

        /// <summary>
        /// SecondLOPllGainRangeRowChanged
        /// This handler stores the PLL gain range value of the changed row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The event.</param>
        protected void SecondLOPllGainRangeRowChanged(object sender, CalFileChangedEventArgs e)
        {
			int row = e.Index;
			double value = e.Value;

			// Note: PLLGainRange[0] is a dummy value.
			if (m_rangeValues != null && row > 0 && row < m_rangeValues.Length)
			{
				// Rows outside 1..15 are ignored rather than overflowing the table.
				m_rangeValues[row] = value;
			}
        }

        /// <summary>
        /// This method will calculate the slope of the tuning curve
        /// at the current tune voltage
        /// </summary>
        private double DetermineSlopeAtTuneVoltage()
        {
            double retVal = 0;
            double xVal = DROTuneVoltage;
            int order = 1;

            for (int i = 1; i < m_TuningCurveCoefficients.Length; i++)
            {
                // The derivative of the polynomial: the sum over i of c[i]·i·x^(i-1). For example,
                // with c[1]=2 and c[2]=3 at x=1, the slope is 2+6=8.
                retVal += m_TuningCurveCoefficients[i] * order * Math.Pow(xVal, (order - 1));
                // since the first coefficient is a0 a1*x + a2*x^2.....
                order++;
            }

            // A zero slope or a zero tune voltage falls back to 200000. This avoids dividing by
            // zero in the gain formula.
            if (retVal == 0 || xVal == 0)
            {
                return 200000;
            }
            return retVal;
        }

        private RatioIndex FindBestRatio(double gainValue)
        {
            RatioIndex ratioIndex = new RatioIndex();

            // Returns the first index whose range value is closest to the gain. Ties keep the
            // lower index because the comparison is strict.
            for (int i = 1; i < m_rangeValues.Length; i++)
            {
                if (i == 1)
                {
                    ratioIndex.Index = i;
                    ratioIndex.Ratio = Math.Abs(gainValue - (double)m_rangeValues[i]);
                }
                else
                {
                    double avgValue = Math.Abs(gainValue - (double)m_rangeValues[i]);
                    if (ratioIndex.Ratio > avgValue)
                    {
                        ratioIndex.Ratio = avgValue;
                        ratioIndex.Index = i;
                    }
                }
            }
            return ratioIndex;
        }
        #endregion

        #region Private Data Elements

        double[] m_TuningCurveCoefficients;

        double[] m_rangeValues;         // PLL Gain setting table values

		private double m_PhaseDetSensitivity;  // PLL Phase detector sensitivity.
        #endregion
    }
}
