using System;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.PhysicsServicesV2;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Hardware;
using Agilent.SAPhysics.Mapack;
using Agilent.SA.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Dither control that drives a gain DAC together with the mode latch. The DAC level for On
    /// comes from row 5 of the cal file.
    /// </summary>
    public class ToronadoAdcDitherLite2 : AdcDither
    {

        // CalFile row numbers for Dither
        private enum CalFileIndex : int
        {
            DitherLevelFullScaleFractionIndex = 1,
            MediumLevelIndex = 5
        }

        // This enum defines the available dither states which are keyed off of the
        // CPLD registers.  These values CANNOT be changed.
        protected enum DitherStates : int
        {
            Off = 0,
            On = 1,
        }

        // Medium DAC value
        private int m_MediumDACValue;

        // Latch used to control the dither mode
        public ManagedLatch ml_DitherMode;

        public ManagedLatch ml_DitherGainDAC;

        // Dither level internal storage
        private double m_DitherLevelFullScaleFractionInDB;

        // Current dither mode internal storage
        private ADCDitherMode m_CurrentDitherMode;
 
        // Digital IF
        private ToronadoDigitalIf m_ToronadoDigitalIf = null;
 
        // Constructor
        public ToronadoAdcDitherLite2()
        {
            m_CurrentDitherMode = ADCDitherMode.Off;
            // The latches stay null until assigned; the Dither setter checks for null, but Bind
            // calls them directly.
            ml_DitherMode = null;
            ml_DitherGainDAC = null;
        }

        public override ADCDitherMode Dither
        {
            get
            {
                return m_CurrentDitherMode;
            }
            set
            {
                if ((ml_DitherMode != null) &&
                    (ml_DitherMode.Bound == true) &&
                    (ml_DitherGainDAC != null) &&
                    (ml_DitherGainDAC.Bound == true))
                {
                    switch (value)
                    {
                        // Only On enables dither. Medium falls to the default branch and turns
                        // dither off.
                        case ADCDitherMode.On :   // Dither uses the medium DAC level
                            {
                                m_ToronadoDigitalIf.Dither = true;
                                // The DAC level is written before the mode latch is switched on.
                                // The level is 0 until cal row 5 has been received.
                                ml_DitherGainDAC.Set(m_MediumDACValue);
                                ml_DitherMode.Set((int)DitherStates.On);
                            }
                            break;
                        case ADCDitherMode.Off :
                        default:
                            {
                                m_ToronadoDigitalIf.Dither = false;
                                // The DAC is zeroed along with turning the mode off, so a later On
                                // always rewrites the level.
                                ml_DitherGainDAC.Set(0);
                                ml_DitherMode.Set((int)DitherStates.Off);
                                value = ADCDitherMode.Off;
                            }
                            break;
                    } // End of swtich(value)

                    m_CurrentDitherMode = value;
                }
                else
                {
                    // Force off condition, dither latch not bound...
                    m_CurrentDitherMode = ADCDitherMode.Off;
                }

                return;
            }

        } // End of public ADCDitherMode Dither

        public override double CurrentDitherLevelFractionInDB
        {
           get { return (PreviewDitherLevelFractionInDB(m_CurrentDitherMode)); }
        } // End of public double CurrentDitherLevelFractionInDB

        public override bool HighAvailable
        {
            get { return(false); } // See Pandora header notes...
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_DitherMode.Bind(hwMgr);
            ml_DitherGainDAC.Bind(hwMgr);

            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;

            BasicCalFile ditherLevelCalFile = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
            if (ditherLevelCalFile != null)
            {
                ditherLevelCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.DitherLevelRowChanged);
            }
        } // End of public override void Bind(HardwareManager hwMgr)

        public override double PreviewDitherLevelFractionInDB(ADCDitherMode mode)
        {
            double level = 0.0;
            switch (mode)
            {
                // Medium reports the On level here even though the setter turns it off.
                case ADCDitherMode.Medium :   // Medium dither requires special handling
                case ADCDitherMode.On :   // High dither requires special handling
                    {
                        level = m_DitherLevelFullScaleFractionInDB;
                    }
                    break;
                default:
                    break;
            }

            return level;

        } // End of public override double PreviewDitherLevelFractionInDB(ADCDitherMode mode)

        /// <summary>
        /// Only Auto is remapped to Off; Medium and On pass through unchanged.
        /// </summary>
        public override ADCDitherMode PreviewDitherMode(ADCDitherMode mode)
        {
            switch (mode)
            {
                case ADCDitherMode.Auto :
                    {
                        // Map auto to Off
                        ADCDitherMode ditMode = ADCDitherMode.Off;
                        return ditMode;
                    }

                default :
                    {
                        return (mode);
                    }
            } // End of switch(mode) 

        } // End of public override ADCDitherMode PreviewDitherMode(ADCDitherMode mode)

        private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowNumber = e.Index;
            double value = (double)e.Value;

            switch ((CalFileIndex)rowNumber)
            {
                case CalFileIndex.DitherLevelFullScaleFractionIndex:
                    m_DitherLevelFullScaleFractionInDB = 20 * Math.Log10(1.0-value);
                    break;
                    
                case CalFileIndex.MediumLevelIndex:
                    // The cast truncates toward zero, so 12.7 becomes 12.
                    m_MediumDACValue = (int)value;
                    break;

                default:
                    break;
            }
            return;
        } // End of private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)

    } // End of ToronadoAdcDitherLite2 class

} // End of HADS namespace
