/*
 * Holds the helpers for one LC and SHF control register: SHF gain, dither and offset corrections,
 * bypass and PRNG switches, and per-element LC Hd2 and Hd3 values with their scales. Bind first
 * binds every raw helper to this register. It then builds float helpers, each pairing a correction
 * helper with a scale helper and a prescale, so the Float properties stay null until Bind has run.
 * The prescale properties must be set before Bind, because they are read only when the float
 * helpers are built.
 */
using Agilent.Physics;
using Agilent.SAPhysics.ExternalTiming;

namespace HADS.Manzanita
{
    public class LCAndSHFControlRegister : ManzanitaRegister
    {
		private SignedLatchHelper m_shfGainCorr;
		private UnsignedLatchHelper m_shfGainScale;
		private SignedLatchHelper m_shfDitherCorr;
		private UnsignedLatchHelper m_shfDitherScale;
		private SignedLatchHelper m_shfDitherCorrPast0;
		private UnsignedLatchHelper m_shfDitherScalePast0;
		private SignedLatchHelper m_shfDitherCorrPast1;
		private UnsignedLatchHelper m_shfDitherScalePast1;
		private SignedFixedPointLatchHelper m_shfOffsetCorr;
		private OnOffLatchHelper m_shfPrngCtrl;
		private OnOffLatchHelper m_shfBypass;
		private SignedLatchHelperArr m_lcHd2;
		private SignedLatchHelperArr m_lcHd3;
		private SignedLatchHelperArr m_lcHd2Scale;
		private SignedLatchHelperArr m_lcHd3Scale;
		private OnOffLatchHelperArr m_lcBypass;
		private OnOffLatchHelperArr m_lcPrngCtrl;
		private FloatLatchHelper m_shfGainFloat;
		private FloatLatchHelper m_shfDitherFloat;
		private FloatLatchHelper m_shfDitherPast0Float;
		private FloatLatchHelper m_shfDitherPast1Float;
		private FloatLatchHelperArr m_lcHd2Float;
		private FloatLatchHelperArr m_lcHd3Float;
		/// <summary>
		/// Prescale arrays for the Hd2 and Hd3 float helpers, handed over by reference at Bind:
		/// later edits to their elements reach a holder of the same array, but assigning a new
		/// array afterwards does not.
		/// </summary>
		private int[] m_lc2Prescale;
		private int[] m_lc3Prescale;
		/// <summary>
		/// Single SHF prescale, copied as an int into each SHF float helper at Bind, so assigning
		/// it later changes none of them until Bind runs again.
		/// </summary>
		private int m_shfPrescale;

        public LCAndSHFControlRegister()
		{}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			LatchHelperHardwareManager	lhhwm = new LatchHelperHardwareManager(hwMgr, this);

			// Raw helpers are bound before the float helpers are built below, so each float helper
			// is constructed from already bound helpers.
			m_shfGainCorr.Bind (lhhwm);
			m_shfGainScale.Bind(lhhwm);
			m_shfDitherCorr.Bind(lhhwm);
			m_shfDitherScale.Bind(lhhwm);
			m_shfDitherCorrPast0.Bind(lhhwm);
			m_shfDitherScalePast0.Bind(lhhwm);
			m_shfDitherCorrPast1.Bind(lhhwm);
			m_shfDitherScalePast1.Bind(lhhwm);
			m_shfOffsetCorr.Bind(lhhwm);
			m_shfPrngCtrl.Bind(lhhwm);
			m_shfBypass.Bind(lhhwm);
			m_lcHd2.Bind(lhhwm);
			m_lcHd3.Bind(lhhwm);
			m_lcHd2Scale.Bind(lhhwm);
			m_lcHd3Scale.Bind(lhhwm);
			m_lcBypass.Bind(lhhwm);
			m_lcPrngCtrl.Bind(lhhwm);

			// create float objects
			m_shfGainFloat        = new FloatLatchHelper(m_shfGainCorr, m_shfGainScale, ShfPrescale);
			m_shfDitherFloat      = new FloatLatchHelper(m_shfDitherCorr, m_shfDitherScale, ShfPrescale);
			m_shfDitherPast0Float = new FloatLatchHelper(m_shfDitherCorrPast0, m_shfDitherScalePast0, ShfPrescale);
			m_shfDitherPast1Float = new FloatLatchHelper(m_shfDitherCorrPast1, m_shfDitherScalePast1, ShfPrescale);

			// The array versions take the arrays returned by GetMantissaArray and GetExponentArray
			// at Bind time, pairing Hd2 with Hd2Scale and Hd3 with Hd3Scale.
			m_lcHd2Float = new FloatLatchHelperArr(m_lcHd2.GetMantissaArray(), m_lcHd2Scale.GetExponentArray(), Lc2Prescale);
			m_lcHd3Float = new FloatLatchHelperArr(m_lcHd3.GetMantissaArray(), m_lcHd3Scale.GetExponentArray(), Lc3Prescale);
		}

