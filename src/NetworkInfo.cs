/*
 * Lists the local Ethernet and Wi-Fi adapters, with their IPv4 addresses and formatted MAC, as
 * rows of the shared dtNet table. The table is shown in FormNetworkCard, and the caller gets back
 * the first IPv4 address of each adapter the user ticked. GetScanIPS calls ShowAllCard, which
 * refills dtNet through FillDataTable and passes that same table to the dialog. After the dialog
 * returns OK, GetScanIPS reads the tick column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;

namespace PGDRIVER2DLL
{
    /// <summary>
    /// 获取本机网络信息类
    /// </summary>
    public class NetworkInfo
    {
        public dtNetwork dtNet = new dtNetwork();

        public NetworkInterface[] GetAllCardInfo()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }

        /// <summary>
        /// 处理Mac地址,Mac地址从字节流转化后，是连续的，这里通过字符串插入短横
        /// </summary>
        /// <param name="pByteRawMac">Mac原始地址 字节流转化为16进制字符串</param>
        /// <returns></returns>
        public static string ProcessMac(StringBuilder pByteRawMac)
        {
            return ProcessMac(pByteRawMac.ToString());
        }



        public static string ProcessMac(string RawMacString)
        {
            //需要插入的地方
            var nIndex = new int[] { 10, 8, 6, 4, 2 };

            var str = "-";
            //将Mac源字符流处理
            if (RawMacString.Length > 8)
            {
                foreach (var it in nIndex)
                {
                    RawMacString = RawMacString.Insert(it, str);
                }
            }

            return RawMacString;
        }

        /// <summary>
        /// 填充数据
        /// </summary>
        /// <param name="dt"></param>
        private void FillDataTable(dtNetwork dt)
        {
            //对获取到的IPV4 地址进行处理
            var QueryIpv4Addr = new Func<UnicastIPAddressInformationCollection, string[]>(ipInfo =>
            {
                //用来缓存IP地址的
                var ipArry = new List<String>(10);
                foreach (UnicastIPAddressInformation ip in ipInfo)
                {
                    // Only InterNetwork (IPv4) addresses are kept, and IPv6 addresses are skipped.
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipArry.Add(ip.Address.ToString());
                    }
                }
                return ipArry.ToArray();
            });
            //开始获取所有网卡信息

            var nCards = GetAllCardInfo();
            // The counter goes up only for adapters that pass the filter, so the numbering starts
            // at 1 and has no gaps.
            int NetId = 0;
            foreach (var it in nCards)
            {

                //过滤 多余的carad设备  （安装**_**的 驱动程序）
                if (it.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Ethernet &&
                   it.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                    continue;

                NetId++;

                DataRow newRow = dt.NewRow();
                newRow["序号"] = NetId;
                newRow["网卡适配器描述"] = it.Description;

                //获取Ip
                var strIp = QueryIpv4Addr(it.GetIPProperties().UnicastAddresses);
                var _IpStr = string.Empty;
                foreach (var ip in strIp)
                {
                    _IpStr += ip;
                    _IpStr += ",";
                }

                // A trailing comma exists only when at least one address was added. Two addresses
                // therefore give "a,b", and an adapter with none leaves an empty string.
                if (strIp.Length > 0)
                    _IpStr = _IpStr.Remove(_IpStr.LastIndexOf(","));
                newRow["IP地址"] = _IpStr;

                //获取Mac
                newRow["MAC"] = ProcessMac(it.GetPhysicalAddress().ToString());

                // Each row starts unticked, so the user has to choose in the dialog.
                newRow["使能选择"] = false;
                dt.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// 显示所有网卡信息
        /// </summary>
        public DialogResult ShowAllCard()
        {
            using (var dlg = new FormNetworkCard())
            {
                // The table is refilled on every call, so earlier rows and ticks are dropped.
                dtNet.Rows.Clear();
                FillDataTable(dtNet);
                // The dialog gets the same table object, so ticks made in the grid are visible in
                // dtNet after it closes.
                dlg.dtNet = dtNet;

                // BtnSelect carries DialogResult.OK, so pressing it closes the dialog with OK.
                // Closing the window any other way gives a different result.
                return dlg.ShowDialog();
            }
        }
        /// <summary>
        /// 设备配置信息
        /// </summary>
        /// <returns></returns>
        public DialogResult DeviceShowDlgConfig()
        {
            // Cancel is set up front as the default result.
            DialogResult dr = DialogResult.Cancel;
            using (var dlg = new FormDevice())
                dr = dlg.ShowDialog();

            return dr;
        }

        /// <summary>
        /// 获取到扫描得IP地址
        /// </summary>
        /// <returns></returns>
        public string[] GetScanIPS()
        {
            var strIPList = new List<string>();//要扫描的所有IPs

            //列出扫描的IP
            var ListMultiScanIPs = new Action(() =>
            {
                foreach (DataRow row in dtNet.Rows)
                {
                    var checked_ip = Convert.ToBoolean(row["使能选择"]);
                    if (!checked_ip)
                        continue;

                    //取出所有的IP地址 string[]      
                    var addrs = row["IP地址"].ToString();
                    var ips = addrs.Split(new char[] { ',' });
                    // Only the first IPv4 address of each ticked adapter is used. A ticked row
                    // with no address adds nothing.
                    if (ips[0].Length > 0)
                        strIPList.Add(ips[0]);//只加入1个IP地址
                }
            });

            // The ticks are read only after an OK result. Otherwise the method returns an empty
            // array, as it also does when no row is ticked.
            if (ShowAllCard() == DialogResult.OK)
            {
                ListMultiScanIPs();
            }

            return strIPList.ToArray();
        }
    }
}
