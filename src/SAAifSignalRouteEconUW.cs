//This file contains the following class:
//1. SAAifSignalRouteEconUW

using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using HADS;
using SignalRouteEnums = HADS.AifSignalRouteEnums;
using Agilent.Physics.Logging;
namespace HADS
{
    public class SAAifSignalRouteEconUW : SAAifSignalRouteLite
    {
        #region property

        #region PROPERTY:CurrentIFBWInHz [Double]
        /// <summary>
        /// Returns the IF bandwidth stored by the most recent SetupIFSignalPath call, not a value
        /// read back from hardware.
        /// </summary>
        public override double CurrentIFBWInHz
        {
            get
            {
                return m_currentIFBWInHz;
            }
        }

        #endregion

        #region PROPERTY:AntiAliasFilter [AntiAliasFilterSelectEnum]
        public override SignalRouteEnums.AntiAliasFilterSelectEnum AntiAliasFilter
        {
            get
            {
                return m_AntiAliasFilter;
            }
            set
            {
                // The setter acts only when the value changes or Sync is set. Otherwise the
                // switch, route state and gain DAC are left untouched.
                if ((value != m_AntiAliasFilter) || Sync)
                {
                    if (null != m_AntiAliasingFilterSwitch)
                    {
                        // Narrow opens the switch. Wide, and any other enum value, closes it.
                        switch (value)
                        {
                            case SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow:
                                m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                break;
                            case SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide:
                            default:
                                m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                break;
                        }
                    }

                    // The field is stored before the route is recomputed because
                    // SetAifSignalRouteState reads m_AntiAliasFilter. If the switch is null, the
                    // state and gain DAC are still updated.
                    m_AntiAliasFilter = value;
                    SetAifSignalRouteState();
                    SetAifVarGainDac();
                }
            }
        }
        #endregion

        #endregion

        #region "public And internal methods"

        #region public override void Init()
        public override void Init()
        {
            base.Init();
            // The switch is forced to Closed, the same position the setter uses for the wide
            // filter, after base initialization. m_AntiAliasFilter is not changed here.
            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
        }
        #endregion

        #region public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            AifDitherMode = m_AdcDither.PreviewDitherMode(aifConfig.DitherMode, aifConfig.IFBW);
            m_currentIFBWInHz = aifConfig.IFBW;

            SetStepGain(aifConfig.IFGain);
            // The step gain may not land exactly on the requested IF gain. The remainder is kept
            // as m_IFGainAdjust; for example, a request of 10.5 dB that sets 10 dB leaves 0.5 dB.
            m_IFGainAdjust = aifConfig.IFGain - m_AifStepGain.CurrentValueInDB;

            // The wide-max case bypasses the IF filter, selects the wide anti-alias filter and
            // returns early, so the external-trigger check below is skipped.
            if (GetIFWideMaxEnabled(aifConfig.IFBW, aifConfig.IFWide, aifConfig.EMCTimeDomainMode))
            {
                IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
                AntiAliasFilter = SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
                return;
            }

            // The SAW filter is chosen when the ACP filter is requested or the IF bandwidth is at
            // most 30 kHz. For example, 30000 Hz picks SAW and 30001 Hz picks the moderate filter.
            if (aifConfig.IFACPFilter)
            {
                IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
            }
            else if (aifConfig.IFBW <= 30000)
            {
                IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
            }
            else
            {
                IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
            }

            //Don't set the IF signal route to SAW filter path with an external trigger selected
            if (aifConfig.TriggerSourceSetting == TriggerSource.ExternalTTL ||
                aifConfig.GateTrigSource == GateSource.External ||
                aifConfig.PeriodTrigSyncSource == PeriodTrigSyncSource.External)
            {
                // With any external trigger, gate or period-sync source, SAW falls back to the
                // moderate filter. This does not happen when SAW was chosen because the ACP filter
                // was requested.
                if ((IFFilter == SignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (!aifConfig.IFACPFilter))
                {
                    IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                }
            }
            // The anti-alias filter is set last because its setter recomputes the route from the
            // IF filter already chosen above, whenever the value changes.
            AntiAliasFilter = SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
        }
        #endregion

        #endregion

        #region "protected methods"

        protected override void SetAifSignalRouteState()
        {
            // The route starts as invalid and keeps that value for any combination not matched
            // below.
            m_AifSignalRoute = SignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;

            if (SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide == m_AntiAliasFilter)
            {
                // With the wide filter, only a bypassed IF filter together with a bypassed
                // prefilter gives a valid route.
                if (SignalRouteEnums.IFFilterSelectEnum.IFFilterBypass == IFFilter &&
                    SignalRouteEnums.PrefilterSelectEnum.PrefilterBypass == Prefilter)
                {
                    m_AifSignalRoute = SignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod;
                }
            }
            else
            {
                // With the narrow filter, the moderate IF filter gives NarrowBandSwept4 and SAW
                // gives NarrowBandSwept1.
                if (SignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW == m_IFFilter)
                {
                    m_AifSignalRoute = SignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4;
                }
                else if (m_IFFilter == SignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                {
                    m_AifSignalRoute = SignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1;
                }
            }
        }
        #endregion
    }
}
