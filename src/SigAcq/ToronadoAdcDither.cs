using System;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.PhysicsServicesV2;
using Agilent.SA.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Hardware;

namespace HADS.SigAcq
{
    /// <summary>
    /// Dither control that has a single On level. Medium drives the hardware the same way as On,
    /// and any other mode turns dither off.
    /// </summary>
    public class ToronadoAdcDither : AdcDither
    {

        // CalFile row numbers for Dither
        private enum CalFileIndex : int
        {
            DitherLevelFullScaleFractionIndex = 1,
        }

        // This enum defines the available dither states which are keyed off of the
        // CPLD registers.  These values CANNOT be changed.
        internal enum DitherStates : int
        {
            Off = 0,
            On = 1,
        }

        // Dither Latch
        public ManagedLatch ml_DitherMode;

        // Current dither mode internal storage
        private ADCDitherMode m_CurrentDitherMode;
 
        // Dither level internal storage
        private double m_DitherLevelFullScaleFractionInDB;

        // Digital IF
        private ToronadoDigitalIf m_ToronadoDigitalIf = null;
 
        // Constructor
        public ToronadoAdcDither()
        {
            m_CurrentDitherMode = ADCDitherMode.Off;
            m_DitherLevelFullScaleFractionInDB = 0.0;
        }

        public override ADCDitherMode Dither
        {
            get
            {
                return m_CurrentDitherMode;
            }
            set
            {
                // When the latch or digital IF is unavailable, no hardware is touched and the mode
                // reads back as Off.
                if ((ml_DitherMode != null) &&
                    (ml_DitherMode.Bound == true) &&
                    (m_ToronadoDigitalIf != null))
                {
                    switch (value)
                    {
                        case ADCDitherMode.Medium:   // Medium dither remaps to high
                        case ADCDitherMode.On :
                            {
                                m_ToronadoDigitalIf.Dither = true;
                                ml_DitherMode.Set((int)DitherStates.On);
                            }
                            break;
                        case ADCDitherMode.Off :
                        default:
                            {
                                m_ToronadoDigitalIf.Dither = false;
                                ml_DitherMode.Set((int)DitherStates.Off);
                                value = ADCDitherMode.Off;
                            }
                            break;
                    } // End of swtich(value)

                    // Medium is stored as requested, so the level getters report the On level for
                    // it. Unrecognised modes are stored as Off.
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
            // No high dither level is offered, so callers should not request one.
            get { return false; } // See Pandora header notes...
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // This is null if the hardware is absent; the Dither setter then refuses every mode
            // and reports Off.
            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;

            ml_DitherMode.Bind(hwMgr);

            BasicCalFile ditherLevel = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
            if (ditherLevel != null)
            {
                // The level stays 0 dB until row 1 of the DitherLevel cal file raises a change
                // event. Only changes are handled, not the current contents.
                ditherLevel.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DitherLevelRowChanged);
            }
        } // End of public override void Bind(HardwareManager hwMgr)

        public override double PreviewDitherLevelFractionInDB(ADCDitherMode mode)
        {
            double level = 0.0;
            switch (mode)
            {
                case ADCDitherMode.Medium :     // Medium dither remaps to high
                case ADCDitherMode.On:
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
        /// Only On previews as itself. Medium, Auto and everything else preview as Off.
        /// </summary>
        public override ADCDitherMode PreviewDitherMode(ADCDitherMode mode)
        {
            switch (mode)
            {
                case ADCDitherMode.On :
                    {
                        return mode;
                    }
                default :
                    {
                        // Map all other modes to Off
                        ADCDitherMode ditMode = ADCDitherMode.Off;
                        return ditMode;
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
                    // The row holds a fraction of full scale. Example: 0.1 gives 20*log10(0.9) =
                    // -0.915 dB. A value of 1 gives negative infinity, and values above 1 give
                    // NaN.
                    m_DitherLevelFullScaleFractionInDB = 20 * Math.Log10(1.0-value);
                    break;
                default:
                    break;
            }
            return;
        } // End of private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)

    } // End of ToronadoAdcDither class

} // End of HADS namespace
