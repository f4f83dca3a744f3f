/*
 * Converts a segment's data-acquisition start and stop frequencies to VCO frequencies, takes their
 * midpoint and picks a loop gain code from a ladder of frequency ranges. It throws when the
 * midpoint falls outside every range.
 */
using System;

namespace HADS
{
	/// <summary>
	/// New LO architecture Rev2.0 changed from Rev0 for new double VCOs.
	/// </summary>
	public class DoubleVCOLiteSynthesizerRev2 : DoubleVCOLiteSynthesizer
	{
		#region Protected Methods

		/// <summary>
		///  Calculate loop gain.
		/// </summary>
		/// <param name="loSegment">LO data acquisition segment.</param>
		/// <returns>Returns loop gain.</returns>
		protected override int LoopGain(LODataAcqSegment loSegment)
		{
			ushort loopGain = 0;
			DoubleVCOLiteSynthLOFreqInfo doubleVCOLiteSynthLOFreqInfo = new DoubleVCOLiteSynthLOFreqInfo(loSegment);
			doubleVCOLiteSynthLOFreqInfo.Freq = loSegment.DataAcqStart.Freq;

			double fundVCOFreqStart = doubleVCOLiteSynthLOFreqInfo.VCOFreq;

			// A second info object holds the stop conversion, so the start result already read is
			// kept. VCOFreq is read only after Freq is assigned.
			DoubleVCOLiteSynthLOFreqInfo doubleVCOLiteSynthLOFreqInfoEnd = new DoubleVCOLiteSynthLOFreqInfo(loSegment);
			doubleVCOLiteSynthLOFreqInfoEnd.Freq = loSegment.DataAcqStop.Freq;
			double LOFreqEnd = doubleVCOLiteSynthLOFreqInfoEnd.VCOFreq;

			// Midpoint of the VCO sweep: a start of 2.0e9 and an end of 2.2e9 give 2.1e9, which
			// takes the first branch and gives gain 6.
			double LOFreqCenter = fundVCOFreqStart + (LOFreqEnd - fundVCOFreqStart) / 2.0;

			if (LOFreqCenter <= 2.1e9)
			{
				loopGain = 6;
			}
			else if (LOFreqCenter > 2.1e9 && LOFreqCenter <= 2.3e9)
			{
				loopGain = 7;
			}
			else if (LOFreqCenter > 2.3e9 && LOFreqCenter <= 2.5e9)
			{
				loopGain = 4;
			}
			else if (LOFreqCenter > 2.5e9 && LOFreqCenter <= LowEndVCOBreakF)
			{
				loopGain = 5;
			}
			else if (LOFreqCenter > LowEndVCOBreakF && LOFreqCenter <= 2.9e9)
			{
				loopGain = 5;
			}
			else if (LOFreqCenter > 2.9e9 && loSegment.VCOBand == 0)
			{
				loopGain = 2;
			}
			else if (LOFreqCenter <= 3.2e9 && loSegment.VCOBand == 1)
			{
				loopGain = 1;
			}
			else if(LOFreqCenter > 3.2e9 && LOFreqCenter <= 3.4e9)
			{
				loopGain = 14;
			}
			else if(LOFreqCenter > 3.4e9 && LOFreqCenter <= 3.6e9)
			{
				loopGain = 14;
			}
			else if(LOFreqCenter > 3.6e9 && LOFreqCenter <= HighEndVCOBreakF)
			{
				loopGain = 14;
			}
			else if(LOFreqCenter > HighEndVCOBreakF && LOFreqCenter <= InitialStartFreq)
			{
				loopGain = 13;
			}
			else if(LOFreqCenter > InitialStartFreq && LOFreqCenter <= HighEndVCOFreqH)
			{
				loopGain = 10;
			}
			else
			{
				throw new Exception(string.Format("LoopGain(): Invalid VCOFreq = {0}", LOFreqCenter));
			}
			return loopGain;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Double VCO Lite synthesizer class initialization.
		/// </summary>
		public DoubleVCOLiteSynthesizerRev2() : base()
		{
		}
		#endregion
	}
}
