/*
 * Gives symbolic names to numeric register addresses, grouped into blocks: picture and cycle
 * settings from 2001, step editing from 2200, recipe, key, LED and power controls from 2281,
 * status packets from 200 to 460, DAC and readback slots at 500 and 632, and high fixed addresses
 * at 0xF800 and 0xF900. Members are not in numeric order and some values repeat.
 */
namespace PGDRIVER2DLL
{
    /// <summary>
    /// The enum is backed by int, so casting a member gives its address; values need not be
    /// contiguous, for example 2302 is followed by 2304 and 2309 by 2311.
    /// </summary>
    public enum enumADDR
    {
        //2000个
        Reg_n_Chn = 0,//new eeprom

        Reg_n_Pic_cnt = 2001,
        Reg_n_Cur_Pic_No = 2002,    //EEPROM:2002

        Reg_f_Cur_Pic_Max_Current = 2003,    //EEPROM:2003
        Reg_n_bShutWhenProtect = 2004,

        Reg_f_DispTime = 2005,
        Reg_n_Pic_OwnedByChannel = 2006,
        Reg_n_Pic_VoltageSum_OwnedChannel = 2007,

        Reg_n_UpDownPeriod = 2008,
        Reg_n_MainPeriod = 2009,

        Reg_n_BigCircle_Start = 2010,
        Reg_n_SmallCircle_Start = 2011,
        Reg_n_SmallCircle_End = 2012,
        Reg_n_BigCircle_End = 2013,
        Reg_n_SmallCircle_Count = 2014,

        Reg_n_Edit_VoltageNO = 2200,
        Reg_n_Edit_VoltageType = 2201,
        Reg_n_Edit_VoltageRunTime = 2202,
        Reg_f_Edit_VoltageValue = 2203,
        Reg_f_Edit_VoltageStepValue = 2204,
        Reg_n_Edit_VoltageStepCnt = 2205,

        reg_s_recipeName = 2281,
        reg_s_recipeCRC32 = 2285,
        reg_s_ChannelName = 2291,
        reg_s_PicName = 2295,
        reg_n_SaveChannel = 2299,
        reg_n_WriteSDCard = 2300,
        reg_n_Set_Pic_NO = 2301,
        reg_n_UpdateCurrentPIC = 2302,
        reg_n_Key = 2304,
        reg_n_LED = 2305,
        reg_f_PG_LeakCurrentRange = 2306,
        reg_f_PG_CurrentRangeMid = 2307,
        reg_n_PG_AUTO_ADJ = 2308,


        reg_n_EnPowerAutoUpload = 2309,
        reg_f_OCPThreshold = 2311,
        reg_n_Pic_ExchangeMode = 2314,
        reg_n_EnSignalAutoUpload = 2315,
        reg_n_Power_sw = 2316,

        /// <summary>
        /// Each status packet block has one layout: item at the base, state at base + 1, byte size
        /// at base + 2, then values. The key block starts at 200, OVP at 210 and OCP at 220.
        /// </summary>
        reg_n_Key_Packet_state_item = 200,
        reg_n_Packet_state = 201,
        reg_n_Packet_uByteSize = 202,
        reg_n_Key_state = 203,
        reg_n_OVP_Packet_state_item = 210,
        reg_n_OVP_Packet_State = 211,
        reg_n_OVP_Packet_uByteSize = 212,
        reg_n_OVP_Value1 = 213,
        reg_n_OVP_Value2 = 214,
        reg_n_OVP_Value3 = 215,
        reg_n_OCP_Packet_state_item = 220,
        reg_n_OCP_Packet_State = 221,
        reg_n_OCP_Packet_uByteSize = 222,
        reg_n_OCP_Value1 = 223,
        reg_n_OCP_Value2 = 224,
        reg_n_OCP_Value3 = 225,

        reg_n_OCPOVPStateArray = 230,
        reg_n_UpdateField_Packet_state_item = 250,
        reg_n_UpdateField__Packet_State = 251,
        reg_n_UpdateField__Packet_uByteSize = 252,
        reg_n_UpdateField_PIC_Value3 = 253,

