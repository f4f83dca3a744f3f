using System;
using System.Collections.Generic;
using Agilent.SAPhysics;
using Agilent.SAPhysics.EMC;

namespace HADS
{
    namespace SigAcq
    {
        #region Enums and supporting classes

        /// <summary>
        /// Delegate used when a SACQ segment completes a given number of acquisitions.  The
        /// number of acquisitions is defined by a PSeg setting.
        /// </summary>
        /// <param name="currentAcq">Number of acquisitions completed.</param>
        /// <param name="result">An array of SpecArray objects that have been processed.</param>
        public delegate void AcquisitionCompleteDelegate(int currentAcq, SacqListSeqResult result);

        /// <summary>
        /// Delegate used when acquired data becomes available.
        /// </summary>
        public delegate int DataAvailableDelegate(int currentAcq, int completedAcq, SacqListSeqResult result);

        /// <summary>
        /// The sender/args signature matches the standard event pattern, so an EventHandler-style
        /// method can be used as the handler.
        /// </summary>
        public delegate void FireTriggerDelegate(object sender, EventArgs args);

        /// <summary>
        /// Unlike the other trigger delegates, args is typed as object, so any payload can be
        /// passed.
        /// </summary>
        public delegate void FireWaitForTriggerDelegate(object sender, object args);

        public delegate void FireWaitingToArmTriggerDelegate(object sender, EventArgs args);

        /// <summary>
        /// Receives the abort handler so that gate control can be interrupted.
        /// </summary>
        public delegate void GateControlDelegate(Agilent.Physics.AbortHandler abortHandler);

        /// <summary>
        /// retCode reports the outcome of the update as an SACQ return code.
        /// </summary>
        public delegate void UpdateIntervalDelegate(int incDataSegment, int newIncrementalBuckets, SacqReturnCODE retCode);

        /// <summary>
        /// Estimates the scalloping loss of an FFT peak from the bins around it.
        /// </summary>
        public interface IFftScallopingLoss
        {
            /// <summary>
            /// Takes the peak bin and two bins on each side, all in dBm. The estimated loss is
            /// returned in dB, and the peak's fractional bin offset comes back through
            /// fractionalBin.
            /// </summary>
            double EstimateFftScallopingLoss_dB(double left2BinsPower_dBm, double leftBinPower_dBm, double peakBinPower_dBm, double rightBinPower_dBm, double right2BinsPower_dBm, out double fractionalBin);
        }

        /// <summary>
        /// Sacq acquisition request type.
        /// </summary>
        public enum SacqReqTypes
        {
            /// <summary>
            /// Explicit values 0 to 15. Keep them fixed if they are exchanged with DSP segments.
            /// </summary>
            UnknownAcq = 0,
            ADCAcq = 1,
            IQAcq = 2,
            SAAcq = 3,
            FFTAcq = 4,             // Currently not used by DSP segments, only used by LogicalHardware
            FreqCountAcq = 5,       // Used by FreqCounter measurement
            BBIQAcq = 6,            // Used by PI_SACQ_BBIQ
            ListSeqAcq = 7,         // Used by the List Sequence feature of SCAsa.
            HardwareFFTAcq = 8,     // Used by PI_SACQ_HardwareFFT
            IQStreamAcq = 9,        // Used by PI_SACQ_POSTMASTER
            RealTimeSAAcq = 10,     // Used by PI_SACQ_SAREALTIME
            EMCTimeDomainAcq = 11,
            EMCMonitorSpectrumAcq = 12,
            ApdAcq = 13,
            ChirpCalAlignmentAcq = 14,
            PowerAcq = 15,          // Used by PI_SACQ_SAPOWER
        }

        /// <summary>
        /// Sacq copy depth
        /// </summary>
        public enum SacqCopyType
        {
            /// <summary>
            /// Deep is 0 and therefore the default copy depth.
            /// </summary>
            Deep,
            Shallow,
            ShallowNoSignal,
        }

        public enum AuxiliaryMuxConnections
        {
            /// <summary>
            /// None is 0, so a default-initialised connection is disconnected.
            /// </summary>
            None,               // No connection
            FromFeldA_ToExt0,   // For SigAn this is ADC
            FromFeldB_ToExt1,   // For Feldspar this is XMD
        }

        /// <summary>
        /// Auxiliary mux hardware connection type
        /// </summary>
        public enum DIFHwTypes
        {
            /// <summary>
            /// UnknownHW is 0 and therefore the default. It assumes both DIF muxes are connected.
            /// </summary>
            UnknownHW,              // Takes whatever generic PSoC comm does - assumes both DIF muxs are connected
            BorisHWConfig,          // Feldspar
            FeldsparHWConfig        // FeldsparSweptVariant3
        };

        /// <summary>
        /// Invert Q value.  This routine returns invert Q values in order to maintain
        /// backward compatibility with legacy instruments.
        /// </summary>
        public enum DIFInvQValue
        {
            /// <summary>
            /// 0 and 1 are the values written. 2 means no value is to be set.
            /// </summary>
            ValidValue0 = 0,
            ValidValue1 = 1,
            NotNeedToSet = 2,
        }
        #endregion

        #region Result types for packet streaming

        /// <summary>
        /// Result data types
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Implicit values 0 to 7. Each data kind is followed by its AutoMode variant, so
            /// inserting an entry shifts all later values.
            /// </summary>
            Histogram,             // IQ data
            HistogramAutoMode,     // IQ data in Amplitude Per Selected Interval table
            OverflowHistogram,     // Overflow IQ data
            OverflowHistogramAutoMode,     // Overflow IQ data in Amplitude Per Selected Interval table
            Spectrum,              // Frequency spectrum
            SpectrumAutoMode,      // Frequency spectrum in Amplitude Per Selected Interval table
            Spectrogram,           // Frequency spectrogram
            PowerVsTime,           // Power vs. time
        };

        #endregion
    }
}
