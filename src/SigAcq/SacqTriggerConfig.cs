using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.FrequencyMaskTrigger;

namespace HADS.SigAcq
{
	/// <summary>
	/// Settings of an acquisition trigger: the source, its level and slope, the route the trigger
	/// takes, whether it waits for settled hardware, the period-trigger sync source, the card-cage
	/// line and sync route given to it, and the internal sweep source; for the receiver trigger also
	/// the trigger mode, delays, sync scope, frequency mask and time qualification, and the level
	/// compensation of each trigger input.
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

		/// <summary>
		/// How far the receiver's trigger sync reaches: the channel, the channels of the receiver,
		/// the instrument or every card in the card cage.
		/// </summary>
		public enum SyncScopeType
		{
			Local,
			LocalMultiChannel,
			Instrument,
			Global
		}

		/// <summary>
		/// Trigger states that a trigger spanning several receivers can hold while each of them
		/// signals its own.
		/// </summary>
		public enum TriggerStateType
		{
			WaitingToArmTrigger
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
		private TrigDataType m_TrigData = TrigDataType.LogMag;
		private double m_GlitchMaskHigh;
		private double m_GlitchMaskLow;
		private double m_FramePeriod;
		private double m_FrameTrigOffset;
		private double m_FrameGlitchMaskHigh;
		private double m_FrameGlitchMaskLow;
		private bool m_ForceFrameTrigSync;
		private bool m_RxDrivesIntSwp;
		private double m_VideoScale = 1.0;
		private double m_VideoOffset;
		private bool m_VbwActive;
		private uint m_BucketLength;
		private bool m_IsFirstAcquisition = true;
		private bool m_ContinuousCapture;
		private bool m_StripChartMode;
		private bool m_ClickMode;
		private double m_StripChartUISweepTime;
		private double m_TvTrigLine;
		private TVTriggerField m_TvTrigField;
		private TVTriggerStandard m_TvTrigStandard;
		private bool m_WaitForLOSettled;
		private bool m_RelativeWBBurstTrigger;
		private bool m_EnableAuxTriggerDelay;
		private double m_RelativeWBBurstTriggerPeakHoldTime;
		private bool m_Triggered;
		private bool m_InternalFreeRun;
		private TriggerModeEnum m_TriggerMode = TriggerModeEnum.First;
		private bool m_PairedSync;
		private bool m_ForceTriggerArm;
		private double m_TriggerLatencyAdjust;
		private ReceiverExternalTrigger m_RxExtTrigSelect = ReceiverExternalTrigger.ExtTrigSelect_Off;
		private double m_TriggerDelaySec;
		private int m_TriggerFilterDelayAdjust;
		private SyncScopeType m_SyncScope = SyncScopeType.Local;
		private FrequencyMaskTriggerSetup m_FrequencyMaskTriggerSpecification;
		private double m_InputImpedance = 50.0;
		private bool m_LinearMode;
		private double m_AmplitudeScale = 10.0;
		private double m_UserAmplitudeOffset;
		private double m_UserCenterFrequency;
		private double m_UserTriggerLevel;
		private TriggerTimeQualificationCriteria m_TimeQualifyCriterion = TriggerTimeQualificationCriteria.None;
		private double m_TimeQualifyDuration1;
		private double m_TimeQualifyDuration2;
		private double m_ReceiverALevelCompensation = 1.0;
		private double m_ReceiverBLevelCompensation = 1.0;
		private double m_Input1LevelCompensation = 1.0;
		private double m_Input2LevelCompensation = 1.0;
		private bool m_WaitingToArmTrigger;
		private bool m_WaitingToArmTriggerLocked;
		private bool m_DelayTriggerEvents;
		private System.Collections.Generic.List<System.Action> m_DelayedTriggerEvents = new System.Collections.Generic.List<System.Action>();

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
		/// Which data a magnitude or auxiliary level trigger compares with its level.
		/// </summary>
		public TrigDataType TrigData
		{
			get { return m_TrigData; }
			set { m_TrigData = value; }
		}

		/// <summary>
		/// Seconds the trigger signal must stay high before a trigger counts; 0 is none.
		/// </summary>
		public double GlitchMaskHigh
		{
			get { return m_GlitchMaskHigh; }
			set { m_GlitchMaskHigh = value; }
		}

		/// <summary>
		/// Seconds the trigger signal must stay low before a trigger counts; 0 is none.
		/// </summary>
		public double GlitchMaskLow
		{
			get { return m_GlitchMaskLow; }
			set { m_GlitchMaskLow = value; }
		}

