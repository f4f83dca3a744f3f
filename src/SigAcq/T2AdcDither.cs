/*
 * Controls ADC dither through a mode latch and a gain DAC latch, with the DAC codes and dB levels
 * taken from the "DitherLevel" calibration file. Bind binds both latches and subscribes to that
 * file's item changes. DitherLevelRowChanged then stores DAC codes used by the Dither setter and
 * dB levels returned by the preview and current-level members. Until matching rows arrive, those
 * codes and levels stay zero.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;
    using System;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;

    public class T2AdcDither : AdcDither
    {
        public T2AdcDither()
        {
            this.m_CurrentDitherMode = ADCDitherMode.Off;
        }

        public override ADCDitherMode Dither
        {
            get
            {
                return this.m_CurrentDitherMode;
            }
            set
            {
                // If either latch is missing or unbound, the hardware is left alone and the mode
                // is recorded as Off.
                if (((this.ml_DitherMode != null) && this.ml_DitherMode.Bound) && ((this.ml_DitherGainDAC != null) && this.ml_DitherGainDAC.Bound))
                {
                    switch (value)
                    {
                        // Low mode uses the DAC code from calibration row 5 and High the code from
                        // row 6; both set the mode latch to 1.
                        case ADCDitherMode.Low:
                            this.ml_DitherGainDAC.Set(this.m_MediumDACValue);
                            this.ml_DitherMode.Set(1);
                            break;

                        case ADCDitherMode.High:
                            this.ml_DitherGainDAC.Set(this.m_HighDACValue);
                            this.ml_DitherMode.Set(1);
                            break;

                        // Every other requested mode, SigmaDelta included, zeroes both latches and
                        // is recorded as Off.
                        default:
                            this.ml_DitherGainDAC.Set(0);
                            this.ml_DitherMode.Set(0);
                            value = ADCDitherMode.Off;
                            break;
                    }
                    this.m_CurrentDitherMode = value;
                }
                else
                {
                    this.m_CurrentDitherMode = ADCDitherMode.Off;
                }
            }
        }

        public override double CurrentDitherLevelFractionInDB
        {
            get
            {
                // Reports the level of the recorded mode, so it is 0 dB whenever dither is Off.
                return this.PreviewDitherLevelFractionInDB(this.m_CurrentDitherMode);
            }
        }

        public override bool HighAvailable
        {
            get
            {
                return true;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            this.ml_DitherMode.Bind(hwMgr);
            this.ml_DitherGainDAC.Bind(hwMgr);
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.DitherLevelRowChanged);
            }
        }

        public override double PreviewDitherLevelFractionInDB(ADCDitherMode mode)
        {
            // Modes other than Low and High have no dither level and give 0.0 dB.
            double fractionInDB = 0.0;
            switch (mode)
            {
                case ADCDitherMode.Low:
                    return this.m_DitherLevelFullScaleFractionInDB;

                case ADCDitherMode.High:
                    return this.m_DitherLevelHighFullScaleFractionInDB;
            }
            return fractionInDB;
        }

        public override ADCDitherMode PreviewDitherMode(ADCDitherMode mode)
        {
            // SigmaDelta is not offered on this hardware and previews as Off; every other mode is
            // returned unchanged.
            if (mode == ADCDitherMode.SigmaDelta)
            {
                return ADCDitherMode.Off;
            }
            return mode;
        }

        private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Only rows 2, 3, 5 and 6 are used; row 4 passes this range test but has no case and
            // is ignored.
            if ((index >= 2) && (index <= 6))
            {
                double d = e.Value;
                switch (index)
                {
                    case 2:
                        // The level is the dB of the fraction of full scale left after dither: d =
                        // 0.1 gives 20·log10(0.9) ≈ -0.92 dB. d = 1 gives negative infinity and d
                        // > 1 gives NaN.
                        this.m_DitherLevelFullScaleFractionInDB = 20.0 * Math.Log10(1.0 - d);
                        return;

                    case 3:
                        this.m_DitherLevelHighFullScaleFractionInDB = 20.0 * Math.Log10(1.0 - d);
                        return;

                    case 5:
                        // The cast truncates toward zero, so a row value of 100.7 becomes DAC code
                        // 100.
                        this.m_MediumDACValue = (int) d;
                        return;

                    case 6:
                        this.m_HighDACValue = (int) d;
                        return;
                }
            }
        }

        public ManagedLatch ml_DitherMode;

        public ManagedLatch ml_DitherGainDAC;

        private int m_MediumDACValue;

        private int m_HighDACValue;

        private double m_DitherLevelFullScaleFractionInDB;

        private double m_DitherLevelHighFullScaleFractionInDB;

        private ADCDitherMode m_CurrentDitherMode;

        /// <summary>
        /// Calibration row numbers matching the case labels in DitherLevelRowChanged.
        /// </summary>
        private class T2CalFileIndices
        {
            public const int DitherLevelFullScaleFractionIndex = 2;
            public const int DitherLevelHighFullScaleFractionIndex = 3;
            public const int MediumLevelIndex = 5;
            public const int HighLevelIndex = 6;
        }

        protected enum DitherStates
        {
            Off,
            On,
            Triangle,
            SigmaDelta
        }
    }
}
