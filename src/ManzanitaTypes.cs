using Agilent.SAPhysics;
using System;
using System.Runtime.InteropServices;

namespace HADS
{
    #region XregVoltageTestSelect

    /// <summary>
    /// Numeric parameter that selects which terminal voltage to measure.
    /// 
    /// Design of Verification Test
    /// 
    /// The voltages of interest are available on a limited number of test pins. The testpins will be populated
    /// with a pull-up resistor. This resistor and a PSoC GPIO can be used to chain multiple test points onto
    /// a single port (PSoC APA supports up to 80 signals). For its use, there is one ToBeTested signal selected,
    /// its active low state turns ON the pulldown and the path connects to PSoCA-1-3. When the ToBeTested
    /// signal is off a pulldown draws the port to ground leaving it in the OFF state.
    /// 
    /// A PDF has been created that maps the test signals to the ICD numbering at the child module level.
    /// Attached is a datatable (ExcelDataTable) of the data in the PDF. It has columns: Row, A4 ContactNumbers,
    /// CompositeTestlineSignalNames. The datatable is sorted in order of increasing ContactNumber. There is
    /// no data for ContactNumber 15 so there are 9 entries, not 10, dividing the range into 9 buckets.
    /// 
    /// Implementation of Verification Test
    /// 
    /// The logical (not physical!) order of connections is:
    /// 
    /// XRegCtrl.PSoCA1.P1-3 -> MeasRoute -> 24 (includes both APAs attached to port 0) InputMultiplexer to
    /// ADC.MUX_BUS0 -> if len&gt;24 then bump p0 to 48 else bump p1 to 56 (p1 indicates which InputMultiplexer
    /// APA is used)
    /// <para>Member of HADS.ManzanitaVoltageTestSelect</para>
    /// </summary>
    [SweepParam("ATC - Voltage")]
    public enum ManzanitaVoltageTestSelectX1
    {
        /// <summary>
        /// None.
        /// </summary>
        None                   = 0,      // -- None --

        /// <summary>
        /// Values are sparse: 2 is not defined in this enum, so a cast from 2 yields an unnamed
        /// value and Enum.IsDefined returns false for it.
        /// </summary>
        iBiasPboot             = 1,      // iBiasPboot
        VDD12_Stage01to02Bias  = 3,      // VDD12_Stage01to02Bias
        pAmpBiasStg01to02      = 4,      // pAmpBiasStg01to02
        pAmpBiasStg01to02A     = 5,      // pAmpBiasStg01to02A
        pSubDacBiasStg01to02   = 6,      // pSubDacBiasStg01to02
        pSubDacBiasStg01to02A  = 7,      // pSubDacBiasStg01to02A
        GNDX_Cmp01             = 8,      // GNDX_Cmp01
        Comp01_nBias1A         = 9,      // Comp01_nBias1A
        Comp02_nBias2          = 10,     // Comp02_nBias2
        Comp01_pBias2B         = 11,     // Comp01_pBias2B
        Comp02_DDAC_Summing    = 12,     // Comp02_DDAC_Summing
        dp01                   = 13,     // dp01
        GNDX_Stg01             = 14,     // GNDX_Stg01
        stg01In                = 15,     // stg01In
        stg02Hold              = 16,     // stg02Hold
        VDD12_Stage03to06Bias  = 17,     // VDD12_Stage03to06Bias
        pAmpBiasStg03to06      = 18,     // pAmpBiasStg03to06
        pAmpBiasStg03to06A     = 19,     // pAmpBiasStg03to06A
        pSubDACBiasStg03to06   = 20,     // pSubDACBiasStg03to06
        pSubDACBiasStg03to06A  = 21,     // pSubDACBiasStg03to06A
        GNDX_StgBias07to10     = 22,     // GNDX_StgBias07to10
        nAmpBiasStg07to10      = 23,     // nAmpBiasStg07to10
        thrDDACBias9           = 24,     // thrDDACBias9
        nSubDACBiasStg07to10A  = 25,     // nSubDACBiasStg07to10A
        nSubDACBiasStg07to10   = 26,     // nSubDACBiasStg07to10
        VDD12_StgBias11to15    = 27,     // VDD12_StgBias11to15
        pAmpBiasStg11to15      = 28,     // pAmpBiasStg11to15
        pAmpBiasStg11to15A     = 29,     // pAmpBiasStg11to15A
        pSubDACBiasStg11to15   = 30,     // pSubDACBiasStg11to15
        pSubDACBiasStg11to15A  = 31,     // pSubDACBiasStg11to15A
        ovldHiLoEnd            = 32,     // ovldHiLoEnd
        Flash_n10              = 33,     // Flash_n10
        Flash_n9               = 34,     // Flash_n9
        Flash_n2               = 35,     // Flash_n2
        VCC18_Flash            = 36,     // VCC18_Flash
        VDD12_Flash            = 37,     // VDD12_Flash
        flResamp               = 38,     // flResamp
        flTopOvldHiOut         = 39,     // flTopOvldHiOut
        /// <summary>
        /// 40 is skipped before this entry, so values are not contiguous and cannot be used as
        /// array indices without a lookup.
        /// </summary>
        th2SliceInput2o        = 41,     // th2SliceInput2o
    };

