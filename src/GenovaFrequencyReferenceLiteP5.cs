using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Interfaces19;
using System.Diagnostics;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    public class GenovaFrequencyReferenceLiteP5 : GenovaFrequencyReferenceLiteP4
    {
        /// <summary>
        /// Holds both a file number and an index within that file, so members are compared by value
        /// rather than used as one series.
        /// </summary>
        private enum EepromCalDataEnum
        {
            /// <summary>
            /// File 600 Index 1
            /// </summary>
            FreqDACIndex = 1,

            /// <summary>
            /// File 600
            /// </summary>
            TimebaseFreqFileNum = 600,
        }

        private const int FREQDACBYTELEN = 12;

        private const int FREQDACINDEX = 10;
        
        public GenovaFrequencyReferenceLiteP5()
        {
        }

        /// <summary>
        /// true writes 1 to the timebase regulator latch and false writes 0; no other value is ever
        /// written.
        /// </summary>
        public override void SetTBControl(bool arg)
        {
            if (arg)
                TBVregLatch.Set(1);
            else
                TBVregLatch.Set(0);
        }
        /// <summary>
        /// Returns the value in volts of the analog signal measured at the node chosen by diagMuxSelection
        /// </summary>
        /// <param name="diagMuxSelection">The diagnostic signal to measure</param>
        /// <param name="scalingValue">A scaling value to account for potential analog diagnostic voltage division.</param>
        /// <returns></returns>
        protected override double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            double  voltage = 0.0;
            uint    count   = 0;

            // The mux must be selected before the ADC channel is read, or the count comes from
            // whichever node was selected last.
            DiagMuxLatch.Set(diagMuxSelection);
            DiagADCChan3Latch.Get(ref count);
            // Volts = count * DiagADCCountToVoltScaling * scalingValue; for example, count 2000
            // with scaling 0.3175 gives 635 times the per-count factor.
            voltage = (double)count * DiagADCCountToVoltScaling;
            voltage *= scalingValue;
            return voltage;
        }

        /// <summary>
        /// Returns the raw ADC value measured at the node chosen by diagMuxSelection
        /// </summary>
        /// <param name="diagMuxSelection">The diagnostic signal to measure</param>
        /// <returns></returns>
        protected override uint ReadDiagADCRaw(int diagMuxSelection)
        {
            uint count = 0;

            // Same mux-then-read order as ReadDiagADC, but the count is returned unscaled.
            DiagMuxLatch.Set(diagMuxSelection);
            DiagADCChan3Latch.Get(ref count);
            return count;
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Only file 600 is stored; any other file number is traced at Information level and
            // returns without writing or throwing.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:      // File 600
                    Write10MHzFreqDACAdjust(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Only file 600 is loaded; other file numbers leave the file untouched and are only
            // traced.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:      // File 600
                    Read10MHzFreqDACAdjust(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
    }  
}
