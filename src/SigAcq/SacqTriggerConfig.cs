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
			StatusReporter.Instance.SetWaitingForTrigger(waiting);
		}

		/// <summary>
		/// The trigger objects say here that the trigger has arrived (true) or was reset (false).
		/// </summary>
		public void SignalTriggeredState(bool triggered)
		{
			m_Triggered = triggered;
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
		}
	}
}
