/*
 * Extends the Rev0 synthesizer so that edits to two calibration files are pushed straight into the
 * running settings. Bind subscribes a handler to each file. The init-info handler forwards each
 * changed row to the DDS control, while the config handler updates attenuation bits and the static
 * reference-frequency and R-value limits.
 */
using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class DDSSynthesizerRev1 : DDSSynthesizerRev0
    {
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            //Griffin Info change event registration
            if (m_GriffinInfoHandler != null)
            {
                BasicCalFile griffinInfoCalFile = AlignDataFactory.Instance.GetCalFile("DDSInitInfos") as BasicCalFile;
                griffinInfoCalFile.ItemChanged -= m_GriffinInfoHandler;
                m_GriffinInfoHandler = null;
            }
            BasicCalFile griffinInfoCalFile1 = AlignDataFactory.Instance.GetCalFile("DDSInitInfos") as BasicCalFile;
            if (griffinInfoCalFile1 != null)
            {
                griffinInfoCalFile1.ItemChanged += m_GriffinInfoHandler =
                    new BasicCalFile.ItemChangedEventHandler(GriffinInfosRowChanged);
            }
            if (m_ConfigOptionHandler != null)
            {
                BasicCalFile configCalFile = AlignDataFactory.Instance.GetCalFile("DDSConfigOptions") as BasicCalFile;
                configCalFile.ItemChanged -= m_ConfigOptionHandler;
                m_ConfigOptionHandler = null;
            }
            BasicCalFile configCalFile1 = AlignDataFactory.Instance.GetCalFile("DDSConfigOptions") as BasicCalFile;
            if (configCalFile1 != null)
            {
                configCalFile1.ItemChanged += m_ConfigOptionHandler =
                    new BasicCalFile.ItemChangedEventHandler(DDSConfigRowChanged);
            }
        }
        private void GriffinInfosRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            m_DDSControl.DDSInitInfosRowChanged(index, value);
        }
        private void DDSConfigRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            uint uValue;
            switch (index)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // The cast truncates the fraction, and values above 15 are clamped to 15
                    // before being stored in the attenuation entry for that index.
                    uValue = (uint)value;
                    if (15 < uValue) uValue = 15;
                    m_XModeAttenBits[index] = uValue;
                    break;
                case 8:
                    DDSSynthesizer.sm_MinRefFreq = value;
                    // Each reference limit also recomputes its R bound. A minimum of 100e6 gives
                    // MaxRValue 22 by truncation, and a maximum of 200e6 gives MinRValue 4 after
                    // adding 0.5 to 4.25. Other indices are ignored.
                    DDSSynthesizer.sm_MaxRValue = (int)(2.2e9 / DDSSynthesizer.sm_MinRefFreq);
                    break;
                case 9:
                    DDSSynthesizer.sm_MaxRefFreq = value;
                    DDSSynthesizer.sm_MinRValue = (int)(8.5e8 / DDSSynthesizer.sm_MaxRefFreq + 0.5);
                    break;
            }
        }
    }
}