		#region SHF_AND_LC_CONTROL PROPERTIES
		public SignedLatchHelper ShfGainCorr
		{
			set
			{
				m_shfGainCorr = value;
			}
			get
			{
				return m_shfGainCorr;
			}
		}
		public UnsignedLatchHelper ShfGainScale
		{
			set
			{
				m_shfGainScale = value;
			}
			get
			{
				return m_shfGainScale;
			}
		}
		/// <summary>
		/// Read-only: created in Bind and null before it.
		/// </summary>
		public FloatLatchHelper ShfGainFloat
		{
			get
			{
				return m_shfGainFloat;
			}
		}

		public SignedLatchHelper ShfDitherCorr
		{
			set
			{
				m_shfDitherCorr = value;
			}
			get
			{
				return m_shfDitherCorr;
			}
		}
		public UnsignedLatchHelper ShfDitherScale
		{
			set
			{
				m_shfDitherScale = value;
			}
			get
			{
				return m_shfDitherScale;
			}
		}
		public FloatLatchHelper ShfDitherFloat
		{
			get
			{
				return m_shfDitherFloat;
			}
		}

		public SignedLatchHelper ShfDitherCorrPast0
		{
			set
			{
				m_shfDitherCorrPast0 = value;
			}
			get
			{
				return m_shfDitherCorrPast0;
			}
		}
		public UnsignedLatchHelper ShfDitherScalePast0
		{
			set
			{
				m_shfDitherScalePast0 = value;
			}
			get
			{
				return m_shfDitherScalePast0;
			}
		}
		public FloatLatchHelper ShfDitherPast0Float
		{
			get
			{
				return m_shfDitherPast0Float;
			}
		}

		public SignedLatchHelper ShfDitherCorrPast1
		{
			set
			{
				m_shfDitherCorrPast1 = value;
			}
			get
			{
				return m_shfDitherCorrPast1;
			}
		}
		public UnsignedLatchHelper ShfDitherScalePast1
		{
			set
			{
				m_shfDitherScalePast1 = value;
			}
			get
			{
				return m_shfDitherScalePast1;
			}
		}
		public FloatLatchHelper ShfDitherPast1Float
		{
			get
			{
				return m_shfDitherPast1Float;
			}
		}

		/// <summary>
		/// Kept as a fixed-point helper rather than a correction/scale pair, and exposed only in
		/// this raw form.
		/// </summary>
		public SignedFixedPointLatchHelper ShfOffsetCorr
		{
			set
			{
				m_shfOffsetCorr = value;
			}
			get
			{
				return m_shfOffsetCorr;
			}
		}
		public OnOffLatchHelper ShfPrngCtrl
		{
			set
			{
				m_shfPrngCtrl = value;
			}
			get
			{
				return m_shfPrngCtrl;
			}
		}
		public OnOffLatchHelper ShfBypass
		{
			set
			{
				m_shfBypass = value;
			}
			get
			{
				return m_shfBypass;
			}
		}

		// big signed latches
		public SignedLatchHelperArr LcHd2
		{
			set
			{
				m_lcHd2 = value;
			}
			get
			{
				return m_lcHd2;
			}
		}
		public SignedLatchHelperArr LcHd3
		{
			set
			{
				m_lcHd3 = value;
			}
			get
			{
				return m_lcHd3;
			}
		}
		public SignedLatchHelperArr LcHd2Scale
		{
			set
			{
				m_lcHd2Scale = value;
			}
			get
			{
				return m_lcHd2Scale;
			}
		}
		public SignedLatchHelperArr LcHd3Scale
		{
			set
			{
				m_lcHd3Scale = value;
			}
			get
			{
				return m_lcHd3Scale;
			}
		}
		/// <summary>
		/// Built from LcHd2 and LcHd2Scale in Bind; replacing those helpers afterwards does not
		/// rebuild it.
		/// </summary>
		public FloatLatchHelperArr LcHd2Float
		{
			get
			{
				return m_lcHd2Float;
			}
		}
		public FloatLatchHelperArr LcHd3Float
		{
			get
			{
				return m_lcHd3Float;
			}
		}

		// emitter triggered latches
		public OnOffLatchHelperArr LcBypass
		{
			set
			{
				m_lcBypass = value;
			}
			get
			{
				return m_lcBypass;
			}
		}
		public OnOffLatchHelperArr LcPrngCtrl
		{
			set
			{
				m_lcPrngCtrl = value;
			}
			get
			{
				return m_lcPrngCtrl;
			}
		}

		public int ShfPrescale
		{
			set
			{
				m_shfPrescale = value;
			}
			get
			{
				return m_shfPrescale;
			}
		}

		public int[] Lc2Prescale
		{
			set
			{
				m_lc2Prescale = value;
			}
			get
			{
				return m_lc2Prescale;
			}
		}

		public int[] Lc3Prescale
		{
			set
			{
				m_lc3Prescale = value;
			}
			get
			{
				return m_lc3Prescale;
			}
		}
		#endregion SHF_AND_LC_CONTROL PROPERTIES
	}
}
