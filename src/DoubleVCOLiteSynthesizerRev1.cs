using System;

namespace HADS
{
	/// <summary>
	/// New LO architecture Rev1.0 changed from Rev0 for new double VCOs.
	/// </summary>
	public class DoubleVCOLiteSynthesizerRev1 : DoubleVCOLiteSynthesizer
	{
		/// <summary>
		/// Double VCO Lite synthesizer class initialization.
		/// </summary>
		public DoubleVCOLiteSynthesizerRev1() : base()
		{
		}
	}
}
