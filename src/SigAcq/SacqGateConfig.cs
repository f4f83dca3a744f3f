using System.ComponentModel;
using Agilent.Physics;

#pragma warning disable CS1591 

namespace HADS.SigAcq
{
    /// <summary>
    /// Settings for the acquisition gate. The constructor gives every field a value except the
    /// duration arrays, glitch masks, NBuckets and ExactNumberOfGates, which keep the default
    /// values for their types: null, 0 and false.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SacqGateConfig
    {
        public SacqGateConfig()
        {
            // Defaults are no gating (the edge type, rising slope and external trigger wait for a
            // gate method that uses them), with all times at zero and the video scale at 1.
            m_gateType = GateType.Edge;
            m_gateSlope = GateSlope.Rising;
            m_gateMethod = GateMethod.Analog;
            m_gateSource = GateSource.ExternalTrigger;
            m_GateTrigDataType = SacqTriggerConfig.TrigDataType.LogMag;
            m_GateFrameSyncMode = PeriodTrigSyncSource.IMMEDIATE;
            m_SoftwareGateControl = false;
            m_gateLevel = 0.0;
            m_gateDelay = 0.0;
            m_gateDuration = 0.0;
            m_GateFramePeriod = 0.0;
            m_GateFrameTrigOffset = 0.0;
            m_FrameGlitchMaskHigh = 0.0;
            m_FrameGlitchMaskLow = 0.0;
            // Scale defaults to 1 rather than 0, so an unset scale does not multiply video values
            // to nothing.
            m_VideoScale = 1.0D;
            m_VideoOffset = 0.0;
            m_GateHoldoff = 0.0;
            m_AvgDetectorChannels = 0;
            m_GateRecovery = 0.0D;
            m_GateRecovery2 = 0.0;
            m_GateSource2 = GateSource.ExternalTrigger;
            m_TGState = false;
            m_TGTriggerType = SourceTriggerSource.ImmediateTrig;
            m_AlternatingGateSource = false;
            m_GateAltTrigStretch = 0;
            m_GateRecoveryStretch = 0;
            m_ContinuousCapture = false;
            m_RFPreselStepMode = false;
        }

        #region public properties
        public GateType GateType
        {
            get { return m_gateType; }
			set { m_gateType = value; }
        }

        public GateSlope GateSlope
        {
            get { return m_gateSlope; }
			set { m_gateSlope = value; }
        }

        public double GateLevel
        {
            get { return m_gateLevel; }
			set { m_gateLevel = value; }
        }

        public double GateDelay
        {
            get { return m_gateDelay; }
			set { m_gateDelay = value; }
        }

        public double GateDuration
        {
            get { return m_gateDuration; }
			set { m_gateDuration = value; }
        }

        /// <summary>
        /// When using SACORE frequency-switching gate mode, this array specifies the durations of the successive gates.
        /// </summary>
        public double[] GateDurationsSec
        {
            // The array is returned and stored by reference, so a caller that changes it after
            // setting also changes this config. Only copyFrom makes its own copy.
            get { return m_GateDurationsSec; }
            set { m_GateDurationsSec = value; }
        }

        /// <summary>
        /// When the number of gates needed for an acquisition is determined by the count of triggers (rather than by continuous
        /// triggering between two triggers), some older hardware, SA and others, offers a choice between returning one extra
        /// gate when the optional external-trigger gate is on. The newer "exact number of gates" option returns the requested
        /// number and no extra gate.
       /// </summary>
        public bool ExactNumberOfGates
        {
            get { return m_ExactNumberOfGates; }
            set { m_ExactNumberOfGates = value; }
        }

        /// <summary>
        /// When using SACORE digitally dithered IF AB mode, this array specifies the
        /// successive counts for each gate duration.
        /// </summary>
        public uint[] GateDurationsCount
        {
            // This is shared by reference like GateDurationsSec. Nothing here keeps its length in
            // step with GateDurationsSec.
            get { return m_GateDurationsCount; }
            set { m_GateDurationsCount = value; }
        }

        public GateMethod GateMethod
        {
            get { return m_gateMethod; }
            set { m_gateMethod = value; }
        }

        public GateSource GateSource
        {
            get { return m_gateSource; }
            set { m_gateSource = value; }
        }

        public double GateGlitchMaskHigh
        {
            get { return m_GateGlitchMaskHigh; }
            set { m_GateGlitchMaskHigh = value; }
        }

        public double GateGlitchMaskLow
        {
            get { return m_GateGlitchMaskLow; }
            set { m_GateGlitchMaskLow = value; }
        }

        /// <summary>
        /// External sources are those that are not system bus triggers.  Currently, 
        /// that means the external- trigger BNC connector at the rear of the instrument 
        /// and internal spectrum-analysis-breadboard source (where applicable).
        /// </summary>
        public GateSource GateSource2
        {
            get { return m_GateSource2; }
            set { m_GateSource2 = value; }
        }

        public SacqTriggerConfig.TrigDataType TrigData
        {
            get { return m_GateTrigDataType; }
            set { m_GateTrigDataType = value; }
        }

        public double FramePeriod
        {
            get { return m_GateFramePeriod; }
            set { m_GateFramePeriod = value; }
        }

        public PeriodTrigSyncSource FrameSyncMode
        {
            get { return m_GateFrameSyncMode; }
            set { m_GateFrameSyncMode = value; }
        }

        public double FrameGlitchMaskHigh
        {
            get { return m_FrameGlitchMaskHigh; }
            set { m_FrameGlitchMaskHigh = value; }
        }

        public double FrameGlitchMaskLow
        {
            get { return m_FrameGlitchMaskLow; }
            set { m_FrameGlitchMaskLow = value; }
        }

        public bool SoftwareGateControl
        {
            get { return m_SoftwareGateControl; }
            set { m_SoftwareGateControl = value; }
        }

        public double FrameTrigOffset
        {
            get { return m_GateFrameTrigOffset; }
            set { m_GateFrameTrigOffset = value; }
        }

        public double VideoScale
        {
            get { return m_VideoScale; }
            set { m_VideoScale = value; }
        }

        public double VideoOffset
        {
            get { return m_VideoOffset; }
            set { m_VideoOffset = value; }
        }

        public double GateHoldoff
        {
            get { return m_GateHoldoff; }
            set { m_GateHoldoff = value; }
        }

        public int AvgDetectorChannels
        {
            get { return m_AvgDetectorChannels; }
            set { m_AvgDetectorChannels = value; }
        }

        public double GateRecovery
        {
            get { return m_GateRecovery; }
            set { m_GateRecovery = value; }
        }

        public double GateRecovery2
        {
            get { return m_GateRecovery2; }
            set { m_GateRecovery2 = value; }
        }

        public bool AlternatingGateSource
        {
            get { return m_AlternatingGateSource; }
            set { m_AlternatingGateSource = value; }
        }

        public int GateAltTrigStretch
        {
            get { return m_GateAltTrigStretch; }
            set { m_GateAltTrigStretch = value; }
        }

        public int GateRecoveryStretch
        {
            get { return m_GateRecoveryStretch; }
            set { m_GateRecoveryStretch = value; }
        }

        /// <summary>
        /// Turns on/off the TG output
        /// </summary>
        public bool TGState
        {
            get { return m_TGState; }
            set { m_TGState = value; }
        }

        /// <summary>
        /// Sets the trigger type of the TG source.
        /// </summary>
        public SourceTriggerSource TGTriggerType
        {
            get { return m_TGTriggerType; }
            set { m_TGTriggerType = value; }
        }

        /// <summary>
        /// When in RFPreselectorStepMode, the processor will switch the preselector when gate is off.
        /// </summary>
        public bool RFPreselStepMode
        {
            get { return m_RFPreselStepMode; }
            set { m_RFPreselStepMode = value; }
        }

        public bool ContinuousCapture
        {
            get { return m_ContinuousCapture; }
            set { m_ContinuousCapture = value; }
        }

        /// <summary>
        /// This is not set by the constructor, so it starts at 0 until acquisition configuration
        /// assigns it.
        /// </summary>
        public int NBuckets          // Only used during acquisition configuration
        {
            get { return m_NBuckets; }
			set { m_NBuckets = value; }
        }
        #endregion

        #region private properties

        private GateType m_gateType;
        private GateSlope m_gateSlope;
        private GateMethod m_gateMethod;
        private GateSource m_gateSource;
        private SacqTriggerConfig.TrigDataType m_GateTrigDataType;
        private PeriodTrigSyncSource m_GateFrameSyncMode;
        private double m_GateGlitchMaskHigh;
        private double m_GateGlitchMaskLow;
        private bool m_SoftwareGateControl;          // if this variable is true, then need to perform GateDwell manually.
        private double m_gateLevel;	            // Sec	
        private double m_gateDelay;	             // Sec	
        private double m_gateDuration;           // Sec	
        private double m_GateFramePeriod;        // Sec	
        private double m_GateFrameTrigOffset;    // Sec	
        private double m_FrameGlitchMaskHigh;    // Sec	
        private double m_FrameGlitchMaskLow;     // Sec	
        private double m_VideoScale;             // dB/Div	
        private double m_VideoOffset;            // dB	
        private double m_GateHoldoff;            // Sec	
        private int m_AvgDetectorChannels;
        private double m_GateRecovery;
        private double m_GateRecovery2;
        private GateSource m_GateSource2;
        private bool m_AlternatingGateSource;
        private int m_GateAltTrigStretch;
        private int m_GateRecoveryStretch;
        private bool m_TGState;
        private bool m_RFPreselStepMode;
        private SourceTriggerSource m_TGTriggerType;
        private double[] m_GateDurationsSec;
        private uint[] m_GateDurationsCount;
        private bool m_ContinuousCapture;
        private int m_NBuckets;             // only used during acquisition config.
        private bool m_ExactNumberOfGates;
        #endregion
        #region public functions
         /// <summary>
         /// Copies every setting from source onto this instance. Source must not be null. The two
         /// arrays are cloned so that the copies do not share storage. A null array in the source
         /// stays null here instead of keeping this instance's old array.
         /// </summary>
         public void copyFrom(SacqGateConfig source)
        {
            // Some fields are read through properties and others through fields of source. Both
            // return the same stored value, because the getters have no logic.
            m_NBuckets = source.NBuckets;
            m_gateType = source.m_gateType;
            m_gateSlope = source.m_gateSlope;
            m_gateMethod = source.m_gateMethod;
            m_gateSource = source.m_gateSource;
            m_GateGlitchMaskHigh = source.GateGlitchMaskHigh;
            m_GateGlitchMaskLow = source.GateGlitchMaskLow;
            m_GateTrigDataType = source.m_GateTrigDataType;
            m_GateFrameSyncMode = source.m_GateFrameSyncMode;
            m_SoftwareGateControl = source.m_SoftwareGateControl;
            m_gateLevel = source.m_gateLevel;
            m_gateDelay = source.m_gateDelay;
            m_gateDuration = source.m_gateDuration;
            m_GateFramePeriod = source.m_GateFramePeriod;
            m_GateFrameTrigOffset = source.m_GateFrameTrigOffset;
            m_FrameGlitchMaskHigh = source.m_FrameGlitchMaskHigh;
            m_FrameGlitchMaskLow = source.m_FrameGlitchMaskLow;
            m_VideoScale = source.m_VideoScale;
            m_VideoOffset = source.m_VideoOffset;
            m_GateHoldoff = source.m_GateHoldoff;
            m_AvgDetectorChannels = source.AvgDetectorChannels;
            m_GateRecovery = source.m_GateRecovery;
            m_GateRecovery2 = source.m_GateRecovery2;
            m_TGState = source.m_TGState;
            m_TGTriggerType = source.m_TGTriggerType;
            m_AlternatingGateSource = source.AlternatingGateSource;
            m_GateAltTrigStretch = source.GateAltTrigStretch;
            m_GateRecoveryStretch = source.GateRecoveryStretch;
            m_GateSource2 = source.GateSource2;
            m_ContinuousCapture = source.ContinuousCapture;
            m_RFPreselStepMode = source.RFPreselStepMode;
            m_ExactNumberOfGates = source.ExactNumberOfGates;
            // Clone gives a shallow copy, which is enough for an array of doubles or uints because
            // the elements are values.
            if (source.m_GateDurationsSec != null)
                m_GateDurationsSec = (double[])source.m_GateDurationsSec.Clone();
            else
                m_GateDurationsSec = null;
            if (source.m_GateDurationsCount != null)
                m_GateDurationsCount = (uint[])source.m_GateDurationsCount.Clone();
            else
                m_GateDurationsCount = null;
        }
        #endregion
    }
}
