/*
 * Two enums name the measured supply voltages, currents and error counts for two detector variants
 * as sequential integer codes. Each list ends in MAX_CRC_ITEMS, a sentinel that follows the last
 * real item rather than naming a measurement.
 */
namespace DebugPlugIn
{
    public enum Mercu0909F_CRCItemName
    {
        /// <summary>
        /// Numbering starts at 1, so the 26 real items take codes 1 to 26 and MAX_CRC_ITEMS equals
        /// 27, one more than the item count.
        /// </summary>
        Read_Input3_7V=1,
        Read_Input2_3V,
        Read_GateVCC3_3V,
        Read_GateVGG15V,
        Read_GateVEEN10V,
        Read_GateVCOMN4_8V,
        Read_COF3_3V,
        Read_COF1_8V,
        Core_Out3_3V,
        Core_FPGA3_3V,
        Core_FPGA2_5V,
        Core_FPGA1_8V,
        Core_FPGA1_2V,
        Core_FPGA1V,
        Core_Out1_5V,
        Core_VREF0_75V,
        Core_VTT0_75V,
        Core_FPGA1_5V,
        Core_VPP3_7V,
        Core_Main_VPP3_7V,
        Core_VSNVS_PMIC,
        Core_PMIC_DDR_VREF,
        Core_24V_Voltage,
        Core_24V_Current,
        PixelErrorNum,
        LineErrorNum,
        MAX_CRC_ITEMS
    }

    public enum Mercu1717V_CRCItemName
    {
        /// <summary>
        /// Also starts at 1: 28 real items take codes 1 to 28, leaving MAX_CRC_ITEMS at 29.
        /// </summary>
        Core_M_VCC_3_3V_FPGA=1,
        Core_M_VCC_2_5V,
        Core_M_VCC_1_8V,
        Core_M_VCC_1_5V,
        Core_M_VCC_1_2V,
        Core_M_VCC_1_0V,
        Core_M_DDR3_VREF,
        Core_M_DDR3_VTT,
        Core_S_VCC_3_3V_FPGA,
        Core_S_VCC_2_5V,
        Core_S_VCC_1_8V,
        Core_S_VCC_1_5V,
        Core_S_VCC_1_2V,
        Core_S_VCC_1_0V,
        Core_S_DDR3_VREF,
        Core_S_DDR3_VTT,
        Read_VDD_1_85V_A,
        Read_VDD_1_85V_B,
        Read_VDD_3_3V,
        Read_VREF_1_25V,
        Read_VDD_COMP_3_3V,
        Read_VCOMP1,
        Read_VCOMP3,
        Read_VBIAS_N4_8V,
        Gate_VGG_15V,
        Gate_VDD_3_3V,
        Gate_VEE_N10V,
        Gate_VBIAS_N4_8V,
        MAX_CRC_ITEMS
    }
}