        /// <summary>
        /// This block uses the same layout from 300, with a count at 303. Channel N's voltage is at
        /// 302 + 2N and its current one above, so channel 4 uses 310 and 311.
        /// </summary>
        reg_n_Vi_Item = 300,
        reg_n_Packet_State = 301,
        reg_n_Packet_ByteSize = 302,
        reg_n_Pwr_Count = 303,
        reg_n_Channel1Voltage = 304,
        reg_n_Channel1Current = 305,
        reg_n_Channel2Voltage = 306,
        reg_n_Channel2Current = 307,
        reg_n_Channel3Voltage = 308,
        reg_n_Channel3Current = 309,
        reg_n_Channel4Voltage = 310,
        reg_n_Channel4Current = 311,
        reg_n_Channel5Voltage = 312,
        reg_n_Channel5Current = 313,
        reg_n_Channel6Voltage = 314,
        reg_n_Channel6Current = 315,
        reg_n_Channel7Voltage = 316,
        reg_n_Channel7Current = 317,
        reg_n_Channel8Voltage = 318,
        reg_n_Channel8Current = 319,
        reg_n_Channel9Voltage = 320,
        reg_n_Channel9Current = 321,
        reg_n_Channel10Voltage = 322,
        reg_n_Channel10Current = 323,


        reg_n_CardFail = 400,
        //0x1F4 DAC  address 
        reg_n_PG_DAC_Chanel = 500,
        reg_f_PG_DAC_K = 501,
        reg_f_PG_DAC_B = 502,
        reg_f_PG_DAC_OUTPUT_Value = 503,
        reg_f_PG_DAC_OUTPUT_Voltage = 504,

        PG_FPGA_ReadBackChannel = 632, //ADCCOMM REG
        PG_ReadBackType = 633,
        PG_ReadBack_K = 634,
        PG_ReadBack_B = 635,
        PG_ReadBack_ADValue = 636,
        PG_ReadBack_TrueValue = 637,


        reg_n_UpdateFiled = 460,

        /// <summary>
        /// The signal block at 1000 repeats the item, state and byte-size layout.
        /// </summary>
        reg_n_Signal_Vi_Item = 1000,
        reg_n_Signal_acket_State = 1001,
        reg_n_Signal_Packet_ByteSize = 1002,
        //0x5DC OCPOVP 1500
        reg_n_OCPOVP_GroupBaseReg = 1500,
        reg_n_ChanelVoltageBaseReg = 1700,

        reg_n_Res = 2321,


        reg_n_Signal_Count = 2322,
        /// <summary>
        /// These signal names reuse the channel values 304 to 323, so each value has two names;
        /// Enum.ToString or the debugger may show either one, and comparing values cannot tell them
        /// apart.
        /// </summary>
        reg_n_Signal1Voltage = 304,
        reg_n_Signal1Current = 305,
        reg_n_Signal2Voltage = 306,
        reg_n_Signal2Current = 307,
        reg_n_Signal3Voltage = 308,
        reg_n_Signal3Current = 309,
        reg_n_Signal4Voltage = 310,
        reg_n_Signal4Current = 311,
        reg_n_Signal5Voltage = 312,
        reg_n_Signal5Current = 313,
        reg_n_Signal6Voltage = 314,
        reg_n_Signal6Current = 315,
        reg_n_Signal7Voltage = 316,
        reg_n_Signal7Current = 317,
        reg_n_Signal8Voltage = 318,
        reg_n_Signal8Current = 319,
        reg_n_Signal9Voltage = 320,
        reg_n_Signal9Current = 321,
        reg_n_Signal10Voltage = 322,
        reg_n_Signal10Current = 323,

        /// <summary>
        /// 0xF800 is 63488, far above every other block.
        /// </summary>
        reg_Str_PG_Ver = 0xF800,	//4个字节，DRIVER1工作环境下识别为2字节

        //0xF900~0xF91F
        reg_eeprom_addrstart = 0xF900,
        /// <summary>
        /// Both bounds are inclusive, so the window holds 32 addresses.
        /// </summary>
        reg_eeprom_addrEnd = 0xF91F

    }
}
