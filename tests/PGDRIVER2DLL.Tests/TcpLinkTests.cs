using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace PGDRIVER2DLL.Tests
{
    /// <summary>
    /// The TCP register link to a stand-in board, inside the private network.
    /// </summary>
    public class TcpLinkTests
    {
        private class PushedDriver : PGDriver
        {
            public readonly ConcurrentQueue<Tuple<int, byte[]>> Pushed = new ConcurrentQueue<Tuple<int, byte[]>>();

            public override void ProcessAutoUpdateData(int regAddr, byte[] buf)
            {
                Pushed.Enqueue(Tuple.Create(regAddr, buf));
            }
        }

        private static T Open<T>(string[] board) where T : PGDriver, new()
        {
            T drv = new T();
            drv.dev.XMLFileName = PrivateNetwork.SavedConfig;
            Assert.True(drv.open(board[0], PrivateNetwork.Port));
            return drv;
        }

        private static bool WaitFor(Func<bool> done, int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void OpenTakesTheIDFromTheSavedConfigurationAndFailsWithoutABoard()
        {
            string[] board = PrivateNetwork.Boards[1];
            PGDriver drv = new PGDriver();
            drv.dev.XMLFileName = PrivateNetwork.SavedConfig;
            List<AppState> states = new List<AppState>();
            List<string> log = new List<string>();
            drv.EventConnectStageChange += (s, e) => states.Add(e.connectState);
            drv.EventLogMsg += (s, e) => log.Add(e.Msg);

            Assert.True(drv.open(board[0], PrivateNetwork.Port));
            Assert.True(drv.bConnect);
            Assert.Equal(Convert.ToByte(board[1]), drv.RemoteID);
            Assert.Equal("Starting,Started", string.Join(",", states));
            drv.close();
            Assert.False(drv.bConnect);

            Assert.False(drv.openEX(PrivateNetwork.PcIP, PrivateNetwork.Port, 1, 3, 500));
            Assert.Contains(log, m => m.StartsWith("connect ->  " + PrivateNetwork.PcIP) && m.Contains("Fail"));
            Assert.False(drv.open(PrivateNetwork.FreeIP(board[0], 50), PrivateNetwork.Port));
            Assert.Contains("配置文件中无此IP，请先搜索设备，并保存配置文件", log);
            Assert.False(drv.bConnect);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RegistersRoundTripThroughTheBoard(bool bWaitACK)
        {
            PGDriver drv = Open<PGDriver>(PrivateNetwork.Boards[0]);
            try
            {
                int i = 0; uint u = 0; float f = 0; string s = null; uint[] arr = new uint[3];
                Assert.True(drv.WriteInt(100, -123456, bWaitACK));
                Assert.True(drv.WriteUint(101, 0xDEADBEEF, bWaitACK));
                Assert.True(drv.WriteFloat(102, 2.5f, bWaitACK));
                Assert.True(drv.WriteString(110, 16, "PG test", bWaitACK));
                Assert.True(drv.WriteUintArray(120, new uint[] { 7, 8, 9 }, 3, bWaitACK));
                Assert.True(drv.ReadInt(100, ref i));
                Assert.True(drv.ReadUint(101, ref u));
                Assert.True(drv.ReadFloat(102, ref f));
                Assert.True(drv.ReadString(110, 16, ref s));
                Assert.True(drv.ReadUintArray(120, arr, 3));
                Assert.Equal(new object[] { -123456, 0xDEADBEEF, 2.5f, "PG test" }, new object[] { i, u, f, s });
                Assert.Equal(new uint[] { 7, 8, 9 }, arr);

                Assert.True(drv.WriteString(110, 16, "", bWaitACK));
                Assert.True(drv.ReadString(110, 16, ref s));
                Assert.Equal("", s);
            }
            finally
            {
                drv.close();
            }
        }

        [Fact]
        public void ReadForAnotherSystemIDTimesOut()
        {
            PGDriver drv = new PGDriver();
            List<string> log = new List<string>();
            drv.EventLogMsg += (s, e) => log.Add(e.Msg);
            Assert.True(drv.openEX(PrivateNetwork.Boards[0][0], PrivateNetwork.Port, 99, 3, 500));
            int value = 0;
            Assert.False(drv.ReadInt(100, ref value));
            Assert.Contains(log, m => m.EndsWith("读寄存器100接收超时"));
            drv.close();
        }

        [Fact]
        public void WriteNotOverflowReadsTheLimitsOfARejectedWrite()
        {
            string info = null;
            byte[] ack = { 0x8B, 12, 0, 1, 5, 0, 1, 0, 0, 0, 0x0A, 0x0D };
            Assert.True(uInstrument.WriteNotOverflow(1, 5, ref ack, ack.Length, ref info));
            Assert.Equal(string.Empty, info);

            // Byte 8 with bit 7 set: int limits, the maximum at 8 and the minimum at 11.
            byte[] intLimits = { 0x8B, 19, 0, 1, 5, 0, 1, 0, 0xC8, 0, 0, 0, 1, 0, 0, 0, 0, 0x0A, 0x0D };
            Assert.False(uInstrument.WriteNotOverflow(1, 5, ref intLimits, intLimits.Length, ref info));
            Assert.Equal("整数寄存器5写入失败,最小值256,最大值200", info);

            // Bit 7 clear: float limits at the same places, here 0 and -1.
            byte[] floatLimits = { 0x8B, 19, 0, 1, 5, 0, 1, 0, 0, 0, 0, 0, 0, 0x80, 0xBF, 0, 0, 0x0A, 0x0D };
            Assert.False(uInstrument.WriteNotOverflow(1, 5, ref floatLimits, floatLimits.Length, ref info));
            Assert.Equal("浮点数寄存器5写入失败,最小值-1,最大值0", info);
        }

        [Fact]
        public void FmtWDataCommandAnyTypeWritesWholeRegistersForEveryWidth()
        {
            byte[] asInt = new byte[32], asShort = new byte[32], asDouble = new byte[32], bytes = new byte[32];
            Assert.Equal(17, uInstrument.FmtWDataCommandAnyType(1, 100, 5, ref asInt));
            Assert.Equal(17, uInstrument.FmtWDataCommandAnyType(1, 100, (short)5, ref asShort));
            Assert.Equal(asInt, asShort);
            Assert.Equal(21, uInstrument.FmtWDataCommandAnyType(1, 100, 2.5, ref asDouble));
            uInstrument.FmtWDataCmd(1, 100, BitConverter.GetBytes(2.5), 8, ref bytes);
            Assert.Equal(bytes, asDouble);
        }

        [Fact]
        public void ProcessReceiveSplitsJoinedFramesAndJoinsSplitOnes()
        {
            CTCPInterface link = new CTCPInterface();
            MethodInfo receive = typeof(CTCPInterface).GetMethod("ProcessReceive", BindingFlags.NonPublic | BindingFlags.Instance);
            ConcurrentQueue<byte[]> replies = (ConcurrentQueue<byte[]>)typeof(CTCPInterface)
                .GetField("QueueRecv", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
            byte[] first = new byte[17], second = new byte[12];
            uInstrument.FmtWDataCmd(1, 100, new byte[] { 1, 2, 3, 4 }, 4, ref first);
            uInstrument.FmtRDataCommand(1, 100, 1, second);
            first[0] = 0x8A;
            second[0] = 0x8B;

            receive.Invoke(link, new object[] { link, first.Concat(second).ToArray() });
            Assert.Equal(new[] { first, second }, replies.ToArray());
            Assert.Null(link.surplusBuffer);

            while (replies.TryDequeue(out byte[] _)) { }
            receive.Invoke(link, new object[] { link, first.Take(7).ToArray() });
            Assert.Empty(replies);
            Assert.Equal(first.Take(7), link.surplusBuffer);
            receive.Invoke(link, new object[] { link, first.Skip(7).ToArray() });
            Assert.Equal(new[] { first }, replies.ToArray());
        }

        [Fact]
        public void PushedFramesReachProcessAutoUpdateDataUntilTheWorkerStops()
        {
            PushedDriver drv = Open<PushedDriver>(PrivateNetwork.Boards[0]);
            try
            {
                uint[] values = Enumerable.Range(1, 24).Select(v => (uint)v * 11).ToArray();
                Assert.True(drv.WriteUintArray((int)enumADDR.reg_n_Vi_Item, values, values.Length, true));
                Assert.True(drv.WriteInt((int)enumADDR.reg_n_EnPowerAutoUpload, 1, true));
                drv.StartAutoUpdateThread();
                Assert.True(WaitFor(() => drv.Pushed.Count >= 3, 3000));
                drv.StoptAutoUpdateThread();
                Thread.Sleep(100);
                int delivered = drv.Pushed.Count;

                Tuple<int, byte[]> push = drv.Pushed.First();
                Assert.Equal(300, push.Item1);
                uint[] pushed = new uint[24];
                Buffer.BlockCopy(push.Item2, 0, pushed, 0, 96);
                Assert.Equal(values, pushed);

                Thread.Sleep(400);
                Assert.Equal(delivered, drv.Pushed.Count);
                Assert.True(drv.WriteInt((int)enumADDR.reg_n_EnPowerAutoUpload, 0, true));
            }
            finally
            {
                drv.close();
            }
        }

        [Fact]
        public void LinkComesBackAfterTheBoardRebootsAndStaysClosedAfterClose()
        {
            string[] board = PrivateNetwork.Boards[1];
            List<AppState> states = new List<AppState>();
            PGDriver drv = Open<PGDriver>(board);
            drv.EventConnectStageChange += (s, e) => { lock (states) states.Add(e.connectState); };
            uint[] mac = new uint[2];
            byte[] macBytes = board[2].Split('-').Select(h => Convert.ToByte(h, 16)).ToArray();
            Buffer.BlockCopy(macBytes, 0, mac, 0, 6);
            Assert.True(drv.WriteUintArray(0xF9CC, mac, 2, true));
            Assert.True(drv.WriteInt(0xF81F, 1));

            Assert.True(WaitFor(() => { lock (states) return states.Contains(AppState.Stoped); }, 2000));
            Assert.True(WaitFor(() => drv.bConnect, 9000));
            int value = 0;
            Assert.True(drv.WriteInt(200, 42, true));
            Assert.True(drv.ReadInt(200, ref value));
            Assert.Equal(42, value);

            drv.close();
            Thread.Sleep(6000);
            Assert.False(drv.bConnect);
            Assert.Equal(AppState.Stoped, states.Last());
        }
    }
}
