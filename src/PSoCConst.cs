using Agilent.PhysicsServices;
using Agilent.SAPhysics;

namespace HADS
{
    /// <summary>
    ///  Standard Error values expected in the Standard Error Packet
    /// </summary>
    public enum PSoCStandardErrorCodes
    {
        // Standard error values expected in the Standard Error Packet
        Error_Okay = 0,
        /// <summary>
        /// These codes are compared against error values in the standard error packet, so keep them
        /// fixed.
        /// </summary>
        Error_Timeout = 1,
        Unexpected_Header = 2,
        Unexpected_Reply = 3,
        Unexpected_Index = 4,
        SPC_Command_Failed = 5,
        SPC_Busy = 6,
        SPC_Command_Timeout = 7,
        Measurement_Busy = 8,
        Measurement_Unknown = 9,
        Measurement_Not_Registered = 10,
        Aborted = 11,
        Manz_Not_Powered = 12,
        No_A_Packet_Reply = 13,
        No_D_Packet_Reply = 14,
        No_MA_Packet_Reply = 15,
        No_MD_Packet_Reply = 16,
        /// <summary>
        /// The names No_D, No_MA and No_MD packet replies also occur in PSoCRunStateErrorCodes, but
        /// with different values (14 to 16 here, 1 to 3 there). Do not cast between the two enums.
        /// </summary>
        Packet_Query_From_Task0 = 17,
        Abort_Pending = 18,
        No_V6_Loopback = 19,
        File_Not_Found = 20,
        Not_Enough_Space = 21,
        EE_Verify = 22,
        Bad_Format = 23,
        Unexpected_Packet_Length = 24
    }

    /// <summary>
    /// Run Start Error values expected in the Run Start Result Packet
    /// </summary>
    public enum PSoCRunStateErrorCodes
    {
        // Error values expected in the Run Start Result Packet
        Error_Okay = 0,
        /// <summary>
        /// Values are fixed to match the run start result packet. 0 is success.
        /// </summary>
        No_D_Packet_Reply = 1,
        No_MA_Packet_Reply = 2,
        No_MD_Packet_Reply = 3,
        Bias_Supply_Error = 4,
        A_Bias_Supply_Error = 5,
        Power_Status_Error = 6,
        Manz_Power_State_Error = 7,
        V6_Config_Failed = 8,
        V6_No_Wake_Up = 9,
        MD_Revision_Resistor_Error = 10,
        Rev_Code_D_Error = 11,
        Rev_Code_MA_Error = 12,
        Rev_Code_MD_Error = 13,
        Meas_Bias_A_Error = 14,
        Meas_Bias_D_Error = 15,
        Meas_Switcher_A_Error = 16,
        Meas_Switcher_D_Error = 17,
        Meas_Linear_A_Error = 18,
        Meas_Linear_D_Error = 19,
        Meas_Clock_Regs_A_Error = 20,
        Switcher_No_Rise = 21,
        Linear_No_Rise = 22,
        Clock_Regs_No_Rise = 23,
        Meas_Manz_LDO_MA_Error = 24,
        Meas_Manz_LDO_MD_Error = 25,
        Manz_LDO_No_Rise = 26,
        No_V6_Packet_Reply = 27,
        Switcher_Overvoltage = 28,
        Linear_Overvoltage = 29,
        Clock_Regs_Overvoltage = 30,
        Manz_LDO_Overvoltage = 31
    }

    /// <summary>
    /// Statuses returned during power-up sequencing
    /// </summary>
    public enum PSoCRunStates
    {
        // Power state responses from PSoC
        PSoC_Bias_On = 0,
        /// <summary>
        /// The values follow the power-up sequence order, from 0 (bias on) to 11 (ADC powered), so
        /// a higher value means a later stage.
        /// </summary>
        PSoCD_Networked = 1,
        PSoCMA_Networked = 2,
        All_PSoCs_Networked = 3,
        Bias_Supplies_Good = 4,
        Hot_Swaps_On = 5,
        Switching_Regulators_On = 6,
        Linear_Regulators_On = 7,
        FPGA_Configuring = 8,
        FPGA_Networked = 9,
        ADC_LDOs_Ready = 10,
        ADC_Power_On = 11
    }

    /// <summary>
    /// Enumeration of network endpoints available for packet delivery.  These
    /// endpoints correspond to MLC Card Node IDs.
    /// </summary>
    public enum PacketNetworkEndpoints
    {
        /// <summary>
        /// Values are node IDs. 15 addresses all nodes, and IDs 10 to 14 are not used here.
        /// </summary>
        LAN = 1,
        PSoCD = 2,
        PSoCA = 3,
        ILB = 4,
        USB = 5,
        V6 = 6,
        WBDIF = 7,
        PSoCMA = 8,
        PSoCMD = 9,
        Broadcast = 15
    }

    /// <summary>
    /// Options for reading from the PSoC packet buffer
    /// </summary>
    public enum PacketBufferReadModes
    {
        /// <summary>
        /// These are wire codes. 0xFF resets the last-packet pointer and is not a read.
        /// </summary>
        Read_Next_Packet = 0x01,
        Read_Current_Packet = 0x02,
        Read_Buffer = 0x03,
        Read_Frame_Pointers = 0x04,
        Reset_Last_Packet_Pointer = 0xFF
    }

    /// <summary>
    /// Defines what the LAN returned for memory stats
    /// </summary>
    public enum ResolutionStatus : int
    {
        /// <summary>
        /// NA is 0, so a zero-initialised value reads as not available.
        /// </summary>
        NA = 0,
        OK = 1,
        Stepped = 2
    }

    /// <summary>
    /// Various step rate status
    /// </summary>
    public enum StepRateStatus : int
    {
        /// <summary>
        /// Implicit values continue from NA = 0, as the trailing comments show.
        /// </summary>
        NA = 0,                 // 0
        OK,                     // 1
        StepRateCountError,     // 2
        ResolutionError         // 3
    }

    public enum StepResolutionStatus : int
    {
        /// <summary>
        /// Implicit values 0 to 2. IncreaseStepSize is the only non-OK status.
        /// </summary>
        NA = 0,               // 0
        OK,                   // 1
        IncreaseStepSize      // 2
    }
}