    /// <summary>
    /// Numeric parameter that selects which terminal voltage to measure. Refer to
    /// XregVoltageTestSelect for remarks.
    /// <para>Member of HADS.ManzanitaVoltageTestSelect</para>
    /// </summary>
    [SweepParam("ATC - Voltage")]
    public enum ManzanitaVoltageTestSelectX2
    {
        /// <summary>
        /// None.
        /// </summary>
        None              = 0,      // -- None --

        /// <summary>
        /// X2 values are single bits (1, 2, 4 … 2048), unlike X1 and X3, which count sequentially.
        /// Without a [Flags] attribute, combined values print as numbers rather than names.
        /// </summary>
        BiasQboot         = 1,      // BiasQboot
        BiasNamp          = 2,      // BiasNamp
        gatep             = 4,      // gatep
        gaten             = 8,      // gaten
        clkn              = 16,     // clkn
        clkp              = 32,     // clkp
        Flash_vbias       = 64,     // Flash_vbias
        Flash_nbias       = 128,    // Flash_nbias
        VEEX13_Flash      = 256,    // VEEX13_Flash
        VEEX22_Flash      = 512,    // VEEX22_Flash
        FlDac_nbias       = 1024,   // FlDac_nbias
        /// <summary>
        /// The highest value is 2048, so a selection fits in the low 12 bits.
        /// </summary>
        FlDac_nbiasCas    = 2048,   // FlDac_nbiasCas
    };

    /// <summary>
    /// Numeric parameter that selects which terminal voltage to measure. Refer to
    /// XregVoltageTestSelect for remarks.
    /// <para>Member of HADS.ManzanitaVoltageTestSelect</para>
    /// </summary>
    [SweepParam("ATC - Voltage")]
    public enum ManzanitaVoltageTestSelectX3
    {
        /// <summary>
        /// None.
        /// </summary>
        None                              = 0,      // -- None --

