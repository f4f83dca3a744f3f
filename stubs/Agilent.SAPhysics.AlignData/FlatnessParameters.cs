// Stand-in for the alignment-data library's key of one RF flatness entity (outside framework, not
// part of HADS): the signal path (preselector, preamp, attenuator kind and value, coupling, band,
// port, ...) and the kind of piece (FlatnessType 0 reference, 1 relative, 2 port, 3 coupling) a
// row of flatness values belongs to. Two keys are equal when every field is, Cache included, so a
// key serves as a Hashtable key; MajorEquals compares the major path alone.
using Agilent.Physics;

namespace Agilent.SAPhysics.AlignData
{
    public class FlatnessParameters
    {
        public int FlatnessType { get; set; }
        public bool Preselector { get; set; }
        public bool Preamp { get; set; }
        public bool EAtten { get; set; }
        public int EAttenValue { get; set; }
        public int MAttenValue { get; set; }
        public bool ACCoupling { get; set; }
        public bool LowBandSwitchOff { get; set; }
        public int Band { get; set; }
        public bool PreselectorAbsent { get; set; }
        public SignalInput Port { get; set; }
        public bool MechAttenBypass { get; set; }
        public bool FpSecondaryRf { get; set; }
        public bool SecondRFInput { get; set; }
        public bool RFPreselected { get; set; }
        public int FilterPath { get; set; }
        public bool AutoFeGainMode { get; set; }
        public int AutoFeGain { get; set; }

        /// <summary>Set on the copy under which a loaded piece is cached.</summary>
        public bool Cache { get; set; }

        /// <summary>
        /// A new key names a path through no particular RF preselector filter: filter path
        /// Arbitrary, as the flatness compensator asks for the paths without an RF preselector.
        /// </summary>
        public FlatnessParameters()
        {
            FilterPath = (int)HADS.RFPresel_BandLockEnum.Arbitrary;
        }

        public FlatnessParameters(FlatnessParameters other)
        {
            FlatnessType = other.FlatnessType;
            Preselector = other.Preselector;
            Preamp = other.Preamp;
            EAtten = other.EAtten;
            EAttenValue = other.EAttenValue;
            MAttenValue = other.MAttenValue;
            ACCoupling = other.ACCoupling;
            LowBandSwitchOff = other.LowBandSwitchOff;
            Band = other.Band;
            PreselectorAbsent = other.PreselectorAbsent;
            Port = other.Port;
            MechAttenBypass = other.MechAttenBypass;
            FpSecondaryRf = other.FpSecondaryRf;
            SecondRFInput = other.SecondRFInput;
            RFPreselected = other.RFPreselected;
            FilterPath = other.FilterPath;
            AutoFeGainMode = other.AutoFeGainMode;
            AutoFeGain = other.AutoFeGain;
            Cache = other.Cache;
        }

        public FlatnessParameters(bool preselector, bool preamp, int eAttenValue, int mAttenValue, bool eAtten, bool acCoupling,
            bool lowBandSwitchOff, int band, bool preselectorAbsent, SignalInput port, bool mechAttenBypass, bool fpSecondaryRf,
            bool secondRFInput, bool rfPreselected, HADS.RFPresel_BandLockEnum filterPath, bool autoFeGainMode, int autoFeGain)
        {
            Preselector = preselector;
            Preamp = preamp;
            EAttenValue = eAttenValue;
            MAttenValue = mAttenValue;
            EAtten = eAtten;
            ACCoupling = acCoupling;
            LowBandSwitchOff = lowBandSwitchOff;
            Band = band;
            PreselectorAbsent = preselectorAbsent;
            Port = port;
            MechAttenBypass = mechAttenBypass;
            FpSecondaryRf = fpSecondaryRf;
            SecondRFInput = secondRFInput;
            RFPreselected = rfPreselected;
            FilterPath = (int)filterPath;
            AutoFeGainMode = autoFeGainMode;
            AutoFeGain = autoFeGain;
        }

        /// <summary>
        /// Same major path: band and the path switches (attenuator kind, preselector, preamp,
        /// low-band switch, preselector absent, mech atten bypass, inputs, filter path, auto FE
        /// gain mode). The kind of piece, attenuator values, coupling, port and Cache are not compared.
        /// </summary>
        public bool MajorEquals(FlatnessParameters other)
        {
            return other != null
                && Band == other.Band
                && EAtten == other.EAtten
                && Preselector == other.Preselector
                && Preamp == other.Preamp
                && LowBandSwitchOff == other.LowBandSwitchOff
                && PreselectorAbsent == other.PreselectorAbsent
                && MechAttenBypass == other.MechAttenBypass
                && FpSecondaryRf == other.FpSecondaryRf
                && SecondRFInput == other.SecondRFInput
                && RFPreselected == other.RFPreselected
                && FilterPath == other.FilterPath
                && AutoFeGainMode == other.AutoFeGainMode;
        }

        public override bool Equals(object obj)
        {
            FlatnessParameters other = obj as FlatnessParameters;
            return MajorEquals(other)
                && FlatnessType == other.FlatnessType
                && EAttenValue == other.EAttenValue
                && MAttenValue == other.MAttenValue
                && ACCoupling == other.ACCoupling
                && Port == other.Port
                && AutoFeGain == other.AutoFeGain
                && Cache == other.Cache;
        }

        public override int GetHashCode()
        {
            int hash = FlatnessType;
            hash = hash * 31 + Band;
            hash = hash * 31 + EAttenValue;
            hash = hash * 31 + MAttenValue;
            hash = hash * 31 + AutoFeGain;
            hash = hash * 31 + FilterPath;
            hash = hash * 31 + (int)Port;
            int flags = (Preselector ? 1 : 0) | (Preamp ? 2 : 0) | (EAtten ? 4 : 0) | (ACCoupling ? 8 : 0)
                | (LowBandSwitchOff ? 16 : 0) | (PreselectorAbsent ? 32 : 0) | (MechAttenBypass ? 64 : 0)
                | (FpSecondaryRf ? 128 : 0) | (SecondRFInput ? 256 : 0) | (RFPreselected ? 512 : 0)
                | (AutoFeGainMode ? 1024 : 0) | (Cache ? 2048 : 0);
            return hash * 31 + flags;
        }
    }
}