		/// <summary>
		/// Period of the frame (periodic) trigger, in seconds.
		/// </summary>
		public double FramePeriod
		{
			get { return m_FramePeriod; }
			set { m_FramePeriod = value; }
		}

		/// <summary>
		/// Offset of the frame trigger within its period, in seconds.
		/// </summary>
		public double FrameTrigOffset
		{
			get { return m_FrameTrigOffset; }
			set { m_FrameTrigOffset = value; }
		}

		/// <summary>
		/// Glitch mask of the frame sync input while high, in seconds.
		/// </summary>
		public double FrameGlitchMaskHigh
		{
			get { return m_FrameGlitchMaskHigh; }
			set { m_FrameGlitchMaskHigh = value; }
		}

		/// <summary>
		/// Glitch mask of the frame sync input while low, in seconds.
		/// </summary>
		public double FrameGlitchMaskLow
		{
			get { return m_FrameGlitchMaskLow; }
			set { m_FrameGlitchMaskLow = value; }
		}

		/// <summary>
		/// Syncs the frame trigger to its sync source even when the source is not a frame trigger.
		/// </summary>
		public bool ForceFrameTrigSync
		{
			get { return m_ForceFrameTrigSync; }
			set { m_ForceFrameTrigSync = value; }
		}

		/// <summary>
		/// True when the receiver, not the DIF, drives the internal sweep signal.
		/// </summary>
		public bool RxDrivesIntSwp
		{
			get { return m_RxDrivesIntSwp; }
			set { m_RxDrivesIntSwp = value; }
		}

		/// <summary>
		/// Units of the video trigger level per count of the video data; 1 until the acquisition sets it.
		/// </summary>
		public double VideoScale
		{
			get { return m_VideoScale; }
			set { m_VideoScale = value; }
		}

		/// <summary>
		/// Video trigger level at count 0.
		/// </summary>
		public double VideoOffset
		{
			get { return m_VideoOffset; }
			set { m_VideoOffset = value; }
		}

		/// <summary>
		/// True when the video bandwidth filter is in the path (it lengthens the settling).
		/// </summary>
		public bool VbwActive
		{
			get { return m_VbwActive; }
			set { m_VbwActive = value; }
		}

		/// <summary>
		/// Samples per bucket of the acquisition; 0 leaves the bucket length as it is.
		/// </summary>
		public uint BucketLength
		{
			get { return m_BucketLength; }
			set { m_BucketLength = value; }
		}

		/// <summary>
		/// True for the first acquisition of a continuous capture.
		/// </summary>
		public bool IsFirstAcquisition
		{
			get { return m_IsFirstAcquisition; }
			set { m_IsFirstAcquisition = value; }
		}

		/// <summary>
		/// True when acquisitions follow each other without re-arming the capture.
		/// </summary>
		public bool ContinuousCapture
		{
			get { return m_ContinuousCapture; }
			set { m_ContinuousCapture = value; }
		}

		/// <summary>
		/// True when a continuous capture runs as a strip chart.
		/// </summary>
		public bool StripChartMode
		{
			get { return m_StripChartMode; }
			set { m_StripChartMode = value; }
		}

		/// <summary>
		/// True when a strip chart advances one sweep per request.
		/// </summary>
		public bool ClickMode
		{
			get { return m_ClickMode; }
			set { m_ClickMode = value; }
		}

		/// <summary>
		/// Sweep time the display shows for a strip chart, in seconds.
		/// </summary>
		public double StripChartUISweepTime
		{
			get { return m_StripChartUISweepTime; }
			set { m_StripChartUISweepTime = value; }
		}

		/// <summary>
		/// Line of a TV trigger (1 to the lines of a frame).
		/// </summary>
		public double TvTrigLine
		{
			get { return m_TvTrigLine; }
			set { m_TvTrigLine = value; }
		}

		/// <summary>
		/// Field of a TV trigger.
		/// </summary>
		public TVTriggerField TvTrigField
		{
			get { return m_TvTrigField; }
			set { m_TvTrigField = value; }
		}

		/// <summary>
		/// Television standard of a TV trigger.
		/// </summary>
		public TVTriggerStandard TvTrigStandard
		{
			get { return m_TvTrigStandard; }
			set { m_TvTrigStandard = value; }
		}

		/// <summary>
		/// True when the trigger waits for the LO settled signal of the receiver FPGA before it arms.
		/// </summary>
		public bool WaitForLOSettled
		{
			get { return m_WaitForLOSettled; }
			set { m_WaitForLOSettled = value; }
		}

