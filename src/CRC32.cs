/*
 * Computes a table-driven CRC-32 of a string's bytes. Constructing an instance fills the shared
 * static table that GetCRC32Str reads, and each new instance rebuilds it.
 */
using System.Text;

namespace PGDRIVER2DLL
{
    class CRC32
    {
        protected static ulong[] Crc32Table;
        public CRC32()
        {
            GetCRC32Table();
        }
        public static void GetCRC32Table()
        {
            Crc32Table = new ulong[256];  //CRC-32的表格
            ulong Crc;
            //这是生成CRC-32表格的代码，在网络程序中你不需要考虑这块代码，因为它只是用来生成表格的。
            //这个表格可有可无，但是用这个进行CRC运算的话速度快些。
            for (int i = 0; i < 256; i++)
            {
                // Each entry is its byte index run through eight right shifts, XORing the
                // polynomial whenever the bit shifted out is set. Entry 0 stays 0.
                Crc = (ulong)i;
                for (int j = 8; j > 0; j--)
                {
                    if ((Crc & 1) == 1)
                        Crc = (Crc >> 1) ^ 0xEDB88320;
                    else
                        Crc >>= 1;
                }
                Crc32Table[i] = Crc;
            }
        }
        public ulong GetCRC32Str(string sInputString)
        {
            //crc效验。该方法用于CRC运算，以确保字符串传送过程中不会出错。为了便于演示，没有设置Tolower的参数
            //如果你已经得到了需要检查的字符串的CRC值，只要把这个函数的返回值和需要检查的字符串的CRC值相比较，如果是一致的，则说明字符串未改变。
            //否则字符串已经改变，不可使用。
            byte[] buffer;
            ulong value;
            // Encoding.Default is the system code page on .NET Framework and UTF-8 on .NET Core,
            // so non-ASCII text can give different CRCs across platforms.
            buffer = Encoding.Default.GetBytes(sInputString);

            // Starts at all ones and is inverted at the end; only the low 32 bits of the ulong
            // carry the result.
            value = 0xFFFFFFFF;
            int len = buffer.Length;
            for (int i = 0; i < len; i++)
            {
                value = ((value >> 8) & 0x00FFFFFF) ^ Crc32Table[(value & 0xFF) ^ buffer[i]];
            }
            return (value ^ 0xFFFFFFFF);
        }
    }
}