        /// <summary>
        /// X3 is sequential but has gaps at 6 and 56 to 58, so do not iterate by incrementing from
        /// 1.
        /// </summary>
        ddMuxTopX_biasEcl                 = 1,      // ddMuxTopX_biasEcl
        ddMuxTopX_dum                     = 2,      // ddMuxTopX_dum
        ddMuxTopX_earlyLate               = 3,      // ddMuxTopX_earlyLate
        TH2_Chold                         = 4,      // TH2_Chold
        TH2_ckSh                          = 5,      // TH2_ckSh
        TH2_iLevelShift                   = 7,      // TH2_iLevelShift
        GNDX_StgBias01to02                = 8,      // GNDX_StgBias01to02
        nAmpBiasStg01to02A                = 9,      // nAmpBiasStg01to02A
        iCmpBias0                         = 10,     // iCmpBias0
        nSubDACBiasStg01to02A             = 11,     // nSubDACBiasStg01to02A
        nSubDACBiasStg01to02              = 12,     // nSubDACBiasStg01to02
        VDDX12_Cmp01                      = 13,     // VDDX12_Cmp01
        pBias1                            = 14,     // pBias1
        pBias1A                           = 15,     // pBias1A
        pBias2A                           = 16,     // pBias2A
        preampOut                         = 17,     // preampOut
        dn01                              = 18,     // dn01
        VDDX12_Stg01                      = 19,     // VDDX12_Stg01
        Stg01_cmBias                      = 20,     // Stg01_cmBias
        stg02In                           = 21,     // stg02In
        stg01Hold                         = 22,     // stg01Hold
        GNDX_StgBias03to06                = 23,     // GNDX_StgBias03to06
        nAmpBiasStg03to06A                = 24,     // nAmpBiasStg03to06A
        biasP100M00                       = 25,     // biasP100M00
        nSubDACBiasStg03to06A             = 26,     // nSubDACBiasStg03to06A
        nSubDACBiasStg03to06              = 27,     // nSubDACBiasStg03to06
        VDDX12_StgBias07to10              = 28,     // VDDX12_StgBias07to10
        pAmpBiasStg07to10                 = 29,     // pAmpBiasStg07to10
        pAmpBiasStg07to10A                = 30,     // pAmpBiasStg07to10A
        pSubDACBiasStg07to10              = 31,     // pSubDACBiasStg07to10
        pSubDACBiasStg07to10A             = 32,     // pSubDACBiasStg07to10A
        GNDX_StgBias11to15                = 33,     // GNDX_StgBias11to15
        nAmpBiasStg11to15A                = 34,     // nAmpBiasStg11to15A
        iCmpBias14                        = 35,     // iCmpBias14
        nSubDACBiasStg11to15A             = 36,     // nSubDACBiasStg11to15A
        nSubDACBiasStg11to15              = 37,     // nSubDACBiasStg11to15
        BUF                               = 38,     // BUF
        BUFR                              = 39,     // BUFR
        Flash_Qn5                         = 40,     // Flash_Qn5
        Flash_Qp5                         = 41,     // Flash_Qp5
        Flash_io                          = 42,     // Flash_io
        Flash_ou                          = 43,     // Flash_ou
        Flash_outr                        = 44,     // Flash_outr
        Flash_vin                         = 45,     // Flash_vin
        Flash_vinr                        = 46,     // Flash_vinr
        Flash_ion                         = 47,     // Flash_ion
        Flash_iop                         = 48,     // Flash_iop
        Flash_GNDX                        = 49,     // Flash_GNDX
        Flash_iref250                     = 50,     // Flash_iref250
        XregClkGen_Dum                    = 51,     // XregClkGen_Dum
        XregClkGen_EclBias_VEEX13         = 52,     // XregClkGen_EclBias_VEEX13
        XregClkGen_pBiasTH2_pBiasPl       = 53,     // XregClkGen_pBiasTH2_pBiasPl
        XregClkGen_phaseMon_VDDX12        = 54,     // XregClkGen_phaseMon_VDDX12
        XregClkGen_delaySenseOut          = 55,     // XregClkGen_delaySenseOut
        /// <summary>
        /// The jump from 55 to 59 is deliberate. Keep the explicit value so that adding entries
        /// above does not shift it.
        /// </summary>
        flResamp_bootColp0                = 59,     // flResamp_bootColp0
    };
    #endregion

    #region XregMixFreqBand


