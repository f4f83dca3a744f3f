using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.SAPhysics;


namespace HADS
{
    #region Sacq Enums

    public enum SacqReconSrcSELECT
    {
        /// <summary>
        /// Implicit values. Off is 0 and therefore the default.
        /// </summary>
        sacqReconSrcOff,
        sacqReconSrcRx0,
        sacqReconSrcRx1,
        sacqReconSrcDif,
    };

    public enum SacqDataScaleTYPE
    {
        /// <summary>
        /// Implicit values 0 to 6, so appending keeps existing values stable but inserting does
        /// not.
        /// </summary>
        sacqScaleVOLTS_FRONTEND,
        sacqScaleVOLTS_DIGIF,
        sacqScaleVOLTS_ADC,
        sacqScaleUNITY_FULLSCALE_ADC,
        sacqScaleCOARSEVOLTS_FRONTEND,
        sacqScaleRAWVOLTS_FRONTEND,
        sacqScaleVIRTUAL_VOLTS_FRONTEND_0DB_ATT
    };

    public enum SacqCaptureSELECT
    {
        /// <summary>
        /// The trailing comments give approximate sample rates.
        /// </summary>
        sacqADCcapture,    // Full-speed ADC sample stream ~100MSa/s
        sacqIQcapture,   // I/Q capture ~5MSa/s
        sacqWBIQcapture,   // Wideband I/Q capture ~40MSa/s
        sacqBUCKETcapture,  // (vector control)FFT buckets
        sacqGATEcapture,   // Backdoor capture
        sacqFreqCountcapture
    };

    public enum SacqAdcGainSELECT
    {
        /// <summary>
        /// The value k selects a gain of 6k dB, so 3 gives 18 dB.
        /// </summary>
        sacqAdcGainP0DB = 0,
        sacqAdcGainP6DB = 1,
        sacqAdcGainP12DB = 2,
        sacqAdcGainP18DB = 3,
    };


    public enum SacqAdcRamPageUSAGE
    {

        /// <summary>
        /// Implicit values 0 to 2.
        /// </summary>
        sacqAdcRamPageALWAYS_ALIGNED,// do the ADC RAM pages always line up?
        sacqAdcRamPageUNITYforLOCKDOWN,// is the ADC being used in "unity" mode for "lockdown"?
        sacqAdcRamPageASIS

    };

    public enum SacqDmaChannelTYPE
    {
        /// <summary>
        /// The values 0, 1 and 2 correspond to one, two and four channels, which is log2 of the
        /// channel count.
        /// </summary>
        sdmaONE_CHANNEL,
        sdmaTWO_CHANNEL,
        sdmaFOUR_CHANNEL
    };

    public enum SacqDmaPackMODE
    {
        /// <summary>
        /// Implicit values 0 to 4.
        /// </summary>
        sacqDmaPackFULLWORD,
        sacqDmaPackHALFWORD,
        sacqDmaPackTHREEWORD,
        sacqDmaPackDEFAULT,
        sacqDmaPack24DEFAULT
    };

    public enum SacqReturnCODE
    {
        /// <summary>
        /// OK is 0, so a zero-initialised return code reads as success.
        /// </summary>
        sacqReturnOK,
        sacqReturnABORTED,
        sacqReturnACQID_UNAVAILABLE,
        sacqReturnACQID_INVALID,
        sacqReturnSPEC_INVALID,
        sacqReturnCALLORDER_INVALID,
        sacqReturnRESOURCE_MISSING,
        sacqReturnTRIGCONFIG_FAILURE,
        sacqReturnTRIGGER_FAILURE,
        sacqReturnTRIGGER_TIMEOUT,
        sacqReturnACQ_FAILURE,
        sacqReturnFAILURE,
        sacqReturnAUTOTRIGGERED,
        sacqReturnACQ_ALREADYDONE,
        sacqReturnBAD_SEGMENT
    };

    public enum SacqStatusCODE
    {
        /// <summary>
        /// Implicit values. UNKNOWN is 0, the state before any call has been made.
        /// </summary>
        sacqStatusUNKNOWN,      // in error legacy mode, call never made
        sacqStatusINITIATED,     // acqID assigned, not called or awaits resources
        sacqStatusAWAITING_TRIGGER,// called, awaiting start of autotrigger-enabled fire
        sacqStatusTRIGGERED_RUNNING,   // trigger has been sent, but DMA & capture not done
        sacqStatusNEW_DATA_READY,   // capture is complete, but report is not
        sacqStatusCOMPLETE,      // report is complete, may term or rearm
        /// <summary>
        /// This comment continues onto the following commented line.
        /// </summary>
        sacqStatusSIGNAL_OVERLOAD,// report completed before trigger found; may rearm
                          // or start new acq (call method again)
        sacqStatusABORTED,      // abort requested, may term or rearm
        sacqStatusFIFO_OVERFLOW,
        /// <summary>
        /// This comment continues onto the following commented line.
        /// </summary>
        sacqStatusEARLY_SWEEPEND,// trigger or start event received in overlap
                          // time but acquisition didn't complete
        sacqStatusDMA_TIMEOUT,  // DMA not completed in time for trigger
        sacqStatusTRIG_SETUP_FAILED // Trigger source code setup failed; medium-high sev
    };
    #endregion
}