		/// <summary>
		/// True when the wideband burst trigger level is relative to the peak of the burst.
		/// </summary>
		public bool RelativeWBBurstTrigger
		{
			get { return m_RelativeWBBurstTrigger; }
			set { m_RelativeWBBurstTrigger = value; }
		}

		/// <summary>
		/// Seconds the relative wideband burst trigger holds the peak it measures from.
		/// </summary>
		public double RelativeWBBurstTriggerPeakHoldTime
		{
			get { return m_RelativeWBBurstTriggerPeakHoldTime; }
			set { m_RelativeWBBurstTriggerPeakHoldTime = value; }
		}

		/// <summary>
		/// True when the path delays the acquisition computes are added to the trigger delay asked
		/// for; false when a positive delay is taken as the master/slave post-trigger delay.
		/// </summary>
		public bool EnableAuxTriggerDelay
		{
			get { return m_EnableAuxTriggerDelay; }
			set { m_EnableAuxTriggerDelay = value; }
		}

		/// <summary>
		/// True when the receiver channel triggers itself (free run) rather than on the trigger source.
		/// </summary>
		public bool InternalFreeRun
		{
			get { return m_InternalFreeRun; }
			set { m_InternalFreeRun = value; }
		}

		/// <summary>
		/// Which triggers of the receiver count: the first, the first and last, or all.
		/// </summary>
		public TriggerModeEnum TriggerMode
		{
			get { return m_TriggerMode; }
			set { m_TriggerMode = value; }
		}

		/// <summary>
		/// True when the channels of a receiver pair are synced in hardware and armed together.
		/// </summary>
		public bool PairedSync
		{
			get { return m_PairedSync; }
			set { m_PairedSync = value; }
		}

		/// <summary>
		/// True arms the receiver trigger even where the route would leave it unarmed.
		/// </summary>
		public bool ForceTriggerArm
		{
			get { return m_ForceTriggerArm; }
			set { m_ForceTriggerArm = value; }
		}

		/// <summary>
		/// Latency of the external trigger path, in seconds, that the receiver's delay removes.
		/// </summary>
		public double TriggerLatencyAdjust
		{
			get { return m_TriggerLatencyAdjust; }
			set { m_TriggerLatencyAdjust = value; }
		}

		/// <summary>
		/// The receiver's external trigger line the trigger arrives on.
		/// </summary>
		public ReceiverExternalTrigger RxExtTrigSelect
		{
			get { return m_RxExtTrigSelect; }
			set { m_RxExtTrigSelect = value; }
		}

		/// <summary>
		/// Delay from the trigger to the start of the capture, in seconds (negative: pre-trigger).
		/// </summary>
		public double TriggerDelaySec
		{
			get { return m_TriggerDelaySec; }
			set { m_TriggerDelaySec = value; }
		}

		/// <summary>
		/// Samples added to the trigger delay for the delay of the receiver's filters.
		/// </summary>
		public int TriggerFilterDelayAdjust
		{
			get { return m_TriggerFilterDelayAdjust; }
			set { m_TriggerFilterDelayAdjust = value; }
		}

		public SyncScopeType SyncScope
		{
			get { return m_SyncScope; }
			set { m_SyncScope = value; }
		}

		/// <summary>
		/// The masks of a frequency mask trigger; null when there is none.
		/// </summary>
		public FrequencyMaskTriggerSetup FrequencyMaskTriggerSpecification
		{
			get { return m_FrequencyMaskTriggerSpecification; }
			set { m_FrequencyMaskTriggerSpecification = value; }
		}

		/// <summary>
		/// Input impedance in ohms, for turning mask levels in dBm into volts.
		/// </summary>
		public double InputImpedance
		{
			get { return m_InputImpedance; }
			set { m_InputImpedance = value; }
		}

		/// <summary>
		/// True when the display the mask is drawn on is in volts rather than dBm.
		/// </summary>
		public bool LinearMode
		{
			get { return m_LinearMode; }
			set { m_LinearMode = value; }
		}

		/// <summary>
		/// dB per division of the display the mask is drawn on (ten divisions).
		/// </summary>
		public double AmplitudeScale
		{
			get { return m_AmplitudeScale; }
			set { m_AmplitudeScale = value; }
		}

