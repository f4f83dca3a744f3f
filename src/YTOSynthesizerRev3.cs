/*
 * Adds a main loop gain table chosen by phase noise level and an offset loop gain chosen by
 * frequency to the Rev2 synthesizer. The constructor fills a 3 by 4 byte table with defaults per
 * LO mode, and Bind subscribes to the YTOLOMainLoopGains cal file so its rows can overwrite
 * entries. getMainLoopGain picks a row from EnhancedPhaseNoiseLevel and a column from the LO mode.
 * OffsetLoopGain maps the segment's offset frequency, reference selection and LO mode to an
 * inverted 4-bit control value.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class YTOSynthesizerRev3 : YTOSynthesizerRev2
    {
        #region P3Consts

        /// <summary>
        /// Table size and default gains; OLGainBitMask keeps the four low bits after the inversion
        /// in OffsetLoopGain.
        /// </summary>
        private enum P3Consts
        {
            GainColumns = 4,
            GainRows = 3,
            MainLoopGainSLN = 0x39,
            MainLoopGainSLW = 0x33,
            MainLoopGainDLN = 0x3b,
            MainLoopGainDLW = 0xef,
            // Remove unused bits in mask by inverting.
            OLGainBitMask = 0x0f,
        }

        #endregion


        #region Fields

        private BasicCalFile.ItemChangedEventHandler m_MainLoopGainHandler;
        /// <summary>
        /// Gain table indexed by phase noise level minus 1 and column; defaults place columns by
        /// LOMode's integer values, while cal file entries land at (index - 1) % 4, so both orders
        /// must agree.
        /// </summary>
        private byte[,] m_GainValues;

        #endregion


        #region Interface Implementation

        /// <summary>
        /// Every row starts with the same four defaults; rows only differ after cal file data
        /// arrives.
        /// </summary>
        public YTOSynthesizerRev3()
        {
            // Initialize default values
            m_GainValues = new byte[(int)P3Consts.GainRows, (int)P3Consts.GainColumns];

            for (int row = 0; row < (int)P3Consts.GainRows; row++)
            {
                m_GainValues[row, (int)LOMode.LOMode_NormalSweepWaterfall] = (byte)P3Consts.MainLoopGainSLW;
                m_GainValues[row, (int)LOMode.LOMode_DirectLoopSweepWaterfall] = (byte)P3Consts.MainLoopGainDLW;
                m_GainValues[row, (int)LOMode.LOMode_NormalSweepReset] = (byte)P3Consts.MainLoopGainSLN;
                m_GainValues[row, (int)LOMode.LOMode_DirectLoopSweepReset] = (byte)P3Consts.MainLoopGainDLN;
            }
        }

        /// <summary>
        /// The handler is kept in a field so Shutdown can remove the same delegate; an absent cal
        /// file means no subscription.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            BasicCalFile mainLoopGainsFile;
            mainLoopGainsFile = AlignDataFactory.Instance.GetCalFile("YTOLOMainLoopGains") as BasicCalFile;
            if (null != mainLoopGainsFile)
                mainLoopGainsFile.ItemChanged += m_MainLoopGainHandler = MainLoopGainRowChanged;
        }

        /// <summary>
        /// Removes this class's handler before the base Shutdown removes the Rev2 handlers.
        /// </summary>
        public override void Shutdown()
        {
            if (null != m_MainLoopGainHandler)
            {
                BasicCalFile mainLoopGainsFile;
                mainLoopGainsFile = AlignDataFactory.Instance.GetCalFile("YTOLOMainLoopGains") as BasicCalFile;
                mainLoopGainsFile.ItemChanged -= m_MainLoopGainHandler;

                m_MainLoopGainHandler = null;
            }

            base.Shutdown();
        }

        /// <summary>
        /// Levels 1 to 3 select rows 0 to 2, and any other level falls back to row 2. Example:
        /// level 2 in NormalSweepReset returns m_GainValues[1, NormalSweepReset column]; an
        /// unlisted LO mode returns the NormalSweepWaterfall entry of the row.
        /// </summary>
        protected override byte getMainLoopGain(LOMode loMode)
        {
            byte loGain;
            int row;

            if (EnhancedPhaseNoiseLevel < 1 ||
                EnhancedPhaseNoiseLevel > (int)P3Consts.GainRows)
            {
                // Default to the last row
                row = 2;
            }
            else
            {
                // The EnhancedPhaseNoiseLevel values correspond to
                // mainloop gain table [0..2] entries respectively.
                row = EnhancedPhaseNoiseLevel - 1;
            }

            switch (loMode)
            {
                case LOMode.LOMode_NormalSweepReset:
                    loGain = m_GainValues[row, (int)LOMode.LOMode_NormalSweepReset];
                    break;
                case LOMode.LOMode_NormalSweepWaterfall:
                    loGain = m_GainValues[row, (int)LOMode.LOMode_NormalSweepWaterfall];
                    break;
                case LOMode.LOMode_DirectLoopSweepReset:
                    loGain = m_GainValues[row, (int)LOMode.LOMode_DirectLoopSweepReset];
                    break;
                case LOMode.LOMode_DirectLoopSweepWaterfall:
                    loGain = m_GainValues[row, (int)LOMode.LOMode_DirectLoopSweepWaterfall];
                    break;
                default:
                    loGain = m_GainValues[row, (int)LOMode.LOMode_NormalSweepWaterfall];
                    break;
            }

            return loGain;
        }

        /// <summary>
        /// Chooses a base value from offset frequency bands whose lower bounds are exclusive, so
        /// exactly 7.6e9 Hz falls in the 6.25e9 band; within each band the first value applies when
        /// the external reference is detected and the second otherwise.
        /// </summary>
        protected override ushort OffsetLoopGain(YTOSynthLODataAcqSegment loSegment)
        {
            double offsetFreq = loSegment.OffsetFreq;
            short ctrlVal;

            if (7.6e+9 < offsetFreq)
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 2;
                }
                else
                {
                    ctrlVal = 1;
                }
            }
            else if (6.25e+9 < offsetFreq)
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 1;
                }
                else
                {
                    ctrlVal = 1;
                }
            }
            else if (5.35e+9 < offsetFreq)
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 3;
                }
                else
                {
                    ctrlVal = 2;
                }
            }
            else if (4.5e+9 < offsetFreq)
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 2;
                }
                else
                {
                    ctrlVal = 1;
                }
            }
            else if (4.2e+9 < offsetFreq)
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 7;
                }
                else
                {
                    ctrlVal = 7;
                }
            }
            else if (3.8e+9 < offsetFreq)
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 6;
                }
                else
                {
                    ctrlVal = 5;
                }
            }
            else
            {
                if ((int)ReferenceDetect.RefDetect_ExtOn == loSegment.RefSelect)
                {
                    ctrlVal = 5;
                }
                else
                {
                    ctrlVal = 4;
                }
            }

            // Certain settings need to compensate for direct loop sweeping
            if (LOMode.LOMode_DirectLoopSweepReset == loSegment.LOMode)
            {
                // Only DirectLoopSweepReset is adjusted. Example: 5.0e9 Hz with the internal
                // reference gives 1, minus 2 is -1, clamped to 0, and the inversion masked to four
                // bits returns 15; without the adjustment, 5 would return 10 (~0101 & 1111 =
                // 1010).
                ctrlVal -= 2;

                // Can't have negative settings
                if (0 > ctrlVal)
                {
                    ctrlVal = 0;
                }
            }

            // The inverted value is what gets written
            return (ushort)(~(UInt16)ctrlVal & (int)P3Consts.OLGainBitMask);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Index 0 must hold the column count 4 or the handler throws; indices 1 to 12 fill the
        /// table row by row, truncated to bytes, and other indices are ignored.
        /// </summary>
        void MainLoopGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double val = e.Value;

            if (0 == index)
            {
                if ((int)P3Consts.GainColumns != (int)val)
                {
                    throw new Exception("Data Table YTOLOMainLoopGains may be corrupt");
                }
            }
            else if (0 < index && 12 >= index)
            {
                // Calfile index 0 holds the column count (4),
                // indexes [1-12] are corresponding: Row1 [SLN,SLW,DLN,DLW]
                //                                   Row2 [SLN,SLW,DLN,DLW]
                //                                   Row3 [SLN,SLW,DLN,DLW]
                int row = (index - 1) / 4;
                // Example: index 7 gives row 6 / 4 = 1 and column 6 % 4 = 2, the DLN entry of
                // Row2.
                int col = (index - 1) % 4;

                m_GainValues[row, col] = (byte)val;
            }
            
        }


        #endregion
    }
}
