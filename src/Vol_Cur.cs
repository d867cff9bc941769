using System;
using System.Runtime.InteropServices;

namespace PGDRIVER2DLL
{
    /// <summary>
    /// Sequential layout keeps Voltage then Current as two 4-byte floats, 8 bytes per element, so
    /// the struct can be marshalled straight from or to native memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Vol_Cur
    {
        public Single Voltage;// 浮点类型，Volt 电压
        public Single Current;// 浮点类型，Amp 电流

        /// <summary>
        /// The int argument is ignored; it exists because a struct cannot declare a parameterless
        /// constructor here, and it gives an explicit zeroed value.
        /// </summary>
        public Vol_Cur(int i)
        {
            Voltage = 0;
            Current = 0;
        }
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PowerInfo
    {
        public UInt32 Packet_all_vi_item;  // = 0xAA 表示通道 > 3 包时，此数据作用为，确定包的位置以及个数
        public UInt32 Packet_status;        // 报文状态，主要是判断waitevent 是否有效，可以在获取之前写0，如果为0 标示无效
        public UInt32 Packet_uBytesSize;     // 报文总长度 

        public UInt32 Packet_pwr_count; // 所用功率通道数

        // = 0xBB 表示通道 > 3 包时，包括自身的包，总共包的个数
        // 注意这儿，数组可以大于 5个， 实际上取决于直流源的数量
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200, ArraySubType = UnmanagedType.Struct)]
        public Vol_Cur[] vol_cur;

        //
        //将数组分配了空间
        //
        public PowerInfo(int x)
        {
            Packet_all_vi_item = 0;
            Packet_status = 0;
            Packet_uBytesSize = 0;
            Packet_pwr_count = 0;

            // A zero size falls back to 110 elements; any other value, including one above 200, is
            // used as given.
            if (x == 0) x = 110;            //直接对树木进行赋值
            vol_cur = new Vol_Cur[x];
            // Vol_Cur is a value type, so the array is already zeroed; the loop only makes the
            // initial state explicit.
            for (int i = 0; i < x; i++)
            {
                vol_cur[i] = new Vol_Cur(0);
            }
        }
    }


    public class PowerEventArgs : EventArgs
    {

        //
        //电压电流为浮点数
        //
        public Vol_Cur[] fVol_Cur;

    }


    public class Key2EventArgs : EventArgs
    {
        public UInt32 KeyValue = 0;
    }

    //
    // 注意： 上位机不要使用处理这个事件，因为考虑到此事件会因为横跳，导致不正确的触发
    //
    public class OVPEventArgs : EventArgs
    {
        /// <summary>
        /// Count says how many entries of OVPEvent are meaningful; the array is fixed at 3 slots.
        /// </summary>
        public UInt32 Count = 1;
        public UInt32[] OVPEvent = new UInt32[3];//1, 2或者 3个OVP事件
    }


    public class OCPEventArgs : EventArgs
    {
        public UInt32 Count = 1;
        public UInt32[] OCPEvent = new UInt32[1];
    }


    //
    // BIT3, 2, 1, 0 :
    //                1, 电压探头等所有探头的ret， -3   设备中没有额定值这个探头
    //                2, 设备中没有直流源属性，      -2   电源中没有直流源功能
    //                3, 命令中查询的通道，          -1   只指定了一个通道，但是这儿返回了多个
    //                4, 通道不存在：                 0   HASP(卡类型)  - 该类型不存在
    //                5, OVP命令中的范围类型不对，    1   电流/电压
    //                6, "低范围"，"OVP"，"AMPL"计数 
    //                7, "低范围"，"OVP"，"AMPL"LB（修正值）
    //                8, BIT3 ~ BIT 8 有一个不为0，直接可以退出，因为错误，不用继续解析后续内容
    //               9, 是否启用此模块， 0： 不启用， 1： 启用
    //               10. 是否被标定
    //
    //
    // Channel： 表示通道数
    // vol_cur： 如果不是有电压通道，可以不用解析，注意，之后可以扩展，所以这儿用equal 而不是 >
    //
    //
    public class OCPOVPINFO : EventArgs
    {
        public int[] Channels;
        public Vol_Cur[] vol_cur;
    }

    //
    //此OVP OCP结构译码的范围类型为相应的，
    //并不是上面的那样都按照高压和低压
    //此样的数组来处理, 而是按照：
    //[AMPL] [OVP]
    //[AMPL_XS] [AMLP]
    //等，分别二维来处理
    //
    public class OCPOVPINFO_V2 : EventArgs
    {
        /// <summary>
        /// Jagged array: each outer entry is one range-type group, and its inner array holds that
        /// group's channels.
        /// </summary>
        public int[][] Channels;
        public Vol_Cur[] vol_cur;
    }
}
