using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Base of the front-end signal routes: the route choices of the RF front end (input,
    /// coupling, preamp, electronic attenuator, ECal).
    /// </summary>
    public abstract class FESignalRoute : LogicalMeasHW
    {
        public enum InputRouteSelectEnum
        {
            UserInput,
            Cal
        }

        public enum CouplingRouteSelectEnum
        {
            AC,
            DC
        }

        public enum PreampRouteSelectEnum
        {
            Preamp,
            PreampBypass,
            RFPreampOnly,
            Bypass,
            AlwaysPreamp
        }

        public enum ElecAttenRouteSelectEnum
        {
            ElecAtten,
            ElecAttenBypass,
            ElecAttenApply,
            InputAttenutator
        }

        public enum ECalRouteSelectEnum
        {
            FEInput,
            ECal
        }

        /// <summary>
        /// A front end without the hardware for a route stays on its default: user input, AC
        /// coupling, no attenuation, preamp and electronic attenuator bypassed, FE input, band 0.
        /// The setters of such a route are ignored.
        /// </summary>
        public virtual InputRouteSelectEnum InputRoute
        {
            get { return InputRouteSelectEnum.UserInput; }
            set { }
        }

        public virtual CouplingRouteSelectEnum CouplingRoute
        {
            get { return CouplingRouteSelectEnum.AC; }
            set { }
        }

        public virtual PreampRouteSelectEnum PreampRoute
        {
            get { return PreampRouteSelectEnum.PreampBypass; }
            set { }
        }

        public virtual ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get { return ElecAttenRouteSelectEnum.ElecAttenBypass; }
            set { }
        }

        public virtual ECalRouteSelectEnum ECalRoute
        {
            get { return ECalRouteSelectEnum.FEInput; }
            set { }
        }

        public virtual MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            get { return MixFreqBandRouteSelectEnum.RFBand0; }
            set { }
        }

        /// <summary>
        /// Mixer band route that a harmonic band number stands for: the band numbers are the route
        /// values (0 the low band, n the microwave band n).
        /// </summary>
        public virtual MixFreqBandRouteSelectEnum GetMixFreqBandRoute(int harmonicBand)
        {
            return (MixFreqBandRouteSelectEnum)harmonicBand;
        }

        /// <summary>The input the route takes its signal from: the RF input.</summary>
        public virtual Agilent.Physics.SignalInput SignalInput
        {
            get { return Agilent.Physics.SignalInput.RF_INPUT_NoNec; }
        }

        public virtual double MechAttenValueInDB
        {
            get { return 0.0; }
            set { }
        }

        public virtual double ElecAttenValueInDB
        {
            get { return 0.0; }
            set { }
        }

        public virtual double AutoFEGainValueInDB
        {
            get { return 0.0; }
            set { }
        }

        public virtual bool AutoFEGainEnabled
        {
            get { return false; }
            set { }
        }

        public virtual bool LowBandSwitchBypassed
        {
            get { return false; }
        }

        public virtual bool MechAttenBypassed
        {
            get { return false; }
        }

        /// <summary>Delay of the front-end path in seconds for the routes in effect.</summary>
        public virtual double SystemDelay
        {
            get { return 0.0; }
        }

        /// <summary>False tells the route that its paths may change without a frame sync.</summary>
        public virtual bool SignalPathDependencies
        {
            set { }
        }

        /// <summary>The route options are every value of each route's enum.</summary>
        public virtual InputRouteSelectEnum[] InputRouteOptions
        {
            get { return (InputRouteSelectEnum[])Enum.GetValues(typeof(InputRouteSelectEnum)); }
        }

        public virtual CouplingRouteSelectEnum[] CouplingRouteOptions
        {
            get { return (CouplingRouteSelectEnum[])Enum.GetValues(typeof(CouplingRouteSelectEnum)); }
        }

        public virtual PreampRouteSelectEnum[] PreampRouteOptions
        {
            get { return (PreampRouteSelectEnum[])Enum.GetValues(typeof(PreampRouteSelectEnum)); }
        }

        public virtual ElecAttenRouteSelectEnum[] ElecAttenRouteOptions
        {
            get { return (ElecAttenRouteSelectEnum[])Enum.GetValues(typeof(ElecAttenRouteSelectEnum)); }
        }

        public virtual ECalRouteSelectEnum[] ECalRouteOptions
        {
            get { return (ECalRouteSelectEnum[])Enum.GetValues(typeof(ECalRouteSelectEnum)); }
        }

        public virtual MixFreqBandRouteSelectEnum[] MixFreqBandRouteOptions
        {
            get { return (MixFreqBandRouteSelectEnum[])Enum.GetValues(typeof(MixFreqBandRouteSelectEnum)); }
        }

        /// <summary>The base route binds no hardware of its own.</summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }

        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
        }

        public virtual void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
        }

        public virtual void Tune(double centerFrequency)
        {
        }

        /// <summary>Starts the sweep the routes were set up for.</summary>
        public virtual void Launch()
        {
        }

        public virtual void SetupFESignalRoute(FESignalRouteConfig feConfig)
        {
        }

        /// <summary>Bands with the preamp enabled; null when the route knows of none.</summary>
        public virtual ArrayList GetPreampEnabledBandList()
        {
            return null;
        }
    }
}
