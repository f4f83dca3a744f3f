using Agilent.Physics;

namespace HADS.SigAcq
{
	/// <summary>
	/// Settings of an acquisition trigger: the source, its level and slope, the route the trigger
	/// takes, whether it waits for settled hardware, the period-trigger sync source, the card-cage
	/// line and sync route given to it, and the internal sweep source.
	/// </summary>
	public class SacqTriggerConfig
	{
		/// <summary>
		/// Which data a level trigger looks at.
		/// </summary>
		public enum TrigDataType
		{
			ADC,
			LogMag,
			Phase,
			Freq,
			Video
		}

		/// <summary>
		/// Where the trigger is routed: to the Toronado or Feldspar receiver trigger, the card-cage
		/// trigger 1 line, the source frequency-sweep trigger output, or the test ports.
		/// </summary>
		public enum TriggerControlRouteType
		{
			ToronadoTrigger,
			ToronadoTriggerNoSync,
			FeldsparReceiver,
			ToFeldsparRxTrig,
			ToCardCageTrigger1,
			ToSourceFreqSweepTriggerOut,
			TestPorts
		}

		/// <summary>
		/// Source of the internal sweep signal.
		/// </summary>
		public enum IntSweepSourceSelect
		{
			T2IntSweep,
			ExtSync,
			IntSync
		}

		private TriggerSource m_TriggerType = TriggerSource.FreeRun;
		private TriggerControlRouteType m_TriggerControlRoute = TriggerControlRouteType.ToronadoTrigger;
		private double m_TriggerLevel;
		private bool m_TriggerSlopeInvert;
		private bool m_UseSettled;
		private PeriodTrigSyncSource m_FrameSyncMode = PeriodTrigSyncSource.Immediate;
		private SharedCardCageTrigger m_CurrentCardCageTrigger = SharedCardCageTrigger.None;
		private SyncConfig m_CurrentSyncRoute = SyncConfig.Local;
		private IntSweepSourceSelect m_IntSweepSource = IntSweepSourceSelect.T2IntSweep;
		private double m_AutoTrigger;
		private double m_TriggerHoldoff;

		public TriggerSource TriggerType
		{
			get { return m_TriggerType; }
			set { m_TriggerType = value; }
		}

		public TriggerControlRouteType TriggerControlRoute
		{
			get { return m_TriggerControlRoute; }
			set { m_TriggerControlRoute = value; }
		}

		/// <summary>
		/// Volts for an external input, dB for the RF burst trigger.
		/// </summary>
		public double TriggerLevel
		{
			get { return m_TriggerLevel; }
			set { m_TriggerLevel = value; }
		}

		/// <summary>
		/// True triggers on the falling edge.
		/// </summary>
		public bool TriggerSlopeInvert
		{
			get { return m_TriggerSlopeInvert; }
			set { m_TriggerSlopeInvert = value; }
		}

		public bool UseSettled
		{
			get { return m_UseSettled; }
			set { m_UseSettled = value; }
		}

		public PeriodTrigSyncSource FrameSyncMode
		{
			get { return m_FrameSyncMode; }
			set { m_FrameSyncMode = value; }
		}

		/// <summary>
		/// The shared card-cage line the trigger was given; set by the trigger objects.
		/// </summary>
		public SharedCardCageTrigger CurrentCardCageTrigger
		{
			get { return m_CurrentCardCageTrigger; }
			set { m_CurrentCardCageTrigger = value; }
		}

		public SyncConfig CurrentSyncRoute
		{
			get { return m_CurrentSyncRoute; }
			set { m_CurrentSyncRoute = value; }
		}

		public IntSweepSourceSelect IntSweepSource
		{
			get { return m_IntSweepSource; }
			set { m_IntSweepSource = value; }
		}

		/// <summary>
		/// Seconds to wait for a trigger before triggering anyway; 0 waits without end.
		/// </summary>
		public double AutoTrigger
		{
			get { return m_AutoTrigger; }
			set { m_AutoTrigger = value; }
		}

		/// <summary>
		/// Seconds after a trigger during which further triggers are ignored; 0 is none.
		/// </summary>
		public double TriggerHoldoff
		{
			get { return m_TriggerHoldoff; }
			set { m_TriggerHoldoff = value; }
		}

		/// <summary>
		/// Copies the trigger settings of source; derived trigger configs copy their own as well.
		/// </summary>
		public virtual void copyFrom(SacqTriggerConfig source)
		{
			m_TriggerType = source.m_TriggerType;
			m_TriggerControlRoute = source.m_TriggerControlRoute;
			m_TriggerLevel = source.m_TriggerLevel;
			m_TriggerSlopeInvert = source.m_TriggerSlopeInvert;
			m_UseSettled = source.m_UseSettled;
			m_FrameSyncMode = source.m_FrameSyncMode;
			m_CurrentCardCageTrigger = source.m_CurrentCardCageTrigger;
			m_CurrentSyncRoute = source.m_CurrentSyncRoute;
			m_IntSweepSource = source.m_IntSweepSource;
			m_AutoTrigger = source.m_AutoTrigger;
			m_TriggerHoldoff = source.m_TriggerHoldoff;
		}
	}
}
