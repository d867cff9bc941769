// Stand-in for the PG controller boards, which are hardware. It simulates the boards named on its
// command line, each as IP,SystemID,MAC (for example 10.77.0.10,1,02-00-00-00-00-0A), on port 7000
// over UDP (broadcast and unicast) and TCP, with its own frame code:
//   [0] 0x1A read / 0x1B write, [1..2] length LE, [3] system ID, [4..5] register LE, [6..7] count LE,
//   a write then [8] reply flag (0x00 wants a reply, 0xFF not) and count*4 data bytes,
//   then a 16-bit byte sum LE (taken with its own slot zero) and 0x0A 0x0D.
// Replies: 0x8A read (one byte at [8], data from [9]), 12-byte 0x8B write, 0x8C pushed registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BoardStandIn
{
    internal class Board
    {
        public const int Port = 7000;
        const int RegVersion = 0xF800, RegCPUID = 0xF809, RegReboot = 0xF81F, RegMAC = 0xF822, RegIP = 0xF824,
            RegNetMask = 0xF825, RegNetGate = 0xF826, RegCompileTime = 0xF9C6, RegUnlock = 0xF9CC;
        const int RegAutoUpload = 2309, RegPushFirst = 300, PushCount = 24;
        static readonly int[] Protected = { RegMAC, RegMAC + 1, RegIP, RegNetMask, RegNetGate };

        public readonly byte SystemID;
        private readonly byte[] regs = new byte[0x10000 * 4];
        private readonly Dictionary<int, byte[]> pending = new Dictionary<int, byte[]>();
        private readonly object regLock = new object();
        private readonly List<Socket> tcpClients = new List<Socket>();
        private bool unlocked;
        private Socket udp;
        private Socket listener;

        public Board(IPAddress ip, byte systemID, byte[] mac)
        {
            SystemID = systemID;
            byte[] ipBytes = ip.GetAddressBytes();
            PutText(RegVersion, 9, "PGBOARD_SIM_V1.00");
            Array.Copy(mac, 0, regs, RegCPUID * 4, 6);
            Array.Copy(ipBytes, 0, regs, RegCPUID * 4 + 6, 4);
            regs[RegCPUID * 4 + 11] = systemID;
            Array.Copy(mac, 0, regs, RegMAC * 4, 6);
            Array.Copy(ipBytes, 0, regs, RegIP * 4, 4);
            Array.Copy(new byte[] { 255, 255, 255, 0 }, 0, regs, RegNetMask * 4, 4);
            Array.Copy(new byte[] { ipBytes[0], ipBytes[1], ipBytes[2], 1 }, 0, regs, RegNetGate * 4, 4);
            PutText(RegCompileTime, 6, "2026-12-01 08:00:00");
        }

        private void PutText(int reg, int count, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            Array.Copy(b, 0, regs, reg * 4, Math.Min(b.Length, count * 4));
        }

        private byte[] Reg(int reg, int len)
        {
            byte[] b = new byte[len];
            Array.Copy(regs, reg * 4, b, 0, len);
            return b;
        }

        public IPAddress IP => new IPAddress(Reg(RegIP, 4));

        public void Start()
        {
            IPEndPoint ep = new IPEndPoint(IP, Port);
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            udp.Bind(ep);
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Bind(ep);
            listener.Listen(8);
            Socket u = udp, l = listener;
            Run(() => Program.UdpLoop(u, new[] { this }));
            Run(() => AcceptLoop(l));
            Console.WriteLine("board {0} ID {1} MAC {2} listening", IP, SystemID, BitConverter.ToString(Reg(RegMAC, 6)));
        }

        private static void Run(ThreadStart loop) => new Thread(loop) { IsBackground = true }.Start();

        /// <summary>
        /// Closes the sockets and every TCP connection, takes the pending network values and
        /// listens again, at the new IP where one was written.
        /// </summary>
        private void Reboot()
        {
            lock (regLock)
            {
                udp.Close();
                listener.Close();
                lock (tcpClients)
                {
                    foreach (Socket s in tcpClients) { try { s.Shutdown(SocketShutdown.Both); } catch (SocketException) { } s.Close(); }
                    tcpClients.Clear();
                }
                foreach (var p in pending) Array.Copy(p.Value, 0, regs, p.Key * 4, 4);
                pending.Clear();
                unlocked = false;
            }
            Console.WriteLine("board ID {0} reboots", SystemID);
            Start();
        }

        /// <summary>
        /// Answers one frame, or returns null when the frame is not for this board or wants no
        /// reply. reboot is set when the frame asked for a reboot that the board takes.
        /// </summary>
        public byte[] Handle(byte[] f, int len, out bool reboot)
        {
            reboot = false;
            if (len < 12 || Frame.Word(f, 1) != len || f[3] != SystemID || f[len - 2] != 0x0A || f[len - 1] != 0x0D)
                return null;
            if (Frame.Sum(f, len) != Frame.Word(f, len - 4))
                return null;
            int reg = Frame.Word(f, 4), count = Frame.Word(f, 6);
            lock (regLock)
            {
                if (f[0] == 0x1A)
                {
                    if ((reg + count) * 4 > regs.Length) return null;
                    return Frame.Build(0x8A, SystemID, reg, count, regs, reg * 4, count * 4);
                }
                if (f[0] != 0x1B || len < 13 + count * 4) return null;
                byte[] data = new byte[count * 4];
                Array.Copy(f, 9, data, 0, data.Length);
                if (reg == RegUnlock)
                {
                    if (!data.Take(6).SequenceEqual(Reg(RegMAC, 6))) return null;
                    unlocked = true;
                }
                else if (reg == RegReboot || Protected.Contains(reg))
                {
                    if (!unlocked) return null;
                    if (reg == RegReboot) reboot = true;
                    else for (int i = 0; i < count; i++) pending[reg + i] = data.Skip(i * 4).Take(4).ToArray();
                }
                else
                {
                    if ((reg + count) * 4 > regs.Length) return null;
                    Array.Copy(data, 0, regs, reg * 4, data.Length);
                }
            }
            return f[8] == 0x00 ? Frame.Build(0x8B, SystemID, reg, count, null, 0, 0) : null;
        }

        /// <summary>
        /// Answers a frame and sends the answer from this board's own address, then reboots when
        /// asked.
        /// </summary>
        public void Reply(byte[] f, int len, EndPoint to)
        {
            bool reboot;
            byte[] answer = Handle(f, len, out reboot);
            try
            {
                if (answer != null) udp.SendTo(answer, to);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
            if (reboot) Reboot();
        }

        private void AcceptLoop(Socket l)
        {
            while (true)
            {
                Socket s;
                try { s = l.Accept(); }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { return; }
                lock (tcpClients) tcpClients.Add(s);
                Run(() => TcpLoop(s));
                Run(() => PushLoop(s));
            }
        }

        private void TcpLoop(Socket s)
        {
            byte[] buf = new byte[0];
            byte[] chunk = new byte[4096];
            try
            {
                int n;
                while ((n = s.Receive(chunk)) > 0)
                {
                    buf = buf.Concat(chunk.Take(n)).ToArray();
                    int len;
                    while (buf.Length >= 3 && buf.Length >= (len = Math.Max(3, Frame.Word(buf, 1))))
                    {
                        bool reboot;
                        byte[] answer = Handle(buf, len, out reboot);
                        buf = buf.Skip(len).ToArray();
                        if (answer != null) lock (s) s.Send(answer);
                        if (reboot) { Reboot(); return; }
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
            lock (tcpClients) tcpClients.Remove(s);
            s.Close();
        }

        /// <summary>
        /// While register 2309 is not zero, pushes registers 300..323 every 100 ms.
        /// </summary>
        private void PushLoop(Socket s)
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(100);
                    byte[] push = null;
                    lock (regLock)
                    {
                        if (BitConverter.ToInt32(regs, RegAutoUpload * 4) != 0)
                            push = Frame.Build(0x8C, SystemID, RegPushFirst, PushCount, regs, RegPushFirst * 4, PushCount * 4);
                    }
                    if (push != null) lock (s) s.Send(push);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
        }
    }

    internal static class Frame
    {
        public static int Word(byte[] b, int pos) => b[pos] | (b[pos + 1] << 8);

        // Byte sum of the whole frame with the checksum slot taken as zero.
        public static int Sum(byte[] f, int len)
        {
            int sum = 0;
            for (int i = 0; i < len; i++)
                if (i != len - 4 && i != len - 3) sum += f[i];
            return sum & 0xFFFF;
        }

        /// <summary>
        /// A reply laid out as [code][len][ID][reg][count], then for data replies one byte and the
        /// data, then checksum and 0x0A 0x0D. A write acknowledgement carries no data and is 12
        /// bytes.
        /// </summary>
        public static byte[] Build(byte code, byte id, int reg, int count, byte[] src, int offset, int dataLen)
        {
            int head = src == null ? 8 : 9;
            byte[] f = new byte[head + dataLen + 4];
            f[0] = code;
            f[1] = (byte)f.Length; f[2] = (byte)(f.Length >> 8);
            f[3] = id;
            f[4] = (byte)reg; f[5] = (byte)(reg >> 8);
            f[6] = (byte)count; f[7] = (byte)(count >> 8);
            if (src != null) Array.Copy(src, offset, f, 9, dataLen);
            f[f.Length - 2] = 0x0A; f[f.Length - 1] = 0x0D;
            int sum = Sum(f, f.Length);
            f[f.Length - 4] = (byte)sum; f[f.Length - 3] = (byte)(sum >> 8);
            return f;
        }
    }

    internal static class Program
    {
        /// <summary>
        /// Each received datagram goes to every board given; the ones it is for answer it.
        /// </summary>
        public static void UdpLoop(Socket s, Board[] boards)
        {
            byte[] buf = new byte[2048];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = s.ReceiveFrom(buf, ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                foreach (Board b in boards) b.Reply((byte[])buf.Clone(), n, from);
            }
        }

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: BoardStandIn.exe IP,SystemID,MAC [IP,SystemID,MAC ...]");
                return 2;
            }
            Board[] boards = args.Select(a => a.Split(',')).Select(p => new Board(IPAddress.Parse(p[0]), byte.Parse(p[1]),
                p[2].Split('-').Select(h => Convert.ToByte(h, 16)).ToArray())).ToArray();
            Socket broadcast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            broadcast.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            broadcast.Bind(new IPEndPoint(IPAddress.Any, Board.Port));
            foreach (Board b in boards) b.Start();
            new Thread(() => UdpLoop(broadcast, boards)) { IsBackground = true }.Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
