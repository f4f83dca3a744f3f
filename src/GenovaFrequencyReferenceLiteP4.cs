using System;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS 
{
    /// <summary>
    /// Timebase DAC calibration variant; the 10 MHz row change loads the DAC value straight into
    /// the internal timebase.
    /// </summary>
    public class GenovaFrequencyReferenceLiteP4 : GenovaFrequencyReferenceLiteP3
    {
        public GenovaFrequencyReferenceLiteP4()
        {

        }

        private void TCXOTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
        }

        /// <summary>
        /// Index 1 - Timebase DAC Value, cast to uint; load into the InternalTimebase
        /// </summary>
        /// <param name="sender">(object) Event source</param>
        /// <param name="e">(CalFileChangedEventArgs) Only index 1 is handled</param>
        protected override void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int nIndex = e.Index;

            // Only index 1 is acted on; any other row index is ignored without a trace message.
            switch (nIndex)
            {
                case 1:                         // Index 1 is Timebase DAC Value
                    // The value from the calibration row is cast to uint before being loaded into
                    // the DAC.
                    uint myVal = (uint)e.Value;
                    InternalTimebaseDacValue = myVal;
                    break;
            }
        }

    }
}
