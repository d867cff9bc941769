/*
 * Talks to controller boards over UDP and keeps what it learns in dsDeviceConfig. A scan
 * broadcasts a MAC read for each board ID from each local address and adds one Items row per new
 * reply. It then reads version, compile time, mask, gateway and CPU ID from each replying address
 * into that row. Network-setting writes and reboots go to the broadcast address and need the
 * device's MAC written to the low-enable register first. LoadConfig and SaveConfig move the Head
 * settings and the device list to and from the XML file, and every frame is reported through
 * eventLog as hex.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using System.IO;
using System.Diagnostics;
using System.Windows.Forms;


namespace PGDRIVER2DLL
{
    public partial class CBrimerioDevice
    {


        /// <summary>
        /// Subscribers receive every log line, including hex dumps of frames. With no subscriber,
        /// AddLOG does nothing.
        /// </summary>
        public EventHandler<LogEventArgs> eventLog;
        private void AddLOG(string log)
        {
            LogEventArgs eArgs = new LogEventArgs();
            eArgs.Msg = log;
            eventLog?.Invoke(this, eArgs);
        }
        private void AddLOG(string strPre, byte[] pBuff, int Len)
        {
            // Formats the first Len bytes as hex pairs. For example, the prefix "TX: " with bytes
            // 0x01 and 0xAB gives "TX: 01 AB".
            string strHex = BitConverter.ToString(pBuff, 0, Len);
            strHex = strPre + strHex.Replace('-', ' ');
            AddLOG(strHex);
        }
        /// <summary>
        /// Sends to the configured TargetPort. strRemoteIP comes back as the address of the last
        /// datagram received.
        /// </summary>
        public bool SendAndReceiveEx(byte[] ASendData, ushort ASendLength, ref byte[] AReceive, string strBindIP, ref string strRemoteIP)
        {
            return SendAndReceiveEx(ASendData, ASendLength, ref AReceive, ref strRemoteIP, TargetPort, strBindIP);
        }
        /// <summary>
        /// Sends one frame from an ephemeral port on strBindIP, then reads datagrams until one
        /// passes CheckRWACK for the same target ID and register. The loop ends only on that match
        /// or on an exception. A receive timeout after DefaultTimeout ms throws and is caught
        /// below, which leaves the result false and AReceive unchanged.
        /// </summary>
        public bool SendAndReceiveEx(byte[] ASendData, ushort ASendLength, ref byte[] AReceive,ref string strRemoteIP, int RemotePort, string strBindIP= "0.0.0.0")
        {
            bool bOk = false;
            byte[] response = null;
            byte TargetID = 0;
            ushort AddrMaster = 0;
            // The frame carries the target ID at byte 3 and the register address little-endian in
            // bytes 4 and 5. For example, 0x10 and 0x02 there give address 0x0210.
            AddrMaster = (ushort)(ASendData[4] + (ASendData[5] << 8));
            TargetID = ASendData[3];
            UdpClient UDPClient = null;
            try
            {
                UDPClient = new UdpClient(new IPEndPoint(IPAddress.Parse(strBindIP), 0));
                UDPClient.Client.SendTimeout = UDPClient.Client.ReceiveTimeout = DefaultTimeout;
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Parse(strRemoteIP), RemotePort);
                if (UDPClient.Send(ASendData, ASendLength, remoteIpEndPoint) > 0) AddLOG("TX: ", ASendData, ASendLength);
                while (true)
                {
                    remoteIpEndPoint = new IPEndPoint(IPAddress.Any, RemotePort);
                    response = UDPClient.Receive(ref remoteIpEndPoint);
                    // Overwritten on every datagram, so after a match it names the device that
                    // answered a broadcast.
                    strRemoteIP = remoteIpEndPoint.Address.ToString();
                    AddLOG("RX: ", response, response.Length);
                    // Replies that fail the check are logged and skipped while the loop keeps
                    // waiting.
                    if (uInstrument.CheckRWACK(TargetID, AddrMaster, ref response, response.Length, true) > 0)
                    {
                        bOk = true;
                        AReceive = response;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts are not logged here, because DumpNetException is called without its
                // timeout flag.
                DumpNetException(ex);
            }
            finally
            {
                UDPClient?.Close();
            }
            return bOk;
        }

        /// <summary>
        /// Changes one network setting of the device with the given ID and MAC in three steps:
        /// low-enable, one register write, then a reboot. It returns the result of the write alone.
        /// The reboot is sent even when the write is not acknowledged, and nothing is sent when the
        /// low-enable step fails.
        /// </summary>
        public bool EditNetInfo(byte ID, string MACKey, string NetInfo, enumNetInfo InfoType, string strBoundHostIP)
        {
            bool bOk = false;
            byte[] sendbytes = new byte[255];
            byte[] response = new byte[255];
            try
            {
                if (_PutLowEnabled(ID, TargetPort, MACKey, ref response, strBoundHostIP))
                {
                    ushort len = 0;
                    byte[] infoBuffer = new byte[4];
                    string strRemoteIP;
                    switch (InfoType)
                    {
                        case enumNetInfo.eGateWay:
                            // IP, mask and gateway fill the same 4-byte buffer and differ only in
                            // the target register. MAC uses a 6-byte buffer instead.
                            uInstrument.GetIP_MASK_GATE_Buffer(NetInfo, ref infoBuffer);
                            len = uInstrument.FmtWDataCmd(ID, (ushort)uInstrument.enumRegAddr.CT_Register_System_NetGate, infoBuffer, 4, ref sendbytes, 0);
                            break;
                        case enumNetInfo.eIP:
                            uInstrument.GetIP_MASK_GATE_Buffer(NetInfo, ref infoBuffer);
                            len = uInstrument.FmtWDataCmd(ID, (ushort)uInstrument.enumRegAddr.CT_Register_System_IPADD, infoBuffer, 4, ref sendbytes, 0);
                            break;
                        case enumNetInfo.eMAC:
                            byte[] macBuffer = new byte[6];
                            uInstrument.GetMacBuffer(NetInfo, ref macBuffer);
                            len = uInstrument.FmtWDataCmd(ID, (ushort)uInstrument.enumRegAddr.CT_Register_System_MAC, macBuffer, 6, ref sendbytes, 0);
                            break;
                        case enumNetInfo.eNetMask:
                            uInstrument.GetIP_MASK_GATE_Buffer(NetInfo, ref infoBuffer);
                            len = uInstrument.FmtWDataCmd(ID, (ushort)uInstrument.enumRegAddr.CT_Register_System_NetMask, infoBuffer, 4, ref sendbytes, 0);
                            break;
                    }
                    // The write goes to the broadcast address, so the device's current IP is not
                    // needed.
                    strRemoteIP = "255.255.255.255";
                    bOk = SendAndReceiveEx(sendbytes, len, ref response, strBoundHostIP, ref strRemoteIP);
                    _Reboot(ID, ref response, strBoundHostIP);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown outside SendAndReceiveEx reach here, since it catches its
                // own. The true flag logs timeouts as well.
                DumpNetException(ex, true);
            }
            return bOk;
        }

        public bool Reboot(byte ID, string strMAC, string strBindIP = "0.0.0.0")
        {
            return Reboot(ID, TargetPort, strMAC, strBindIP);
        }

        /// <summary>
        /// dtSelectID is the zero-based row position in Items. The row's LocalPCName, which
        /// PutScan1ID sets to the local address the device answered on, becomes the bind address,
        /// so the reboot leaves through that same interface.
        /// </summary>
        public bool Reboot(int dtSelectID)
        {
            DataRow dRow = dsDeviceConfig.FindItemByIndex(dtSelectID);
            string strMAC = dsDeviceConfig.GetParam(dRow, DataSetDevcie.InstParam.MAC);
            string strLanIP = dsDeviceConfig.GetParam(dRow, DataSetDevcie.InstParam.LanIP);
            string strLocalPCName = dsDeviceConfig.GetParam(dRow, DataSetDevcie.InstParam.LocalPCName);
            string strSystemID = dsDeviceConfig.GetParam(dRow, DataSetDevcie.InstParam.SystemID);
            // Convert.ToByte throws for an empty SystemID or a value above 255.
            byte SystemID = Convert.ToByte(strSystemID);
            return Reboot(SystemID, TargetPort, strMAC, strLocalPCName);
        }

        /// <summary>
        /// Broadcasts a write of the device's MAC bytes to the low-enable register. Only that
        /// write's acknowledgement decides the result, and a failure is logged together with the
        /// ID.
        /// </summary>
        private bool _PutLowEnabled(byte TargetID, int TargetPort, string strMAC, ref byte[] AReceive, string strBindIP = "0.0.0.0")
        {
            bool bOk = false;
            byte[] macBuffer = new byte[6];
            // The length GetMacBuffer returns sets the payload length of the write.
            int macLength = uInstrument.GetMacBuffer(strMAC, ref macBuffer);
            string strRemoteIP = "255.255.255.255";
            byte[] sendbytes = new byte[255];
            ushort len = uInstrument.FmtWDataCmd(TargetID, (ushort)uInstrument.enumRegAddr.CT_Register_System_LowEnabled, macBuffer, (ushort)macLength, ref sendbytes, 0);
            bOk = SendAndReceiveEx(sendbytes, len, ref AReceive, ref strRemoteIP, TargetPort, strBindIP);
            if (!bOk)
            {
                string strLog = TargetID.ToString() + "使能失败";
                AddLOG(strLog);
            }
            return bOk;
        }

        /// <summary>
        /// Sends the reboot write by broadcast on the TargetPort field, whereas _PutLowEnabled
        /// takes the port as a parameter.
        /// </summary>
        private bool _Reboot(byte TargetID, ref byte[] AReceive, string strBindIP = "0.0.0.0")
        {
            string strRemoteIP = "255.255.255.255";
            byte[] sendbytes = new byte[255];
            // Writes 1 to the reboot register to request a restart.
            ushort len = uInstrument.FmtWDataCommandAnyType(TargetID, (ushort)uInstrument.enumRegAddr.CT_Register_System_Reboot, 1, ref sendbytes, 0);
            return SendAndReceiveEx(sendbytes, len, ref AReceive, ref strRemoteIP, TargetPort, strBindIP);
        }

        /// <summary>
        /// Returns true as soon as the low-enable write is acknowledged. The reboot's own
        /// acknowledgement is ignored.
        /// </summary>
        public bool Reboot(byte TargetID, int TargetPort, string strMAC, string strBindIP = "0.0.0.0")
        {
            byte[] response = new byte[255];
            if (_PutLowEnabled(TargetID, TargetPort, strMAC, ref response, strBindIP))
            {
                _Reboot(TargetID, ref response, strBindIP);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the XML file if it exists, makes sure a Head row is present, then copies the first
        /// Head row into the four scan fields. Run it before scanning, because
        /// ScanAndSaveDeviceInfo and every socket timeout read those fields.
        /// </summary>
        public void LoadConfig()
        {
            if (File.Exists(XMLFileName))
            {
                dsDeviceConfig.ReadXml(XMLFileName);
            }

            // A missing or empty file gets default settings. These narrow the scan to IDs 0 to 10
            // and set a 100 ms timeout, unlike the field initializers.
            if (dsDeviceConfig.Tables["Head"].Rows.Count == 0)
            {
                DataRow dRow = dsDeviceConfig.Tables["Head"].NewRow();
                dRow["TargetPort"] = 7000;
                dRow["MainBoardStartID"] = 0;
                dRow["MainBoardMaxID"] = 10;
                dRow["DefaultTimeout"] = 100;
                dsDeviceConfig.Tables["Head"].Rows.Add(dRow);
            }
            // The first Head row must hold all four values, because converting a DBNull cell
            // throws.
            TargetPort = Convert.ToInt32(dsDeviceConfig.Tables["Head"].Rows[0]["TargetPort"]);
            MainBoardStartID = Convert.ToByte(dsDeviceConfig.Tables["Head"].Rows[0]["MainBoardStartID"]);
            MainBoardMaxID = Convert.ToByte(dsDeviceConfig.Tables["Head"].Rows[0]["MainBoardMaxID"]);
            DefaultTimeout = Convert.ToInt32(dsDeviceConfig.Tables["Head"].Rows[0]["DefaultTimeout"]);
        }
        /// <summary>
        /// Saves to the current XMLFileName with SelectID 0.
        /// </summary>
        public void SaveConfig(int TargetPort, byte MainBoardStartID, byte MainBoardMaxID, int DefaultTimeout, string SelectIP)
        {
            SaveConfig(TargetPort, MainBoardStartID, MainBoardMaxID, DefaultTimeout, SelectIP, XMLFileName);
        }
        /// <summary>
        /// The parameters shadow the fields of the same names, so saving does not change TargetPort
        /// or the others in memory; they take the saved values only on the next LoadConfig. Both
        /// tables, including the current device list, are written to strXMLFileName, and a failure
        /// is shown in a message box and rethrown.
        /// </summary>
        public void SaveConfig(int TargetPort, byte MainBoardStartID, byte MainBoardMaxID, int DefaultTimeout, string SelectIP, string strXMLFileName,int SelectID=0)
        {
            try
            {
                DataRow dRow = null;
                if (dsDeviceConfig.Tables["Head"].Rows.Count == 0)
                {
                    dRow = dsDeviceConfig.Tables["Head"].NewRow();
                    dsDeviceConfig.Tables["Head"].Rows.Add(dRow);
                }
                dRow = dsDeviceConfig.Tables["Head"].Rows[0];
                dRow["TargetPort"] = TargetPort;
                dRow["MainBoardStartID"] = MainBoardStartID;
                dRow["MainBoardMaxID"] = MainBoardMaxID;
                dRow["DefaultTimeout"] = DefaultTimeout;
                int Count = dsDeviceConfig.Tables["Items"].Rows.Count;
                // ItemCount records the number of Items rows at save time, so save after a scan to
                // keep it in step with the list.
                dRow["ItemCount"] = Count;
                dRow["SelectIP"] = SelectIP;
                dRow["SelectId"] = SelectID;
                dRow["OKButton"] = 1;

                dsDeviceConfig.WriteXml(strXMLFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                throw;
            }

        }
        /// <summary>
        /// Clears the device list and rebuilds it. For each local address and each ID from
        /// MainBoardStartID to MainBoardMaxID, PutScan1ID broadcasts and adds new devices, then
        /// ScanInstInfo fills in details for each IP that answered. For example, two addresses and
        /// IDs 0 to 10 make 22 broadcasts. The result stays in dsDeviceConfig until SaveConfig
        /// writes it.
        /// </summary>
        public int ScanAndSaveDeviceInfo(string[] strBindIPS, int RemotePort)
        {
            int num = 0;
            try
            {
                dsDeviceConfig.Tables["Items"].Rows.Clear();
                List<string> strIPS = new List<string>(20);
                foreach (var strBindIP in strBindIPS)
                {
                    // An int counter, so a MainBoardMaxID of 255 ends the loop too.
                    for (int boardID = MainBoardStartID; boardID <= MainBoardMaxID; boardID++)
                    {
                        string[] strlist = PutScan1ID(strBindIP, RemotePort, (byte)boardID);
                        strIPS.AddRange(strlist);
                        foreach (var ip in strlist)
                        {
                            // Details are read from any local address; only the destination IP and
                            // the ID pick the device.
                            ScanInstInfo("0.0.0.0", ip, RemotePort, (byte)boardID);
                        }
                    }
                }

                // Numbers the remaining rows 1 to n after any removals, so Index has no gaps. The
                // numbers are stored as text because the column is untyped.
                DataTable dtItems= dsDeviceConfig.Tables["Items"];
                for (int i = 0; i < dtItems.Rows.Count; i++)
                {
                    dtItems.Rows[i]["Index"] = i+1;
                }
                // Counts new replies, which can exceed the final row count because ScanInstInfo
                // removes devices that fail the LB check. On an exception num stays 0.
                num = strIPS.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            return num;
        }




        /// <summary>
        /// Finds every device that answers a MAC read for one ID, sent from BindIP to the broadcast
        /// address on the given port. Each new pair of LanIP and MAC becomes an Items row holding
        /// SystemID, LanIP, MAC and LocalPCName (the bind address), and its IP is returned. The
        /// request is sent three times. Each round collects replies until a receive timeout or
        /// until more than 40 replies in a row fail the check.
        /// </summary>
        public string[] PutScan1ID(string BindIP, int RemotePort, byte TargeId)
        {
            List<string> strLanIpS = new List<string>(10);
            try
            {
                IPEndPoint localHostIpEP = new IPEndPoint(IPAddress.Parse(BindIP), 0);
                UdpClient UDPClient = new UdpClient(localHostIpEP);
                UDPClient.Client.SendTimeout = DefaultTimeout;
                UDPClient.Client.ReceiveTimeout = DefaultTimeout;
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Broadcast, RemotePort);
                byte[] sendbytes = new byte[255];
                int len = uInstrument.FmtRDataCommand(TargeId, (ushort)uInstrument.enumRegAddr.CT_Register_System_MAC, (ushort)uInstrument.enumCmmdLen.CT_Register_System_MAC_RegCount, sendbytes);

                // Three rounds give devices whose reply was lost another chance. The LanIP and MAC
                // filter stops repeated answers from adding a row twice or being returned twice.
                int iRetry = 3;
                while (iRetry-- > 0)
                {
                    if (UDPClient.Send(sendbytes, len, remoteIpEndPoint) > 0)
                        AddLOG(" TX: ",sendbytes, len);

                    try
                    {
                        int lost = 0;
                        while (true)
                        {
                            // Lets the Windows Forms message loop run between datagrams, so a UI
                            // caller stays responsive during the scan.
                            System.Windows.Forms.Application.DoEvents();
                            IPEndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, RemotePort);
                            byte[] response = UDPClient.Receive(ref receiveEndPoint);

                            AddLOG(" RX: ", response, response.Length);

                            string pcIP = receiveEndPoint.Address.ToString();
                            int ResponseLength = response.Length;
                            if (uInstrument.CheckRWACK(TargeId, (ushort)uInstrument.enumRegAddr.CT_Register_System_MAC, ref response, ResponseLength, false) > 0)
                            {
                                DataTable dtItem = dsDeviceConfig.Tables["Items"];
                                string strMAC = uInstrument._ParseMAC(response, ResponseLength);
                                // A device is identified by sender IP and parsed MAC together. The
                                // same MAC from two IPs therefore gives two rows, which
                                // FindDuplicateIPMAC later reports.
                                string filter = string.Format("[LanIP]='{0}' and [MAC]='{1}'", pcIP,strMAC);
                                DataRow[] dnames = dtItem.Select(filter);
                                if (dnames.Count() == 0)
                                {

                                    DataRow drNew = dtItem.NewRow();
                                    drNew["SystemID"] = TargeId;
                                    drNew["LanIP"] = pcIP;
                                    drNew["MAC"] = strMAC;
                                    drNew["LocalPCName"]  = BindIP;
                                    dtItem.Rows.Add(drNew);

                                    strLanIpS.Add(pcIP);
                                }
                                lost = 0;
                            }
                            else
                            {
                                lost++;
                                // The counter resets on each valid reply, so only 41 failing
                                // replies in a row end the round early.
                                if (lost > 40)
                                    break;
                            }
                            AddLOG("............");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A receive timeout ends this round without logging, and the next retry is
                        // sent.
                        DumpNetException(ex);
                    }
                }
                UDPClient.Close();
            }
            catch (Exception ex)
            {
                // Bind or send failures end all rounds, but the IPs found so far are still
                // returned.
                AddLOG(ex.Message + "\n" + ex.StackTrace);
            }
            return strLanIpS.ToArray();
        }

        /// <summary>
        /// Reads details for one device, addressed by IP and ID, into its Items row: version,
        /// compile time, mask, gateway and CPU ID, in that order. Each value costs one request and
        /// one reply.
        /// </summary>
        public void ScanInstInfo(string strBindIP, string strRemoteIP, int RemotePort, byte TargeId)
        {
            UdpClient UDPClient = null;
            try
            {
                IPEndPoint localHostIpEP = new IPEndPoint(IPAddress.Parse(strBindIP), 0);
                UDPClient = new UdpClient(localHostIpEP);
                UDPClient.Client.SendTimeout = DefaultTimeout;
                UDPClient.Client.ReceiveTimeout = DefaultTimeout;
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Parse(strRemoteIP), RemotePort);
                byte[] sendbytes = new byte[255];
                DataTable dtItem = dsDeviceConfig.Tables["Items"];
                // Matches the row PutScan1ID added; both sides are compared as text.
                string filter = string.Format("LanIP='{0}' and SystemID ='{1}'", strRemoteIP, TargeId);

                // Sets the column on every row the filter matches. When none match, as after the
                // removal below, the value is dropped.
                Action<DataTable, string, string, object> SetItemValue = (DataTable dt, string Filter, string Header, object Value) =>
                {
                    try
                    {
                        DataRow[] rows = dt.Select(Filter);
                        foreach (DataRow row in rows)
                        {
                            row[Header] = Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        AddLOG(ex.Message + "\n" + ex.StackTrace);
                    }
                };

                // Sends one read and waits for a single datagram, using the shared socket and send
                // buffer. A receive timeout throws out of this lambda to the outer catch, so one
                // silent register stops every later read for this device.
                Func<ushort, ushort, byte[]> ReadRegister = (ushort RegAddr, ushort RegSize) =>
                {
                    // If the acknowledgement fails, null is returned and the null checks below
                    // skip the parse.
                    byte[] result = null;
                    int len = uInstrument.FmtRDataCommand(TargeId, RegAddr, RegSize, sendbytes);
                    if (UDPClient.Send(sendbytes, len, remoteIpEndPoint) > 0)
                        AddLOG("TX: ", sendbytes, len);
                    System.Windows.Forms.Application.DoEvents();
                    IPEndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, RemotePort);
                    byte[] response = UDPClient.Receive(ref receiveEndPoint);
                    AddLOG("RX: ", response, response.Length);
                    int ResponseLength = response.Length;
                    if (uInstrument.CheckRWACK(TargeId, RegAddr, ref response, ResponseLength, false) > 0)
                    {
                        result = response;
                    }
                    return result;
                };

                AddLOG("获取Version...");
                byte[] buffer = ReadRegister((ushort)uInstrument.enumRegAddr.CT_Register_System_VER, (ushort)uInstrument.enumCmmdLen.CT_Register_System_VER_RegCount);
                if (buffer != null)
                {
                    string strVersion = uInstrument._ParseVer(buffer, buffer.Length);
                    SetItemValue(dtItem, filter, "Version", strVersion);
                    try
                    {
                        string strLB = uInstrument._ParseLB(strVersion);
                        // A device whose version fails _CheckLB is removed from the list, while an
                        // empty version is kept. After a removal the remaining reads still go out,
                        // but SetItemValue finds no row to update.
                        if (!Instrument._CheckLB(strVersion) && strVersion.Length > 0)
                        {
                            string versionFilter = string.Format("LanIP='{0}' and SystemID='{1}'  and Version='{2}'", strRemoteIP, TargeId, strVersion);
                            DataRow[] rows = dtItem.Select(versionFilter);
                            foreach (DataRow row in rows)
                            {
                                dtItem.Rows.Remove(row);
                            }
                        }
                        else
                        {
                            SetItemValue(dtItem, filter, "LB", strLB);
                        }
                    }
                    catch (Exception ex)
                    {
                        AddLOG(ex.Message + "\n" + ex.StackTrace);
                    }
                }
                AddLOG("获取编译时间...");
                buffer = ReadRegister((ushort)uInstrument.enumRegAddr.CT_Register_System_LowCompileTime, (ushort)uInstrument.enumCmmdLen.CT_Register_System_LowCompileTime_RegCount);
                if (buffer != null)
                {
                    string strCompileTime = uInstrument._ParseCompileTime(buffer, buffer.Length);
                    SetItemValue(dtItem, filter, "CompileTime", strCompileTime);
                }
                AddLOG("获取NetMask...");
                buffer = ReadRegister((ushort)uInstrument.enumRegAddr.CT_Register_System_NetMask, 1);
                if (buffer != null)
                {
                    string strNetMask = uInstrument._ParseIP(buffer, buffer.Length);
                    SetItemValue(dtItem, filter, "NetMask", strNetMask);
                }
                AddLOG("获取NetGate...");
                buffer = ReadRegister((ushort)uInstrument.enumRegAddr.CT_Register_System_NetGate, 1);
                if (buffer != null)
                {
                    string strNetGate = uInstrument._ParseIP(buffer, buffer.Length);
                    SetItemValue(dtItem, filter, "NetGate", strNetGate);
                }
                AddLOG("获取CPUID...");
                buffer = ReadRegister((ushort)uInstrument.enumRegAddr.CT_Register_System_CPUID, 3);
                if (buffer != null)
                {
                    string strCPUID = uInstrument._ParseCPUID(buffer, buffer.Length);
                    SetItemValue(dtItem, filter, "CPUID", strCPUID);
                }
                AddLOG("");
            }
            catch (Exception ex)
            {
                // Timeouts are not logged. Columns not reached keep DBNull, which FindNullInfo
                // detects for Version.
                DumpNetException(ex);
            }
            finally
            {
                UDPClient?.Close();
            }
        }

        /// <summary>
        /// Logs the exception only when it is, or wraps, a Win32Exception such as SocketException;
        /// other exceptions are dropped. A timed-out socket, SocketError.TimedOut (10060), is
        /// logged only when With10060 is true.
        /// </summary>
        private void DumpNetException(Exception ex, bool With10060 = false)
        {
            System.ComponentModel.Win32Exception Win32Ex = ex as System.ComponentModel.Win32Exception;
            if (Win32Ex == null)
            {
                Win32Ex = ex.InnerException as System.ComponentModel.Win32Exception;
            }
            if (Win32Ex != null)
            {
                int errorCode = Win32Ex.ErrorCode;
                if (errorCode != (int)SocketError.TimedOut || With10060)
                    AddLOG(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true if any device has no Version, meaning no acknowledged version reply was
        /// stored for it. Only the first such row is logged.
        /// </summary>
        public bool FindNullInfo()
        {
            bool bFound = false;
            DataTable dtItem = dsDeviceConfig.Tables["Items"];
            Action<string> CheckNull = (string FieldName) =>
            {
                string filter = FieldName + " is NULL";
                DataRow[] dnames = dtItem.Select(filter);
                if (dnames.Count() > 0)
                {
                    string strLog = dnames[0]["LanIP"].ToString() + "  " + FieldName + "    为空!\n请确保网络中无IP重复，且设备与电脑的IP处于同一个网段！";
                    AddLOG(strLog);
                    bFound = true;
                }
            };
            CheckNull("Version");
            return bFound;
        }

        /// <summary>
        /// Checks LanIP, then MAC, for values shared by more than one Items row, and logs each
        /// shared value once. Returns true if either column has one.
        /// </summary>
        public bool FindDuplicateIPMAC()
        {
            bool bFound = false;
            try
            {
                DataTable dtItem = dsDeviceConfig.Tables["Items"];
                Action<string> CheckDuplicate = (string FieldName) =>
                {
                    // Remembers the values already counted, so three rows sharing one LanIP give
                    // one log line, not three.
                    List<string> checkedValues = new List<string>(20);
                    foreach (DataRow row in dtItem.Rows)
                    {
                        string strValue = row[FieldName].ToString();
                        if (!checkedValues.Contains(strValue))
                        {
                            checkedValues.Add(strValue);
                            string filter = string.Format(FieldName + "='{0}'", strValue);
                            DataRow[] dnames = dtItem.Select(filter);
                            if (dnames.Count() > 1)
                            {
                                string strLog = FieldName + "  " + strValue + "  重复!\n";
                                AddLOG(strLog);
                                bFound = true;
                            }
                        }
                    }
                };
                CheckDuplicate("LanIP");
                CheckDuplicate("MAC");
            }
            catch (Exception ex)
            {
                string strLog = (ex.Message + "\n" + ex.StackTrace);
                AddLOG(strLog);
            }
            return bFound;
        }
    }
}
