// Example caller of PGDRIVER2DLL: it does the calling program's part and no more.
//   Example.exe                          the device configuration dialog (pick cards, scan, edit, reboot, save)
//   Example.exe register IP REG [VALUE]  writes VALUE to register REG of the board at IP, then reads it back
//   Example.exe watch IP SECONDS         prints the registers the board at IP pushes for SECONDS
//   Example.exe wave LINE PERIOD         prints the steps, the loop and the chart points of a wave line
// A board is opened by its IP; its system ID comes from the configuration the dialog saved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using PGDRIVER2DLL;

namespace Example
{
    internal class WatchDriver : PGDriver
    {
        public override void ProcessAutoUpdateData(int regAddr, byte[] buf)
        {
            uint[] values = new uint[buf.Length / 4];
            Buffer.BlockCopy(buf, 0, values, 0, values.Length * 4);
            Console.WriteLine("pushed from register {0}: {1}", regAddr, string.Join(" ", values));
        }
    }

    internal static class Program
    {
        private const ushort Port = 7000;

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                new NetworkInfo().DeviceShowDlgConfig();
                return 0;
            }
            if (args[0] == "wave")
            {
                float period = float.Parse(args[2]);
                int stepCnt, roundStep, loopCount;
                List<WaveScript> steps = WaveScript.GetWaveScriptList(out stepCnt, out roundStep, out loopCount, args[1], period);
                Console.WriteLine("{0} steps: {1}", stepCnt, string.Join(" ", steps.Select(w => w.Voltage + "V/" + w.RunTime)));
                Console.WriteLine("loop: start {0}, end {1}, count {2}", roundStep & 0xFF, roundStep >> 8, loopCount);
                List<DataPoint> points = new List<DataPoint>();
                WaveScript.GetPointFromWaveList(steps, roundStep, ref points, period, loopCount);
                Console.WriteLine("points: " + string.Join(" ", points.Select(p => "(" + p.XValue + "," + p.YValues[0] + ")")));
                return 0;
            }
            PGDriver drv = args[0] == "watch" ? new WatchDriver() : new PGDriver();
            drv.EventLogMsg += (s, e) => { if (e.ErrorLevel == CTCPInterface.ERROR) Console.Error.WriteLine(e.Msg); };
            if (!drv.open(args[1], Port))
                return 1;
            try
            {
                if (args[0] == "register")
                {
                    int reg = int.Parse(args[2]), value = 0;
                    if (args.Length > 3 && !drv.WriteInt(reg, int.Parse(args[3]), true))
                        return 1;
                    if (!drv.ReadInt(reg, ref value))
                        return 1;
                    Console.WriteLine("register {0} = {1}", reg, value);
                }
                else
                {
                    drv.WriteInt((int)enumADDR.reg_n_EnPowerAutoUpload, 1, true);
                    drv.StartAutoUpdateThread();
                    Thread.Sleep(int.Parse(args[2]) * 1000);
                    drv.StoptAutoUpdateThread();
                    drv.WriteInt((int)enumADDR.reg_n_EnPowerAutoUpload, 0, true);
                }
            }
            finally
            {
                drv.close();
            }
            return 0;
        }
    }
}
