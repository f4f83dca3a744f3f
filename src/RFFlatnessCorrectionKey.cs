/*
 * Serves as a value-style lookup key for one RF flatness correction setup: attenuation, coupling,
 * preamp, band, port, path switches, front-end gain mode, and a set of temperature and slope
 * figures. The constructor stores all 24 values, and Equals and GetHashCode use those same 24
 * fields. Two keys built from the same settings therefore find each other in a hashed collection.
 * Adding a field means updating the constructor, Equals and GetHashCode together.
 */
using System;
using Agilent.SAPhysics;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class RFFlatnessCorrectionKey
    {
        /// <summary>
        /// Within this class, every field is written only by the constructor, so a key's hash stays
        /// stable while it sits in a hashed collection.
        /// </summary>
        protected bool m_EAtten;
        protected int m_EAttenValue;
        protected int m_MAttenValue;
        protected bool m_Coupling;
        protected bool m_Preamp;
        protected MixFreqBandRouteSelectEnum m_band;
        protected Agilent.Physics.SignalInput m_Port;
        protected bool m_Presel;
        protected bool m_PreselectorAbsent;
        protected bool m_LowBandSwitchOff;
        protected bool m_MechAttenBypass;
        protected bool m_FpSecondary;
        protected bool m_AutoFeGainMode;
        protected int m_AutoFeGain;
        protected bool m_RFIOLoopbackCorrections;
        /// <summary>
        /// The temperature and slope figures are part of the key, so a change in, for example, the
        /// current system gain temperature gives a different key.
        /// </summary>
        protected double m_slopeCorr;
        protected double m_slopeRefTemp;
        protected double m_currentSystemGainTemp;
        protected double m_refSystGainTemp;
        protected double m_systGainTempSlope;
        protected double m_refSystGainSlope;
        protected double m_refSlopeRefTemp;
        protected bool m_UseHighBandCalibrator;
        protected bool m_AlignHighBandPaths;
 
        public RFFlatnessCorrectionKey( bool EAtten,
            int EAttenValue,
            int MAttenValue,
            bool Coupling,
            bool Preamp,
            MixFreqBandRouteSelectEnum band,
            Agilent.Physics.SignalInput Port,
            bool Presel,
            bool PreselectorAbsent,
            bool LowBandSwitchOff,
            bool MechAttenBypass,
            bool FpSecondary,
            bool AutoFeGainMode,
            int AutoFeGain,
            bool RFIOLoopbackCorrections,
            double slopeCorr,
            double slopeRefTemp,
            double currentSystemGainTemp,
            double refSystGainTemp,
            double systGainTempSlope,
            double refSystGainSlope,
            double refSlopeRefTemp,
            bool UseHighBandCalibrator,
            bool AlignHighBandPaths)
        {
            // Each argument is stored as given, with no range or consistency checks.
            this.m_EAtten = EAtten;
            this.m_EAttenValue = EAttenValue;
            this.m_MAttenValue = MAttenValue;
            this.m_Coupling = Coupling;
            this.m_Preamp = Preamp;
            this.m_band = band;
            this.m_Port = Port;
            this.m_Presel = Presel;
            this.m_PreselectorAbsent = PreselectorAbsent;
            this.m_LowBandSwitchOff = LowBandSwitchOff;
            this.m_MechAttenBypass = MechAttenBypass;
            this.m_FpSecondary = FpSecondary;
            this.m_AutoFeGainMode = AutoFeGainMode;
            this.m_AutoFeGain = AutoFeGain;
            this.m_RFIOLoopbackCorrections = RFIOLoopbackCorrections;
            this.m_slopeCorr = slopeCorr;
            this.m_slopeRefTemp = slopeRefTemp;
            this.m_currentSystemGainTemp = currentSystemGainTemp;
            this.m_refSystGainTemp = refSystGainTemp;
            this.m_systGainTempSlope = systGainTempSlope;
            this.m_refSystGainSlope = refSystGainSlope;
            this.m_refSlopeRefTemp = refSlopeRefTemp;
            this.m_UseHighBandCalibrator = UseHighBandCalibrator;
            this.m_AlignHighBandPaths = AlignHighBandPaths;
        }

        /// <summary>
        /// Combines the field hashes with XOR, so equal bool fields cancel out. A key with EAtten
        /// and Coupling both true hashes the same as one with both false when everything else
        /// matches. That only affects bucket spread, because Equals decides the match.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= this.m_EAtten.GetHashCode();
            hash ^= this.m_EAttenValue.GetHashCode();
            hash ^= this.m_MAttenValue.GetHashCode();
            hash ^= this.m_Coupling.GetHashCode();
            hash ^= this.m_Preamp.GetHashCode();
            hash ^= this.m_band.GetHashCode();
            hash ^= this.m_Port.GetHashCode();
            hash ^= this.m_Presel.GetHashCode();
            hash ^= this.m_PreselectorAbsent.GetHashCode();
            hash ^= this.m_LowBandSwitchOff.GetHashCode();
            hash ^= this.m_MechAttenBypass.GetHashCode();
            hash ^= this.m_FpSecondary.GetHashCode();
            hash ^= this.m_AutoFeGainMode.GetHashCode();
            hash ^= this.m_AutoFeGain.GetHashCode();
            hash ^= this.m_RFIOLoopbackCorrections.GetHashCode();
            hash ^= this.m_slopeCorr.GetHashCode();
            hash ^= this.m_slopeRefTemp.GetHashCode();
            hash ^= this.m_currentSystemGainTemp.GetHashCode();
            hash ^= this.m_refSystGainTemp.GetHashCode();
            hash ^= this.m_systGainTempSlope.GetHashCode();
            hash ^= this.m_refSystGainSlope.GetHashCode();
            hash ^= this.m_refSlopeRefTemp.GetHashCode();
            hash ^= this.m_UseHighBandCalibrator.GetHashCode();
            hash ^= this.m_AlignHighBandPaths.GetHashCode();
            return hash;
        }

        /// <summary>
        /// The as cast returns null for a null argument or a non-key object, which gives false; a
        /// subclass instance is still compared. Discrete fields must match exactly. The seven
        /// double fields count as equal when they differ by less than 0.00001, so 25.000004 and
        /// 25.0 match.
        /// </summary>
        public override bool Equals(object peerIn)
        {
            RFFlatnessCorrectionKey peer = peerIn as RFFlatnessCorrectionKey;

            // The && chain stops at the first mismatch, and the null check comes first so no field
            // of a null peer is read.
            bool match = peer != null
                && this.m_EAtten == peer.m_EAtten
                && this.m_EAttenValue == peer.m_EAttenValue
                && this.m_MAttenValue == peer.m_MAttenValue
                && this.m_Coupling == peer.m_Coupling
                && this.m_Preamp == peer.m_Preamp
                && this.m_band == peer.m_band
                && this.m_Port == peer.m_Port
                && this.m_Presel == peer.m_Presel
                && this.m_PreselectorAbsent == peer.m_PreselectorAbsent
                && this.m_LowBandSwitchOff == peer.m_LowBandSwitchOff
                && this.m_MechAttenBypass == peer.m_MechAttenBypass
                && this.m_FpSecondary == peer.m_FpSecondary
                && this.m_AutoFeGainMode == peer.m_AutoFeGainMode
                && this.m_AutoFeGain == peer.m_AutoFeGain
                && this.m_RFIOLoopbackCorrections == peer.m_RFIOLoopbackCorrections
                && Math.Abs(this.m_slopeCorr - peer.m_slopeCorr) < .00001
                && Math.Abs(this.m_slopeRefTemp - peer.m_slopeRefTemp) < .00001
                && Math.Abs(this.m_currentSystemGainTemp - peer.m_currentSystemGainTemp) < .00001
                && Math.Abs(this.m_refSystGainTemp - peer.m_refSystGainTemp) < .00001
                && Math.Abs(this.m_systGainTempSlope - peer.m_systGainTempSlope) < .00001
                && Math.Abs(this.m_refSystGainSlope - peer.m_refSystGainSlope) < .00001
                && Math.Abs(this.m_refSlopeRefTemp - peer.m_refSlopeRefTemp) < .00001
                && this.m_UseHighBandCalibrator == peer.m_UseHighBandCalibrator
                && this.m_AlignHighBandPaths == peer.m_AlignHighBandPaths;
            return match;
        }
    }
}