    /// <summary>
    /// Parameter constants. Refer to XregMixFreqBand for remarks.
    /// <para>Member of HADS.XregMixFreqBand</para>
    /// </summary>
    public enum MixFreqBandConsts
    {
        /// <summary>
        /// Number of internal mixer bands.
        /// </summary>
        NumInternalBands  = 22,      // Number of internal mixer bands
        /// <summary>
        /// Number of external mixer bands.
        /// </summary>
        NumExternalBands  = 4,       // Number of external mixer bands
        /// <summary>
        /// Total number of mixer bands.
        /// </summary>
        NumTotalBands     = 26,      // Total number of mixer bands
    };

    /// <summary>
    /// Numeric parameter that selects the band to configure. Refer to XregMixFreqBand for remarks.
    /// <para>Member of HADS.XregMixFreqBand</para>
    /// </summary>
    public enum MixFreqBandRouteSelectEnum
    {
        /// <summary>
        /// RF 3.5 &lt;= F &lt; 10 GHz.
        /// </summary>
        RFBand0         = 0,          
        /// <summary>
        /// The low band (RF band 0) under its short name.
        /// </summary>
        Band0           = 0,
        /// <summary>
        /// UW 10   &lt;= F &lt; 7.5 GHz.
        /// </summary>
        UWBand1         = 1,
        /// <summary>
        /// UW 7.5  &lt;= F &lt; 12 GHz.
        /// </summary>
        UWBand2         = 2,
        /// <summary>
        /// UW 12   &lt;= F &lt; 16 GHz.
        /// </summary>
        UWBand3         = 3,
        /// <summary>
        /// UW 15   &lt;= F &lt; 20.5 GHz.
        /// </summary>
        UWBand4         = 4,
        /// <summary>
        /// UW 20.5 &lt;= F &lt; 30 GHz.
        /// </summary>
        UWBand5         = 5,
        /// <summary>
        /// UW 30   &lt;= F &lt; 42.5 GHz.
        /// </summary>
        UWBand6         = 6,
        /// <summary>
        /// UW 42.5 &lt;= F &lt; 60 GHz.
        /// </summary>
        UWBand7         = 7,
        /// <summary>
        /// UW 60   &lt;= F &lt; 85 GHz.
        /// </summary>
        UWBand8         = 8,
        /// <summary>
        /// UW 85   &lt;= F &lt; 120 GHz.
        /// </summary>
        UWBand9         = 9,
        /// <summary>
        /// UW 120  &lt;= F &lt; 170 GHz.
        /// </summary>
        UWBand10        = 10,
        /// <summary>
        /// RF 3.5 &lt;   F &lt;= 7.5 GHz lower &amp; 8.4 &lt; F &lt;= 10 GHz upper.
        /// </summary>
        RFBand1         = 1,
        /// <summary>
        /// RF 7.5 &lt;   F &lt;= 8.4 GHz.
        /// </summary>
        RFBand2         = 2,
        /// <summary>
        /// RF 10  &lt;   F &lt;= 15.5 GHz.
        /// </summary>
        RFBand3         = 3,
        /// <summary>
        /// External mixer based on Port X1.
        /// </summary>
        ExMxBandX1      = 22,
        /// <summary>
        /// External mixer based on Port X2.
        /// </summary>
        ExMxBandX2      = 23,
        /// <summary>
        /// Alt. 1 external mixer based on Port X2.
        /// </summary>
        ExMxBandX2A     = 24,
        /// <summary>
        /// Alt. 2 external mixer based on Port X2.
        /// </summary>
        ExMxBandX2B     = 25,
        /// <summary>
        /// Highest band number of the band tables; external-mixing doubled bands reach it.
        /// </summary>
        RFBand23        = 23,
        /// <summary>
        /// Preselector bypass path; its delay is row 6 of the RFPathDelays cal file, after the five
        /// front-end path rows.
        /// </summary>
        PreselectorBypass = 6,
        /// <summary>
        /// The preselector bypass under its short name: no switched filter in the path.
        /// </summary>
        Bypass = PreselectorBypass,
        /// <summary>
        /// Number of band values (0 to 25); per-band tables are sized by it.
        /// </summary>
        Mixed           = 26,
        /// <summary>
        /// Invalid band, used to control flow.
        /// </summary>
        InvalidBand     = -99,
    };

