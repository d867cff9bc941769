// Stand-in for the HP-Socket C# binding (HPSocketCS), which no package registry serves.
// It holds only what CTCPInterface calls, written on System.Net.Sockets: one blocking TCP
// connection, a receive thread that hands each chunk to OnReceive, and the close callback.
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace HPSocketCS
{
    public enum HandleResult { Ok, Ignore, Error }

    public enum SocketOperation { Unknown, Connect, Send, Receive, Close }

    public class TcpClientEvent
    {
        public delegate HandleResult OnPrepareConnectEventHandler(TcpClient sender, IntPtr socket);
        public delegate HandleResult OnConnectEventHandler(TcpClient sender);
        public delegate HandleResult OnHandShakeEventHandler(TcpClient sender);
        public delegate HandleResult OnSendEventHandler(TcpClient sender, byte[] bytes);
        public delegate HandleResult OnReceiveEventHandler(TcpClient sender, byte[] bytes);
        public delegate HandleResult OnCloseEventHandler(TcpClient sender, SocketOperation enOperation, int errorCode);
    }

    public class TcpClient
    {
        public event TcpClientEvent.OnPrepareConnectEventHandler OnPrepareConnect;
        public event TcpClientEvent.OnConnectEventHandler OnConnect;
        public event TcpClientEvent.OnHandShakeEventHandler OnHandShake;
        public event TcpClientEvent.OnSendEventHandler OnSend;
        public event TcpClientEvent.OnReceiveEventHandler OnReceive;
        public event TcpClientEvent.OnCloseEventHandler OnClose;

        public uint KeepAliveTime { get; set; }
        public uint KeepAliveInterval { get; set; }
        public IntPtr ConnectionId { get; private set; } = IntPtr.Zero;
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; } = string.Empty;

        private Socket socket;
        private static long lastConnectionId;

        /// <summary>
        /// Connects synchronously; async is accepted for the signature only. OnPrepareConnect gets
        /// the socket handle before the connect, OnConnect and OnHandShake follow once it is up.
        /// </summary>
        public bool Connect(string address, ushort port, bool async = false)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                OnPrepareConnect?.Invoke(this, s.Handle);
                // KeepAliveTime only decides whether keep-alive is on here, and neither it nor
                // KeepAliveInterval sets any timing. HP-Socket applies both values as the
                // connection's keep-alive time and interval.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, KeepAliveTime > 0);
                s.Connect(address, port);
            }
            catch (SocketException ex)
            {
                s.Close();
                ErrorCode = (int)ex.SocketErrorCode;
                ErrorMessage = ex.Message;
                return false;
            }
            socket = s;
            ConnectionId = new IntPtr(Interlocked.Increment(ref lastConnectionId));
            OnConnect?.Invoke(this);
            OnHandShake?.Invoke(this);
            new Thread(() => ReceiveLoop(s)) { IsBackground = true }.Start();
            return true;
        }

        public bool Send(byte[] bytes, int length)
        {
            Socket s = socket;
            if (s == null) return false;
            try
            {
                s.Send(bytes, 0, length, SocketFlags.None);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return false;
            }
            byte[] sent = new byte[length];
            Array.Copy(bytes, sent, length);
            OnSend?.Invoke(this, sent);
            return true;
        }

        /// <summary>
        /// Ends an open connection and raises OnClose for it; does nothing when none is open.
        /// </summary>
        public bool Stop()
        {
            return CloseSocket(socket, SocketOperation.Close, 0);
        }

        public int SYSGetSocketOption(IntPtr sock, int level, int name, IntPtr value, ref int len)
        {
            Socket s = socket;
            // This stub answers only for its own connected socket handle and always writes four
            // bytes. HP-Socket's call passes any socket and the given buffer length through to
            // getsockopt.
            if (s == null || s.Handle != sock) return -1;
            Marshal.WriteInt32(value, (int)s.GetSocketOption((SocketOptionLevel)level, (SocketOptionName)name));
            len = 4;
            return 0;
        }

        private void ReceiveLoop(Socket s)
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                int n;
                try
                {
                    n = s.Receive(buffer);
                }
                catch (SocketException ex)
                {
                    CloseSocket(s, SocketOperation.Receive, (int)ex.SocketErrorCode);
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (n == 0)
                {
                    CloseSocket(s, SocketOperation.Close, 0);
                    return;
                }
                byte[] chunk = new byte[n];
                Array.Copy(buffer, chunk, n);
                // The HandleResult that OnReceive returns is ignored in this stub. HP-Socket
                // closes the connection when a receive handler returns Error.
                OnReceive?.Invoke(this, chunk);
            }
        }

        // Only the caller that takes s out of the field closes it, so OnClose fires once.
        private bool CloseSocket(Socket s, SocketOperation operation, int errorCode)
        {
            if (s == null || Interlocked.CompareExchange(ref socket, null, s) != s) return false;
            try { s.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            s.Close();
            OnClose?.Invoke(this, operation, errorCode);
            return true;
        }
    }
}
