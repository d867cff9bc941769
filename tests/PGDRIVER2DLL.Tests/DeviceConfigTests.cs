using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PGDRIVER2DLL.Tests
{
    /// <summary>
    /// Picking cards, scanning, saving, editing and rebooting the stand-in boards, inside the
    /// private network.
    /// </summary>
    public class DeviceConfigTests
    {
        /// <summary>
        /// Runs GetScanIPS; once its card dialog is up, act clicks in its grid, then OK is pressed.
        /// </summary>
        private static string[] PickCards(Action<FormNetworkCard, DataGridView> act, NetworkInfo info = null)
        {
            // This is the WinForms timer, so it ticks on the UI thread only while a message loop
            // runs. In practice that is the modal loop GetScanIPS enters when it shows the card
            // dialog.
            Timer timer = new Timer() { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                FormNetworkCard dlg = Application.OpenForms.OfType<FormNetworkCard>().FirstOrDefault();
                // Ticks can come before the dialog exists or is shown; those ticks do nothing and
                // the next one checks again.
                if (dlg == null || !dlg.Visible) return;
                // The timer stops before act runs, so act and the OK click happen exactly once per
                // pick.
                timer.Stop();
                act(dlg, (DataGridView)dlg.Controls.Find("dViewNetInfo", true).Single());
                ((Button)dlg.Controls.Find("BtnSelect", true).Single()).PerformClick();
            };
            timer.Start();
            try
            {
                return (info ?? new NetworkInfo()).GetScanIPS();
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// What a click on a cell, or with row -1 on a header, hands the dialog's CellClick handler.
        /// </summary>
        private static void ClickCell(DataGridView grid, int row)
        {
            // The private handler is called directly with column 1. Row -1 stands for a header
            // click, which the test below uses to clear every tick.
            typeof(FormNetworkCard).GetMethod("dViewNetInfo_CellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid.FindForm(), new object[] { grid, new DataGridViewCellEventArgs(1, row) });
        }

        /// <summary>
        /// Columns are looked up by their display names, the same text the dialog gives them.
        /// </summary>
        private static int RowOf(DataGridView grid, string ip) =>
            grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["IP地址"].Value.ToString() == ip).Index;

        private static bool[] Ticks(DataGridView grid) =>
            grid.Rows.Cast<DataGridViewRow>().Select(r => (bool)r.Cells["使能选择"].Value).ToArray();

        [Fact]
        public void PickCardsTicksOneOrSeveralAndReturnsTheirFirstAddress()
        {
            string pc = PrivateNetwork.PcIP;
            NetworkInfo info = new NetworkInfo();
            int rows = 0, again = 0;
            string[] single = PickCards((dlg, grid) =>
            {
                rows = grid.Rows.Count;
                Assert.True(grid.Rows.Count >= 2);
                int pcRow = RowOf(grid, pc);
                // Any row other than the PC's card serves as the first click. The next click on
                // the PC's row must then leave only that row ticked, since single-card mode is the
                // default here.
                int other = pcRow == 0 ? 1 : 0;
                ClickCell(grid, -1);
                Assert.DoesNotContain(true, Ticks(grid));
                ClickCell(grid, other);
                ClickCell(grid, pcRow);
                // Each row is turned into its index when ticked and -1 when not. Dropping the -1
                // values leaves exactly the ticked rows, which must be only pcRow.
                Assert.Equal(new[] { pcRow }, Ticks(grid).Select((t, i) => t ? i : -1).Where(i => i >= 0));
            }, info);
            Assert.Equal(new[] { pc }, single);

            string[] several = PickCards((dlg, grid) =>
            {
                ((RadioButton)dlg.Controls.Find("radMultiCard", true).Single()).Checked = true;
                for (int i = 0; i < grid.Rows.Count; i++) ClickCell(grid, i);
                // In multi-card mode each click adds a tick, so clicking every row must leave no
                // row unticked.
                Assert.DoesNotContain(false, Ticks(grid));
            });
            // The other card, pgnet, has no IPv4 address and adds nothing.
            Assert.Equal(new[] { pc }, several);

            // The same NetworkInfo lists each card once again, with no tick left from its last pick.
            Assert.Empty(PickCards((dlg, grid) => again = grid.Rows.Count, info));
            Assert.Equal(rows, again);
        }

        [Fact]
        public void ScanFindsBothBoardsWithTheirDetails()
        {
            int found;
            // Scan is expected to return the found count alongside the device with its filled
            // dsDeviceConfig.
            CBrimerioDevice dev = PrivateNetwork.Scan(out found);
            Assert.Equal(2, found);
            DataTable items = dev.dsDeviceConfig.Tables["Items"];
            Assert.Equal(2, items.Rows.Count);
            foreach (string[] board in PrivateNetwork.Boards)
            {
                DataRow row = items.Select(string.Format("LanIP='{0}'", board[0])).Single();
                Assert.Equal(board[1], row["SystemID"]);
                Assert.Equal(board[2], row["MAC"]);
                Assert.Equal(PrivateNetwork.PcIP, row["LocalPCName"]);
                Assert.Equal("PGBOARD_SIM_V1.00", row["Version"]);
                Assert.Equal("SIM", row["LB"]);
                Assert.Equal("2026-12-01 08:00:00", row["CompileTime"]);
                Assert.Equal("255.255.255.0", row["NetMask"]);
                Assert.Equal(string.Join(".", board[0].Split('.').Take(3)) + ".1", row["NetGate"]);
                Assert.StartsWith(board[2], row["CPUID"].ToString());
            }
            // Index numbers the rows from 1 in table order, stored as text.
            Assert.Equal(new[] { "1", "2" }, items.Rows.Cast<DataRow>().Select(r => r["Index"].ToString()));
            Assert.False(dev.FindDuplicateIPMAC());
            Assert.False(dev.FindNullInfo());

            // Copying the first board's MAC onto the second row is enough to make
            // FindDuplicateIPMAC report a clash.
            items.Rows[1]["MAC"] = items.Rows[0]["MAC"];
            Assert.True(dev.FindDuplicateIPMAC());

            // A range up to the last ID, 255, ends as well.
            dev = new CBrimerioDevice() { MainBoardStartID = 254, MainBoardMaxID = 255, DefaultTimeout = 100 };
            // The scan runs on a task so that a scan which never ends fails after the five-second
            // wait instead of hanging the test run. No board answers IDs 254 or 255, hence the
            // expected 0.
            Task<int> scan = Task.Run(() => dev.ScanAndSaveDeviceInfo(new[] { PrivateNetwork.PcIP }, PrivateNetwork.Port));
            Assert.True(scan.Wait(5000));
            Assert.Equal(0, scan.Result);
        }

        [Fact]
        public void SaveConfigIsReadBackByLoadConfigAndDefaultsWithoutFile()
        {
            int found;
            CBrimerioDevice dev = PrivateNetwork.Scan(out found);
            string file = Path.GetTempFileName();
            try
            {
                dev.XMLFileName = file;
                // The arguments map, in order, to TargetPort, MainBoardStartID, MainBoardMaxID and
                // DefaultTimeout, as the assertion after the load shows: 7001, 1, 3 and 250.
                dev.SaveConfig(7001, 1, 3, 250, PrivateNetwork.PcIP);

                CBrimerioDevice loaded = new CBrimerioDevice() { XMLFileName = file };
                loaded.LoadConfig();
                Assert.Equal(new object[] { 7001, (byte)1, (byte)3, 250 },
                    new object[] { loaded.TargetPort, loaded.MainBoardStartID, loaded.MainBoardMaxID, loaded.DefaultTimeout });
                Assert.Equal(PrivateNetwork.Boards.Select(b => b[0]).OrderBy(ip => ip),
                    loaded.dsDeviceConfig.Tables["Items"].Rows.Cast<DataRow>().Select(r => r["LanIP"].ToString()).OrderBy(ip => ip));
                // ItemCount is read back from the saved file's Head table as text, so it compares
                // as the string "2".
                Assert.Equal("2", loaded.dsDeviceConfig.Tables["Head"].Rows[0]["ItemCount"]);

                File.Delete(file);
                CBrimerioDevice fresh = new CBrimerioDevice() { XMLFileName = file };
                fresh.LoadConfig();
                // With the file deleted, LoadConfig falls back to port 7000, IDs 0 to 10 and
                // timeout 100.
                Assert.Equal(new object[] { 7000, (byte)0, (byte)10, 100 },
                    new object[] { fresh.TargetPort, fresh.MainBoardStartID, fresh.MainBoardMaxID, fresh.DefaultTimeout });
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static DataRow BoardRow(CBrimerioDevice dev, string mac) =>
            dev.dsDeviceConfig.Tables["Items"].Select(string.Format("MAC='{0}'", mac)).Single();

        [Fact]
        public void EditNetInfoMovesTheBoardOnlyWithItsMAC()
        {
            string[] board = PrivateNetwork.Boards[0];
            string newIP = PrivateNetwork.FreeIP(board[0], 20);
            int found;
            CBrimerioDevice dev = PrivateNetwork.Scan(out found);
            DataRow row = BoardRow(dev, board[2]);
            byte id = Convert.ToByte(row["SystemID"]);
            string pc = row["LocalPCName"].ToString();

            Assert.False(dev.EditNetInfo(id, "02-00-00-00-00-FF", newIP, CBrimerioDevice.enumNetInfo.eIP, pc));
            Assert.Equal(board[0], BoardRow(PrivateNetwork.Scan(out found), board[2])["LanIP"]);

            try
            {
                Assert.True(dev.EditNetInfo(id, board[2], newIP, CBrimerioDevice.enumNetInfo.eIP, pc));
                // The board takes the new IP only at its reboot, so the rescan finding it at newIP
                // also shows that the edit rebooted it.
                Assert.Equal(newIP, BoardRow(PrivateNetwork.Scan(out found), board[2])["LanIP"]);
                Assert.True(dev.EditNetInfo(id, board[2], "255.255.0.0", CBrimerioDevice.enumNetInfo.eNetMask, pc));
                Assert.Equal("255.255.0.0", BoardRow(PrivateNetwork.Scan(out found), board[2])["NetMask"]);
            }
            finally
            {
                // The finally block restores both values even when an assertion failed, so the
                // other tests still find the board at its listed address and mask.
                dev.EditNetInfo(id, board[2], board[0], CBrimerioDevice.enumNetInfo.eIP, pc);
                dev.EditNetInfo(id, board[2], "255.255.255.0", CBrimerioDevice.enumNetInfo.eNetMask, pc);
            }
            DataRow back = BoardRow(PrivateNetwork.Scan(out found), board[2]);
            Assert.Equal(new object[] { board[0], "255.255.255.0" }, new[] { back["LanIP"], back["NetMask"] });
        }

        [Fact]
        public void RebootAnswersForABoardAndFailsForAGoneOne()
        {
            int found;
            CBrimerioDevice dev = PrivateNetwork.Scan(out found);
            // The argument is a row index into the Items table, so 0 is the first scanned board.
            Assert.True(dev.Reboot(0));

            DataRow gone = dev.dsDeviceConfig.Tables["Items"].Rows[1];
            gone["MAC"] = "02-00-00-00-00-FF";
            // With a MAC that no board has, the unlock step is refused, so the reboot of row 1
            // reports failure.
            Assert.False(dev.Reboot(1));
        }
    }
}