    #endregion

    #region XregPLLMode




    /// <summary>
    /// Parameter constants. Refer to XregPLLMode for remarks.
    /// <para>Member of HADS.XregPLLMode</para>
    /// </summary>
    public enum PLLMode
    {
        /// <summary>
        /// Triggered at PFD mode.
        /// </summary>
        PFD = 0,         // Trigger at PFD mode
        /// <summary>
        /// See AA14441/87 documentation for explanation.
        /// </summary>
        XOR = 1,         // See AA14441/87 documentation for explanation
    };
    #endregion


    /// <summary>
    /// Sequential layout keeps Index before Ratio in memory, so the field order must not change if
    /// this struct is marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct RatioIndex
        {
            /// <summary>
            /// Declared first, so Index sits at offset 0 of the marshalled layout.
            /// </summary>
            public int Index; 
            public double Ratio;
        }

    #region AIF Signal Routing

    namespace AifSignalRouteEnums
    {

        /// <summary>
        /// AIF signal input route selection
        /// </summary>
        public enum AifSignalRouteSelectEnum
        {
            /// <summary>
            /// No values are given explicitly, so each name's value is its position. The trailing
            /// numbers restate that order, and inserting an entry renumbers everything after it.
            /// </summary>
            NarrowBandSwept1,       // 0  // Uses the 160 MHz ADC
            NarrowBandSwept2,       // 1  // Uses the 160 MHz ADC
            NarrowBandSwept3,       // 2  // Uses the 160 MHz ADC
            NarrowBandSwept4,       // 3  // Uses the 160 MHz ADC
            NarrowBandDemod,        // 4  // Uses the 160 MHz ADC
            /// <summary>
            /// This shares the 160 MHz ADC with the narrow-band entries and is listed as following
            /// their path loads.
            /// </summary>
            AcprSweptNarrow,        // 5  // Uses the 160 MHz ADC but for now, follows NB path loads.
            AcprSwept,              // 6  // Uses the 160 MHz ADC
            AcprFft,                // 7  // Uses the 160 MHz ADC
            /// <summary>
            /// From this entry on, routes use the 800 MHz ADC rather than the 160 MHz one.
            /// </summary>
            AcprFftWide,            // 8  // Uses the 800 MHz ADC
            AcprBypass,             // 9  // Uses the 800 MHz ADC, but goes to DBA
            WideBandDemod,          // 10 // Uses the 800 MHz ADC
            /// <summary>
            /// This is the last value (11) and marks "no valid route". Keep it last so that values
            /// below it remain the valid routes.
            /// </summary>
            AifSignalRouteInvalid,  // 11
        };

        /// <summary>
        /// Anti-alias filter input selection
        /// </summary>
        public enum AntiAliasFilterSelectEnum
        {
            /// <summary>
            /// These values are explicit, so reordering the names does not change what is written.
            /// </summary>
            AAFilterWide = 0,
            AAFilterNarrow = 1,
        };

        /// <summary>
        /// Cal. output route selection
        /// </summary>
        public enum CalOutputEnum
        {
            /// <summary>
            /// Implicit values 0 to 2. The trailing numbers must be updated if entries are
            /// reordered.
            /// </summary>
            CalOff,                     // 0    //IF output is not internally driven
            CalPassthrough,             // 1    //The output of the AIF is passed directly to the CAL output
            CalWidebandAlignment,       // 2    //Used for setting up the WB-ALC and the ACPR fft/bypass
        };

        /// <summary>
        /// IF cal. signal level input route selection
        /// </summary>
        public enum IFCalSignalLevelSelectEnum
        {
            IFCalSignalHigh = 0,
            IFCalSignalLow = 1
        };

        /// <summary>
        /// IF filter selection
        /// </summary>
        public enum IFFilterSelectEnum
        {
            IFFilterModerateBW = 0,
            IFFilterSaw = 1,
            IFFilterBypass = 2,
        };

