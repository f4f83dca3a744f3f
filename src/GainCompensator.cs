/*
 * Defines the abstract contract for gain compensators, tagged by its attribute as a
 * GainCompensator with hardware compensation. Derived classes must supply reference attenuation
 * values, current gain and headroom readings, per-path, per-segment and per-setting gain lookups,
 * and temperature data. A handful of virtual members come with neutral defaults, setters that
 * discard the value and getters or lookups that return 0.0, so a subclass overrides only what its
 * hardware has. The only state declared here is the public AlignHighBandPaths flag; every
 * computation is left to subclasses.
 */
using PhysConstants = Agilent.Physics.PhysConstants;

using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces13;
using Agilent.Physics;

using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.GainCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public abstract class GainCompensator : Compensator
    {
        /// <summary>
        /// Public field defaulting to false; nothing in this class reads it, so its effect comes
        /// from derived classes.
        /// </summary>
        public bool AlignHighBandPaths = false;

        /// <summary>
        /// Write-only: the base setter discards the value, so assigning has no effect unless a
        /// subclass overrides it.
        /// </summary>
        public virtual Agilent.Physics.IFTypes IFType
        { set { } }

        /// <summary>
        /// Same pattern as IFType: the base setter ignores the value.
        /// </summary>
        public virtual bool IsDualAcquisition
        { set { } }

        /// <summary>
        /// The mechanical, electronic and AIF reference getters are abstract and must be supplied
        /// by each concrete subclass, unlike the wideband and Dif40 references below, which default
        /// to 0.0.
        /// </summary>
        public abstract double ReferenceMechAttenValueInDB { get; }

        public abstract double ReferenceElecAttenValueInDB { get; }

        public abstract double ReferenceAifAttenValueInDB { get; }

        public virtual double ReferenceWBAifAttenValueInDB { get { return 0.0; } }

        /// <summary>
        /// Ignores attenValue and isDualAcquisition and returns 0.0, matching the default reference
        /// getter above.
        /// </summary>
        public virtual double GetMeasuredWBAifAttenValueInDB(int attenValue, bool isDualAcquisition) { return 0.0; }

        public virtual double ReferenceDif40AifAttenValueInDB { get { return 0.0; } }

        /// <summary>
        /// Ignores attenValue and returns 0.0 unless overridden, like its reference getter.
        /// </summary>
        public virtual double GetMeasuredDif40AifAttenValueInDB(double attenValue) { return 0.0; }

        /// <summary>
        /// Returns 0.0 for every band unless overridden.
        /// </summary>
        public virtual double GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum band)
        { return 0.0; }

        /// <summary>
        /// A default 0.0 looks the same as a real reading of 0.0, so callers cannot tell from the
        /// value whether a subclass overrides this.
        /// </summary>
        public virtual double GetTempOfCurrentSystemGainAlignment()
        { return 0.0; }

        public abstract double CurrentSystemGainInDB { get; }

        public abstract double CurrentFlatnessLossInDB { get; }

        public abstract double CurrentClippingHeadroomInDB { get; }

        public abstract double MeasuredAifStepGainValueInDB { get; }

        public abstract double MeasuredMechAttenACPathValueInDB { get; }

        /// <summary>
        /// The only abstract member with a setter, so subclasses must keep the assigned value
        /// themselves.
        /// </summary>
        public abstract double ExternalAttenInDB
        {
            get;
            set;
        }

        /// <summary>
        /// Protected and empty; the only initialisation in this class is the AlignHighBandPaths
        /// field initializer.
        /// </summary>
        protected GainCompensator()
        {
        }

        public abstract double CurrentDitherLevelFractionInDB { get; }

        public abstract void InitializeFullSweep(SweepSegmentInfo[] segments);

        public abstract void SetupSweep(SweepSegmentInfo NamelessParameter);

        /// <summary>
        /// Three overloads: no arguments, one sweep segment, or an explicit eAtten flag and value,
        /// preamp route, mixing band and autoFEGain.
        /// </summary>
        public abstract double GetTotalPathGainInDB();

        public abstract double GetTotalPathGainInDB(SweepSegmentInfo segment);

        public abstract double GetTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand, double autoFEGain);

        public abstract double GetFEGainInDB();

        public abstract double GetIFGainInDB();

        public abstract void SetAIFReferenceState();

        public abstract double GetMeasuredMechAttenValueInDB(int attenValue);

        public abstract double GetMeasuredAutoGainValueInDB(double gainValue);

        public abstract double GetRFPreselMeasuredMechAttenValueInDB(int attenValue);

        public abstract double GetMeasuredElecAttenValueInDB(int attenValue);

        public abstract double GetRFPreselMeasuredElecAttenValueInDB(int attenValue);

        public abstract double GetMeasuredAifAttenValueInDB(int attenValue);

        public abstract double GetCalculatedAifAttenValueInDBPerPath(MixFreqBandRouteSelectEnum arg);

        public abstract double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand, bool preselector, bool preamp, bool eAtten, bool lowNoisePath, IFTypes ifType, bool isDualAcquisition);

        public abstract double GetRFPreselSystemGainInDBPerPath(bool preamp, bool eAtten, RFPresel_BandLockEnum rfpreselBand, IFTypes ifType);

        /// <summary>
        /// Two overloads: one without arguments and one for a specific SignalInput.
        /// </summary>
        public abstract double GetNominalInputPortGainInDB();

        public abstract double GetNominalInputPortGainInDB(SignalInput signalInput);

        /// <summary>
        /// Has to be called before BAM Power on. If this function is the one
        /// which take much time and impacting the sweep time,
        /// optimization in this function could help speed up the sweeping a lot 
        /// </summary>
        public abstract void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments,
                                                          bool preselector, bool eAtten,
                                                          int eAttenValue, bool lowBandSwitchOff, bool isDualAcquisition);

        /// <summary>
        /// Unlike ComputeAifAttenForAllSegments, which returns void, this returns a double array
        /// and also takes lowNoisePath, ifType and useRfPreselector.
        /// </summary>
        public abstract double[] PreviewAifAttenForAllSegments(SweepSegmentInfo[] segments,
                                                          bool preselector, bool eAtten,
                                                          int eAttenValue,
                                                          bool lowNoisePath, IFTypes ifType, bool useRfPreselector, bool isDualAcquisition);

        public abstract double[] GetCalculatedAifAttenForAllSegments();

        public abstract double[] GetRFPreselCalculatedAifAttenForAllSegments();

        public abstract double GetClippingHeadroomPerPathInDB(MixFreqBandRouteSelectEnum arg);

        public abstract double GetTemperatureOfSystemGain(MixFreqBandRouteSelectEnum signalPath,
                                                     bool preamp, bool eatten, bool preselector, bool preselectorAbsent, bool lowNoisePath);

        public abstract double GetRFPreselTemperatureOfSystemGain(bool eAtten);

        /// <summary>
        /// The temperature-slope lookups are keyed by a caller-built string rather than an enum, so
        /// any handling of an unknown key lies in the subclass.
        /// </summary>
        public abstract double GetSystemGainTemperatureSlope(string hashIndex);

        public abstract double GetSystemGainTemperatureSlopePAA(string hashIndex);

        public abstract double GetRFPreselSystemGainTemperatureSlope(string hashIndex);

        public abstract double GetRFPreselBypassRf2SystemGainTemperatureSlope(string hashIndex);

        public abstract int GetAifStepGainState();

        public abstract double GetCurrentAifRefPathGainDelta();

        public abstract double GetDitherLevelFractionInDB(Agilent.Physics.ADCDitherMode dither);

        public abstract double GetRFPreselTotalPathGainInDB();

        public abstract double GetRFPreselTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand);

        /// <summary>
        /// Both take and return an int attenuation setting; the allowed range comes from each
        /// subclass.
        /// </summary>
        public abstract int LimitEAtten(int eAtten);

        public abstract int LimitMAtten(int mAtten);
    }
}
