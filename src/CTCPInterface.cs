/*
 * Drives a register-based instrument over a TCP client from the HPSocket library. openEX connects
 * and waits for the handshake callback. WriteData and ReadData then send one framed request at a
 * time under AckObject and wait on RcvEvent for the reply; ProcessReceive rebuilds that reply from
 * the byte stream and ProcessRxPackage routes it into QueueRecv. Unsolicited upload frames go into
 * QueueAutoUpdate instead, which a thread-pool worker drains until the link drops or EventShutdown
 * is set. Once a handshake has succeeded, each close arms a one-shot timer that reconnects to the
 * last address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HPSocketCS;
using System.Timers;
using System.IO.Ports;
using System.Xml.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Data;


namespace PGDRIVER2DLL
{
    #region LOG EventArg
    /// <summary>
    /// Carries one log line and its level. The level uses the ERROR, WARNING, TRACE and NETWORK
    /// constants of CTCPInterface, and the default of 2 equals TRACE.
    /// </summary>
    public class LogEventArgs : System.EventArgs
    {
        public string Msg = string.Empty;
        public int ErrorLevel = 0;

        public LogEventArgs()
        {
            ;
        }

        public LogEventArgs(string Msg, int ErrorLevel = 2)
        {
            this.Msg = Msg;
            this.ErrorLevel = ErrorLevel;
        }
    }
    #endregion

    /// <summary>
    /// Carries the new AppState each time SetAppState changes it.
    /// </summary>
    public class StateEventArgs : System.EventArgs
    {
        public AppState connectState = AppState.Stoped;

        public StateEventArgs(AppState stage)
        {
            connectState = stage;
        }
    }

    /// <summary>
    /// Derived classes consume uploads by overriding ProcessAutoUpdateData and
    /// ProcessNonRegUpdateData; connection, framing and register access are handled here.
    /// </summary>
    public class CTCPInterface : TcpClient
    {
        /// <summary>
        /// Shared by all instances: ThreadFunc adds one on entry and subtracts one on exit.
        /// </summary>
        private static int EntCount = 0;
        public enum CommType
        {
            TYPE_UDP = 0,
            TYPE_UDP_ASYN = 1,
            TYPE_TCP_SYN = 2,
            TYPE_TCP_ASYN = 3,
            TYPE_COM_SYN = 4,
            TYPE_COM_ASYN = 5,
            TYPE_UDP_EX = 0x10,
            TYPE_UDP_ASYN_EX = 0x11,
            TYPE_TCP_SYN_EX = 0x12,
            TYPE_TCP_ASYN_EX = 0x13,
            TYPE_COM_SYN_EX = 20,
            TYPE_COM_ASYN_EX = 0x15,
            TYPE_UDP_OLDM = 0x20,
            TYPE_COM_OLDM = 0x21,
            TYPE_UDP_OLDMEX = 0x22,
            TYPE_COM_OLDMEX = 0x23
        }

        #region Log
        public const int ERROR = 0;
        public const int WARNING = 1;
        public const int TRACE = 2;
        /// <summary>
        /// Equals 4, so packet traces form their own level that AddMsg can filter out.
        /// </summary>
        public const int NETWORK = (TRACE << 1);
        public EventHandler<LogEventArgs> EventLogMsg;

        /// <summary>
        /// Gates the hex logging of upload packets in ThreadFunc.
        /// </summary>
        private bool bEnNetAutoUploadPackLog { get; set; } = false;
        /// <summary>
        /// While false, AddMsg drops every message at NETWORK level.
        /// </summary>
        private bool bEnNetPackLog { get; set; } = false;
        #endregion

        private string XMLFile
        {
            get { return dev.XMLFileName; }
        }

        public string strIP { get; set; }
        public ushort iPort { get; set; }

        /// <summary>
        /// Station id that is put into every request frame and checked in every reply; set by
        /// openEX.
        /// </summary>
        public byte RemoteID { get; private set; } = 0;

        /// <summary>
        /// True only in Started, which ProcessConnect enters and which ProcessClose, close and a
        /// failed Connect leave.
        /// </summary>
        public bool bConnect
        {
            get
            {
                return appState == AppState.Started;
            }
        }
        /// <summary>
        /// Reply wait in milliseconds for reads and writes, also used as keep-alive time; openEX
        /// replaces it with its timeout argument.
        /// </summary>
        public int CommTimeOut { get; private set; } = 5000;

        /// <summary>
        /// When true, WriteData waits for an acknowledgement even if the caller passed false.
        /// </summary>
        public bool MustWaitACK = false; //C#客户端必须发一下 等到了心跳帧或者队列有一个报文取出的事件 ，

        /// <summary>
        /// Makes openEX report success even when Connect fails or no handshake arrives.
        /// </summary>
        public bool bDebugWithOffline = false;

        /// <summary>
        /// Source of XMLFile and of the device configuration that open searches.
        /// </summary>
        public CBrimerioDevice dev = new CBrimerioDevice();

        #region  agreement //协议相关
        /// <summary>
        /// While set, each close arms the reconnect timer; the handshake callback sets it, and
        /// close and the finalizer clear it.
        /// </summary>
        public bool bAutoConnect = false;
        #endregion

        #region ========= 与上层应用无关的函数。 只与网络有关 ==============


        #region =============1 网络连接相关函数==============
        /// <summary>
        /// Volatile because socket callbacks, the reconnect timer and the worker thread all read or
        /// write it.
        /// </summary>
        private volatile AppState appState = AppState.Stoped;
        /// <summary>
        /// One-shot: ProcessClose enables it, and it fires once until enabled again.
        /// </summary>
        private System.Timers.Timer TimerAutoReconnect = new System.Timers.Timer();
        /// <summary>
        /// Holds the tail of the stream that did not yet form a whole packet, so the next receive
        /// callback can put it in front of the new bytes.
        /// </summary>
        public byte[] surplusBuffer = null;
        private ConcurrentQueue<byte[]> QueueAutoUpdate = new ConcurrentQueue<byte[]>();//用于情空的读寄存器。

        /// <summary>
        /// Set on close or by StoptAutoUpdateThread to end ThreadFunc; StartAutoUpdateThread resets
        /// it.
        /// </summary>
        private ManualResetEvent EventShutdown = new ManualResetEvent(false);
        /// <summary>
        /// Starts true so StoptAutoUpdateThread returns at once when no worker has run; ThreadFunc
        /// clears it while running.
        /// </summary>
        private bool bThreadDead = true;

        /// <summary>
        /// Set by the handshake callback and awaited by openEX, which resets it after each wait.
        /// </summary>
        private ManualResetEvent EventConnect = new ManualResetEvent(false);
        /// <summary>
        /// Serialises ReadData and WriteData so only one request is outstanding and each reply on
        /// QueueRecv belongs to the request waiting for it.
        /// </summary>
        private object AckObject = new object();
        /// <summary>
        /// Signalled once for each read or write reply that ProcessRxPackage queues.
        /// </summary>
        private AutoResetEvent RcvEvent = new AutoResetEvent(false);
        private ConcurrentQueue<byte[]> QueueRecv = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Reused by every WriteData call under AckObject; FmtWDataCmd fills it by ref.
        /// </summary>
        private byte[] SendBuf = new byte[1024];

        /// <summary>
        /// Runs on the finalizer thread. It clears bAutoConnect before closing so the close does
        /// not arm a reconnect.
        /// </summary>
        ~CTCPInterface()
        {
            bAutoConnect = false;
            if (bConnect)
                close();
        }

        public CTCPInterface()
        {
            // 5000 ms pass between a close and the reconnect attempt.
            TimerAutoReconnect.Interval = 5000;
            TimerAutoReconnect.Enabled = false;
            TimerAutoReconnect.AutoReset = false;
            TimerAutoReconnect.Elapsed += Timers_Timer_Elapsed;

            AddNewEventHandler();
        }



        private void AddNewEventHandler()
        {
            this.OnHandShake += new TcpClientEvent.OnHandShakeEventHandler(ProcessHandShake);
            this.OnReceive += new TcpClientEvent.OnReceiveEventHandler(ProcessReceive);
            this.OnClose += new TcpClientEvent.OnCloseEventHandler(ProcessClose);
            this.OnConnect += new TcpClientEvent.OnConnectEventHandler(ProcessConnect);
            this.OnPrepareConnect += new TcpClientEvent.OnPrepareConnectEventHandler(ProcessPrepareConnect);
            this.OnSend += new TcpClientEvent.OnSendEventHandler(ProcessSend);

            // The field already holds Stoped, so this raises no state event.
            SetAppState(AppState.Stoped);
            // Defaults only; openEX sets both again and takes KeepAliveTime from its timeout.
            this.KeepAliveInterval = 5000;
            this.KeepAliveTime = 12000;
        }

        #region ========================回掉事件

        private HandleResult ProcessSend(TcpClient sender, byte[] bytes)
        {
            int iLen = bytes.Length;
            // Example: sent bytes 01 0A 00 produce "TX len 3 :01 0A 00 ".
            String strMsg = string.Format("TX len {1} :{0} ", BitConverter.ToString(bytes, 0, iLen).Replace('-', ' '),iLen);
            AddMsg(strMsg, NETWORK);
            return HandleResult.Ok;
        }

        private HandleResult ProcessHandShake(TcpClient sender)
        {
            // From the first successful handshake on, closes trigger reconnects.
            EnAutoConnect();
            // Releases openEX, which counts the link as open only at this point rather than at
            // ProcessConnect.
            EventConnect.Set();
            return HandleResult.Ok;
        }

        private HandleResult ProcessPrepareConnect(TcpClient sender, IntPtr socket)
        {
            // Any failure in this block is swallowed, and the connect goes ahead with
            // HandleResult.Ok.
            try
            {
                SYS_SSO_NoDelay(socket, true);

                int error = 0;
                int bOptVal = 1;
                object optVal = bOptVal;

                // The boxed int is pinned so the native call can write the option value to a fixed
                // address.
                GCHandle gch = GCHandle.Alloc(optVal, GCHandleType.Pinned);
                IntPtr pinnedBytesOfValue = gch.AddrOfPinnedObject();
                int size = Marshal.SizeOf(optVal);
                error = sender.SYSGetSocketOption(socket, 6, 1, pinnedBytesOfValue, ref size);
                error = (int)Marshal.PtrToStructure(pinnedBytesOfValue, typeof(int));
                gch.Free();
            }
            catch (Exception)
            {
            }
            return HandleResult.Ok;
        }

        /// <summary>
        /// Native entry point in the HPSocket C library, called on the raw socket handle before it
        /// connects.
        /// </summary>
        [DllImport(@"HPSocket4C_U.dll", SetLastError = true)]
        public static extern int SYS_SSO_NoDelay(IntPtr sock,[MarshalAs(UnmanagedType.Bool)] bool bNoDelay);

        private HandleResult ProcessConnect(TcpClient sender)
        {
            // A successful connect restarts the retry budget counted in Timers_Timer_Elapsed.
            ReconnectCnt = 0;
            SetAppState(AppState.Started);
            AddMsg(string.Format("Dest IP:{0} Port:{1} > [{2},Connected]", strIP, iPort, ConnectionId), TRACE);
            return HandleResult.Ok;
        }
      
        private HandleResult ProcessClose(TcpClient sender, SocketOperation enOperation, int errorCode)
        {
            // Signals ThreadFunc to leave its loop.
            EventShutdown.Set();
            SetAppState(AppState.Stoped);
            AddMsg(string.Format("Dest IP:{0} Port:{1} > [{2},OnClose]", strIP, iPort, ConnectionId), TRACE);
            if (bAutoConnect)
            {
                // Re-arms the one-shot timer, so Timers_Timer_Elapsed calls openEX again after
                // 5000 ms.
                TimerAutoReconnect.Enabled = true;
                AddMsg(string.Format("Dest IP:{0} Port:{1} > [{2},Reconnect]", strIP, iPort, ReconnectCnt), TRACE);
            }
            return HandleResult.Ok;
        }

        /// <summary>
        /// Rebuilds frames from the TCP stream. Each frame starts with a function-code byte,
        /// followed by a 16-bit length at offsets 1 and 2 that counts the whole frame from its
        /// first byte. Example: in a 10-byte buffer whose first frame says 6, that frame goes to
        /// ProcessRxPackage at offset 0 and iPos becomes 6. The next header says 8, and 6 + 8 &gt;
        /// 10, so the 4 bytes from offset 6 are kept in surplusBuffer for the next callback.
        /// </summary>
        private HandleResult ProcessReceive(TcpClient sender, Byte[] bytes)
        {
            HandleResult result = HandleResult.Ok;
            try
            {
                // Any received data counts as proof of life for the reconnect counter.
                ReconnectCnt = 0;
                int len = bytes.Length;
                if (len > 0)
                {
                    // Bytes left over from an earlier callback come first, so a frame split across
                    // callbacks is rebuilt.
                    if (surplusBuffer == null)
                        surplusBuffer = bytes;
                    else
                        surplusBuffer = surplusBuffer.Concat(bytes).ToArray();

                    int iPos = 0;
                    int iLen = surplusBuffer.Length;
                    while (iPos <= iLen)
                    {
                        if (iLen - iPos < 4)//剩余长度小于帧头（2字节头+2字节长度）
                        {
                            var r = new byte[iLen - iPos];//小于缓存起来
                            System.Buffer.BlockCopy(surplusBuffer, iPos, r, 0, iLen - iPos);
                            surplusBuffer = r;
                            iLen = 0;
                            break;
                        }
                        else//至少有字节长度
                        {
                            byte[] myBuffer = new byte[4];
                            Buffer.BlockCopy(surplusBuffer, iPos, myBuffer, 0, 4);
                            // Reads bytes 1 and 2 of the header with BitConverter, so the
                            // machine's byte order applies.
                            int packetLen = BitConverter.ToInt16(myBuffer, 1);
                            // A zero or negative length could never advance iPos, so the whole
                            // buffer is discarded and Error is returned to the socket library.
                            if (packetLen <= 0)
                            {
                                surplusBuffer = null;
                                return HandleResult.Error;
                            }
                            if (iPos + packetLen > iLen)//小于应该有的字节长度，先保存起来
                            {
                                var r = new byte[iLen - iPos];
                                System.Buffer.BlockCopy(surplusBuffer, iPos, r, 0, iLen - iPos);
                                surplusBuffer = r;
                                break;
                            }
                            else
                            {
                                // Only the result of the last frame handled in this callback is
                                // returned.
                                result = ProcessRxPackage(surplusBuffer, iPos);
                                iPos += packetLen;

                                // When the buffer ends exactly on a frame boundary nothing is
                                // kept, and iLen = 0 ends the loop.
                                if (iPos == iLen)
                                {
                                    surplusBuffer = null;
                                    iLen = 0;
                                }
                                else//余留一部分数据，下次从这个位置开始处理。
                                {

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                AddMsg(string.Format("{0}, {1} exception " + ee.Message + "\n" + ee.StackTrace, strIP, iPort), ERROR);
            }
            return result;
        }

        /// <summary>
        /// Copies one whole frame out of Buf at Pos and routes it by its first byte. Read and write
        /// replies go to QueueRecv for the caller blocked in ReadData or WriteData. Uploads go to
        /// QueueAutoUpdate for ThreadFunc. Any other code is dropped without a log.
        /// </summary>
        private HandleResult ProcessRxPackage(byte[] Buf, int Pos)
        {
            HandleResult result = HandleResult.Ok;
            try  
            {
                int packetLen = BitConverter.ToInt16(Buf, Pos + 1);
                if (packetLen > 0)
                {
                    byte[] buf = new byte[packetLen];
                    Array.Copy(Buf, Pos, buf, 0, packetLen);

                    switch (Buf[Pos])
                    {
                        case (byte)uInstrument.enumCOMMAND.CT_FuncCode_ReadRet:
                        case (byte)uInstrument.enumCOMMAND.CT_FuncCode_WriteRet:
                            {
                                QueueRecv.Enqueue(buf);
                                // RcvEvent is an AutoResetEvent, so one Set releases one waiting
                                // WaitOne.
                                RcvEvent.Set();
                                String strPkg = BitConverter.ToString(buf).Replace('-', ' ');
                                String strMsgR = string.Format("RX Len:{1} :{0},IP:{2},Port:{3}  ", strPkg, buf.Length, strIP, iPort);
                                AddMsg(strMsgR, NETWORK);
                            }
                            break;
                        case (byte)uInstrument.enumCOMMAND.CT_FuncCode_NONE_REG: //自动上传内容
                        case (byte)uInstrument.enumCOMMAND.CT_FuncCode_AuotUpdate: //广播上传内容
                            {
                                String strPkg = BitConverter.ToString(buf).Replace('-', ' ');
                                String strMsgR = string.Format("RX Len:{1} :{0},IP:{2},Port:{3}  ", strPkg, buf.Length, strIP, iPort);
                                // Upload frames are logged later in ThreadFunc, and only while
                                // bEnNetAutoUploadPackLog is on.
                                QueueAutoUpdate.Enqueue(buf);
                            }
                            break;
                    }
                }
               
            }
            catch (Exception ee)
            {
                AddMsg(string.Format("{0}, {1} exception " + ee.Message + "\n" + ee.StackTrace, strIP, iPort), ERROR);
            }
            return result;
        }

    
        #endregion
        #endregion

        #region =============2 协议相关函数=============列表刷新数据处理函数 （属于MEDP特有协议的处理）
        /// <summary>
        /// Worker body that runs on a thread-pool thread. Each turn it waits 1 ms on EventShutdown,
        /// which both checks for shutdown and keeps it from spinning, and then handles at most one
        /// queued upload.
        /// </summary>
        private void ThreadFunc()
        {
            bThreadDead = false;
            EntCount++;
            byte[] readonboardBuf;
            Debug.WriteLine("IP:{0} Port:{1}  收发线程启动.",strIP,iPort);
            while (true)
            {
                // A dropped link also ends the worker; after a later connect,
                // StartAutoUpdateThread has to be called again.
                if (!bConnect)
                    break;
                // The wait returns true once shutdown is signalled, which ends the loop.
                bool bShutdown = EventShutdown.WaitOne(1, false);
                if (!bShutdown)
                {
                    if (QueueAutoUpdate.TryDequeue(out readonboardBuf))
                    {
                        if (bEnNetAutoUploadPackLog)
                        {
                            String strPkg = BitConverter.ToString(readonboardBuf).Replace('-', ' ');
                            String strMsgR = string.Format("RX Len:{1} :{0},IP:{2},Port:{3}  ", strPkg, readonboardBuf.Length, strIP, iPort);
                            AddMsg(strMsgR, NETWORK);
                        }
                        // The first byte picks the handler: non-register uploads go to the virtual
                        // ProcessNonRegUpdateData, and all other uploads go to the parser below.
                        if (readonboardBuf[0] == (byte)uInstrument.enumCOMMAND.CT_FuncCode_NONE_REG)
                        {
                            ProcessNonRegUpdateData(readonboardBuf);
                        }
                        else
                        {
                            ProcessAutoUpdateData(readonboardBuf);
                        }
                    }
                }
                else
                    break;
            }
            while (QueueAutoUpdate.Count > 0) QueueAutoUpdate.TryDequeue(out readonboardBuf);
            // Uploads still queued at exit were discarded just above. bThreadDead is set last, so
            // StoptAutoUpdateThread returns only after the worker is done.
            EntCount--;
            bThreadDead = true;
        }
        /// <summary>
        /// 非注册上传信息,地址(21)+窗口(2)+数据(X)+CRC(2)；备注：X=窗口×2
        /// </summary>
        /// <param name="recvBuff"></param>
        protected virtual void ProcessNonRegUpdateData(byte[] recvBuff)
        {
   
        }
        /// <summary>
        /// Parses an upload frame. The template id is built from byte 4 (low) and byte 5 (high),
        /// the window size is the word at index 6, and the data starts at index 9 with 4 bytes per
        /// window unit. Example: a window of 3 needs 12 data bytes, so the frame must be at least
        /// 21 bytes long; a 20-byte frame is logged as too short and dropped.
        /// </summary>
        private void ProcessAutoUpdateData(byte[] RecvBuff)
        {
            if (RecvBuff == null || RecvBuff.Length < 9)
                return;
            int iTemplateID = (RecvBuff[5] << 8) + RecvBuff[4];
            int iStat = 9;
            int iWINSIZEIndex = 6; //读取长度
            int rWinSize = uInstrument.ParseWord(RecvBuff, iWINSIZEIndex, true);
            // The long cast keeps rWinSize * 4 from overflowing int before the comparison.
            if (rWinSize < 0 || (long)rWinSize * 4 > RecvBuff.Length - iStat)
            {
                AddMsg(string.Format("{0}, {1} auto upload length {2} exceeds packet length {3}", strIP, iPort, rWinSize, RecvBuff.Length), ERROR);
                return;
            }
            byte[] Buf = new byte[rWinSize * 4];
            Array.Copy(RecvBuff, iStat, Buf, 0, rWinSize * 4);
            ProcessAutoUpdateData(iTemplateID, Buf);
        }

        /// <summary>
        /// Reset comes first so a shutdown signalled by an earlier stop or close does not end the
        /// new worker at once.
        /// </summary>
        public void StartAutoUpdateThread()
        { 
            EventShutdown.Reset();
            ThreadPool.QueueUserWorkItem((object param) => (param as PGDriver).ThreadFunc(), this);
        }

        /// <summary>
        /// Blocks the caller until ThreadFunc sets bThreadDead, for at most 10000 turns of 10 ms
        /// each, about 100 seconds. It signals again and pumps Windows Forms messages on every
        /// turn, so a UI-thread caller keeps processing messages while it waits.
        /// </summary>
        public void StoptAutoUpdateThread()
        {
            int iCnt = 0;
            // Signalled first, so a worker that has not started yet exits as soon as it does.
            EventShutdown.Set();
            while (!bThreadDead && iCnt++ < 10000)
            {
                EventShutdown.Set();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Hook for derived classes; receives the template id and the data bytes cut from an upload
        /// frame.
        /// </summary>
        public virtual void ProcessAutoUpdateData(int regAddr, byte[] buf)
        {

        }
        #endregion


        #region =============3 事件处理==============
        /// <summary>
        /// Raises EventStateUpdate on the calling thread. Copying the delegate first means a
        /// concurrent remove cannot null it between the check and the call.
        /// </summary>
        protected virtual void OnEventStageChange(EventArgs e)
        {
            EventHandler<EventArgs> handler = m_EventStateUpdate;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<StateEventArgs> EventConnectStageChange;
        protected event EventHandler<EventArgs> m_EventStateUpdate;
        public event EventHandler<EventArgs> EventStateUpdate
        {
            add
            {
                // Adding a handler that is already in the invocation list is ignored, so each
                // handler runs at most once per raise.
                if (m_EventStateUpdate == null || !m_EventStateUpdate.GetInvocationList().Contains(value))
                {
                    m_EventStateUpdate += value;
                }
            }
            remove
            {
                m_EventStateUpdate -= value;
            }
        }
        #endregion


        /// <summary>
        /// Raises EventConnectStageChange only on a real change, on whichever thread called, which
        /// may be a socket callback or the reconnect timer thread.
        /// </summary>
        public void SetAppState(AppState state)
        {
            if (appState != state)
            {
                appState = state;
                if (EventConnectStageChange != null)
                {
                    var e = new StateEventArgs(appState);
                    EventConnectStageChange?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// Runs once for each ProcessClose that re-arms the timer. Attempts stop once ReconnectCnt
        /// reaches MaxReConnectCnt, while ProcessConnect and ProcessReceive reset the count to 0.
        /// The failure message appears whenever the count is still above zero after the attempt,
        /// that is, when no connect or receive reset it during ReConnect.
        /// </summary>
        private void Timers_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (bAutoConnect && ReconnectCnt < MaxReConnectCnt)
            {
                ReConnect();
            }
            if (ReconnectCnt > 0)
            {
                //接下来还有小于TimerAutoReconnect.Interval ms的超时报警(可以等后面的那个吧)
                AddMsg(string.Format("{0}, {1}   > [reconnect {2} Fail!]", strIP, iPort, ReconnectCnt), ERROR);
            }
            ReconnectCnt++;
        }

        #region 主机上电启动，而设备未上电，部分设备连接情况不稳定优化增加
        private int ReconnectCnt = 0;
        /// <summary>
        /// Upper bound on ReconnectCnt below which Timers_Timer_Elapsed still calls ReConnect.
        /// </summary>
        private readonly int MaxReConnectCnt = 100;

        private bool ReConnect()
        {
            byte[] bb = null;
            while (QueueRecv.TryDequeue(out bb)) surplusBuffer = null; //清空所有的接受队列

            return openEX(strIP, iPort, RemoteID, 3, CommTimeOut);
        }

        #endregion
        /// <summary>
        /// Stops any pending reconnect timer, since the handshake shows the link is up.
        /// </summary>
        private void EnAutoConnect()
        {
            TimerAutoReconnect.Enabled = false;
            bAutoConnect = true;
        }

        /// <summary>
        /// Connect is called with async false, but success is only reported after the handshake
        /// callback sets EventConnect within timeout ms. bDebugWithOffline forces a true result even
        /// with no device present. Failures are logged and returned as false, never thrown to the
        /// caller.
        /// </summary>
        public virtual bool openEX(string LanIp, ushort LanPort, byte id, long Type = 3, int timeout = 5000, int retrycount = 0)
        {
            bool rst = false;
            try
            {
                // Stops any current link first, so calling openEX on an open link reconnects it.
                base.Stop();
                strIP = LanIp;
                iPort = LanPort;
                RemoteID = id;
                CommTimeOut = timeout;
                base.KeepAliveInterval = 5000;
                // Keep-alive time follows the reply timeout in milliseconds.
                base.KeepAliveTime = (uint)timeout;
                SetAppState(AppState.Starting);

                if (this.Connect(strIP, iPort, false) || bDebugWithOffline)
                {
                    #region  统一修改为等待应答连接
                    rst = EventConnect.WaitOne(timeout);
                    rst = rst | bDebugWithOffline;
                    // Reset after the wait so a handshake from this attempt cannot satisfy the
                    // next openEX call.
                    EventConnect.Reset();
                    if (rst)
                    {
                        AddMsg(string.Format("connect -> ({0}:{1}) OK ", strIP, iPort), TRACE);
                    }
                    // Any partial frame left from before the connect is dropped.
                    surplusBuffer = null;
                    #endregion
                }
                else
                {
                    SetAppState(AppState.Stoped);
                    // Thrown only to reach the catch below, which logs the message and returns
                    // false.
                    throw new Exception(string.Format("connect ->  {0},{1},Fail,ErrorCode {2}:{3}", LanIp, LanPort, ErrorCode, ErrorMessage));
                }
            }
            catch (Exception e)
            {
                AddMsg(e.Message, ERROR);
            }
            return rst;
        }

        /// <summary>
        /// Looks up LanIP in the device configuration and connects with that row's SystemID as
        /// station id. It returns false with no log when XMLFile is empty, and with an error log
        /// when the IP is not configured.
        /// </summary>
        public bool open(string LanIP, ushort Lanport, long Type = 3)
        {
            bool  rst = false;
            if (XMLFile != string.Empty)
            {
                dev.LoadConfig();
                DataRow[] mdr = dev.dsDeviceConfig.FindItem(CBrimerioDevice.DataSetDevcie .InstParam.LanIP , LanIP);
                if (mdr.Count() > 0)
                {
                    byte binSystemID = Convert.ToByte(dev.dsDeviceConfig.GetParam(mdr[0], CBrimerioDevice.DataSetDevcie.InstParam.SystemID));
                    rst = openEX(LanIP, Lanport, binSystemID, Type);
                }
                else
                    AddMsg("配置文件中无此IP，请先搜索设备，并保存配置文件", ERROR);
            }
            return rst;
        }


        public void AddMsg(string msg, int MsgLevel = TRACE)
        {
            // The event is raised on the calling thread, which is often a socket callback or
            // worker thread.
            if (!bEnNetPackLog && MsgLevel == NETWORK ) 
                return;
            LogEventArgs e = new LogEventArgs(msg,MsgLevel);
            EventLogMsg?.Invoke(this,e);
        }

        /// <summary>
        /// Calls each handler separately, so a handler that throws does not stop the rest. A
        /// handler whose target is an ISynchronizeInvoke that requires it runs on that target's
        /// thread through a blocking Invoke. ii is the handler's position and is used only in the
        /// failure log.
        /// </summary>
        private void EventFire<T>(EventHandler<T> evntHndlr, EventArgs e)
        {

            if (evntHndlr == null) return;

            int ii = 0;
            foreach (Delegate del in evntHndlr.GetInvocationList())
            {


                try
                {
                    System.ComponentModel.ISynchronizeInvoke syncInvoker = del.Target as System.ComponentModel.ISynchronizeInvoke;
                    if (syncInvoker == null) // if no ISynchronizeInvoke, just invoke it!
                    {
                        del.DynamicInvoke(new object[] { this, e });
                    }
                    else if (syncInvoker.InvokeRequired) // do they want a marshalled call 
                    {
                        syncInvoker.Invoke(del, new object[] { this, e });
                    }
                    else // we are on the same thread as the ISynchronizeInvoke - so just invoke it!
                    {
                        del.DynamicInvoke(new object[] { this, e });
                    }
                }
                catch (Exception ce)
                {
                    Debug.WriteLine(string.Format("EventFire failed delegate call " + "{0}.  Exception {1},{2}", ii, ce.ToString(), ce.StackTrace));
                }
                ii++;
            }
        }

        public void close()
        {
            // Auto reconnect and the timer are cleared before Stop, so a close callback that
            // follows does not schedule a reconnect.
            bAutoConnect = false;
            TimerAutoReconnect.Enabled = false;
            AddMsg(string.Format ("{0}:{1} workstation > [{2},Disconnect]", strIP, iPort, ConnectionId), TRACE);
            if (bConnect)
            {
                base.Stop();
            }
            SetAppState(AppState.Stoped);
            // Raised whether or not a link was open.
            OnEventStageChange(new EventArgs());
        }
        /// <summary>
        /// strdescrpt is always empty here, so address 100 yields the register prefix followed by
        /// ",100".
        /// </summary>
        private string GetRegDescript(int iAddr)
        {
            string strRstMsg = string.Empty;
            string strdescrpt = string.Empty;
            strRstMsg = string.Format("寄存器{0},{1}", strdescrpt, iAddr);
            return strRstMsg;
        }

        /// <summary>
        /// Sends one write frame and, when an acknowledgement is wanted, waits on RcvEvent for the
        /// matching reply. The frame is sent once; the do loop repeats only the waiting and
        /// checking, for at most three passes while Rst is false. Without an acknowledgement, the
        /// result is simply whether Send succeeded.
        /// </summary>
        private bool WriteData(int RegAddr, byte[] Buf, bool bWaitACK = false)
        {
            // This value is returned as is only if an exception hits before Send; otherwise Send
            // overwrites it.
            bool Rst = !bWaitACK;
            if (MustWaitACK ) {
                bWaitACK = true;
            }
            int iCnt = 0;
            String strErr = string.Empty;
            try
            {
                lock (AckObject)
                {
                    byte ucReqON = 0x00;

                    // The frame carries 0xff when no acknowledgement will be awaited and 0x00 when
                    // one will.
                    if (!bWaitACK)
                    {
                        ucReqON = 0xff;
                    }
                    int iSendLen = uInstrument.FmtWDataCmd(RemoteID, (ushort)RegAddr, Buf, (ushort)Buf.Length, ref SendBuf, ucReqON);
                    // Reset before Send so a signal left from an earlier reply is not taken as
                    // this write's acknowledgement.
                    RcvEvent.Reset();
                    // When not connected, the code pauses 100 ms and then tries Send anyway.
                    if (!bConnect)
                    {
                        Thread.Sleep(100);
                    }
                    Rst = Send(SendBuf, iSendLen);
                    string mss = ("写" + GetRegDescript(RegAddr));
                    AddMsg(mss, NETWORK);
                    do
                    {
                        if (Rst & bWaitACK)
                        {
                            bool blEn = false;
                            while (!blEn)
                            {
                                Stopwatch ssw = new Stopwatch();//开始计时
                                ssw.Start();
                                // Each pass waits up to CommTimeOut ms for the next reply.
                                Rst = RcvEvent.WaitOne(CommTimeOut);
                                ssw.Stop();
                                AddMsg("TX 等待了" + ssw.ElapsedMilliseconds + "ms", NETWORK);
                                if (Rst)
                                {
                                    byte[] BufR = null;
                                    bool bRst = QueueRecv.TryPeek(out BufR);
                                    if (bRst)
                                    {
                                        QueueRecv.TryDequeue(out BufR);
                                        // A reply that fails this check is consumed, and the loop
                                        // waits again with a fresh timeout for another one.
                                        Rst = uInstrument.CheckRWACK(RemoteID, (ushort)RegAddr, ref BufR, BufR.Length, true) > 0;
                                        if (Rst)
                                        {
                                            string tempStr = string.Empty;//根据写命令类型判断处理是否异常如果是写类的命令需要判断是否异常
                                            // Second check on an accepted reply; on failure its
                                            // text is logged and kept as the error.
                                            Rst = uInstrument.WriteNotOverflow(RemoteID, (ushort)RegAddr, ref BufR, BufR.Length,ref tempStr);
                                            if (!Rst)
                                            {
                                                AddMsg(tempStr, ERROR);
                                                strErr = tempStr;
                                            }else
                                            {
                                                strErr =String.Empty;
                                            }
                                            blEn = true;
                                            break;
                                        }
                                        else
                                        { //数据校验出错重试
                                            strErr = string.Format("{0},应答校验错误", RegAddr);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        strErr = string.Format("{0},QueueRecv TryPeek失败 ", RegAddr);
                                        break;
                                    }
                                }
                                else
                                {
                                    strErr = string.Format("{0},写入应答超时", RegAddr);
                                    AddMsg(strErr, ERROR);
                                    break;
                                }
                            }

                        }
                        iCnt++;

                    } while (!Rst && iCnt < 3);
                }
            }
            catch (Exception ee)
            {
                AddMsg(strErr + ee.ToString(), ERROR);
            }
            finally
            {
                // The last error text is logged once more here, after any log made where it arose.
                if (strErr != string.Empty)
                    AddMsg(strErr, ERROR);
            }
            return Rst;
        }

        /// <summary>
        /// Empties QueueRecv and clears RcvEvent so no stale reply answers the next request; while
        /// in Starting it also pauses 100 ms.
        /// </summary>
        private void ClearQueue()
        {
            int iRecCnt = 0;
            byte[] bb = null;
            while (QueueRecv.TryPeek(out bb))
            {
                QueueRecv.TryDequeue(out bb);
                iRecCnt++;
            }
            if (iRecCnt > 0)
                AddMsg(string.Format("清除接受缓冲RecCnt = {0}", iRecCnt));
            RcvEvent.Reset();
            if (appState == AppState.Starting)
               System.Threading.Thread.Sleep(100); //等待100毫秒 关于这句话要加可以参考：pollModual 1.20版 2.3.1章节
        }

        /// <summary>
        /// Buf's length sets how many bytes are requested, and the reply data is written into Buf.
        /// Replies that fail the check with any result other than -5 are discarded and the next
        /// queued reply is tried; a result of -5 ends the read with a check error logged.
        /// </summary>
        private bool ReadData(int RegAddr, ref byte[] Buf)
        {
            bool Rst = false;

            String strErr = string.Empty;
            byte[] BufR = null;
            try
            {
                lock (AckObject)
                {
       
                    // 255 bytes is the room given to FmtRDataCommand for the request frame.
                    byte[] sendBuff = new byte[byte.MaxValue];
                    int iSendLen = uInstrument.FmtRDataCommand(RemoteID, (ushort)RegAddr, (ushort)Buf.Length, sendBuff);
                    if (!bConnect)
                    {
                        Thread.Sleep(100);
                    }
                    // Reset just before Send so only a reply that arrives after this request can
                    // release the wait.
                    RcvEvent.Reset();
                    Rst = Send(sendBuff, iSendLen);  //5us以下
                    string mss = ("读" + GetRegDescript(RegAddr));
                    AddMsg(mss, NETWORK);
                    if (Rst)
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        Rst = RcvEvent.WaitOne(CommTimeOut);
                        if (Rst)
                        {
                            bool blEn = false;
                            while (!blEn)
                            {
                                // On a later turn, after a reply was discarded, the queue may be
                                // empty, so the loop pauses 50 ms and waits again; a second
                                // timeout ends the read with a warning.
                                if (QueueRecv.Count == 0 ) { Thread.Sleep(50); Rst = RcvEvent.WaitOne(CommTimeOut); if(!Rst) { 
                                        string strInfo = (CommTimeOut + 50) + "ms了,等待的报文还没有来到?";
                                        AddMsg(strInfo, WARNING);
                                        break;
                                    } }
                                bool bRst = QueueRecv.TryPeek(out BufR);
                                if (bRst)
                                {
                                    QueueRecv.TryDequeue(out BufR);
                                    short rstkk = uInstrument.CheckRWACK(RemoteID, (ushort)RegAddr, ref BufR, BufR.Length, false);
                                    Rst = rstkk > 0;
                                    if (Rst)
                                    {
                                        // _ParseByte copies the reply data into Buf; if it fails,
                                        // the loop moves on to the next reply.
                                        Rst = uInstrument._ParseByte(ref Buf, BufR);
                                        if (Rst)
                                        {
                                            strErr =string.Empty;
                                            blEn = true; 
                                            sw.Stop();
                                            AddMsg("TX 等待了" + sw.ElapsedMilliseconds + "ms", NETWORK);

                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (rstkk == -5) {
                                            AddMsg("应答校验错误", ERROR);
                                            strErr = string.Format(mss + "读寄存器{0}应答校验错误", RegAddr);
                                            break; 
                                        } 
                                    }
                                }
                                else
                                {
                                    strErr = string.Format(mss + "读寄存器{0} QueueRecv 获取失败", RegAddr);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            strErr = string.Format(mss + "读寄存器{0}接收超时", RegAddr);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                AddMsg(ee.Message + "\n" + ee.StackTrace, ERROR);
            }
            finally
            {
                if (strErr != string.Empty)
                    AddMsg(strErr, ERROR);
            }
            return Rst;
        }


        
        /// <summary>
        /// Sends the four bytes of regValue in the machine's byte order.
        /// </summary>
        public bool WriteInt(int regAddr, int regValue, bool bWaitACK = false)
        {
            bool rst = false;
            byte[] outbuf = BitConverter.GetBytes(regValue);
            rst = WriteData(regAddr, outbuf, bWaitACK);
            return rst;
        }
        /// <summary>
        /// The incoming value only sizes the 4-byte buffer; regValue is overwritten from the buffer
        /// even when the read fails.
        /// </summary>
        public bool ReadInt(int regAddr, ref int regValue)
        {
            bool rst = false;
            byte[] outbuf = BitConverter.GetBytes(regValue);
            rst = ReadData(regAddr, ref outbuf);
            regValue = BitConverter.ToInt32(outbuf, 0);
            return rst;
        }
        /// <summary>
        /// Same layout as WriteInt, with the four bytes of an unsigned value.
        /// </summary>
        public bool WriteUint(int regAddr, uint regValue, bool bWaitACK = false)
        {
            bool rst = false;
            byte[] outbuf = BitConverter.GetBytes(regValue);
            rst = WriteData(regAddr, outbuf, bWaitACK);
            return rst;
        }
        /// <summary>
        /// As with ReadInt, regValue is rebuilt from the buffer whatever ReadData returns.
        /// </summary>
        public bool ReadUint(int regAddr, ref uint regValue)
        {
            bool rst = false;
            byte[] outbuf = BitConverter.GetBytes(regValue);
            rst = ReadData(regAddr, ref outbuf);
            regValue = BitConverter.ToUInt32(outbuf, 0);
            return rst;
        }
        /// <summary>
        /// Sends the four bytes of the IEEE single-precision value.
        /// </summary>
        public bool WriteFloat(int regAddr, float regValue, bool bWaitACK = false)
        {
            bool rst = false;
            byte[] outbuf = BitConverter.GetBytes(regValue);
            rst = WriteData(regAddr, outbuf, bWaitACK);
            return rst;
        }
        /// <summary>
        /// As with ReadInt, the four bytes are read back as a float whatever ReadData returns.
        /// </summary>
        public bool ReadFloat(int regAddr, ref float regValue)
        {
            bool rst = false;
            byte[] outbuf = BitConverter.GetBytes(regValue);
            rst = ReadData(regAddr, ref outbuf);
            regValue = BitConverter.ToSingle(outbuf, 0);
            return rst;
        }
        /// <summary>
        /// 默认线圈模式
        /// </summary>
        /// <param name="regAddr"></param>
        /// <param name="regValue"></param>
        /// <param name="bWaitACK"></param>
        /// <returns></returns>
        public bool WriteString(int regAddr, int MaxLen, string regValue,bool bWaitACK = false)
        {
            bool rst = false;
            // The buffer is always MaxLen bytes and zero-filled. Text longer than MaxLen is
            // truncated and then has no terminating zero.
            byte[] outbuf = new byte[MaxLen];
            // Appending the terminator first lets it fit whenever the text is shorter than MaxLen.
            // Example: MaxLen 8 with "AB" sends 41 42 00 followed by five zero bytes. Non-ASCII
            // characters become '?' under ASCII encoding.
            regValue = regValue + "\0";
            int iLen = outbuf.Length;
            iLen = iLen < regValue.Length ? iLen : regValue.Length;
            Encoding.ASCII.GetBytes(regValue, 0, iLen, outbuf, 0);
            rst = WriteData(regAddr, outbuf, bWaitACK);
            return rst;
        }

        /// <summary>
        /// Reads strLen bytes as ASCII. Example: strLen 8 with bytes 41 42 00 and five zeros gives
        /// "AB". regValue is set even when ReadData fails.
        /// </summary>
        public bool ReadString(int regAddr, int strLen, ref string regValue)
        {
            bool rst = false;
            try
            {
                byte[] outbuf = new byte[strLen];
                rst = ReadData(regAddr, ref outbuf);
                regValue = Encoding.ASCII.GetString(outbuf);
                int r = regValue.IndexOf('\0');
                // The string is cut at the first zero byte.
                regValue = r >= 0 ? regValue.Substring(0, r) : regValue;
            }
            catch (Exception ee)
            {
                AddMsg(ee.Message + "\n" + ee.StackTrace, ERROR);
            }
            return rst;
        }

        /// <summary>
        /// Copies the first count elements, 4 bytes each, so count 3 sends 12 bytes. A count beyond
        /// the length of value makes BlockCopy throw, which is logged and returns false.
        /// </summary>
        public bool WriteUintArray(int regAddr, uint[] value,int count,bool bWaitACK = false)
        {
            bool rst = false;
            try
            {
                int ii = Marshal.SizeOf(typeof(uint)) * count;
                byte[] outbuf = new byte[ii];
                System.Buffer.BlockCopy(value, 0, outbuf, 0, ii);
                rst = WriteData(regAddr, outbuf, bWaitACK);
            }
            catch (Exception ee)
            {
                AddMsg(ee.Message + "\n" + ee.StackTrace, ERROR);
            }
            return rst;
        }
        /// <summary>
        /// Fills the first count elements of value in place; the bytes are copied even when
        /// ReadData returns false.
        /// </summary>
        public bool ReadUintArray(int regAddr, uint[] value,int count )
        {
            bool rst = false;
            try
            {
                int ii = Marshal.SizeOf(typeof(uint)) * count;
                byte[] outbuf = new byte[ii];
                rst = ReadData(regAddr, ref outbuf);
                System.Buffer.BlockCopy(outbuf, 0, value, 0, ii);
            }
            catch (Exception ee)
            {
                AddMsg(ee.Message + "\n" + ee.StackTrace, ERROR);
            }
            return rst;
        }

     
        #endregion
    }

}
