/*
 * Builds and checks the byte frames of a register protocol. A request is laid out as a function
 * code, a 16-bit little-endian frame length, a system ID, a register address and a register count.
 * Write requests add a spare byte and zero-padded 4-byte register data, and every frame ends with
 * a 16-bit byte-sum checksum and the bytes 10 and 13. FmtWDataCommandAnyType and the FmtWDataCmd
 * overloads narrow down to one builder that fills and checksums the frame, while FmtRDataCommand
 * builds the shorter read request. Replies are validated by CheckRWACK and WriteNotOverflow, and
 * their payload at offset 9 is turned into text by the _Parse helpers, which share FillWord,
 * ParseWord and CalCheckSum16 as byte-level steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CommonLib;

namespace PGDRIVER2DLL
{
    public class uInstrument
    {
        /// <summary>
        /// 终端寄存器字节数：一个存储单元为4Byte单元，所以寄存器地址加1，真实地址加4
         /// </summary>
        const ushort C_RegAddressSize = 4;
        /// <summary>
        /// 包序列器的数组存储最大深度
        /// </summary>
        const UInt32 C_ArrayMaxSize = 1024 * 100;

        /// <summary>
        /// 指令系统命令枚举 enumCOMMAND
        /// </summary>
        public enum enumCOMMAND : byte
        {
            /// <summary>
            /// Request codes evaluate to 0x1A and 0x1B, and the matching reply codes 0x8A and 0x8B
            /// share their low nibble; CheckRWACK compares the first reply byte against the reply
            /// values.
            /// </summary>
            CT_FuncCode_Read = 0xA + 0x10,
            CT_FuncCode_ReadRet = 0x80 + 0xa,
            CT_FuncCode_Write = 0xB + 0x10,
            CT_FuncCode_WriteRet = 0x80 + 0xb,
            CT_FuncCode_AuotUpdate = 0x80 + 0xc,
            CT_FuncCode_AutoUpdACK = 0x1C,
            CT_FuncCode_PacketItem = 0x1D,
            CT_FuncCode_NONE_REG = 0x1E,
        }


        //
        //实例系统中各个参数的数据长度
        //
        public enum enumCmmdLen : ushort
        {
            /// <summary>
            /// VER and LowCompileTime are register counts that the parsers multiply by 4 bytes (36
            /// and 24 bytes), while CPUIDLen is used directly as a byte count of 12.
            /// </summary>
            CT_Register_System_VER_RegCount = 9,
            CT_Register_System_CPUIDLen = 12,
            CT_Register_System_MAC_RegCount = 2,
            CT_Register_System_LowCompileTime_RegCount = 6
        }


        //
        //实例系统中各个参数的寄存器地址
        //
        public enum enumRegAddr : ushort
        {
            /// <summary>
            /// Addresses of the system register block, most written as offsets from 62 * 1024 =
            /// 63488.
            /// </summary>
            CT_Register_System_VER = (62 * 1024),
            CT_Register_System_CPUID = 62 * 1024 + 9,
            CT_Register_System_Reboot = 62 * 1024 + 0x1f,
            CT_Register_System_MAC = 62 * 1024 + 0x20 + 2,
            CT_Register_System_IPADD = 62 * 1024 + 0x20 + 4,
            CT_Register_System_NetMask = 62 * 1024 + 0x20 + 5,
            CT_Register_System_NetGate = 62 * 1024 + 0x20 + 6,
            CT_Register_System_NetPort = 62 * 1024 + 0x20 + 7,
            CT_Register_System_RemoteIP = 62 * 1024 + 0x20 + 8,

            CT_Register_System_EEPROM = (0xF9 * 0x100),
            CT_Register_System_LowCompileTime = 63942,
            CT_Register_System_LowEnabled = 63948
        }


        #region 读写数据公共处理 FmtRWDataCommand  (Fmt = format)   v2.0 最新统一数据写入&读取方法

        /// <summary>
        /// 写命令帧,将AValue写入到AOutBuffer,根据AValue类型计算大小
        /// V2.0统一化接口规范
        /// 存储寄存器均使用浮点方式存储
        /// </summary>
        /// <param name="ASystemID">卡类型号码，无硬件类型标记的可以设置为0</param>
        /// <param name="ARegAddress">寄存器地址</param>
        /// <param name="AValue">需要写入的数据</param>
        /// <param name="AOutBuffer">输出数据的缓冲区</param>
        /// <returns>写入后的数据长度</returns>
        public static UInt16 FmtWDataCommandAnyType(Byte ASystemID, UInt16 ARegAddress, object AValue, ref Byte[] AOutBuffer, Byte rev = 0x00)
        {
            // Marshal.SizeOf sizes the buffer, so an int or float gives 4 bytes and a double 8,
            // and FillAnyType2Byte copies the value's bytes in memory order.
            Byte[] bBuffer = new Byte[Marshal.SizeOf(AValue)];
            FillAnyType2Byte(AValue, ref bBuffer, 0);

            // The register count follows the value's size: a value of up to 4 bytes fills one
            // register and the rest is zero-padded; a double takes 2 registers.
            return FmtWDataCmd(ASystemID, ARegAddress, bBuffer, (UInt16)bBuffer.Length, ref AOutBuffer, rev);
        }

        /// <summary>
        ///  写命令帧  v2.0 统一化接口规范,终端内部数据位置定义， 参考上文
        /// </summary>
        /// <param name="ASystemID">卡类型号码，无硬件类型标记的可以设置为0</param>
        /// <param name="ARegAddress">寄存器地址</param>
        /// <param name="AData">需要写入的数据</param>
        /// <param name="ADataCount">需要写入的数据的大小</param>
        /// <param name="AOutBuffer">输出数据的缓冲区</param>
        /// <returns>写入后的数据长度</returns>
        public static UInt16 FmtWDataCmd(Byte ASystemID, UInt16 ARegAddress, Byte[] AData, UInt16 ADataCount, ref Byte[] AOutBuffer, Byte rev = 0x00)
        {
            UInt16 iRegCount = 0;
            // A zero count throws before any register count or frame is computed, so no empty
            // write frame is ever built.
            if (ADataCount == 0)
            {
                throw new Exception("写入数据长度为0");
            }

            // The register count is the byte count rounded up to whole 4-byte registers: 6 bytes
            // gives 6 / 4 = 1, plus 1 for the remainder of 2, so 2 registers.
            iRegCount = (ushort)(ADataCount / C_RegAddressSize);

            if ((ADataCount % C_RegAddressSize) > 0) iRegCount++;

            return FmtWDataCmd(ASystemID, ARegAddress, iRegCount, AData, ADataCount, ref AOutBuffer, rev);
        }

        //
        //存储寄存器
        //
        public static UInt16 FmtWDataCmd(Byte ASystemID, UInt16 ARegAddress, UInt16 ARegCount, Byte[] AData, ref Byte[] AOutBuffer, Byte rev = 0x00)
        {
            UInt16 iDataItemCount = 0;

            // The byte count is the register span clipped to the data actually supplied: 3
            // registers with a 10-byte array give min(12, 10) = 10 bytes, and the builder
            // zero-pads the other 2.
            iDataItemCount = (UInt16)(ARegCount * C_RegAddressSize);
            iDataItemCount = (UInt16)((iDataItemCount > AData.Length) ? AData.Length : iDataItemCount);

            return FmtWDataCmd(ASystemID, ARegAddress, ARegCount, AData, iDataItemCount, ref AOutBuffer, rev);
        }


        /// <summary>
        /// 写命令帧
        /// </summary>
        /// <param name="iSystemID">卡类型号码，无硬件类型标记的可以设置为0</param>
        /// <param name="iRegAddress">写入的起始寄存器地址</param>
        /// <param name="iRegCount">需要写入的寄存器数量</param>
        /// <param name="pData">需要写入的数据</param>
        /// <param name="iDataCount">需要写入的数据的大小</param>
        /// <param name="pOutBuffer">输出数据的缓冲区</param>
        /// <returns></returns>
        public static UInt16 FmtWDataCmd(Byte iSystemID, UInt16 iRegAddress, UInt16 iRegCount, Byte[] pData, UInt16 iDataCount, ref Byte[] AOutBuffer, Byte bRev = 0x00)
        {
            // The frame is assembled in a local 1024-byte scratch buffer and only iPos bytes are
            // copied out, so a register span that pushes the frame past 1024 bytes makes the
            // indexing throw.
            Byte[] pOutBuffer = new Byte[1024];
            UInt16 iPos = 0;
            UInt16 iDataPos = 0;
            UInt16 szPos = 0;
            UInt16 checkSumPos = 0;
            UInt16 szCmd = 0;
            UInt16 tCheckSum = 0;

            // Layout: byte 0 is the function code. Bytes 1-2 hold a length placeholder that is
            // filled once the size is known. Byte 3 is the system ID, bytes 4-5 the register
            // address and bytes 6-7 the register count (both little-endian via FillWord), and byte
            // 8 is bRev.
            pOutBuffer[iPos++] = (Byte)enumCOMMAND.CT_FuncCode_Write;
            szPos = iPos;			//规定帧长度，当前形式为 16 BIT 整数，LSB 模式

            pOutBuffer[iPos++] = 0;
            pOutBuffer[iPos++] = 0;

            pOutBuffer[iPos++] = iSystemID;		//CT_SubSysFunc_Est_AD49685_3

            iPos = FillWord(iRegAddress, ref pOutBuffer, iPos);
            iPos = FillWord(iRegCount, ref pOutBuffer, iPos);
            pOutBuffer[iPos++] = bRev;

            // Data starts at offset 9. The whole register span is zeroed and the data then copied
            // over its start, so bytes between iDataCount and the register boundary are zero.
            iDataPos = iPos;		//写入数据的位置

            //填写每个寄存器的数据
            for (int i = 0; i < (iRegCount * C_RegAddressSize); i++)
            {
                pOutBuffer[iPos++] = 0;
            }

            //数据整体往后面挪，流出寄存器结构的数据起始位置
            for (int i = 0; i < iDataCount; i++)
            {
                pOutBuffer[iDataPos++] = (pData[i]);
            }

            //计算校验码
            checkSumPos = iPos;

            //初始化校验数据
            pOutBuffer[iPos++] = (0);			//初始化校验数据（2Byte）
            pOutBuffer[iPos++] = (0);
            // The trailer bytes 10 and 13 close each frame built here and are counted in both the
            // length field and the checksum.
            pOutBuffer[iPos++] = (10);
            pOutBuffer[iPos++] = (13);

            //计算命令的长度
            szCmd = (iPos);	//现在的位置等于命令的长度

            //写入长度
            FillWord(szCmd, ref pOutBuffer, szPos);


            // The length is written before summing because the checksum covers bytes 1-2, and the
            // checksum slot is still zero here, which CheckRWACK mirrors on replies. Example: one
            // register gives 9 header + 4 data + 4 trailer = 17 bytes.
            tCheckSum = CalCheckSum16(pOutBuffer, 0, iPos);
            FillWord(tCheckSum, ref pOutBuffer, checkSumPos);

            // Array.Copy throws ArgumentException when AOutBuffer is shorter than the frame, so
            // the caller must supply at least szCmd bytes.
            Array.Copy(pOutBuffer, AOutBuffer, iPos);
            return szCmd;
        }


        /// <summary>
        /// 生成读指令,将写入现在到AData指定的缓冲区
        /// AData.Length必须大于等于13
        /// ASystemID:指明卡的硬件ID
        /// ARegAddress:起始地址号
        /// AnsCount:读取寄存器个数
        /// AOutBuffer:输出数据缓冲区
        /// </summary>
        /// <param name="iSystemID"></param>
        /// <param name="iRegAddress"></param>
        /// <param name="iRegCount"></param>
        /// <param name="AOutBuffer"></param>
        /// <returns></returns>
        public static UInt16 FmtRDataCommand(Byte iSystemID, UInt16 iRegAddress, UInt16 iRegCount, Byte[] AOutBuffer)
        {
            // A read request has no bRev byte and no data: 8 header bytes, the checksum at offsets
            // 8-9, then 10 and 13. The frame is therefore always 12 bytes long, and iRegCount only
            // tells the device how many registers to return.
            byte[] pData = new Byte[255];
            UInt16 iPos, szPos;
            UInt16 checkSumPos = 0;

            iPos = 0;
            pData[iPos++] = (Byte)enumCOMMAND.CT_FuncCode_Read;
            szPos = iPos;			//规定帧长度，当前形式为 16 BIT 整数，LSB 模式

            pData[iPos++] = (0);
            pData[iPos++] = (0);

            pData[iPos++] = iSystemID;		//CT_SubSysFunc_Est_AD49685_3

            iPos = FillWord(iRegAddress, ref pData, iPos);
            iPos = FillWord(iRegCount, ref pData, iPos);

            checkSumPos = iPos;		//记录校验位置
            pData[iPos++] = (0);			//跳过校验数据（2Byte）
            pData[iPos++] = (0);
            pData[iPos++] = (10);
            pData[iPos++] = (13);
            ushort szCmd = iPos;	//现在的位置等于命令的长度
            FillWord(szCmd, ref pData, szPos);

            ushort tCheckSum = CalCheckSum16(pData, 0, iPos);
            FillWord(tCheckSum, ref pData, checkSumPos);


            // Only the 12 frame bytes are copied, and AOutBuffer keeps whatever it held beyond
            // them.
            Array.Copy(pData, AOutBuffer, iPos);

            return iPos;
        }

        #endregion

        //终端数据返回值检查
        public static bool WriteNotOverflow(Byte ASysID, UInt16 ARegAddr, ref Byte[] ABuffer, int ABufferCount, ref string ErrorInfo)
        {
            // ErrorInfo is cleared first so that an accepted reply leaves it empty.
            ErrorInfo = string.Empty;
            bool bRetRes = true;

            const int CT_WIdx_Check_Len = 1;
            const int CT_WIdx_Check_RegAddr = 8;
            const int CT_WIdx_Check_RegVal = 11;
            const int CT_WIdx_Check_RegValMax = 8;

            // The reply length comes from offsets 1-2. A reply of 12 bytes or less counts as a
            // plain acknowledgement and returns true, while a longer reply is treated as a
            // rejected write carrying the allowed range.
            int iReplyLen = ParseWord(ABuffer, CT_WIdx_Check_Len);

            if (iReplyLen > 12)
            {

                bRetRes = false;
                bool bInt;

                // Bit 7 of byte 8 selects how the range is read: set means two Int32 values and
                // clear means two Single values, with the minimum taken from offset 11 and the
                // maximum from offset 8, both in machine byte order.
                bInt = (ABuffer[CT_WIdx_Check_RegAddr] & 0x80) == 0x80;

                if (bInt)
                {
                    int iMinVal = System.BitConverter.ToInt32(ABuffer, CT_WIdx_Check_RegVal);
                    int iMaxVal = System.BitConverter.ToInt32(ABuffer, CT_WIdx_Check_RegValMax);

                    ErrorInfo = string.Format("整数寄存器{0}写入失败,最小值{1},最大值{2}", ARegAddr, iMinVal, iMaxVal);
                }
                else
                {
                    float fMinVal = BitConverter.ToSingle(ABuffer, CT_WIdx_Check_RegVal);
                    float fMaxVal = BitConverter.ToSingle(ABuffer, CT_WIdx_Check_RegValMax);

                    ErrorInfo = string.Format("浮点数寄存器{0}写入失败,最小值{1},最大值{2}", ARegAddr, fMinVal, fMaxVal);
                }
            }

            return bRetRes;
        }

        /// <summary>
        /// Returns 1 for a valid reply, or the negative code of the first failed check, in this
        /// order: -1 for a missing buffer or one shorter than 6 bytes, -2 for an unexpected
        /// function code, -3 when the system ID at offset 3 differs, -4 when the register address
        /// at offsets 4-5 differs, and -5 for a length out of range or a checksum mismatch.
        /// </summary>
        public static Int16 CheckRWACK(Byte ASysID, UInt16 ARegAddr, ref Byte[] ABuffer, int ABufferCount, bool bWrite = true)
        {
            UInt16 ptrIdx, szRecv, subSub;
            const int nLen_Idx = 1;
            const int nSubSys_Idx = 3;	//内部指针索引

            Int16 iRetRes = -1;

            if (ABufferCount <= 0 || ABuffer == null || ABuffer.Length < 6)
                return iRetRes;

            // For a write only the write reply code passes; for a read either the read reply code
            // or the auto-update code passes, and any other first byte returns -2.
            if ((!bWrite && ABuffer[0] != (Byte)enumCOMMAND.CT_FuncCode_ReadRet)
                && (!bWrite && ABuffer[0] != (Byte)enumCOMMAND.CT_FuncCode_AuotUpdate) || (bWrite && ABuffer[0] != (Byte)enumCOMMAND.CT_FuncCode_WriteRet))
            {
                iRetRes = -2;
                return iRetRes;
            }
            if (ABuffer[nSubSys_Idx] != ASysID)
            {
                iRetRes = -3;
                return iRetRes;
            }
            //
            //寄存器的关系
            //
            subSub = ParseWord(ABuffer, 4);

            if (ARegAddr != subSub)
            {
                iRetRes = -4;
                return iRetRes;
            }

            // The length at offsets 1-2 must be at least 4 and fit within both ABufferCount and
            // the array, because the checksum is read at length - 4.
            szRecv = ParseWord(ABuffer, nLen_Idx);
            if (szRecv < 4 || szRecv > ABufferCount || szRecv > ABuffer.Length)
            {
                iRetRes = -5;
                return iRetRes;
            }
            // The checksum sits 4 bytes before the end, ahead of the two trailer bytes; a 17-byte
            // reply keeps it at offsets 13-14.
            ptrIdx = (ushort)(szRecv - 4);
            ushort dwRSum = ParseWord(ABuffer, ptrIdx);

            // The checksum bytes are zeroed in the caller's buffer before summing, matching how
            // the builders sum with an empty slot, and they stay zero after the call.
            ABuffer[ptrIdx] = 0;
            ABuffer[ptrIdx + 1] = 0;

            // The sum covers the whole reply from index 0 up to szRecv, trailer included.
            ushort dwSum = CalCheckSum16(ABuffer, 0, szRecv);
            if (dwSum != dwRSum)
            {
                iRetRes = -5;
                return iRetRes;
            }

            iRetRes = 1;
            return iRetRes;
        }


        /// <summary>
        /// Substring filter read by _CheckLB; left empty, every value passes.
        /// </summary>
        public string FFilterString { get; set; } = string.Empty;

        /// <summary>
        /// 单纯解析传来的缓冲区中的MAC信息
        /// </summary>
        /// <param name="ABuf"></param>
        /// <param name="ALen"></param>
        /// <returns></returns>
        public static string _ParseMAC(Byte[] ABuf, int ALen)
        {
            // Six bytes from offset 9 become twelve upper-case hex digits with no separator (bytes
            // 0x00 and 0x1A give "001A"), and the result is handed to NetworkInfo.ProcessMac. ABuf
            // must hold at least 15 bytes or the indexing throws.
            string strMAC = string.Empty;
            const int Index_MAC = 9;
            const int Reg_MACCount = 6;

            for (int i = Index_MAC; i < (Index_MAC + Reg_MACCount); i++)
            {
                strMAC += ABuf[i].ToString("X2");
            }

            strMAC = NetworkInfo.ProcessMac(strMAC);
            return strMAC;
        }

        //
        //将解析好的时间信息写入到 obj 当中, 这个是一个byte字符串
        //
        public static bool _ParseByte(ref byte [] obj, Byte[] ABuf)
        {
            const int Index_Data = 9;

            // Copies obj.Length payload bytes from offset 9 into the caller's array. FillByte2Byte
            // throws when ABuf is too short, and a successful copy from this offset always returns
            // a positive value.
            return FillByte2Byte(ref obj, ABuf, Index_Data) > 0;
        }

        /// <summary>
        /// 单纯的解析从缓冲区中传来的VER版本信息
        /// </summary>
        /// <param name="ABuf"></param>
        /// <param name="ALen"></param>
        /// <returns></returns>
        public static string _ParseVer(Byte[] ABuf, int ALen)
        {
            const int Index_VER = 9;
            // The VER field is 9 registers of 4 bytes, so 36 bytes from offset 9 are decoded and
            // cut at the first NUL by ParseString.
            const int Reg_VERCount = (int)enumCmmdLen.CT_Register_System_VER_RegCount * C_RegAddressSize;

            string strVer = ParseString(ABuf, Index_VER, Reg_VERCount);
            return strVer;
        }

        public static string _ParseCompileTime(Byte[] ABuf, int ALen)
        {
            const int Index_CompileTime = 9;
            // Same as _ParseVer with 6 registers, so 24 bytes from offset 9 are decoded.
            const int Reg_CompileTimeCount = (int)enumCmmdLen.CT_Register_System_LowCompileTime_RegCount * C_RegAddressSize;

            string strCompileTime = ParseString(ABuf, Index_CompileTime, Reg_CompileTimeCount);
            return strCompileTime;
        }

        public static string _ParseCPUID(Byte[] ABuf, int ALen)
        {
            // Twelve bytes from offset 9 become dash-joined hex pairs, with the trailing dash
            // removed afterwards; bytes 0A and 1B start the string as "0A-1B", and all 12 bytes
            // give 24 + 11 = 35 characters.
            string strCPUID = string.Empty;
            const int Index_CPUID = 9;
            const int Reg_CPUIDLen = (int)enumCmmdLen.CT_Register_System_CPUIDLen;

            for (int i = Index_CPUID; i < (Index_CPUID + Reg_CPUIDLen); i++)
            {
                strCPUID += ABuf[i].ToString("X2") + "-";
            }

            strCPUID = strCPUID.Remove(strCPUID.Length - 1);

            return strCPUID;
        }

        /// <summary>
        /// 解析LB参数
        /// </summary>
        /// <param name="AValue"></param>
        /// <returns></returns>
        public static string _ParseLB(string  AValue)
        {
            // Keeps the second '_'-separated piece only when there are at least three pieces:
            // "A_B_C" gives "B", while "A_B" or a string without '_' gives an empty string.
            string[] sSplit = AValue.Split('_');
            string strValue = string.Empty;

            if (sSplit.Count() > 2)
            {
                strValue = sSplit[1];
            }

            return strValue;
        }

        public bool _CheckLB(string AValue)
        {
            // With no filter every value passes; otherwise AValue passes when it contains
            // FFilterString, found with the culture-sensitive string overload of IndexOf.
            if (string.IsNullOrEmpty(FFilterString)) { return true; }

            return AValue.IndexOf(FFilterString) >= 0;
        }

        /// <summary>
        /// 从指定的Buffer里面拷贝出有效的字符串
        /// </summary>
        /// <param name="ABuf"></param>
        /// <param name="ALen"></param>
        /// <returns></returns>
        public static string ParseString(Byte[] ABuf, int StartPos, int ALen)
        {
            // Encoding.Default decides how the bytes map to characters, so non-ASCII text decodes
            // according to the runtime's default encoding.
            string tRet = Encoding.Default.GetString(ABuf, StartPos, ALen);
            // Splits on NUL characters and keeps the first piece; a field that is all NUL gives an
            // empty string.
            string[] tSplit = tRet.Split(new Char[1], System.StringSplitOptions.RemoveEmptyEntries);

            return tSplit.Length > 0 ? tSplit[0] : string.Empty;
        }

        /// <summary>
        /// 将一个16bit的字合并成字节返回
        /// </summary>
        /// <param name="ABuf"></param>
        /// <returns></returns>
        public static UInt16 ParseWord(Byte[] ABuffer, int AStartPos, bool ALitter = true)
        {
            UInt16 iRet = 0;
            // Little-endian by default, low byte first: bytes 0x34 0x12 give 0x1234, and with
            // ALitter false they give 0x3412. Both AStartPos and AStartPos + 1 must be in range.
            if (ALitter)
            {
                iRet = (UInt16)((ABuffer[AStartPos + 1] << 8) | ABuffer[AStartPos]);
            }
            else
            {
                iRet = (UInt16)((ABuffer[AStartPos] << 8) | ABuffer[AStartPos + 1]);
            }

            return iRet;
        }

        /// <summary>
        /// 解析IP信息
        /// </summary>
        /// <param name="ABuf"></param>
        /// <param name="ALen"></param>
        /// <returns></returns>
        public static string _ParseIP(Byte[] ABuf, int ALen)
        {
            string strIP = string.Empty;
            const int Index_IP = 9;
            const int Reg_IPCount = 4;

            for (int i = 0; i < Reg_IPCount; i++)
            {
                strIP += ABuf[Index_IP + i].ToString() + ".";
            }

            strIP = strIP.Remove(strIP.Length - 1);

            return strIP;
        }

        /// <summary>
        /// Parses the first six '-'-separated hex pieces into ABuffer, which must hold six bytes.
        /// Fewer than six pieces make the loop throw IndexOutOfRangeException and a non-hex piece
        /// throws FormatException, so any value that is returned is 6.
        /// </summary>
        public static int GetMacBuffer(string AMAC, ref Byte[] ABuffer)
        {
            string[] arrMacAddr = AMAC.Split('-');
            int iMac_Arr_Count = arrMacAddr.Length;
            for (int i = 0; i < 6; i++)
            {
                ABuffer[i] = Convert.ToByte(arrMacAddr[i], 16);
            }
            return (iMac_Arr_Count > 6) ? 6 : iMac_Arr_Count;
        }

        /// <summary>
        /// Null or empty input returns 0 and leaves ABuffer unchanged. Otherwise up to four
        /// '.'-separated decimal pieces are written: "10.0.0" fills three bytes and returns 3, and
        /// "1.2.3.4.5" fills four and returns 4. Convert.ToByte throws for a piece above 255 or one
        /// that is not numeric.
        /// </summary>
        public static int GetIP_MASK_GATE_Buffer(string AIP, ref Byte[] ABuffer)
        {
            string[] arrIPAddr = null;
            int iIP_Arr_Count = 0;

            if (string.IsNullOrEmpty(AIP))
            {
                return 0;
            }
            else
            {
                arrIPAddr = AIP.Split('.');
                iIP_Arr_Count = arrIPAddr.Length;

                for (int i = 0; i < 4 && i < iIP_Arr_Count; i++)
                {
                    ABuffer[i] = Convert.ToByte(arrIPAddr[i]);
                }
            }

            return (iIP_Arr_Count > 4) ? 4 : iIP_Arr_Count;
        }

        /// <summary>
        /// 计算校验和
        /// </summary>
        private static ushort CalCheckSum16(Byte[] iTXBuffer, int AStart, ushort ALength)
        {
            int iTX_Buff_Index;
            UInt16 iTX_Check_Sum = 0;

            // A plain byte sum kept in 16 bits that wraps on overflow in the default unchecked
            // context: 300 bytes of 0xFF sum to 76500, stored as 76500 - 65536 = 10964. The loop
            // stops at index ALength rather than at AStart + ALength, and every caller here passes
            // AStart 0.
            iTX_Buff_Index = AStart;
            for (; iTX_Buff_Index < ALength; iTX_Buff_Index++)
            {
                UInt16 iData = iTXBuffer[iTX_Buff_Index];
                iTX_Check_Sum += iData;
            }
            return (iTX_Check_Sum);
        }

        private static ushort FillWord(UInt16 AValue, ref Byte[] pBuffer, UInt16 nStartPos, bool ALitter = true)
        {
            // Writes two bytes at nStartPos, low byte first by default (0x1234 gives 0x34 then
            // 0x12), and returns the next free position, which the builders chain into the
            // following field.
            UInt16 iPos = nStartPos;

            if (ALitter)
            {
                pBuffer[iPos++] = ((Byte)(AValue & 0xff));
                pBuffer[iPos++] = (Byte)((AValue & 0xff00) >> 8);
            }
            else
            {
                pBuffer[iPos++] = (Byte)((AValue & 0xff00) >> 8);
                pBuffer[iPos++] = ((Byte)(AValue & 0xff));
            }

            return iPos;
        }

        /// <summary>
        /// 2byte数据后面跟着C#字节数组
        /// 以小端模式存储
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="pBuffer"></param>
        /// <param name="nStartPos"></param>
        /// <param name="ALitter"></param>
        /// <returns></returns>
        private static int FillByte2Byte(ref byte[] obj, byte[] pBuffer, UInt16 nStartPos, bool ALitter = true)
        {
            int szData = 0;
            UInt16 iPos = nStartPos;

            // Throws when fewer than obj.Length bytes remain after nStartPos; otherwise exactly
            // obj.Length bytes are copied, reversed when ALitter is false.
            if (pBuffer.Length < (nStartPos + obj.Length))
            {
                throw new Exception("pBuffer 数据太短,无法解析");
            }

            if (ALitter)
            {
                Array.Copy(pBuffer, nStartPos, obj, 0, obj.Length);
            }
            else
            {
                szData = obj.Length;
                byte[] cBuffer = new Byte[szData];

                Array.Copy(pBuffer, nStartPos, cBuffer, 0, szData);
                Array.Reverse(cBuffer);
                Array.Copy(cBuffer, obj, szData);
            }

            // szData is set only on the reversing path, so the default path returns nStartPos
            // itself.
            return iPos + szData;
        }

        /// <summary>
        /// 将nStartPos位置开始的数据截取出来写入到obj中，存放数据的
        /// 存放方式与硬件一致，为小端模式，寄存器的低位存储在数组的
        /// 高地址
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="pBuffer"></param>
        /// <param name="nStartPos"></param>
        /// <param name="ALitter"></param>
        /// <returns></returns>
        private static int FillByte2Obj(ref object obj, byte[] pBuffer, UInt16 nStartPos, bool ALitter = true)
        {
            UInt16 iPos = nStartPos;
            // GCHandle.Alloc with Pinned throws ArgumentException for non-blittable objects, so
            // obj must be a blittable value. Marshal.SizeOf(obj) bytes from pBuffer are then
            // written straight into its pinned memory.
            GCHandle objhandle = GCHandle.Alloc(obj, GCHandleType.Pinned);

            IntPtr pObj = objhandle.AddrOfPinnedObject();
            int szData = Marshal.SizeOf(obj);
            if (pBuffer.Length < (nStartPos + szData))
            {
                throw new Exception("pBuffer 数据太短,无法解析");
            }
            if (ALitter)
            {
                Marshal.Copy(pBuffer, nStartPos, pObj, szData);
            }
            else
            {
                Byte[] cBuffer = new Byte[Marshal.SizeOf(obj)];
                Array.Copy(pBuffer, nStartPos, cBuffer, 0, szData);
                Array.Reverse(cBuffer);
                Marshal.Copy(cBuffer, 0, pObj, szData);
            }

            objhandle.Free();

            return iPos + szData;
        }


        /// <summary>
        /// 将【任意类型】数据写入到AOutBuffer，从nStartPos位置开始
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="AOutBuffer"></param>
        /// <param name="nStartPos"></param>
        /// <param name="ALitter"></param>
        /// <returns></returns>
        private static int FillAnyType2Byte(object obj, ref byte[] pBuffer, UInt16 nStartPos, bool ALitter = true)
        {
            UInt16 iPos = nStartPos;

            // Pins obj and copies its Marshal.SizeOf bytes into pBuffer at nStartPos, in memory
            // order or reversed when ALitter is false. pBuffer must have room for that many bytes,
            // and the return value is the position just past them.
            GCHandle objhandle = GCHandle.Alloc(obj, GCHandleType.Pinned);
            IntPtr pObj = objhandle.AddrOfPinnedObject();
            int szData = Marshal.SizeOf(obj);

            if (ALitter)
            {
                Marshal.Copy(pObj, pBuffer, nStartPos, szData);
            }
            else
            {
                Byte[] cBuffer = new Byte[Marshal.SizeOf(obj)];
                Marshal.Copy(pObj, cBuffer, 0, szData);
                Array.Reverse(cBuffer);
                Array.Copy(cBuffer, 0, pBuffer, nStartPos, szData);
            }

            // The handle is freed after the copy so the object does not stay pinned.
            objhandle.Free();

            return iPos + szData;
        }

    }
}
