/*
 * Overrides the Rev1 config-file mapping while keeping Rev1's init-info subscription.
 */
using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class DDSSynthesizerRev2 : DDSSynthesizerRev1
    {
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // The handler found here is the one Rev1's Bind has just attached. It is removed and
            // replaced with this class's own method, so only one config handler stays active.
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
                    // Values above 15 are clamped, as in Rev1.
                    uValue = (uint)value;
                    if (15 < uValue) uValue = 15;
                    m_XModeAttenBits[index] = uValue;
                    break;
                // Applies the same rules as Rev1, but the reference-frequency limits are read from
                // indices 11 and 12. Indices 8 and 9 are now ignored, as is every index outside 0
                // to 3, 11 and 12.
                case 11:
                    DDSSynthesizer.sm_MinRefFreq = value;
                    DDSSynthesizer.sm_MaxRValue = (int)(2.2e9 / DDSSynthesizer.sm_MinRefFreq);
                    break;
                case 12:
                    DDSSynthesizer.sm_MaxRefFreq = value;
                    DDSSynthesizer.sm_MinRValue = (int)(8.5e8 / DDSSynthesizer.sm_MaxRefFreq + 0.5);
                    break;
            }
        }
    }
}
