/*
 * Picks a loop gain setting for an LO data acquisition segment from the midpoint of the VCO
 * frequencies at the segment's start and stop, overriding the inherited choice.
 */
using System;
using Agilent.Common.Baseband.HWControl;
using Agilent.Physics;
using Agilent.PhysicsServices.HardwareHandler;
using Physics = Agilent.Physics;

namespace HADS
{
	public class DoubleVCOLiteSynthesizerRev3 : DoubleVCOLiteSynthesizerRev2
	{
		protected override int LoopGain(LODataAcqSegment loSegment)
		{
			ushort loopGainNumber = 0;
			// Two separate info objects are set to the start and stop LO frequencies, so each
			// reports its own VCOFreq.
			DoubleVCOLiteSynthLOFreqInfo info1 = new DoubleVCOLiteSynthLOFreqInfo(loSegment);
            info1.Freq = loSegment.DataAcqStart.Freq;
			double vcoFreqStart = info1.VCOFreq;

            DoubleVCOLiteSynthLOFreqInfo info2 = new DoubleVCOLiteSynthLOFreqInfo(loSegment);
            info2.Freq = loSegment.DataAcqStop.Freq;
			double vcoFreqEnd = info2.VCOFreq;

			// This is the arithmetic midpoint: a start of 2.2e9 and a stop of 2.4e9 give 2.3e9,
			// which falls in the (2.1e9, 2.3e9] branch and yields 7.
			double vcoFreqCenter = vcoFreqStart + ((vcoFreqEnd - vcoFreqStart) / 2.0);

			if (vcoFreqCenter <= 2.1e9 &&
				loSegment.LOMode == LOMode.TenMHzHighCap)
			{
                loopGainNumber = 6;
			}
			else if (vcoFreqCenter <= 2.1e9 &&
				loSegment.LOMode == LOMode.TenMHzLowCap)
			{
                loopGainNumber = 7;
			}
			else if (vcoFreqCenter > 2.1e9 &&
				vcoFreqCenter <= 2.3e9)
			{
				loopGainNumber = 7;
			}
			else if (vcoFreqCenter > 2.3e9 &&
				vcoFreqCenter <= 2.5e9)
			{
				loopGainNumber = 4;
			}
			else if (vcoFreqCenter > 2.5e9 &&
				vcoFreqCenter <= LowEndVCOBreakF)
			{
				loopGainNumber = 5;
			}
			else if (vcoFreqCenter > LowEndVCOBreakF &&
				vcoFreqCenter <= 2.9e9)
			{
				loopGainNumber = 5;
			}
			else if (vcoFreqCenter > 2.9e9 &&
				loSegment.VCOBand == 0)
			{
				// The branches are tested in order, so VCO band 0 above 2.9e9 always gets 2, and
				// the ranges above 3.2e9 are reached only for other bands.
				loopGainNumber = 2;
			}
			else if (vcoFreqCenter <= 3.2e9 &&
				loSegment.VCOBand == 1)
			{
                loopGainNumber = 1;
			}
			else if (vcoFreqCenter > 3.2e9 &&
				vcoFreqCenter <= 3.4e9)
			{
                loopGainNumber = 14;
			}
			else if (vcoFreqCenter > 3.4e9 &&
				vcoFreqCenter <= 3.6e9)
			{
                loopGainNumber = 14;
			}
			else if (vcoFreqCenter > 3.6e9 &&
				vcoFreqCenter <= HighEndVCOBreakF)
			{
                loopGainNumber = 14;
			}
			else if (vcoFreqCenter > HighEndVCOBreakF &&
				vcoFreqCenter <= InitialStartFreq)
			{
				loopGainNumber = 13;	
			}
            else if (vcoFreqCenter > InitialStartFreq &&
                vcoFreqCenter <= HighEndVCOFreqH)
            {
                loopGainNumber = 10;
            }
            else
            {
                // Any midpoint that no branch above matches ends here, so the method never returns
                // its initial zero.
                throw new Exception(string.Format("LoopGain(): Invalid VCOFreq = {0}", vcoFreqCenter));
            }

            return loopGainNumber;
        }
    }
}
