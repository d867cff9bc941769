using System;
using System.IO;
using System.Linq;
using PGDRIVER2DLL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PGDRIVER2DLL.Tests
{
    /// <summary>
    /// The boards that stubs/privnet.sh starts, read from its environment. Tests that scan or talk
    /// to boards run only inside that private network.
    /// </summary>
    public static class PrivateNetwork
    {
        public const int Port = 7000;

        public static string PcIP => Setting("PG_PC_IP");

        /// <summary>
        /// Each board as IP, SystemID and MAC.
        /// </summary>
        public static string[][] Boards => Setting("PG_BOARDS").Split(' ').Select(b => b.Split(',')).ToArray();

        private static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            Assert.False(string.IsNullOrEmpty(value), name + " is not set: run the tests through stubs/privnet.sh");
            return value;
        }

        /// <summary>
        /// An address of the boards' subnet that no board holds.
        /// </summary>
        public static string FreeIP(string boardIP, int offset)
        {
            string[] octets = boardIP.Split('.');
            octets[3] = (int.Parse(octets[3]) + offset).ToString();
            return string.Join(".", octets);
        }

        /// <summary>
        /// Scans IDs 0 to 3 from the PC's address, as FormDevice's scan button does.
        /// </summary>
        public static CBrimerioDevice Scan(out int found)
        {
            CBrimerioDevice dev = new CBrimerioDevice() { MainBoardStartID = 0, MainBoardMaxID = 3, DefaultTimeout = 250 };
            found = dev.ScanAndSaveDeviceInfo(new[] { PcIP }, Port);
            return dev;
        }

        private static readonly Lazy<string> savedConfig = new Lazy<string>(() =>
        {
            int found;
            CBrimerioDevice dev = Scan(out found);
            string file = Path.Combine(Path.GetTempPath(), "pgdriver-tests-" + Guid.NewGuid().ToString("N") + ".XML");
            dev.SaveConfig(Port, dev.MainBoardStartID, dev.MainBoardMaxID, dev.DefaultTimeout, PcIP, file);
            return file;
        });

        /// <summary>
        /// One scan of the boards, saved by SaveConfig, for the tests that open a board by its IP.
        /// </summary>
        public static string SavedConfig => savedConfig.Value;
    }
}