        /// <summary>
        /// IF input route selection
        /// </summary>
        public enum IFInputRouteSelectEnum
        {
            /// <summary>
            /// Values 1 to 7 are calibration sources. Only 0 takes the user signal.
            /// </summary>
            UserInput = 0,
            IF22pt5MHzCWCal = 1,
            IFLCWideCombCal = 2,
            IFLCNarrowCombCal = 3,
            IFXtalWideCombCal = 4,
            IFXtalNarrowCombCal = 5,
            IFXtalWideSymmetryCombCal = 6,
            IFXtalNarrowSymmetryCombCal = 7,
            /// <summary>
            /// This sentinel follows the last real input. Keep it after any input that is added.
            /// </summary>
            IFInputRouteInvalid = 8,
        };

        /// <summary>
        /// Pre-filter routing
        /// </summary>
        public enum PrefilterSelectEnum
        {
            /// <summary>
            /// Bypass is 4, after the four filter variants. The LC and crystal pairs alternate wide
            /// (even) and narrow (odd).
            /// </summary>
            PrefilterLCWide = 0,
            PrefilterLCNarrow = 1,
            PrefilterCrystalWide = 2,
            PrefilterCrystalNarrow = 3,
            PrefilterBypass = 4,
        };

        /// <summary>
        /// Start/Step gain selection
        /// </summary>
        public enum StepGainSelectEnum
        {
            /// <summary>
            /// 0 and 1 map directly onto a disabled/enabled bit.
            /// </summary>
            StepGainDisabled = 0,
            StepGainEnabled = 1,
        };
    };

    #endregion

    #region AIF Hardware Types

    public enum WBAIFInputEnum
    {
        /// <summary>
        /// Implicit values, so 0 (the first entry) is the default for a new or zero-initialised
        /// field.
        /// </summary>
        UserInput,    // 0,    // Default use external input
        IF300MHzCW,   // 1,    // Use the CAL tone
        IFCalComb,    // 2,    // Use the IF calibration end-to-end comb
    };

    public enum WBAIFECalOutputEnum
    {
        /// <summary>
        /// Implicit values 0 to 2, so ECalOff is the default for an uninitialised field.
        /// </summary>
        ECalOff,         // 0,   // Just turn off the ECAL path
        ECalPassThrough, // 1,   // Demod is running, 
        ECalIFStepCal,   // 2,   // Just the tone, but no end to end comb
    };   

    #endregion

    #region Manzanita Types

    namespace Manzanita
    {
        /// <summary>
        /// Off is explicitly 0, so a default-initialised Enable reads as Off. On follows as 1.
        /// </summary>
        public enum Enable
        {
            Off = 0,
            On,
        }

        /// <summary>
        /// Exponent part of a settable value
        /// </summary>
        public interface IExponent
        {
            /// <summary>
            /// The value is bounded by ExponentMin and ExponentMax, which are read-only here.
            /// </summary>
            int Exponent { get; set; }
            int ExponentMax { get; }
            int ExponentMin { get; }
        }

        /// <summary>
        /// Latch that can be read and written
        /// </summary>
        public interface ILatch
        {
            /// <summary>
            /// The result is returned through the ref argument, and the bool reports whether the
            /// read succeeded. The ulong overload allows latches wider than 32 bits, but Set
            /// accepts only 32.
            /// </summary>
            bool Get(ref uint value);
            bool Get(ref ulong value);
            bool Set(uint value);
        }

        /// <summary>
        /// Mantissa part of a settable value
        /// </summary>
        public interface IMantissa
        {
            /// <summary>
            /// The value is bounded by MantissaMin and MantissaMax. Together with IExponent, it
            /// represents a settable value.
            /// </summary>
            double Mantissa { get; set; }
            double MantissaMax { get; }
            double MantissaMin { get; }
        }
    }

    #endregion


}
