using System;
using System.Runtime.InteropServices;

using Agilent.Physics;
using Agilent.Common.Drivers;
using Agilent.Common.MemoryManager;
using Agilent.SA.Common;
using Agilent.Common.Physics;
using Agilent.Physics.Logging;
using Agilent.PhysicsServicesV2;
using Agilent.SA.Physics;
using Agilent.SA.Physics.Utilities.NamedValues;
using Agilent.SA.Physics.DigitalIF;
using Agilent.SA.Physics.VSAInput;
using Agilent.SAPhysics.Hardware;
using Agilent.Common.NamedValues;
using HADS.CompensatorAttributeType;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    // The Toronado target has to produce a sample in MayGales to represent absolute power
    // for scalar amplitude measurements.  This is accomplished using some agreed to scaling
    // factors.  All factors and calculations used are outlined in the Scaling Trade-Offs
    // section of the Toronado HADS document.
    //
    // Slope is computed using values from the HADS:
    //   slope = FS_DSP / FS_ADC = (Agilent::Common::Dsp::DspBlockFsmMax *
    //                             Agilent::Common::Dsp::NumberOfIqSamplesPerDspWord *
    //                             Agilent::Common::Dsp::LongIqInstrumentWidth ) /
    //                            (ADCmax - ADCmin)
    // The below calculation can be simplified to the following:
    //  slope = (2^4 * 2 * 2^15) / (2^15 - -2^15) = 2^20 / 2^16 = 2^(20-16) = 2^4
    // 
    // Two cal factors are used to determine offset:  LogMagGalesScalar and LogMagGalesOffset.  These
    // two values represent information common to all targets and instrument states.  Below, we will
    // denote these two values as slB and iC respectively and will discuss the derivation and calculation.
    //
    // In addition to these values there are three user defined settings used to accomplish this scaling:
    //   reference level
    //   digital IF gain
    //   external attenuation (range/mixer bias is accounted for and ignored here for simplicity)
    // 
    // slB is computed using the reference level, the digital IF gain, and a constant offset.
    // offset is typically negative and represents the value to be added to the reference level
    // to scale it to a value easily used by the digital IF system.  It should be treated as a
    // gain correction on the reference level.
    //   slB = PowerRef_dBm + DigitalIF_QNET_Gain_dB + Offset
    //   ExternalAttenuator_dB = External Attenuation + ( External Mixer Gain + Loss ) + ...
    //                           Input Attenuation - Japan High Linearity
    //
    // iC is computed using slB, the catalog constant of 70dB, a reduction of applying an external
    // attenuation to keep the signal in range, a logical 3dB, and a constant value Toros 
    // (Toronado Offset Scaler):
    //   iC = -( slB + 70 - ExternalAttenuator_dB + 3 ) + Toros
    //
    // At this point all of the immediates associated with converting power snapshot samples
    // are accounted for except for one.  The time representation in the captured time
    // record may be a different resolution than what was used in the offline simulation.
    // This factor simply needs to be taken into account in this immediate.  This value,
    // known as time_tos (Time Time Offset Scaling) can be derived by the following equation.
    // The term Tbinrate represents the bin rate of the time record vs. the binrate
    // that the offset was computed.  Again, this parameter will be measured and or
    // verified at time of Instrument algorithm testing.
    //
    //   iC = -( slB + 70 - ExternalAttenuator_dB + 3 ) + Toros + time_tos

    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.TransformCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class ToronadoCompensator : Compensator
    {

        public String              DifName;
        public double DigIfFpgaTos;
        public ManagedLatch ml_DecimatorSelect;

        protected ToronadoDigitalIf m_ToronadoDigitalIf = null;

        /// <summary>
        /// A zero here marks DigIfFpgaTos as unset, so Bind replaces it with the default Tos value.
        /// </summary>
        public ToronadoCompensator()
        {
            this.DigIfFpgaTos = 0.0;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The decimator latch must be bound here, or LogMag_dBm_Factors returns false.
            this.ml_DecimatorSelect.Bind(hwMgr);

            // This cast throws if the hardware named by DifName is not a ToronadoDigitalIf.
            m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware(this.DifName);

            // Zero means "not configured", so an explicit 0.0 can never be kept; it is always
            // replaced by the default.
            if (this.DigIfFpgaTos == 0.0)
            {
                this.DigIfFpgaTos = -9.9513;
            }

        }



        /// <summary>
        /// Returns false and leaves slope and offset untouched when the digital IF is missing or
        /// the decimator latch is unbound, so callers must check the result before using the
        /// factors. extGain is subtracted from the offset in dB.
        /// </summary>
        public bool LogMag_dBm_Factors(ref double slope, ref double offset, double extGain)
        {
            bool ok = false;

            if ((m_ToronadoDigitalIf != null) &&
                (this.ml_DecimatorSelect.Bound == true))
            {
                double tos = this.DigIfFpgaTos;

                // The decimator selection shifts the Tos term; the subsample decimator (value 1)
                // adds 2.490 dB.
                Int32 decSelect = 0;
                ml_DecimatorSelect.Get(ref decSelect);
                if (decSelect == 1 /* subsample decimator */)
                {
                    tos += 2.490;
                }
                slope = 4.485696479678154e-08;
                double difIQNetGain = m_ToronadoDigitalIf.IQNetGainInDecibels;
                // Example with IQ net gain 10 dB, extGain 5 dB and the default Tos: -10 - 192.659
                // - 5 - 9.9513 = -217.6103. With the subsample decimator, Tos becomes -7.4613 and
                // the offset becomes -215.1203.
                offset = ((-difIQNetGain) - // FPGA
                    192.659 - // Constant from HADS compensation, includes 70dB, +3dB cast to float
                    (extGain) + // ToronadoAnalog / external
                    tos); // Tos

                ok = true;
            }
            return ok;

        }

    } // End of class ToronadoCompensator

    public class ToronadoAdcCompensator : ToronadoCompensator
    {
        /// <summary>
        /// Copies count samples. Only the scale factor is recorded on the destination; the samples
        /// themselves are not multiplied. Indexes are not checked, so source and destination must
        /// hold count words past their offsets.
        /// </summary>
        public Boolean ScaleAndCopy(
            ArraySegmentEx<Int32> source, int sourceOffset, int count,
            ADCSignal destination, int destinationOffset,
            double scaleFactor)
        {
            destination.ScaleValue = scaleFactor;
            destination.Packed = true;

            Int32[] dst = (Int32[])destination.Data.Buffer;
            int dstidx = destination.Data.Offset + destinationOffset;

            for (int i = 0; i < count; ++i)
            {
                // we're packing a pair of I+Q words into an int32 word
                // The last word of the pair is a constant 0, so when unpacking,
                // we just copy over the right half of the word, for now.
                // This code is optimized to avoid scaling by the ADC res
                dst[i + dstidx] = source[i + sourceOffset] >> 16;
            }

            return true;
        }

        /// <summary>
        /// Each source word holds two 16-bit samples. Sample n is in word n/2, in the low half when
        /// n is even and the high half when n is odd. For example, sourceOffset 3 with i 0 reads
        /// the upper half of word 1.
        /// </summary>
        public Boolean ScaleAndCopyShort(
            ArraySegmentEx<Int32> source, int sourceOffset, int count,
            ADCSignal destination, int destinationOffset,
            double scaleFactor)
        {
            destination.ScaleValue = scaleFactor;
            destination.Packed = true;

            Int32[] dst = (Int32[])destination.Data.Buffer;
            int dstidx = destination.Data.Offset + destinationOffset;

            for (int i = 0; i < count; i++)
            {
                int srcIndexInWords = ((i + sourceOffset) / 2);
                bool isOdd = (i + sourceOffset) % 2 == 1;
                int word = source[srcIndexInWords];

                if (isOdd)
                {
                    // The Int16 cast sign-extends, so a half of 0xFFFF is stored as -1.
                    dst[i + dstidx] = (Int16)((word & 0xFFFF0000) >> 16);
                }
                else
                {
                    dst[i + dstidx] = (Int16)(word & 0x0000FFFF);
                }

            }

            return true;

        }

    } // End of ToronadoAdcCompensator class

} // End of HADS namespace
