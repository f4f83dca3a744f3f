/*
 * Computes an amplitude correction for signals measured through an external mixer. The correction
 * is the sum of a stored IF correction, a cable loss and, for the listed mixer types, RF,
 * temperature and IF terms read from the ExternalMixerUSB singleton. Bind subscribes to three
 * calibration files, whose row-change events fill three in-memory arrays. Init then records
 * whether the wideband route is an Aif255SignalRoute, which picks the table used for the 0.75 GHz
 * IF. Callers set MixerID, Harmonic, LOFreq, cable loss and ReverseCorrection before asking for a
 * correction, because both GetRFFlatnessCorrection overloads read them.
 */
using System;
using Agilent.SAPhysics.ExternalMixing;
using HADS.CompensatorAttributeType;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	[CompensatorType(CompensatorAttributeType.CompensatorType.ExternalMixCompensator, CompensatorImplementationType.SoftwareCompensation)]
	public class ExternalMixCompensator : CompensatorHw
	{
		#region CTOR
		/// <summary>
		/// Tables start zeroed, with 12 IF corrections, 12 IF frequencies and 3 corrections for the
		/// alternate wideband path; Expired starts true and the LO multiplier starts at 1.
		/// </summary>
		public ExternalMixCompensator()
		{
			m_IF_Cor = 0;
			m_CableIFLossFp = 0.0;
			m_ExtMixUSBRfCor = 0.0;
			m_ExtMixUSBTempCor = 0.0;
			SIZEOFCORRECTIONSTABLE = 12;
			SIZEOFFREQUENCIESTABLE = 12;
			SIZEOF140CORRECTIONSTABLE = 3;
			m_Expired = true;
			m_ReverseCorrection = false;
			m_LOFreq = 0.0;
			m_Harmonic = 0;
			m_NumPoints = 0;
			m_LOOutMultiplier = 1;
			m_WBIF255Present = false;
			m_ExtMixIFCalCorrections = new double[SIZEOFCORRECTIONSTABLE];
			m_ExtMixIFCalFrequencies = new double[SIZEOFFREQUENCIESTABLE];
			m_ExtMix140IFCalCorrections = new double[SIZEOF140CORRECTIONSTABLE];
			m_ExternalMixerUSB = ExternalMixerUSB.Instance;
		}

		#endregion CTOR

		#region Properties

		public double CableIFLossFp
		{
			get
			{
				return m_CableIFLossFp;
			}
			set
			{
				// Changes smaller than 0.0001 are ignored, so rewriting the same loss does not
				// mark the object expired.
				if (Math.Abs(value - m_CableIFLossFp) > 0.0001)
				{
					m_CableIFLossFp = value;
					m_Expired = true;
				}
			}
		}

		public MixerSelection MixerID
		{
			get
			{
				return m_MixerID;
			}
			set
			{
				m_MixerID = value;
			}
		}

		public int NumPoints
		{
			get
			{
				return m_NumPoints;
			}
			set
			{
				m_NumPoints = value;
			}
		}

		public int Harmonic
		{
			get
			{
				return m_Harmonic;
			}
			set
			{
				// Only a different harmonic marks the object expired.
				if (value != m_Harmonic)
				{
					m_Harmonic = value;
					m_Expired = true;
				}
			}
		}

		public double MinFreq
		{
			get
			{
				return m_MinFreq;
			}
			set
			{
				m_MinFreq = value;
			}
		}

		public double MaxFreq
		{
			get
			{
				return m_MaxFreq;
			}
			set
			{
				m_MaxFreq = value;
			}
		}

	
		/// <summary>
		/// Set true by the constructor and by changes to CableIFLossFp or Harmonic; only this
		/// setter clears it.
		/// </summary>
		public bool Expired
		{
			get
			{
				return m_Expired;
			}
			set
			{
				m_Expired = value;
			}
		}

		public bool ReverseCorrection
		{
			get
			{
				return m_ReverseCorrection;
			}
			set
			{
				m_ReverseCorrection = value;
			}
		}

		public double LOFreq
		{
			get
			{
				return m_LOFreq;
			}
			set
			{
				m_LOFreq = value;
			}
		}

		/// <summary>
		/// Write-only: the three X2 band routes give a multiplier of 2 and every other route gives
		/// 1; the multiplier divides the harmonic passed to the USB mixer RF correction.
		/// </summary>
		public MixFreqBandRouteSelectEnum LOOutMultiplier
		{
			set
			{
				switch (value)
				{
					case   MixFreqBandRouteSelectEnum.ExMxBandX2:
					case   MixFreqBandRouteSelectEnum.ExMxBandX2A:
					case   MixFreqBandRouteSelectEnum.ExMxBandX2B:
						m_LOOutMultiplier = 2;
						break;
					default:
						m_LOOutMultiplier = 1;
						break;
						}
					}
		}

		#endregion Properties

		#region Overrides

		/// <summary>
		/// Each calibration file is subscribed only if the factory returns a BasicCalFile, so a
		/// missing file leaves its array at the constructor's zeros. The route is null unless the
		/// hardware found is an AifSignalRoute.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFParameters") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixIFParametersRowChanged);
			}

			calFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFFrequencies") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixIFFrequenciesRowChanged);
			}

			calFile = AlignDataFactory.Instance.GetCalFile("ExtMix140IFParameters") as BasicCalFile;

			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMix140IFParametersRowChanged);
			}

			m_WBAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
		}

		/// <summary>
		/// Depends on Bind having stored the wideband route; a null route or any other route type
		/// leaves the flag false.
		/// </summary>
		public override void Init()
		{
			if (m_WBAifSignalRoute is Aif255SignalRoute)
			{
				m_WBIF255Present = true;
			}
		}

		#endregion Overrides

		#region Functions

		/// <summary>
		/// Uses a fixed nominal IF per band instead of deriving one from the LO and harmonic. The
		/// IF type picks one stored correction and a nominal IF frequency, then the mixer-specific
		/// USB terms are added. Any IF type not listed falls to the slot 0 case.
		/// </summary>
		public virtual double GetRFFlatnessCorrection(Agilent.Physics.IFTypes ifType, double freqArg)
		{
			double xn;
			double timeCorrection = 0;


			switch (ifType)
			{
				default:
				case Agilent.Physics.IFTypes.IF_3_2_GHZ:
				case Agilent.Physics.IFTypes.IF_2_50_GHZ:
					m_IF_Cor = m_ExtMixIFCalCorrections[0];
					xn = NARROW_BAND_IF_FREQ;
					break;

				case Agilent.Physics.IFTypes.IF_3_0_GHZ:
					m_IF_Cor = m_ExtMixIFCalCorrections[3];
					xn = MEDIUM_BAND_IF_FREQ;
					break;

				// Slot 9 of the main table is used when the 255 route is present, otherwise slot 0
				// of the 140 table; both use the wide band nominal IF.
				case Agilent.Physics.IFTypes.IF_0_75_GHZ:
					if (m_WBIF255Present)
					{
						m_IF_Cor = m_ExtMixIFCalCorrections[9];
						xn = WIDE_BAND_IF_FREQ;
					}
					else
					{
						m_IF_Cor = m_ExtMix140IFCalCorrections[0];
						xn = WIDE_BAND_IF_FREQ;
					}
					break;
			} // end switch
			double IFFreq;
			// Only these six mixer selections pull USB corrections; all others zero the three USB
			// terms, so the result is the IF correction plus the cable loss.
			switch (m_MixerID)
			{
				case MixerSelection.AgilentBaseLine_B:
				case MixerSelection.AgilentBaseLine_W:
				case MixerSelection.AgilentCustom_B:
				case MixerSelection.AgilentCustom_W:
				case MixerSelection.FirstWinmix:
				case MixerSelection.Waveguide:
					// Integer division: harmonic 6 with an X2 route passes 3.
					m_ExtMixUSBRfCor = m_ExternalMixerUSB.RfCorrectionAtFreq(freqArg, (m_Harmonic / m_LOOutMultiplier));
					m_ExtMixUSBTempCor = m_ExternalMixerUSB.MixerTempCorrection();
					IFFreq = xn;
					timeCorrection = m_ExternalMixerUSB.IFCorrectionAtIFFreq(IFFreq);
					break;

				default:
					m_ExtMixUSBRfCor = 0.0;
					m_ExtMixUSBTempCor = 0.0;
					timeCorrection = 0.0;
					break;
			}

			// The IF correction and both USB terms are also left in fields from this call.
			return (m_IF_Cor + m_CableIFLossFp + m_ExtMixUSBRfCor + m_ExtMixUSBTempCor + timeCorrection);
		} // end method

		// this version uses the point index corrections
		public virtual double GetRFFlatnessCorrection(Agilent.Physics.IFTypes ifType, int pointIndex, double freqArg)
		{
			// Each band supplies three corrections c1 to c3 and three frequencies c4 to c6. The
			// band's first frequency, c6, pairs with c1 as the centre point, c4 pairs with c2 and
			// c5 pairs with c3.
			double c1, c2, c3, c4, c5, c6, tmp;
			double xn = freqArg;

			switch (ifType)
			{
				default:
				case Agilent.Physics.IFTypes.IF_3_2_GHZ:
				case Agilent.Physics.IFTypes.IF_2_50_GHZ:
					c1 = m_ExtMixIFCalCorrections[0];
					c2 = m_ExtMixIFCalCorrections[1];
					c3 = m_ExtMixIFCalCorrections[2];
					c4 = m_ExtMixIFCalFrequencies[1];
					c5 = m_ExtMixIFCalFrequencies[2];
					c6 = m_ExtMixIFCalFrequencies[0];
					break;

				case Agilent.Physics.IFTypes.IF_3_0_GHZ:
					c1 = m_ExtMixIFCalCorrections[3];
					c2 = m_ExtMixIFCalCorrections[4];
					c3 = m_ExtMixIFCalCorrections[5];
					c4 = m_ExtMixIFCalFrequencies[4];
					c5 = m_ExtMixIFCalFrequencies[5];
					c6 = m_ExtMixIFCalFrequencies[3];
					break;

				case Agilent.Physics.IFTypes.IF_0_75_GHZ: // WBIF band
                    if (m_WBIF255Present)
                    {
                        c1 = m_ExtMixIFCalCorrections[9];
                        c2 = m_ExtMixIFCalCorrections[10];
                        c3 = m_ExtMixIFCalCorrections[11];
                        c4 = m_ExtMixIFCalFrequencies[10];
                        c5 = m_ExtMixIFCalFrequencies[11];
                        c6 = m_ExtMixIFCalFrequencies[9];
                    }
                    else
                    {
                        c1 = m_ExtMix140IFCalCorrections[0];
                        c2 = m_ExtMix140IFCalCorrections[1];
                        c3 = m_ExtMix140IFCalCorrections[2];
                        // The alternate wideband path takes its corrections from the 3-entry table
                        // but its frequencies from slots 6 to 8 of the shared frequency table.
                        c4 = m_ExtMixIFCalFrequencies[7];
                        c5 = m_ExtMixIFCalFrequencies[8];
                        c6 = m_ExtMixIFCalFrequencies[6];
                    }
					break;
			} // end switch

			// For a positive harmonic with ReverseCorrection set, the two outer corrections swap
			// while their frequencies stay put, mirroring the correction about the centre point.
			if (m_Harmonic > 0 && m_ReverseCorrection)
			{
				tmp = c3;
				c3 = c2;
				c2 = tmp;
			}

			double dIFCorr;
			// The IF is the distance from the LO harmonic: a 60.3225 GHz input, a 10 GHz LO and
			// harmonic 6 give 322.5 MHz. The inner Math.Abs makes a negative harmonic give the
			// same IF as a positive one.
			double IFFreq = Math.Abs(xn - Math.Abs(m_LOFreq * m_Harmonic));

			// An exact match on a calibration frequency returns that point's correction directly.
			// Otherwise the value is interpolated linearly from the centre point toward c4 when
			// below c6, or toward c5 at or above c6. IFs beyond c4 or c5 are extrapolated on the
			// same line.
			if (IFFreq == c4)
			{
				m_IF_Cor = c2;
			}
			else if (IFFreq == c6)
			{
				m_IF_Cor = c1;
			}
			else if (IFFreq == c5)
			{
				m_IF_Cor = c3;
			}
			else if (IFFreq < c6)
			{
				m_IF_Cor = Interpol(c4, c2, c6, c1, IFFreq);
			}
			else
			{
				m_IF_Cor = Interpol(c5, c3, c6, c1, IFFreq);
			}
			switch (m_MixerID)
			{
				case MixerSelection.AgilentBaseLine_B:
				case MixerSelection.AgilentBaseLine_W:
				case MixerSelection.AgilentCustom_B:
				case MixerSelection.AgilentCustom_W:
				case MixerSelection.FirstWinmix:
				case MixerSelection.Waveguide:
					m_ExtMixUSBRfCor = m_ExternalMixerUSB.RfCorrectionAtFreq(xn, (m_Harmonic / m_LOOutMultiplier));
					m_ExtMixUSBTempCor = m_ExternalMixerUSB.MixerTempCorrection();
					// Unlike the other overload, the USB IF correction is read at the computed IF
					// rather than at a nominal one.
					dIFCorr = m_ExternalMixerUSB.IFCorrectionAtIFFreq(IFFreq);
					break;

				default:
					m_ExtMixUSBRfCor = 0.0;
					m_ExtMixUSBTempCor = 0.0;
					dIFCorr = 0.0;
					break;
			} // end switch

			return (m_IF_Cor + m_CableIFLossFp + m_ExtMixUSBRfCor + m_ExtMixUSBTempCor + dIFCorr);
		} // end method

		#endregion Functions

		#region CalFile delegates

		/// <summary>
		/// Calibration rows map onto the 12-slot correction table in four groups of three: rows
		/// 2-4, 6-8, 10-12 and 14-16 go to slots 0-2, 3-5, 6-8 and 9-11. Row 0, rows 1, 5, 9 and
		/// 13, and rows past 16 are not stored.
		/// </summary>
		protected void ExtMixIFParametersRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index;
			double fValue;

			index = e.Index;
			fValue = e.Value;

			if (index <= 0  || index == 1 || index == 5 || index == 9 || index == 13 || index > 16)
			{
					// turn away 1st row - cannot update version number here 
					return;
			}

			// this stuff is a little messy...
			// we have three frequencies and three corrections per
			// 'mix band'.  The frequencies are entered in the same
			// order as the correction arrays so that makes it simple.

			// we are mapping indexed values from the calfile to
			// the frequency and correction arrays, so we need to 'compact'
			// them a little bit (subtract the number of times
			// we had to 'jump')

			int calArrayIndex = index - 2;
			// Worked example: row 10 gives 10 - 2 = 8, minus one for passing row 5 and one for
			// passing row 9, which leaves slot 6.
			if (index > 5)
				--calArrayIndex;
			if (index > 9)
				--calArrayIndex;
			if (index > 13)
				--calArrayIndex;

			if (calArrayIndex < SIZEOFCORRECTIONSTABLE)
			{
				m_ExtMixIFCalCorrections[calArrayIndex] = fValue;
			}
			else
			{
				// turn away
				return;
			}
		}

		/// <summary>
		/// Row n lands in frequency slot n-1, so rows 1 to 12 fill slots 0 to 11 and later rows are
		/// ignored.
		/// </summary>
		protected void ExtMixIFFrequenciesRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index;
			double fValue;

			index = e.Index;
			fValue = e.Value;

			if (index <= 0)
			{
				// turn away 1st row - cannot update version number here 
				return;
			}
			if ((index - 1) < SIZEOFFREQUENCIESTABLE)
			{
				m_ExtMixIFCalFrequencies[index - 1] = fValue;
			}
			else
			{
				// turn away
				return;
			}
		}

		/// <summary>
		/// Only rows 2, 3 and 4 are kept, as slots 0, 1 and 2 of the alternate wideband correction
		/// table.
		/// </summary>
		protected void ExtMix140IFParametersRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index;
			double value;

			index = e.Index;
			value = e.Value;

			// turn away 1st row - cannot update version number here 
			if (index <= 0)
			{
				return;
			}

			switch (index) {
				case 2: // 1st (max) correction
					m_ExtMix140IFCalCorrections[0] = value;
					break;
				case 3: // 2nd or min correction
					m_ExtMix140IFCalCorrections[1] = value;
					break;
				case 4: // LO correction
					m_ExtMix140IFCalCorrections[2] = value;
					break;
				default:
					// turn away
					return;
			}
		}

		#endregion CalFile delegates

		#region Interpolation function for IF response

		/// <summary>
		/// Value of the straight line through (xa, ya) and (xb, yb) at xn: xa 300, ya 1, xb 320, yb
		/// 2 and xn 310 give 1.5. Equal x values are pulled 0.01 apart to avoid dividing by zero,
		/// which yields a very steep line.
		/// </summary>
		private double Interpol(double xa, double ya, double xb, double yb, double xn)
		{
			double fResult = 0.0;

			if (xa == xb)
			{
				xa = xa + .01;
			}
      		fResult = ya + (yb-ya)*(xn-xa)/(xb-xa);
			return fResult;
		}

		#endregion Interpolation function for IF response

		#region Members

		/// <summary>
		/// Nominal IF frequencies in hertz for the overload that takes no LO input: 322.5 MHz
		/// narrow, 250 MHz medium and 300 MHz wide.
		/// </summary>
		private const double NARROW_BAND_IF_FREQ = 322500.00E+3;
		private const double MEDIUM_BAND_IF_FREQ = 250000.00E+3;
		private const double WIDE_BAND_IF_FREQ = 300000.00E+3;
		private const double ULTRA_WIDE_BAND_IF_FREQ = 750000.00E+3;

		protected ExternalMixerUSB m_ExternalMixerUSB;

		private double m_IF_Cor;						// correction at IF Frequency
		private double m_CableIFLossFp;			    // cable loss at IF frequency
		private double m_MinFreq;
		private double m_MaxFreq;
		private double m_ExtMixUSBRfCor;		// Delta G from the External Mixer correction file
		private double m_ExtMixUSBTempCor;		// Mix_Temp_Cor from External Mixer measurement files
		private double m_LOFreq;
		private bool m_Expired;
		private bool m_ReverseCorrection;
		private int m_NumPoints;
		private int m_Harmonic;
		private int m_LOOutMultiplier;
		private MixerSelection m_MixerID;
		private AifSignalRoute m_WBAifSignalRoute;
		private bool m_WBIF255Present;

		// size of correction table and frequencies table,
		// number of band/frequency/correction entries.
		private readonly int SIZEOFCORRECTIONSTABLE;
		private readonly int SIZEOFFREQUENCIESTABLE;
		/// <summary>
		/// Both tables are laid out in groups of three slots (0-2, 3-5, 6-8, 9-11). The 2.5/3.2
		/// GHz, 3.0 GHz and 255-route wideband IFs use groups 0, 1 and 3, while the alternate
		/// wideband path uses only frequency group 2.
		/// </summary>
		private double[] m_ExtMixIFCalCorrections;
		private double[] m_ExtMixIFCalFrequencies;
		private readonly int SIZEOF140CORRECTIONSTABLE;
		private double[] m_ExtMix140IFCalCorrections;
		#endregion Members
	}
}