		/// <summary>
		/// Amplitude at the top of the display the mask is drawn on, in dBm, as the user set it.
		/// </summary>
		public double UserAmplitudeOffset
		{
			get { return m_UserAmplitudeOffset; }
			set { m_UserAmplitudeOffset = value; }
		}

		/// <summary>Centre frequency, in Hz, the user's frequency mask is drawn about.</summary>
		public double UserCenterFrequency
		{
			get { return m_UserCenterFrequency; }
			set { m_UserCenterFrequency = value; }
		}

		/// <summary>
		/// Trigger level as the user set it (dBm for the IF power trigger), before it is turned
		/// into the receiver's level.
		/// </summary>
		public double UserTriggerLevel
		{
			get { return m_UserTriggerLevel; }
			set { m_UserTriggerLevel = value; }
		}

		public TriggerTimeQualificationCriteria TimeQualifyCriterion
		{
			get { return m_TimeQualifyCriterion; }
			set { m_TimeQualifyCriterion = value; }
		}

		/// <summary>
		/// First qualifying time of a time-qualified trigger, in seconds.
		/// </summary>
		public double TimeQualifyDuration1
		{
			get { return m_TimeQualifyDuration1; }
			set { m_TimeQualifyDuration1 = value; }
		}

		/// <summary>
		/// Second qualifying time of a time-qualified trigger, in seconds.
		/// </summary>
		public double TimeQualifyDuration2
		{
			get { return m_TimeQualifyDuration2; }
			set { m_TimeQualifyDuration2 = value; }
		}

		/// <summary>
		/// Gain of receiver channel A's path, by which its trigger level is divided; 1 is none.
		/// </summary>
		public double ReceiverALevelCompensation
		{
			get { return m_ReceiverALevelCompensation; }
			set { m_ReceiverALevelCompensation = value; }
		}

		/// <summary>
		/// Gain of receiver channel B's path, by which its trigger level is divided; 1 is none.
		/// </summary>
		public double ReceiverBLevelCompensation
		{
			get { return m_ReceiverBLevelCompensation; }
			set { m_ReceiverBLevelCompensation = value; }
		}

		/// <summary>
		/// Gain of input 1's path, by which its trigger level is divided; 1 is none.
		/// </summary>
		public double Input1LevelCompensation
		{
			get { return m_Input1LevelCompensation; }
			set { m_Input1LevelCompensation = value; }
		}

		/// <summary>
		/// Gain of input 2's path, by which its trigger level is divided; 1 is none.
		/// </summary>
		public double Input2LevelCompensation
		{
			get { return m_Input2LevelCompensation; }
			set { m_Input2LevelCompensation = value; }
		}

		/// <summary>
		/// True while the trigger waits for its arming.
		/// </summary>
		public bool WaitingToArmTrigger
		{
			get { return m_WaitingToArmTrigger; }
		}

		/// <summary>
		/// True once the trigger has arrived, until the trigger is shut down.
		/// </summary>
		public bool Triggered
		{
			get { return m_Triggered; }
		}

		/// <summary>
		/// The trigger objects say here whether the trigger circuit is armed and waiting; the
		/// instrument status shows it
		/// (StatusReporter.GetWaitingForTrigger).
		/// </summary>
		public void SignalWaitForTriggerState(bool waiting)
		{
			if (m_DelayTriggerEvents)
			{
				m_DelayedTriggerEvents.Add(delegate { SignalWaitForTriggerState(waiting); });
				return;
			}
			StatusReporter.Instance.SetWaitingForTrigger(waiting);
		}

		/// <summary>
		/// The trigger objects say here that the trigger has arrived (true) or was reset (false).
		/// </summary>
		public void SignalTriggeredState(bool triggered)
		{
			if (m_DelayTriggerEvents)
			{
				m_DelayedTriggerEvents.Add(delegate { SignalTriggeredState(triggered); });
				return;
			}
			m_Triggered = triggered;
		}

		/// <summary>
		/// The trigger objects say here whether the trigger waits for its arming; while the state is
		/// locked it keeps its value.
		/// </summary>
		public void SignalWaitingToArmTriggerState(bool waiting)
		{
			if (!m_WaitingToArmTriggerLocked)
			{
				m_WaitingToArmTrigger = waiting;
			}
		}

		/// <summary>
		/// Holds the state as it is, so that the triggers of several receivers arming one after
		/// another do not change it, until it is unlocked.
		/// </summary>
		public void LockTriggerState(TriggerStateType state)
		{
			m_WaitingToArmTriggerLocked = true;
		}

