using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PGDRIVER2DLL.Tests
{
    public class FormDeviceTests
    {
        [Fact]
        public void LoadsDefaultsIconsAndTranslatedHeadersWithoutConfigFile()
        {
            // The configuration sits next to the running program, here the test host.
            string config = new CBrimerioDevice().XMLFileName;
            Assert.Equal(Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".XML"), config);
            File.Delete(config);
            using (FormDevice form = new FormDevice())
            {
                form.Show();
                Application.DoEvents();
                ToolStrip bar = (ToolStrip)form.Controls.Find("toolStrip1", true).Single();
                Assert.Equal(new[] { "7000", "0", "10", "100" },
                    new[] { "TxtPort", "TxtStartID", "TxtEndID", "TxtTimeout" }.Select(n => bar.Items[n].Text));
                Assert.All(new[] { "BtnScan", "BtnExport", "BtnSave", "BtnExit" }, n => Assert.NotNull(bar.Items[n].Image));
                DataGridView grid = (DataGridView)form.Controls.Find("dViewItem", true).Single();
                Assert.Equal(11, grid.Columns.Count);
                Assert.Equal("IP地址", grid.Columns["LanIP"].HeaderText);
                Assert.Equal("子网掩码", grid.Columns["NetMask"].HeaderText);

                // Save closes with OK only when the file was written.
                bar.Items["TxtPort"].Text = "port";
                bar.Items["BtnSave"].PerformClick();
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.False(File.Exists(config));
                bar.Items["TxtPort"].Text = "7001";
                bar.Items["BtnSave"].PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(File.Exists(config));
                File.Delete(config);
                form.Close();
            }
        }
    }
}
