/*
 * Holds the helpers for the digital disturbance fields of one register: dither, chop, flash
 * permute, threshold dither and the debug modes. It also holds a shadow latch. Helpers are
 * assigned through the properties before Bind, which attaches each one to this register through a
 * shared LatchHelperHardwareManager. On Synchronize, a changed buffer is copied into the shadow
 * latch before the base class synchronizes, so the shadow holds the latest buffer contents.
 */
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class DisturbanceGenerationRegister : ManzanitaRegister
    {
		/// <summary>
		/// Unlike the field helpers, this is a ManagedLatch bound directly to hwMgr rather than
		/// through the helper manager.
		/// </summary>
		private ManagedLatch m_shadowLatch;
		private OnOffLatchHelper m_ditherEnable;
		private UnsignedLatchHelperArr m_ddacCode;
		private OnOffLatchHelper m_chopEnable;
		private UnsignedLatchHelper m_chopCode;
		private OnOffLatchHelper m_flashPermuteEn;
		private UnsignedLatchHelper m_flashPermuteAddr;
		private OnOffLatchHelper m_flashThreshDitherEn;
		private UnsignedLatchHelper m_flashThreshDitherCode;
		private OnOffLatchHelperArr m_cmosThreshDitherEn;
		private UnsignedLatchHelperArr m_cmosThreshDitherCode;
		private OnOffLatchHelper m_ditherPDF;
		private OnOffLatchHelperArr m_debugModeDither;
		private OnOffLatchHelperArr m_debugModeChop;
		private OnOffLatchHelper m_debugModeFlashPermute;
		private OnOffLatchHelper m_debugModeFlash;
		private OnOffLatchHelperArr m_debugModeBEStg;
		private UnsignedLatchHelper m_debugTriggerValue;

        public DisturbanceGenerationRegister()
		{}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// dig gen never gets written or synchronized but we need to know its value
			m_shadowLatch.Bind(hwMgr);

			// One manager wraps both hwMgr and this register, so every helper below works on
			// fields of this register. Each helper must be assigned before Bind, or the call on it
			// throws NullReferenceException.
			LatchHelperHardwareManager	lhhwm = new LatchHelperHardwareManager(hwMgr, this);

			m_ditherEnable.Bind(lhhwm);
			m_ddacCode.Bind(lhhwm);
			m_chopEnable.Bind(lhhwm);
			m_chopCode.Bind(lhhwm);
			m_flashPermuteEn.Bind(lhhwm);
			m_flashPermuteAddr.Bind(lhhwm);
			m_flashThreshDitherEn.Bind(lhhwm);
			m_flashThreshDitherCode.Bind(lhhwm);
			m_cmosThreshDitherEn.Bind(lhhwm);
			m_cmosThreshDitherCode.Bind(lhhwm);
			m_ditherPDF.Bind(lhhwm);
			m_debugModeDither.Bind(lhhwm);
			m_debugModeChop.Bind(lhhwm);
			m_debugModeFlashPermute.Bind(lhhwm);
			m_debugModeFlash.Bind(lhhwm);
			m_debugModeBEStg.Bind(lhhwm);
			m_debugTriggerValue.Bind(lhhwm);
		}

		public override void Synchronize()
		{
			// The copy happens before base.Synchronize, so it sees m_bufferChanged and m_buffer as
			// they stand before the base class handles them.
			if (m_bufferChanged)
			{
				// Since m_shadowLatch is accessed through Latches and since it never gets 
				// written to the hardware, we put the value in here directly during the Synchronize 
				// phase.  At the next Set call, the dig gen contents will be saved.
				m_shadowLatch.Set(m_buffer);
			}

			base.Synchronize();
		}

		/// <summary>
		/// Settable so the latch can be supplied before Bind; Synchronize writes into whatever
		/// latch is assigned here at that moment.
		/// </summary>
		public ManagedLatch ShadowLatch
		{
			set
			{
				m_shadowLatch = value;
			}
			get
			{
				return m_shadowLatch;
			}
		}

		#region DIGITAL_GENERATORS PROPERTIES
		public OnOffLatchHelper DitherEnable
		{
			set
			{
				m_ditherEnable = value;
			}
			get
			{
				return m_ditherEnable;
			}
		}
		/// <summary>
		/// Array helper, bound as one group like the other Arr fields.
		/// </summary>
		public UnsignedLatchHelperArr DdacCode
		{
			set
			{
				m_ddacCode = value;
			}
			get
			{
				return m_ddacCode;
			}
		}
		public OnOffLatchHelper ChopEnable
		{
			set
			{
				m_chopEnable = value;
			}
			get
			{
				return m_chopEnable;
			}
		}
		public UnsignedLatchHelper ChopCode
		{
			set
			{
				m_chopCode = value;
			}
			get
			{
				return m_chopCode;
			}
		}
		public OnOffLatchHelper FlashPermuteEn
		{
			set
			{
				m_flashPermuteEn = value;
			}
			get
			{
				return m_flashPermuteEn;
			}
		}
		public UnsignedLatchHelper FlashPermuteAddr
		{
			set
			{
				m_flashPermuteAddr = value;
			}
			get
			{
				return m_flashPermuteAddr;
			}
		}
		public OnOffLatchHelper FlashThreshDitherEn
		{
			set
			{
				m_flashThreshDitherEn = value;
			}
			get
			{
				return m_flashThreshDitherEn;
			}
		}
		public UnsignedLatchHelper FlashThreshDitherCode
		{
			set
			{
				m_flashThreshDitherCode = value;
			}
			get
			{
				return m_flashThreshDitherCode;
			}
		}
		public OnOffLatchHelperArr CmosThreshDitherEn
		{
			set
			{
				m_cmosThreshDitherEn = value;
			}
			get
			{
				return m_cmosThreshDitherEn;
			}
		}
		public UnsignedLatchHelperArr CmosThreshDitherCode
		{
			set
			{
				m_cmosThreshDitherCode = value;
			}
			get
			{
				return m_cmosThreshDitherCode;
			}
		}
		public OnOffLatchHelper DitherPDF
		{
			set
			{
				m_ditherPDF = value;
			}
			get
			{
				return m_ditherPDF;
			}
		}
		public OnOffLatchHelperArr DebugModeDither
		{
			set
			{
				m_debugModeDither = value;
			}
			get
			{
				return m_debugModeDither;
			}
		}
		public OnOffLatchHelperArr DebugModeChop
		{
			set
			{
				m_debugModeChop = value;
			}
			get
			{
				return m_debugModeChop;
			}
		}
		public OnOffLatchHelper DebugModeFlashPermute
		{
			set
			{
				m_debugModeFlashPermute = value;
			}
			get
			{
				return m_debugModeFlashPermute;
			}
		}
		public OnOffLatchHelper DebugModeFlash
		{
			set
			{
				m_debugModeFlash = value;
			}
			get
			{
				return m_debugModeFlash;
			}
		}
		public OnOffLatchHelperArr DebugModeBEStg
		{
			set
			{
				m_debugModeBEStg = value;
			}
			get
			{ 
				return m_debugModeBEStg;
			}
		}
		public UnsignedLatchHelper DebugTriggerValue
		{
			set
			{
				m_debugTriggerValue = value;
			}
			get
			{
				return m_debugTriggerValue;
			}
		}
		#endregion DIGITAL_GENERATORS PROPERTIES
	}
}