		public void UnlockTriggerState(TriggerStateType state)
		{
			m_WaitingToArmTriggerLocked = false;
		}

		/// <summary>
		/// While true, the wait-for-trigger and triggered states the trigger objects signal are held
		/// back (e.g. while the gates of the discarded buckets are filled by the CPU) until
		/// SignalDelayedTriggerEvents passes them on.
		/// </summary>
		public bool DelayTriggerEvents
		{
			get { return m_DelayTriggerEvents; }
			set { m_DelayTriggerEvents = value; }
		}

		/// <summary>
		/// Passes on the states held back while DelayTriggerEvents was set, in the order they were
		/// signalled.
		/// </summary>
		public void SignalDelayedTriggerEvents()
		{
			bool delay = m_DelayTriggerEvents;
			m_DelayTriggerEvents = false;
			System.Action[] events = m_DelayedTriggerEvents.ToArray();
			m_DelayedTriggerEvents.Clear();
			foreach (System.Action signal in events)
			{
				signal();
			}
			m_DelayTriggerEvents = delay;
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
			m_TrigData = source.m_TrigData;
			m_GlitchMaskHigh = source.m_GlitchMaskHigh;
			m_GlitchMaskLow = source.m_GlitchMaskLow;
			m_FramePeriod = source.m_FramePeriod;
			m_FrameTrigOffset = source.m_FrameTrigOffset;
			m_FrameGlitchMaskHigh = source.m_FrameGlitchMaskHigh;
			m_FrameGlitchMaskLow = source.m_FrameGlitchMaskLow;
			m_ForceFrameTrigSync = source.m_ForceFrameTrigSync;
			m_RxDrivesIntSwp = source.m_RxDrivesIntSwp;
			m_VideoScale = source.m_VideoScale;
			m_VideoOffset = source.m_VideoOffset;
			m_VbwActive = source.m_VbwActive;
			m_BucketLength = source.m_BucketLength;
			m_IsFirstAcquisition = source.m_IsFirstAcquisition;
			m_ContinuousCapture = source.m_ContinuousCapture;
			m_StripChartMode = source.m_StripChartMode;
			m_ClickMode = source.m_ClickMode;
			m_StripChartUISweepTime = source.m_StripChartUISweepTime;
			m_TvTrigLine = source.m_TvTrigLine;
			m_TvTrigField = source.m_TvTrigField;
			m_TvTrigStandard = source.m_TvTrigStandard;
			m_WaitForLOSettled = source.m_WaitForLOSettled;
			m_RelativeWBBurstTrigger = source.m_RelativeWBBurstTrigger;
			m_RelativeWBBurstTriggerPeakHoldTime = source.m_RelativeWBBurstTriggerPeakHoldTime;
			m_EnableAuxTriggerDelay = source.m_EnableAuxTriggerDelay;
			m_InternalFreeRun = source.m_InternalFreeRun;
			m_TriggerMode = source.m_TriggerMode;
			m_PairedSync = source.m_PairedSync;
			m_ForceTriggerArm = source.m_ForceTriggerArm;
			m_TriggerLatencyAdjust = source.m_TriggerLatencyAdjust;
			m_RxExtTrigSelect = source.m_RxExtTrigSelect;
			m_TriggerDelaySec = source.m_TriggerDelaySec;
			m_TriggerFilterDelayAdjust = source.m_TriggerFilterDelayAdjust;
			m_SyncScope = source.m_SyncScope;
			m_FrequencyMaskTriggerSpecification = source.m_FrequencyMaskTriggerSpecification;
			m_InputImpedance = source.m_InputImpedance;
			m_LinearMode = source.m_LinearMode;
			m_AmplitudeScale = source.m_AmplitudeScale;
			m_UserAmplitudeOffset = source.m_UserAmplitudeOffset;
			m_UserCenterFrequency = source.m_UserCenterFrequency;
			m_UserTriggerLevel = source.m_UserTriggerLevel;
			m_TimeQualifyCriterion = source.m_TimeQualifyCriterion;
			m_TimeQualifyDuration1 = source.m_TimeQualifyDuration1;
			m_TimeQualifyDuration2 = source.m_TimeQualifyDuration2;
			m_ReceiverALevelCompensation = source.m_ReceiverALevelCompensation;
			m_ReceiverBLevelCompensation = source.m_ReceiverBLevelCompensation;
			m_Input1LevelCompensation = source.m_Input1LevelCompensation;
			m_Input2LevelCompensation = source.m_Input2LevelCompensation;
		}
	}
}
