/*
 * Extends the frequency reference with a second latch for the 100 MHz PLL zero, so that each
 * bandwidth mode writes the same code to both the zero and pole latches. The mode is read back
 * from the zero latch alone. Bind and Init add this latch to the base class's binding and
 * initialization. The gain calculation turns the mode into a target loop gain and picks a gain
 * range. It then writes the integer loop-gain register value whose resulting total loop gain lies
 * closest to that target.
 */
using System;

namespace HADS
{
    public class GenovaFrequencyReferencePlusP1 : GenovaFrequencyReferencePlus
    {

        /// <summary>
        /// These codes are written unchanged to both the zero and pole latches, so the two latches
        /// always carry matching values after a set.
        /// </summary>
        private const int PllGainPoleNarrowValue = 0;
        private const int PllGainPoleWideValue = 1;
        private const int PllGainPoleXWideValue = 2;

        public ManagedLatch Ref100MHZPLLZeroLatch;

        public override GenovaFrequencyReference.Vcxo100MHzPLLMode Ref100MHZPLLAmpMode 
        {
            get
            {
                int setting = -1;
                // Any value other than 0, 1 or 2, including the initial -1 if Get leaves it
                // unchanged, falls through the switch and reads as NarrowLoopBW.
                Ref100MHZPLLZeroLatch.Get(ref setting);
                switch (setting)
                {
                    case PllGainPoleNarrowValue:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
                    case PllGainPoleWideValue:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW;
                    case PllGainPoleXWideValue:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW;
                }

                return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
            }

            set
            {
                // A mode outside the three listed cases writes neither latch.
                switch (value)
                {
                    case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
                        Ref100MHZPLLZeroLatch.Set(PllGainPoleNarrowValue);
                        Ref100MHZPLLPoleLatch.Set(PllGainPoleNarrowValue);
                        break;

                    case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
                        Ref100MHZPLLZeroLatch.Set(PllGainPoleWideValue);
                        Ref100MHZPLLPoleLatch.Set(PllGainPoleWideValue);
                        break;

                    case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
                        Ref100MHZPLLZeroLatch.Set(PllGainPoleXWideValue);
                        Ref100MHZPLLPoleLatch.Set(PllGainPoleXWideValue);
                        break;
                }
            }
        }
        
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            
            Ref100MHZPLLZeroLatch.Bind(hwMgr);
        }
        
        public override void Init()
        {
            // The zero latch gets the narrow code before base.Init runs.
            Ref100MHZPLLZeroLatch.Set(PllGainPoleNarrowValue);
            base.Init();
        }

        protected override void Calculate100MHZPllGainSetting(double phaseDetectorFreq, bool setToNominalValue)
        {
            //  The PLL gains are calculated as follows:
            //  1) If the calculated PLL gain is greater than the single range limit
            //        kRange = 1;
            //  2) Find the loop gain register value that gives the total loop gain closest to target_G
            //

            // Vctl to the VCO frequency error signal of the PLL
            double Kerror2Freq = 600.0E6 / phaseDetectorFreq;

            double kDet = 0.51;
            double integratorFilter = 6.682;
            const double maxDcOutputCurrent = 6.0;

            // target_G = Targeted PLL Loop Gain 
            double target_G;
            // K_POLE
            double K_POLE;

            // Both values come from the mode read back from the zero latch. Any unlisted mode
            // takes the extra-wide values.
            switch (Ref100MHZPLLAmpMode)
            {
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
                    target_G = 15.0;
                    K_POLE = 1.0168;
                    break;
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
                    target_G = 60.0;
                    K_POLE = 1.0730;
                    break;
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
                default:
                    target_G = 120.0;
                    K_POLE = 1.1556;
                    break;
            }
            
            // The integrator gain is target_G times Kerror2Freq, divided by kDet, the tuning slope
            // and the 6.0 output current. For example, a 100 MHz phase detector gives Kerror2Freq
            // = 6, so the narrow mode's numerator is 90.
            double kInteg = (target_G*Kerror2Freq)/(kDet*(DetermineSlopeAtTuneVoltage(setToNominalValue)*maxDcOutputCurrent));

            double pllGain = kInteg/(integratorFilter*K_POLE);


            //
            //  Initially consider a single range.
            //  If the upper end of the range is reached, the kRange is incremented.
            //
            if (pllGain > 10.0)
            {
              // In range 1, K_POLE is scaled by 18.753 and pllGain is recomputed. The scaled
              // K_POLE is also used later when the two candidate registers are converted back to
              // gains.
              Ref100MHZPLLGainRangeLatch.Set(1);
              K_POLE *= 18.753;
              pllGain = kInteg/(integratorFilter*K_POLE);
            }
            else 
            {
              Ref100MHZPLLGainRangeLatch.Set(0);
            }

            //  256 is the max value of the loop gain register.
            double desiredRegister = 256.0 * pllGain/(pllGain + 1.0);

            // The mapping 256·g/(g+1) stays below 256 for a positive g. For example, g = 1 gives
            // exactly 128, which is written directly, while g = 1.5 gives 153.6, so registers 154
            // and 153 are both evaluated below.
            if (Math.Round(desiredRegister) == desiredRegister) //No remainder
            {
                RefVcxo100MHzPLLLoopGainAlign = (int) desiredRegister;
                return ;
            }
            else
            {
                double topRegister = Math.Ceiling(desiredRegister);
                double botRegister = Math.Floor(desiredRegister);

                // This inverts the mapping: a register value r corresponds to g = r/(256−r), which
                // is then scaled back by the filter constant and K_POLE.
                double topPLLGain = integratorFilter * (-topRegister/(topRegister - 256.0)) * K_POLE;
                double botPLLGain = integratorFilter * (-botRegister/(botRegister - 256.0)) * K_POLE;

                double topTotalLoopGain = kDet * topPLLGain * DetermineSlopeAtTuneVoltage(setToNominalValue) * maxDcOutputCurrent
                    / Kerror2Freq;

                double botTotalLoopGain = kDet * botPLLGain * DetermineSlopeAtTuneVoltage(setToNominalValue) * maxDcOutputCurrent
                    / Kerror2Freq;

                double topLoopDeviation = Math.Abs((topTotalLoopGain - target_G) / target_G);

                double botLoopDeviation = Math.Abs((botTotalLoopGain - target_G) / target_G);

                // When both deviations are equal, the lower register is chosen.
                if (topLoopDeviation < botLoopDeviation) //Top register is most beneficial
                {
                    RefVcxo100MHzPLLLoopGainAlign = (int) topRegister;
                    return;
                }
                else
                {
                    RefVcxo100MHzPLLLoopGainAlign = (int) botRegister;
                    return;
                }

            }

        } //end method Calculate100MHZPllGainSetting

    }//end class GenovaFrequencyReferencePlusP1


}
