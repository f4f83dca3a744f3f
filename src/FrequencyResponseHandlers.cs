using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Agilent.PhysicsServices.UtilityServices.Logging;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.CalFiles.Loader;

namespace HADS
{
    /// <summary>
    /// Provides storage for data corresponding to a single compensation frequency when band-hopping.
    /// </summary>
    public class PAACompensationPointInformation
    {
        private double m_Frequency;
        private double m_AmplitudeDelta;
        private int m_Band;

        /// <summary>
        /// Initializes the member data.
        /// </summary>
        public PAACompensationPointInformation()
        {
            // A new point defaults to band 15, unlike the calibration data class, which defaults
            // to 0.
            m_Band = 15;
            m_Frequency = 0;
            m_AmplitudeDelta = 0;
        }

        /// <summary>
        /// Frequency property.
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                m_Frequency = value;
            }
        }

        /// <summary>
        /// AmplitudeDelta property.
        /// </summary>
        public double AmplitudeDelta
        {
            get
            {
                return m_AmplitudeDelta;
            }
            set
            {
                m_AmplitudeDelta = value;
            }
        }

        /// <summary>
        /// Band property.
        /// </summary>
        public int Band
        {
            get
            {
                return m_Band;
            }
            set
            {
                m_Band = value;
            }
        }
    } // PAACompensationPointInformation


    /// <summary>
    /// Provides storage for data corresponding to a PAA alignment data point.
    /// </summary>
    public class PAACalibrationDataInformation
    {
        private double m_Frequency;
        private int m_Band;
        private int m_DACValue;
        private double m_PreampOn_30dB;
        private double m_PreampOff_0dB;
        private double m_PreampOff_2dB;
        private double m_PreampOff_4dB;
        private double m_PreampOff_6dB;
        private double m_PreampOff_8dB;
        private double m_PreampOff_10dB;
        private double m_PreampOff_12dB;
        private double m_PreampOff_14dB;
        private double m_PreampOff_16dB;
        private double m_PreampOff_18dB;
        private double m_PreampOff_20dB;
        private double m_PreampOff_22dB;
        private double m_PreampOff_24dB;
        private double m_PreampOff_26dB;
        private double m_PreampOff_28dB;
        private double m_PreampOff_30dB;
        private double m_PreampOff_32dB;
        private double m_PreampOff_34dB;
        private double m_PreampOff_36dB;
        private double m_PreampOff_38dB;
        private double m_PreampOff_40dB;
        private double m_PreampOff_42dB;
        private double m_PreampOff_44dB;
        private double m_PreampOff_46dB;
        private double m_PreampOff_48dB;
        private double m_PreampOff_50dB;
        private double m_PreampOff_52dB;
        private double m_PreampOff_54dB;
        private double m_PreampOff_56dB;
        private double m_PreampOff_58dB;
        private double m_PreampOff_60dB;
        private double m_PreampOff_62dB;
        private double m_PreampOff_64dB;
        private double m_PreampOff_66dB;
        private double m_PreampOff_68dB;
        private double m_PreampOff_70dB;

        /// <summary>
        /// Initializes the member data.
        /// </summary>
        public PAACalibrationDataInformation()
        {
            m_Frequency = 0;
            m_Band = 0;
            m_DACValue = 0;
            m_PreampOn_30dB = 0;
            m_PreampOff_0dB = 0;
            m_PreampOff_2dB = 0;
            m_PreampOff_4dB = 0;
            m_PreampOff_6dB = 0;
            m_PreampOff_8dB = 0;
            m_PreampOff_10dB = 0;
            m_PreampOff_12dB = 0;
            m_PreampOff_14dB = 0;
            m_PreampOff_16dB = 0;
            m_PreampOff_18dB = 0;
            m_PreampOff_20dB = 0;
            m_PreampOff_22dB = 0;
            m_PreampOff_24dB = 0;
            m_PreampOff_26dB = 0;
            m_PreampOff_28dB = 0;
            m_PreampOff_30dB = 0;
            m_PreampOff_32dB = 0;
            m_PreampOff_34dB = 0;
            m_PreampOff_36dB = 0;
            m_PreampOff_38dB = 0;
            m_PreampOff_40dB = 0;
            m_PreampOff_42dB = 0;
            m_PreampOff_44dB = 0;
            m_PreampOff_46dB = 0;
            m_PreampOff_48dB = 0;
            m_PreampOff_50dB = 0;
            m_PreampOff_52dB = 0;
            m_PreampOff_54dB = 0;
            m_PreampOff_56dB = 0;
            m_PreampOff_58dB = 0;
            m_PreampOff_60dB = 0;
            m_PreampOff_62dB = 0;
            m_PreampOff_64dB = 0;
            m_PreampOff_66dB = 0;
            m_PreampOff_68dB = 0;
            m_PreampOff_70dB = 0;
        }

        /// <summary>
        /// Frequency property.
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_Frequency;
            }
            set
            {
                m_Frequency = value;
            }
        }

        /// <summary>
        /// Band property.
        /// </summary>
        public int Band
        {
            get
            {
                return m_Band;
            }
            set
            {
                m_Band = value;
            }
        }

        /// <summary>
        /// DACValue property.
        /// </summary>
        public int DACValue
        {
            get
            {
                return m_DACValue;
            }
            set
            {
                m_DACValue = value;
            }
        }

        /// <summary>
        /// PreampOn_30dB property.
        /// </summary>
        public double PreampOn_30dB
        {
            get
            {
                return m_PreampOn_30dB;
            }
            set
            {
                m_PreampOn_30dB = value;
            }
        }

        /// <summary>
        /// PreampOff_0dB property.
        /// </summary>
        public double PreampOff_0dB
        {
            get
            {
                return m_PreampOff_0dB;
            }
            set
            {
                m_PreampOff_0dB = value;
            }
        }

        /// <summary>
        /// PreampOff_2dB property.
        /// </summary>
        public double PreampOff_2dB
        {
            get
            {
                return m_PreampOff_2dB;
            }
            set
            {
                m_PreampOff_2dB = value;
            }
        }

        /// <summary>
        /// PreampOff_4dB property.
        /// </summary>
        public double PreampOff_4dB
        {
            get
            {
                return m_PreampOff_4dB;
            }
            set
            {
                m_PreampOff_4dB = value;
            }
        }

        /// <summary>
        /// PreampOff_6dB property.
        /// </summary>
        public double PreampOff_6dB
        {
            get
            {
                return m_PreampOff_6dB;
            }
            set
            {
                m_PreampOff_6dB = value;
            }
        }

        /// <summary>
        /// PreampOff_8dB property.
        /// </summary>
        public double PreampOff_8dB
        {
            get
            {
                return m_PreampOff_8dB;
            }
            set
            {
                m_PreampOff_8dB = value;
            }
        }

        /// <summary>
        /// PreampOff_10dB property.
        /// </summary>
        public double PreampOff_10dB
        {
            get
            {
                return m_PreampOff_10dB;
            }
            set
            {
                m_PreampOff_10dB = value;
            }
        }

        /// <summary>
        /// PreampOff_12dB property.
        /// </summary>
        public double PreampOff_12dB
        {
            get
            {
                return m_PreampOff_12dB;
            }
            set
            {
                m_PreampOff_12dB = value;
            }
        }

        /// <summary>
        /// PreampOff_14dB property.
        /// </summary>
        public double PreampOff_14dB
        {
            get
            {
                return m_PreampOff_14dB;
            }
            set
            {
                m_PreampOff_14dB = value;
            }
        }

        /// <summary>
        /// PreampOff_16dB property.
        /// </summary>
        public double PreampOff_16dB
        {
            get
            {
                return m_PreampOff_16dB;
            }
            set
            {
                m_PreampOff_16dB = value;
            }
        }

        /// <summary>
        /// PreampOff_18dB property.
        /// </summary>
        public double PreampOff_18dB
        {
            get
            {
                return m_PreampOff_18dB;
            }
            set
            {
                m_PreampOff_18dB = value;
            }
        }

        /// <summary>
        /// PreampOff_20dB property.
        /// </summary>
        public double PreampOff_20dB
        {
            get
            {
                return m_PreampOff_20dB;
            }
            set
            {
                m_PreampOff_20dB = value;
            }
        }

        /// <summary>
        /// PreampOff_22dB property.
        /// </summary>
        public double PreampOff_22dB
        {
            get
            {
                return m_PreampOff_22dB;
            }
            set
            {
                m_PreampOff_22dB = value;
            }
        }

        /// <summary>
        /// PreampOff_24dB property.
        /// </summary>
        public double PreampOff_24dB
        {
            get
            {
                return m_PreampOff_24dB;
            }
            set
            {
                m_PreampOff_24dB = value;
            }
        }

        /// <summary>
        /// PreampOff_26dB property.
        /// </summary>
        public double PreampOff_26dB
        {
            get
            {
                return m_PreampOff_26dB;
            }
            set
            {
                m_PreampOff_26dB = value;
            }
        }

        /// <summary>
        /// PreampOff_28dB property.
        /// </summary>
        public double PreampOff_28dB
        {
            get
            {
                return m_PreampOff_28dB;
            }
            set
            {
                m_PreampOff_28dB = value;
            }
        }

        /// <summary>
        /// PreampOff_30dB property.
        /// </summary>
        public double PreampOff_30dB
        {
            get
            {
                return m_PreampOff_30dB;
            }
            set
            {
                m_PreampOff_30dB = value;
            }
        }

        /// <summary>
        /// PreampOff_32dB property.
        /// </summary>
        public double PreampOff_32dB
        {
            get
            {
                return m_PreampOff_32dB;
            }
            set
            {
                m_PreampOff_32dB = value;
            }
        }

        /// <summary>
        /// PreampOff_34dB property.
        /// </summary>
        public double PreampOff_34dB
        {
            get
            {
                return m_PreampOff_34dB;
            }
            set
            {
                m_PreampOff_34dB = value;
            }
        }

        /// <summary>
        /// PreampOff_36dB property.
        /// </summary>
        public double PreampOff_36dB
        {
            get
            {
                return m_PreampOff_36dB;
            }
            set
            {
                m_PreampOff_36dB = value;
            }
        }

        /// <summary>
        /// PreampOff_38dB property.
        /// </summary>
        public double PreampOff_38dB
        {
            get
            {
                return m_PreampOff_38dB;
            }
            set
            {
                m_PreampOff_38dB = value;
            }
        }

        /// <summary>
        /// PreampOff_40dB property.
        /// </summary>
        public double PreampOff_40dB
        {
            get
            {
                return m_PreampOff_40dB;
            }
            set
            {
                m_PreampOff_40dB = value;
            }
        }

        /// <summary>
        /// PreampOff_42dB property.
        /// </summary>
        public double PreampOff_42dB
        {
            get
            {
                return m_PreampOff_42dB;
            }
            set
            {
                m_PreampOff_42dB = value;
            }
        }

        /// <summary>
        /// PreampOff_44dB property.
        /// </summary>
        public double PreampOff_44dB
        {
            get
            {
                return m_PreampOff_44dB;
            }
            set
            {
                m_PreampOff_44dB = value;
            }
        }

        /// <summary>
        /// PreampOff_46dB property.
        /// </summary>
        public double PreampOff_46dB
        {
            get
            {
                return m_PreampOff_46dB;
            }
            set
            {
                m_PreampOff_46dB = value;
            }
        }

        /// <summary>
        /// PreampOff_48dB property.
        /// </summary>
        public double PreampOff_48dB
        {
            get
            {
                return m_PreampOff_48dB;
            }
            set
            {
                m_PreampOff_48dB = value;
            }
        }

        /// <summary>
        /// PreampOff_50dB property.
        /// </summary>
        public double PreampOff_50dB
        {
            get
            {
                return m_PreampOff_50dB;
            }
            set
            {
                m_PreampOff_50dB = value;
            }
        }

        /// <summary>
        /// PreampOff_52dB property.
        /// </summary>
        public double PreampOff_52dB
        {
            get
            {
                return m_PreampOff_52dB;
            }
            set
            {
                m_PreampOff_52dB = value;
            }
        }

        /// <summary>
        /// PreampOff_54dB property.
        /// </summary>
        public double PreampOff_54dB
        {
            get
            {
                return m_PreampOff_54dB;
            }
            set
            {
                m_PreampOff_54dB = value;
            }
        }

        /// <summary>
        /// PreampOff_56dB property.
        /// </summary>
        public double PreampOff_56dB
        {
            get
            {
                return m_PreampOff_56dB;
            }
            set
            {
                m_PreampOff_56dB = value;
            }
        }

        /// <summary>
        /// PreampOff_58dB property.
        /// </summary>
        public double PreampOff_58dB
        {
            get
            {
                return m_PreampOff_58dB;
            }
            set
            {
                m_PreampOff_58dB = value;
            }
        }

        /// <summary>
        /// PreampOff_60dB property.
        /// </summary>
        public double PreampOff_60dB
        {
            get
            {
                return m_PreampOff_60dB;
            }
            set
            {
                m_PreampOff_60dB = value;
            }
        }

        /// <summary>
        /// PreampOff_62dB property.
        /// </summary>
        public double PreampOff_62dB
        {
            get
            {
                return m_PreampOff_62dB;
            }
            set
            {
                m_PreampOff_62dB = value;
            }
        }

        /// <summary>
        /// PreampOff_64dB property.
        /// </summary>
        public double PreampOff_64dB
        {
            get
            {
                return m_PreampOff_64dB;
            }
            set
            {
                m_PreampOff_64dB = value;
            }
        }

        /// <summary>
        /// PreampOff_66dB property.
        /// </summary>
        public double PreampOff_66dB
        {
            get
            {
                return m_PreampOff_66dB;
            }
            set
            {
                m_PreampOff_66dB = value;
            }
        }

        /// <summary>
        /// PreampOff_68dB property.
        /// </summary>
        public double PreampOff_68dB
        {
            get
            {
                return m_PreampOff_68dB;
            }
            set
            {
                m_PreampOff_68dB = value;
            }
        }

        /// <summary>
        /// PreampOff_70dB property.
        /// </summary>
        public double PreampOff_70dB
        {
            get
            {
                return m_PreampOff_70dB;
            }
            set
            {
                m_PreampOff_70dB = value;
            }
        }
    } // PAACalibrationDataInformation

    /// <summary>
    /// Lite version of the freq response component.
    /// </summary>
    public class FreqRespCompensatorLite : FreqRespCompensator
    {
        /// <summary>
        /// Minimum Attenuation setting allowed.
        /// </summary>
        public int minAtt;
        /// <summary>
        /// Maximum Attenuation setting allowed.
        /// </summary>
        public int maxAtt;
        private BasicSwitch m_DCSwitch;

        /// <summary>
        /// Loads the physics modules, and populates any data items that need to be
        /// populated during transition from one calibration mode to another. 
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Sets the calibration source to be loaded
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Remember the DC switch if it's there (may not be if running on a lite SA)
            m_DCSwitch = hwMgr.GetHardware("DCSwitch") as BasicSwitch;

            // AC-coupling correction is held at zero here, and again on every row-changed event,
            // so loaded calibration data never applies.
            ACCoupling4800MHz = 0.0;
        }

        /// <summary>
        /// This function retrieves the Flatness correction factors for the main 
        /// signal routing path. This function assumes no missing bands are encountered.  
        /// </summary>
        /// <param name="Presel">Presel on</param>
        /// <param name="Preamp">Preamp on</param>
        /// <param name="EAttenSetting">Attenuator Setting A <= F1</param>
        /// <param name="MAttenSetting">Attenuator Setting B >= F2</param>
        /// <param name="EAtten">Elec atten</param>
        /// <param name="Coupling">6dB settings</param>
        /// <param name="LowBandSwitchOff">Low band on/off</param>
        /// <param name="band">Mixing Band </param>
        /// <param name="PreselectorAbsent">Indicates whether or not preselector is preset</param>
        /// <param name="Port">Input port</param>
        /// <param name="MechAttenBypass">Bypass mech atten</param>
        public override void GetRFFlatnessCorrection(bool Presel, bool Preamp, int EAttenSetting, int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitchOff,
            MixFreqBandRouteSelectEnum band, bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass)
        {
            // Round the setting down to an even dB value
            int roundedAtten = (EAttenSetting + MAttenSetting) / 2 * 2;

            // Range check to calibrated atten settings
            if (roundedAtten > maxAtt)
            {
                roundedAtten = maxAtt;
            }
            else if (roundedAtten < minAtt)
            {
                roundedAtten = minAtt;
            }

            // Call parent
            base.GetRFFlatnessCorrection(false, Preamp, roundedAtten, roundedAtten, false, Coupling, false, band, 
                false, Port, false); // don't even try mechAtten on a lite SA
        }

        /// <summary>
        /// This function retrieves the Flatness correction factors for the main 
        /// signal routing path. This function assumes no missing bands are encountered.  
        /// </summary>
        /// <param name="Presel">Presel on</param>
        /// <param name="Preamp">Preamp on</param>
        /// <param name="EAttenSetting">Attenuator Setting A <= F1</param>
        /// <param name="MAttenSetting">Attenuator Setting B >= F2</param>
        /// <param name="EAtten">Elec atten</param>
        /// <param name="Coupling">6dB settings</param>
        /// <param name="LowBandSwitchOff">Low band on/off</param>
        /// <param name="band">Mixing Band </param>
        /// <param name="PreselectorAbsent">Indicates whether or not preselector is preset</param>
        /// <param name="Port">Input port</param>
        /// <param name="MechAttenBypass">Bypass mech atten</param>
        /// <param name="AutoFeGainMode">Auto Front End Gain mode aware</param>
        /// <param name="AutoFeGain">Auto Front End Gain</param>
        public override void GetRFFlatnessCorrection(bool Presel, bool Preamp, int EAttenSetting, int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitchOff,
            MixFreqBandRouteSelectEnum band, bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass, bool AutoFeGainMode, int AutoFeGain)
        {
            // Round the setting down to an even dB value
            int roundedAtten = (EAttenSetting + MAttenSetting) / 2 * 2;

            // Range check to calibrated atten settings
            if (roundedAtten > maxAtt)
            {
                roundedAtten = maxAtt;
            }
            else if (roundedAtten < minAtt)
            {
                roundedAtten = minAtt;
            }

            // Call parent
            base.GetRFFlatnessCorrection(false, Preamp, roundedAtten, roundedAtten, false, Coupling, false, band,
                false, Port, false, AutoFeGainMode, AutoFeGain); // don't even try mechAtten on a lite SA
        }

        /// <summary>
        /// This function retrieves the Flatness correction factors for the main 
        /// signal routing path. This function assumes there are missing bands where there 
        /// is no correction information. 
        /// </summary>
        /// <param name="Presel">Presel on</param>
        /// <param name="EAttenSetting">Attenuator Setting A <= F1</param>
        /// <param name="MAttenSetting">Attenuator Setting B >= F2</param>
        /// <param name="EAtten">Elec atten</param>
        /// <param name="Coupling">6dB settings</param>
        /// <param name="LowBandSwitch">Low band on/off</param>
        /// <param name="bands">The bands with usable calibration data.</param>
        /// <param name="preamps">Preamp settings.</param>
        /// <param name="PreselectorAbsent">Indicates whether or not preselector is preset</param>
        /// <param name="Port">Input port</param>
        /// <param name="MechAttenBypass">Bypass mech atten</param>
        public override void GetRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitch, ArrayList bands, 
            bool[] preamps, bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass)
        {
            // Round the setting down to an even dB value
            int roundedAtten = (EAttenSetting + MAttenSetting) / 2 * 2;

            // Range check to calibrated atten settings
            if (roundedAtten > maxAtt)
            {
                roundedAtten = maxAtt;
            }
            else if (roundedAtten < minAtt)
            {
                roundedAtten = minAtt;
            }

            // Call parent
            base.GetRFFlatnessCorrection(false, roundedAtten, roundedAtten, false, Coupling, false, 
                bands, preamps, false, Port, false); // don't even try mechAtten on a lite SA
        }

        /// <summary>
        /// This function retrieves the Flatness correction factors for the main 
        /// signal routing path. This function assumes there are missing bands where there 
        /// is no correction information. 
        /// </summary>
        /// <param name="Presel">Presel on</param>
        /// <param name="EAttenSetting">Attenuator Setting A <= F1</param>
        /// <param name="MAttenSetting">Attenuator Setting B >= F2</param>
        /// <param name="EAtten">Elec atten</param>
        /// <param name="Coupling">6dB settings</param>
        /// <param name="LowBandSwitch">Low band on/off</param>
        /// <param name="bands">The bands with usable calibration data.</param>
        /// <param name="preamps">Preamp settings.</param>
        /// <param name="PreselectorAbsent">Indicates whether or not preselector is preset</param>
        /// <param name="Port">Input port</param>
        /// <param name="MechAttenBypass">Bypass mech atten</param>
        /// <param name="AutoFeGainMode">Auto Front End Gain mode aware</param>
        /// <param name="AutoFeGain">Auto Front End Gain</param>
        public override void GetRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitch, ArrayList bands,
            bool[] preamps, bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass, bool AutoFeGainMode, int AutoFeGain)
        {
            // Round the setting down to an even dB value
            int roundedAtten = (EAttenSetting + MAttenSetting) / 2 * 2;

            // Range check to calibrated atten settings
            if (roundedAtten > maxAtt)
            {
                roundedAtten = maxAtt;
            }
            else if (roundedAtten < minAtt)
            {
                roundedAtten = minAtt;
            }

            // Call parent
            base.GetRFFlatnessCorrection(false, roundedAtten, roundedAtten, false, Coupling, false,
                bands, preamps, false, Port, false, AutoFeGainMode, AutoFeGain); // don't even try mechAtten on a lite SA
        }

        /// <summary>
        /// Configures AC/DC state.
        /// </summary>
        /// <param name="sender">Calfile</param>
        /// <param name="e">CalFile event</param>
        public override void ACCoupling4800MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Any change to the cal table row is ignored, keeping the value at zero.
            ACCoupling4800MHz = 0.0;
        }
        
        /// <summary>
        /// Configures Preselector AbsentState for a given cal table. 
        /// </summary>
        /// <param name="MixingBand">Mixing band.</param>
        /// <param name="PreselectorAbsent">Preselector absent.</param>
        /// <returns>true - if calibration data need to be retrieved. false - otherwise</returns>
        public override bool ConfigurePreselectorAbsentState(MixFreqBandRouteSelectEnum MixingBand, bool PreselectorAbsent)
        {
            // Returning false tells the caller not to retrieve preselector-absent calibration
            // data.
            return false;
        }

        /// <summary>
        /// Configures Preselector State for a given cal table. 
        /// </summary>
        /// <param name="MixingBand">Mixing band.</param>
        /// <param name="Presel">Preselector on.</param>
        /// <param name="PreselectorAbsent">Preselector absent.</param>
        /// <returns>false - Should don't get the cal data.</returns>
        public override bool ConfigurePreselectorState(MixFreqBandRouteSelectEnum MixingBand, bool Presel, bool PreselectorAbsent)
        {
            // Returning false tells the caller not to retrieve preselector calibration data.
            return false;
        }

        /// <summary>
        /// Configures refBandRoute routing for a given cal table. 
        /// </summary>
        /// <param name="MixingBand">User route band.</param>
        /// <returns>Corresponding symmetrical band.</returns>
        public override MixFreqBandRouteSelectEnum ConfigureTemCompRefBandRoute(MixFreqBandRouteSelectEnum MixingBand)
        {
            // Every band maps to RFBand0 as its temperature-compensation reference.
            return MixFreqBandRouteSelectEnum.RFBand0;
        }

        /// <summary>
        /// Configures the reference calibration system gain temperature of a given 
        /// band and routing path. 
        /// </summary>
        /// <param name="curBand">Band to be configured for.</param>
        /// <param name="key">Index to store the temperature for the band.</param>
        /// <param name="refBandRoute">Temporary reference band.</param>
        /// <param name="Preamp">Preamp on.</param>
        /// <param name="EAtten">Electic attenuator on.</param>
        /// <param name="preselectorState">Preselector state</param>
        /// <param name="preselectorAbsentState">Preselector absents state</param>
        /// <param name="LowBandSwitchOff">The state of Low band switch.</param>
        /// <returns>Reference system gain temperture.</returns>
        public override double ConfigureRefSystGainTemp(MixFreqBandRouteSelectEnum curBand, string key, MixFreqBandRouteSelectEnum refBandRoute,
            bool Preamp, bool EAtten, bool preselectorState, bool preselectorAbsentState, bool LowBandSwitchOff)
        {
            // The key argument is not used here; the temperature comes straight from the gain
            // compensator for the reference band and path.
            double refTemp = 0;
            refTemp = m_GainComp.GetTemperatureOfSystemGain(refBandRoute, Preamp, EAtten, preselectorState, 
                preselectorAbsentState, LowBandSwitchOff);

            return refTemp;
        }

        /// <summary>
        /// Determines if ACCoupling exists.
        /// </summary>
        /// <returns>true - if ACCoupling exits. false - otherwise.</returns>
        public override bool AcCouplingExist()
        {
            // Lite model will not have a AcCoupling switch, so make sure it's there before we check it
            if (m_DCSwitch == null)
            {
                return false;
            }

            return true;
        }

    }


    /// <summary>
    /// This class defines a logical band in Hz.
    /// </summary>
    public class FreqRespBand
    {
        private MixFreqBandRouteSelectEnum m_Band;
        private double m_Start;
        private double m_Stop;

        /// <summary>
        /// Constructor for FreqRespBand.
        /// </summary>
        /// <param name="band">The enum of the band.</param>
        /// <param name="start">The starting frequency of the band.</param>
        /// <param name="stop">The ending frequency of the band.</param>
        public FreqRespBand(MixFreqBandRouteSelectEnum band, double start, double stop)
        {
            m_Band = band;
            m_Start = start;
            m_Stop = stop;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FreqRespBand()
        {
            m_Band = MixFreqBandRouteSelectEnum.InvalidBand;
            m_Start = 0;
            m_Stop = 0;
        }

        /// <summary>
        /// The enum of the MixingBand.
        /// </summary>
        public MixFreqBandRouteSelectEnum MixingBand
        {
            get
            {
                return m_Band;
            }
            set
            {
                m_Band = value;
            }
        }

        /// <summary>
        /// The starting frequency of the band.
        /// </summary>
        public double Start
        {
            get
            {
                return m_Start;
            }
            set
            {
                m_Start = value;
            }
        }

        /// <summary>
        /// The ending frequency of the band.
        /// </summary>
        public double Stop
        {
            get
            {
                return m_Stop;
            }
            set
            {
                m_Stop = value;
            }
        }

        /// <summary>
        /// Copies the given FreqRespBand object parameters into this one.
        /// </summary>
        /// <param name="arg">FreqRespBand to be copied.</param>
        public void CopyParameters(FreqRespBand arg)
        {
            m_Band = arg.MixingBand;
            m_Start = arg.Start;
            m_Stop = arg.Stop;
        }
    }

    /// <summary>
    /// Provide some common utilities for frequency reponse compensation
    /// </summary>
    public class FreqRespUtility
    {
        /// <summary>
        /// Created eagerly in a static initializer; the private constructor makes this the only
        /// instance.
        /// </summary>
        private static FreqRespUtility m_Instance = new FreqRespUtility();

        /// <summary>
        /// Constructor.
        /// </summary>
        private FreqRespUtility()
        {
        }

        /// <summary>
        /// Instance.
        /// </summary>
        public static FreqRespUtility Instance
        {
            get
            {
                return m_Instance;
            }
        }

        /// <summary>
        /// Determines the nearest index of a sample point from a given array
        /// </summary>
        /// <param name="Freq">The array of frequency</param>
        /// <param name="Amp">The array of amplitude</param>
        /// <param name="point">The sample point to be determined</param>
        /// <returns>The nearest index, or -1 if the arrays are not usable</returns>
        public int DetermineNearestIndex(double[] Freq, double[] Amp, double point)
        {
            // Check to see if it is a proper array
            if (Freq == null || Freq.Length == 0 || Amp == null || Amp.Length == 0)
            {
                return -1;
            }

            // The returned index is the upper neighbour of the point, or the length of the array
            // when the point lies beyond the last sample.
            int index = FindIndex(Freq, point);

            // Set the amplitude if it is out of the boundary
            if (index == Freq.Length)
            {
                // A point past the last sample snaps to the last sample.
                index--;
            }
            else if (index == 0)
            {
                index = 0;
            }
            else  // more than one element
            {
                if (Freq.Length >= 2)
                {
                    // Whichever neighbour is nearer wins. An exact tie keeps the upper neighbour.
                    // Example: samples 10 and 20, point 14 gives the lower index, point 15 and 16
                    // give the upper.
                    if (point - Freq[index - 1] < Freq[index] - point)
                    {
                        index--;
                    }
                    else if (point - Freq[index - 1] > Freq[index] - point)
                    {
                    }
                    else  // at the middle of the two samples. Do nothing
                    {
                    }		
                }
                else
                {
                    // Only a single-element array that is not at either end reaches here; it is
                    // reported as unusable.
                    return -1;
                }
            }

            return index;
        }

        /// <summary>
        /// Finds the appropriate Amp of the point from the given Freq array
        /// </summary>
        /// <param name="Freq">The frequency array</param>
        /// <param name="Amp">The amplitude array</param>
        /// <param name="point">The point to be looked at</param>
        /// <returns>The Amp value associated with the Freq point</returns>
        public double DetermineValue(double[] Freq, double[] Amp, double point)
        {
            // Freq is dereferenced here before the null check in the overload, so a null frequency
            // array throws rather than returning zero.
            return DetermineValue(Freq, 0, Freq.Length, Amp, 0, Amp.Length, point);
        }

        /// <summary>
        /// Finds the appropriate Amp of the point given certain range
        /// </summary>
        /// <param name="Freq">The frequency array</param>
        /// <param name="FreqOffset">The offset</param>
        /// <param name="FreqSize">The size of the frequency array</param>
        /// <param name="Amp">The amplitude array</param>
        /// <param name="AmpOffset">The amplitude array</param>
        /// <param name="AmpSize">The size of the amplitude array</param>
        /// <param name="point">The point to be looked at</param>
        /// <returns>The Amp value associated with the Freq within the range pointed to</returns>
        public double DetermineValue(double[] Freq, int FreqOffset, int FreqSize, double[] Amp, int AmpOffset, int AmpSize, double point)
        {
            double newAmp = 0;

            // Any empty, null or out-of-range slice yields zero, the same value a flat correction
            // would give, so callers cannot tell the two apart.
            if (Freq == null || Freq.Length == 0 ||
                FreqOffset < 0 || FreqOffset > Freq.Length || 
                FreqSize <= 0 || FreqSize > Freq.Length ||
                Amp == null || Amp.Length == 0 || 
                AmpOffset < 0 || AmpOffset > Amp.Length || 
                AmpSize <= 0 || AmpSize > Amp.Length)
            {
                return 0;
            }

            // The result is the index of the first frequency above the point, so index-1 and index
            // bracket it when it lies inside the range.
            int index = FindIndex(Freq, FreqOffset, FreqSize, point);

            // The past-the-end index of the slice is FreqOffset+FreqSize; amplitude indices are
            // mapped through AmpOffset.
            if (index == FreqOffset + FreqSize)
            {
                // Use the last element
                newAmp = Amp[AmpOffset + index - FreqOffset - 1];
            }
            else if (index == FreqOffset)
            {
                // Use the first element
                newAmp = Amp[AmpOffset];
            }
            else 
            {
                // With fewer than two samples there is no segment to interpolate over, so zero is
                // returned rather than reading Amp[index-1].
                if (FreqSize >= 2 && AmpSize >= 2)
                {
                    // Interpolate the amplitude at the point
                    newAmp = LinearInterpolate(Amp[AmpOffset + index - FreqOffset - 1], Amp[AmpOffset + index - FreqOffset], FindRatio(Freq, index, point));
                }
                else
                {
                    // No offset compensation, just enough
                    return 0;
                }
            }

            return newAmp;
        }

        /// <summary>
        /// Finds the index of the position in the array where the new entry is to be inserted.
        /// </summary>
        /// <param name="array">The array for the point to be looked at.</param>
        /// <param name="point">The point to be looked at</param>
        /// <returns>Index of the position in the array.</returns>
        public int FindIndex(double[] array, double point)
        {
            return FindIndex(array, 0, array.Length, point);
        }

        /// <summary>
        /// Finds the index of the position in the array where the new entry is to be inserted.
        /// </summary>
        /// <param name="array">The array for the point to be looked at.</param>
        /// <param name="arrayOffset">Offset to the point in the array.</param>
        /// <param name="arraySize">Size the array to be covered.</param>
        /// <param name="point">The point to be looked at</param>
        /// <returns>Index of the position to be inserted in the array.</returns>
        public int FindIndex(double[] array, int arrayOffset, int arraySize, double point)
        {
            // Array.BinarySearch needs the slice sorted ascending; on a miss it returns the
            // bitwise complement of the insertion point, which is undone below.
            int index = Array.BinarySearch(array, arrayOffset, arraySize, point);

            if (index < 0)
            {
                // Example: array {1,3,5}, point 4 gives ~2 from the search and 2 here, the index
                // of the upper neighbour.
                index = ~index;
            }
            else
            {
                // Found it already. Just return the adjacent index
                if (array[index] == point)
                {			
                    // An exact hit is moved one past the match, so the result always points at the
                    // first element strictly greater than the point. Example: array {1,2,3}, point
                    // 2 gives 2, not 1.
                    index++;
                }
            }

            return index;
        }

        /// <summary>
        /// This calculates the amplitude using linear interpolation.
        /// </summary>
        /// <param name="f1">First sample point.</param>
        /// <param name="f2">Second sample point.</param>
        /// <param name="a1">Amplitude at first sample point.</param>
        /// <param name="a2">Amplitude at second sample point.</param>
        /// <param name="point">The point to be interpolated.</param>
        /// <returns>Interpolated value.</returns>
        public double GetInterpolatedValue(double f1, double f2, double a1, double a2, double point)
        {
            // The ratio here is measured from f2 toward f1, so a2 and a1 are passed in reversed
            // order. Example: f1 10, f2 20, a1 1, a2 3, point 15 gives ratio 0.5 and value 2.
            double parameter = point - f2;
            double denom = f1 - f2;

            // Coincident sample points leave the ratio at zero and return a2, instead of dividing
            // by zero.
            if (denom != 0)
            {
                denom = parameter / denom;
            }

            return LinearInterpolate(a2, a1, denom);
        }
        
        /// <summary>
        /// Finds the ratio of the point in between two point in the array provided, using the provided index
        /// </summary>
        /// <param name="array">Sample points array</param>
        /// <param name="index">The index of the height point</param>
        /// <param name="point">The point in between the two sample points</param>
        /// <returns>The ratio</returns>
        private double FindRatio(double[] array, int index, double point)
        {
            // The ratio is measured from the lower neighbour. Example: samples 10 and 20 with
            // point 15 give 0.5; a point exactly on the lower sample gives 0.
            double denom = array[index] - array[index - 1];
            double newpoint = point - array[index - 1];

            // Equal neighbouring frequencies would divide by zero; the ratio is then zero, so the
            // lower amplitude is used.
            if (denom != 0)
            {
                denom = newpoint / denom;
            }

            return denom;
        }

        /// <summary>
        /// Returns the value of the scaled point between the two provided at the ratio parameter
        /// </summary>
        /// <param name="p1">value on one side of the point</param>
        /// <param name="p2">value on the other side of the point</param>
        /// <param name="ratio">the point in between expressed in ratio of the (p1, p2) span to reach the point</param>
        /// <returns>The scaled value at the ratio point</returns>
        private double LinearInterpolate(double p1, double p2, double ratio)
        {
            // Ratio 0 returns p1 and ratio 1 returns p2. Example: p1 3, p2 5, ratio 0.25 gives
            // 3.5. Ratios outside 0..1 extrapolate.
            return p1 * (1 - ratio) + p2 * ratio;
        }
    } // FreqRespUtility

    #region Gain Schedule implementation

    /// <summary>
    /// Schedule object interface.
    /// </summary>
    public abstract class ScheduleItem
    {
        /// <summary>
        /// Latch to program in a hopping FPGA that is not subordinate to another FPGA.
        /// </summary>
        public ManagedLatch HopRamWriteLatch = null;

        private string m_LogicalHardwareName; // Logical hardware to be programmed, same as scheduler's

        /// <summary>
        /// Schedules a logical hardware for a given gain.
        /// </summary>
        /// <param name="systemGain">System gain to be set.</param>
        public abstract void SetGain(double systemGain);

        /// <summary>
        /// Programs FPGA's hop RAM for a given gain.
        /// </summary>
        /// <param name="systemGain">System gain to be set.</param>
        public abstract void ProgramHopRam(double systemGain);

        /// <summary>
        /// Retrieves a logical hardware setting.
        /// </summary>
        /// <param name="systemGain">System gain which the setting is corresponding to.</param>
        /// <returns>Setting of the logical hardware.</returns>
        public abstract object GetSetting(double systemGain);

        /// <summary>
        /// Constructor
        /// </summary>
        public ScheduleItem()
        {
        }

        /// <summary>
        /// Logical hardware to be programmed, same as scheduler's.
        /// </summary>
        public string LogicalHardwareName
        {
            get{return m_LogicalHardwareName;}
            set{m_LogicalHardwareName = value;}
        }

        /// <summary>
        /// Any failure while binding the latch is swallowed, so an item can end up with an unbound
        /// latch. The ProgramHopRam overrides check Bound before writing.
        /// </summary>
        public virtual void BindToHardware(HardwareManager hwMgr)
        {
            try
            {
                if (HopRamWriteLatch != null)
                {
                    HopRamWriteLatch.Bind(hwMgr);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Switch schedule item.
    /// </summary>
    public class SwitchScheduleItem : ScheduleItem
    {
        private SerializableDictionary<double, bool> m_SwitchPositions;
        BasicSwitch m_Switch;

        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchScheduleItem()
        {
            m_SwitchPositions = new SerializableDictionary<double, bool>();
        }
        /// <summary>
        /// Switch position for each system gain setting.
        /// </summary>
        public SerializableDictionary<double, bool> SwitchPositions
        {
            get{return m_SwitchPositions;}
            set{m_SwitchPositions = value;}
        }

        /// <summary>
        /// Binds this object to a particular hardware configuration.
        /// </summary>
        /// <param name="hwMgr">Hardware configuration to bind to.</param>
        public override void BindToHardware(HardwareManager hwMgr)
        {
            base.BindToHardware(hwMgr);
            // Get a reference to our logical switch
            m_Switch = hwMgr.GetHardware(LogicalHardwareName) as BasicSwitch;
        }

        /// <summary>
        /// Schedules gain for a given system gain setting.
        /// </summary>
        /// <param name="systemGain">System gain to be set.</param>
        public override void SetGain(double systemGain)
        {
            if (null != m_Switch)
            {
                // The indexer throws KeyNotFoundException when the schedule has no entry for this
                // exact gain. The double key must match the scheduled value bit for bit.
                bool s = SwitchPositions[systemGain];
                if (s)
                {
                    // true in the schedule means closed, false means opened.
                    m_Switch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }
                else
                {
                    m_Switch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        /// <summary>
        /// Programs hop RAM for a given system gain setting.
        /// </summary>
        /// <param name="systemGain">System gain to be programmed.</param>
        public override void ProgramHopRam(double systemGain)
        {
            if (null != m_Switch)
            {
                bool s = SwitchPositions[systemGain];
                int state;
                if (s)
                {
                    // For hop RAM the position is turned into a bit using the switch's logic
                    // sense. With positive logic closed is 1; with negative logic closed is 0.
                    state = (m_Switch.SwitchLogic == BasicSwitch.SenseEnum.Positive) ? 1 : 0;
                }
                else
                {
                    state = (m_Switch.SwitchLogic == BasicSwitch.SenseEnum.Positive) ? 0 : 1;
                }
                // Without a bound latch the state is computed and then dropped, so nothing is
                // written.
                if (null != HopRamWriteLatch)
                {
                    if (HopRamWriteLatch.Bound)
                    {
                        HopRamWriteLatch.Set(state);
                    }
                }
            }
        }


        /// <summary>
        /// Retrieves gain setting.
        /// </summary>
        /// <param name="systemGain">System gain which the setting is corresponding to.</param>
        /// <returns>Setting of the logical hardware.</returns>
        public override object GetSetting(double systemGain)
        {
            // The result is boxed as an object and throws, as in SetGain, when the gain is absent.
            return SwitchPositions[systemGain];
        }
    }

    /// <summary>
    /// Gain schedule item.
    /// </summary>
    public class GainScheduleItem : ScheduleItem
    {
        private SerializableDictionary<double, double> m_ValuesInDB;
        Gain m_Gain;

        /// <summary>
        /// Constructor
        /// </summary>
        public GainScheduleItem()
        {
            m_ValuesInDB = new SerializableDictionary<double, double>();
        }

        /// <summary>
        /// Gain setting for each system gain setting, expressed in dB.
        /// </summary>
        public SerializableDictionary<double, double> ValuesInDB
        {
            get{return m_ValuesInDB;}
            set{m_ValuesInDB = value;}
        }

        /// <summary>
        /// Binds this object to a particular hardware configuration.
        /// </summary>
        /// <param name="hwMgr">Hardware configuration to bind to.</param>
        public override void BindToHardware(HardwareManager hwMgr)
        {
            base.BindToHardware(hwMgr);
            // Get a reference to our logical gain
            m_Gain = hwMgr.GetHardware(LogicalHardwareName) as Gain;
        }

        /// <summary>
        /// Schedules gain for a given system gain setting.
        /// </summary>
        /// <param name="systemGain">System gain to be set.</param>
        public override void SetGain(double systemGain)
        {
            if (null != m_Gain)
            {
                // An exact gain key is required here as well; a missing key throws.
                m_Gain.CurrentValueInDB = ValuesInDB[systemGain];
            }
        }

        /// <summary>
        /// Programs hop RAM for a given system gain setting.
        /// </summary>
        /// <param name="systemGain">System gain to be programmed.</param>
        public override void ProgramHopRam(double systemGain)
        {
            if (null != m_Gain)
            {
                double value = ValuesInDB[systemGain];
                // The gain in dB is turned into the latch code through the gain's own mapping
                // before writing.
                int latch = m_Gain.GetLatchMapping(value);
                if (null != HopRamWriteLatch)
                {
                    if (HopRamWriteLatch.Bound)
                    {
                        HopRamWriteLatch.Set(latch);
                    }
                }
            }
        }


        /// <summary>
        /// Retrieves gain setting.
        /// </summary>
        /// <param name="systemGain">System gain which the setting is corresponding to.</param>
        /// <returns>Setting of the logical hardware.</returns>
        public override object GetSetting(double systemGain)
        {
            return ValuesInDB[systemGain];
        }
    }



    /// <summary>
    /// Encapsulates one possible Front End configuration.
    /// </summary>
    public class FrontEndConfig
    {
        private FESignalRoute.ElecAttenRouteSelectEnum m_ElecAttenRoute;
        private FESignalRoute.PreampRouteSelectEnum m_PreampRoute;

        // The values for Elec atten and preamp are dependant on the current mixing frequency,
        // so the actual settings are unknown at time of construction
        public FrontEndConfig()
        {
            // Both routes default to bypass until the schedule file supplies values.
            ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
            PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
        }

        public FrontEndConfig(FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
        {
            ElecAttenRoute = eAtten;
            PreampRoute = preamp;
        }

        public FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get { return m_ElecAttenRoute; }
            set { m_ElecAttenRoute = value; }
        }

        public FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get { return m_PreampRoute; }
            set { m_PreampRoute = value; }
        }
    }

    /// <summary>
    /// Front End schedule item.
    /// </summary>
    public class FrontEndScheduleItem : ScheduleItem
    {
        private SerializableDictionary<double, FrontEndConfig> m_Configurations;
        FrontEnd m_FrontEnd;

        /// <summary>
        /// Constructor
        /// </summary>
        public FrontEndScheduleItem()
        {
            m_Configurations = new SerializableDictionary<double, FrontEndConfig>();
        }

        /// <summary>
        /// Front end configuration for each system gain setting.
        /// </summary>
        public SerializableDictionary<double, FrontEndConfig> Configurations
        {
            get { return m_Configurations; }
            set { m_Configurations = value; }
        }

        /// <summary>
        /// Binds this object to a particular hardware configuration.
        /// </summary>
        /// <param name="hwMgr">Hardware configuration to bind to.</param>
        public override void BindToHardware(HardwareManager hwMgr)
        {
            base.BindToHardware(hwMgr);
            // Get a reference to our logical front end
            m_FrontEnd = hwMgr.GetHardware(LogicalHardwareName) as FrontEnd;
        }

        /// <summary>
        /// Schedules gain for a given system gain setting.
        /// </summary>
        /// <param name="systemGain">System gain to be set.</param>
        public override void SetGain(double systemGain)
        {
            if (null != m_FrontEnd)
            {
                // The dictionary is looked up twice, so both reads must find the same key; a
                // missing gain throws before either route is set.
                m_FrontEnd.ElecAttenRoute = m_Configurations[systemGain].ElecAttenRoute;
                m_FrontEnd.PreampRoute = m_Configurations[systemGain].PreampRoute;
            }
        }

        /// <summary>
        /// Programs hop RAM for a given system gain setting.
        /// </summary>
        /// <param name="systemGain">System gain to be programmed.</param>
        public override void ProgramHopRam(double systemGain)
        {
            if (null != m_FrontEnd)
            {
                FrontEndConfig config = m_Configurations[systemGain];
                // Hop RAM is only written for SAFrontEnd; other front ends are skipped without an
                // error.
                SAFrontEnd saFrontEnd = m_FrontEnd as SAFrontEnd;
                if (null != saFrontEnd)
                {
                    // The ECal route and mixing band come from the front end's current state, and
                    // only preamp and electronic-atten routes come from the schedule. The latch
                    // therefore depends on the state at the time of the call.
                    int latch = (int)(saFrontEnd.GetFERouteLatchSetting(saFrontEnd.ECalRoute, config.PreampRoute, config.ElecAttenRoute, saFrontEnd.MixFreqBandRoute));
                    if (null != HopRamWriteLatch)
                    {
                        if (HopRamWriteLatch.Bound)
                        {
                            HopRamWriteLatch.Set(latch);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Retrieves gain setting.
        /// </summary>
        /// <param name="systemGain">System gain which the setting is corresponding to.</param>
        /// <returns>Setting of the logical hardware.</returns>
        public override object GetSetting(double systemGain)
        {
            return m_Configurations[systemGain];
        }
    }

    /// <summary>
    /// Band path schedule item, for SGLO's main reference path only.
    /// </summary>
    public class BandPathScheduleItem : ScheduleItem
    {
        private SerializableDictionary<double, int> m_BandPaths;

        /// <summary>
        /// Constructor
        /// </summary>
        public BandPathScheduleItem()
        {
            m_BandPaths = new SerializableDictionary<double, int>();
        }

        /// <summary>
        /// Band path for each system gain setting.
        /// </summary>
        public SerializableDictionary<double, int> BandPaths
        {
            get { return m_BandPaths; }
            set { m_BandPaths = value; }
        }

        // Nothing to do on programming logical propery
        public override void SetGain(double systemGain)
        {
        }

        // Nothing to do on programming logical propery
        public override void ProgramHopRam(double systemGain)
        {
        }

        /// <summary>
        /// Returns null, so GainSchedule.GetSettings leaves band-path items out of its result.
        /// </summary>
        public override object GetSetting(double systemGain)
        {
            return null;
        }
    }

    /// <summary>
    /// Main object class to represent a gain schedule (recipe) for a given 
    /// collection of hardware modules. 
    /// </summary>
    public class GainSchedule
    {
        #region Protected members
        protected List<ScheduleItem> m_Items;
        protected double m_MaxValueInDB;
        protected double m_MinValueInDB;
        protected double m_StepValueInDB;
        #endregion Protected members

        /// <summary>
        /// Constructor
        /// </summary>
        public GainSchedule()
        {
            m_Items = new List<ScheduleItem>();
        }

        #region Class Properties

        /// <summary>
        /// List of schedule items to be used in gain scheduling.
        /// </summary>
        public List<ScheduleItem> Items
        {
            get { return m_Items; }
            set { m_Items = value; }
        }

        /// <summary>
        /// Maximum value of the gain, expressed in dB.
        /// </summary>
        public double MaxValueInDB
        {
            get { return m_MaxValueInDB; }
            set { m_MaxValueInDB = value; }
        }

        /// <summary>
        /// Minimum value of the gain, expressed in dB.
        /// </summary>
        public double MinValueInDB
        {
            get { return m_MinValueInDB; }
            set { m_MinValueInDB = value; }
        }

        /// <summary>
        /// Step size of the gain, expressed in dB.
        /// </summary>
        public double StepValueInDB
        {
            get { return m_StepValueInDB; }
            set { m_StepValueInDB = value; }
        }
        #endregion Class Properties

        /// <summary>
        /// Retrieves all the logical hardware's setting (key : value in strings) given a particular gain.
        /// </summary>
        /// <param name="gain">System gain to be retrieved.</param>
        /// <returns>Collection in key : value in string pair for each logical hardware schedule item.</returns>
        public Dictionary<string, object> GetSettings(double gain)
        {
            // Items and the per-item lookups throw when the schedule holds no entry for this gain.
            Dictionary<string, object> settings = new Dictionary<string, object>(Items.Count);
            for (int i = 0; i < Items.Count; i++)
            {
                ScheduleItem si = Items[i];
                string key = si.LogicalHardwareName;
                object setting = si.GetSetting(gain);
                // Items with no hardware name, or whose setting is null, are skipped. A second
                // item with the same name makes Add throw ArgumentException.
                if (null != key && null != setting)
                {
                    settings.Add(key, setting);
                }
            }
            return settings;
        }

        /// <summary>
        /// Binds this object to a particular hardware configuration.
        /// </summary>
        /// <param name="hwMgr">Hardware configuration to bind to.</param>
        public virtual void BindToHardware(HardwareManager hwMgr)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].BindToHardware(hwMgr);
            }
        }
    }

    /// <summary>
    /// GainScheduler that generalizes the scheduling of gain in future SAs.
    /// It contains a list of schedule items, which can be one of the following:
    ///   Switch
    ///   CalAtten
    ///   FeGain
    ///   BaseBandAtten
    ///   FeRoute
    ///   BandPath (for SGLO main reference path only)
    /// Each item must supply a mapping of gain to binary switch settings and the name
    /// of a corresponding logical hardware expoed to the Hardware Manager. Different
    /// implementaions of the schedule item class need not be known to the GainScheduler, 
    /// as a polymorphic interface will be used. 
    /// </summary>
    public class GainScheduler : LogicalMeasHW
    {
        public string ScheduleFilename;

        #region Protected members
        protected GainSchedule m_GainSchedule;
        protected FECapabilitiesContainer m_FECapabilitiesContainer;
        /// <summary>
        /// RefValueInDB is stored here but nothing in this class uses it when scheduling.
        /// </summary>
        protected double m_RefValueInDB;
        #endregion Protected members

        public GainScheduler()
        {
        }

        #region Class Properties
        /// <summary>
        /// Maximum value of the gain, expressed in dB.
        /// </summary>
        public double MaxValueInDB
        {
            get { return m_GainSchedule.MaxValueInDB; }
        }

        /// <summary>
        /// Minimum value of the gain, expressed in dB.
        /// </summary>
        public double MinValueInDB
        {
            get { return m_GainSchedule.MinValueInDB; }
        }

        /// <summary>
        /// Step size of the gain, expressed in dB.
        /// </summary>
        public double StepValueInDB
        {
            get { return m_GainSchedule.StepValueInDB; }
        }

        /// <summary>
        /// Reference value to scale the gain range against.
        /// </summary>
        public double RefValueInDB
        {
            get { return m_RefValueInDB; }
            set { m_RefValueInDB = value; }
        }
        #endregion Class Properties

        #region Virtual methods implementation for LogicalMeasHW
        /// <summary>
        /// The schedule must be loaded before the items can bind. If the file is missing
        /// m_GainSchedule stays null and the next line throws NullReferenceException.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Load the schedule
            InitializeGainSchedule();
            // Set up all logical hardware in schedule
            m_GainSchedule.BindToHardware(hwMgr);
            // The direct cast throws InvalidCastException if the registered hardware is some other
            // type, and stores null if none is registered. Init then fails on a null container.
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
        }

        public override void Init()
        {
            // Init depends on Bind having run first; the capability values come from the loaded
            // schedule.
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainPresent, true);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainStepInDB, StepValueInDB);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainMax, MaxValueInDB);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoFeGainMin, MinValueInDB);
        }
        #endregion Virtual methods implementation for LogicalMeasHW


        /// <summary>
        /// Schedules gain for all logical harware given a system gain. 
        /// </summary>
        /// <param name="gain">System gain to be scheduled.</param>
        public void Schedule(double gain)
        {
            // Loop through all gain schedule items for this particular system gain
            for (int i = 0; i < m_GainSchedule.Items.Count; i++)
            {
                m_GainSchedule.Items[i].SetGain(gain);
            }
        }


        /// <summary>
        /// Programs hop RAM for all logical harware given a system gain. 
        /// </summary>
        /// <param name="gain">System gain to be programmed.</param>
        public void ProgramHopRam(double gain)
        {
            // Loop through all gain schedule items for this particular system gain
            for (int i = 0; i < m_GainSchedule.Items.Count; i++)
            {
                m_GainSchedule.Items[i].ProgramHopRam(gain);
            }
        }


        /// <summary>
        /// Retrieves all the logical hardware's setting (key : value in strings) given a particular gain.
        /// </summary>
        /// <param name="gain">System gain to be retrieved.</param>
        /// <returns>Collection in key : value in string pair for each logical hardware schedule item.</returns>
        public Dictionary<string, object> GetSettings(double gain)
        {
            return m_GainSchedule.GetSettings(gain);
        }


        /// <summary>
        /// Retrieves the main reference path band index for a given gain.
        /// </summary>
        /// <param name="gain">System gain to be looked up.</param>
        public int GetBandPathIndex(double gain)
        {
            int index = 0;
            for (int i = 0; i < m_GainSchedule.Items.Count; i++)
            {
                // An exact type match is used, so subclasses of BandPathScheduleItem are not
                // matched. When there are several, the last one wins; when there is none the index
                // is 0.
                if (m_GainSchedule.Items[i].GetType() == typeof(BandPathScheduleItem))
                {
                    BandPathScheduleItem bpsi = m_GainSchedule.Items[i] as BandPathScheduleItem;
                    // A gain missing from the band-path table throws rather than falling back to
                    // 0.
                    index = bpsi.BandPaths[gain];
                }
            }
            return index;
        }

        /// <summary>
        /// Initializes gain schedule component from an xml file.
        /// </summary>
        protected void InitializeGainSchedule()
        {
            // The file name is appended with no separator, so the configured path must end with
            // one. A missing file leaves the schedule unloaded without any error.
            string path = PathModelOptions.Instance.Path + ScheduleFilename;
            if (File.Exists(path))
            {
                // Override the Item definition at the GainSchedule level
                XmlAttributes attrs = new XmlAttributes();
                // The element names map the abstract Items list onto concrete types. A new
                // ScheduleItem subclass must be added here or deserialization of its element
                // fails.
                attrs.XmlElements.Add(new XmlElementAttribute("SwitchScheduleItem", typeof(SwitchScheduleItem)));
                attrs.XmlElements.Add(new XmlElementAttribute("GainScheduleItem", typeof(GainScheduleItem)));
                attrs.XmlElements.Add(new XmlElementAttribute("FrontEndScheduleItem", typeof(FrontEndScheduleItem)));
                attrs.XmlElements.Add(new XmlElementAttribute("BandPathScheduleItem", typeof(BandPathScheduleItem)));

                XmlAttributeOverrides xmlOverrides = new XmlAttributeOverrides();
                xmlOverrides.Add(typeof(GainSchedule), "Items", attrs);

                // Deserialize the XML file according to the above schema
                XmlSerializer ser = new XmlSerializer(typeof(GainSchedule), xmlOverrides);
                TextReader reader = new StreamReader(path);
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are refused and external resolution is disabled, so the schedule file
                // cannot pull in other files or entities.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                // The "as" cast leaves null if the root is another type. An exception while
                // reading skips both Close calls, so the file handle stays open until it is
                // finalized.
                m_GainSchedule = ser.Deserialize(xmlReader) as GainSchedule;
                xmlReader.Close();
                reader.Close();
            }
        }
        
    }

    #endregion Gain schedule implementation
    
}
