/*
 * Shows adapter rows from a dtNetwork table in a read-only grid and lets the user tick the "使能选择"
 * column for one row or for several, depending on which radio button is checked. The caller
 * assigns dtNet before showing the form, and Load binds it to the grid. Clicks write ticks
 * straight into the bound table, so the caller reads the user's choice from that same object after
 * the dialog closes. The extension method turns on the grid's non-public DoubleBuffered property
 * through reflection.
 */
using CommonLib.Windows;
using System;
using System.Data;
using System.Windows.Forms;

namespace PGDRIVER2DLL
{
    public partial class FormNetworkCard : Form
    {
        /// <summary>
        /// Load reads this field, so it must be set before the form is shown. If it is left null,
        /// Load binds an empty table instead.
        /// </summary>
        public dtNetwork dtNet = null;
        public FormNetworkCard()
        {

            InitializeComponent();
        }

        private void FormNetworkCard_Load(object sender, EventArgs e)
        {
            if (dtNet == null) dtNet = new dtNetwork();
            dViewNetInfo.DataSource = dtNet;



            CustomWindows.AutoColumnSize(dViewNetInfo, true);
            dViewNetInfo.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dViewNetInfo.Columns[0].Width = 40;
            dViewNetInfo.Columns["使能选择"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dViewNetInfo.Columns["使能选择"].Width = 140;
            dViewNetInfo.DoubleBuffered(true);
        }

        private void dViewNetInfo_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            var dgv = sender as DataGridView;
            var dt = dgv.DataSource as DataTable;

            // With true (multi mode), only the clicked row is toggled. With false (single mode),
            // all rows are cleared and the clicked row is then set to the opposite of its old
            // value, so clicking an already ticked row in single mode leaves no row ticked.
            var CheckSelect = new Action<bool>((bCheckAll) =>
            {
                // Clicks on the column header arrive with RowIndex -1 and are ignored.
                if (e.RowIndex < 0) return;
                // The old value is read before the clearing loop, so the toggle uses the row's
                // state before the click.
                var bSelect = Convert.ToBoolean(dt.Rows[e.RowIndex]["使能选择"]);
                if (!bCheckAll)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["使能选择"] = false;
                    }
                }
                dt.Rows[e.RowIndex]["使能选择"] = !bSelect;
            });


            CheckSelect(radMultiCard.Checked);
        }

        /// <summary>
        /// This handler runs whenever radSingleCard changes, in either direction. Switching to
        /// multi mode also clears every tick except the one on the current row.
        /// </summary>
        private void radSingleCard_CheckedChanged(object sender, EventArgs e)
        {
            // When the grid has no current row, index stays -1 and every row is cleared.
            int index = -1;
            var curRow = dViewNetInfo.CurrentRow;
            if (curRow != null) index = curRow.Index;

            for (int i = 0; i < dtNet.Rows.Count; i++)
            {
                if (i == index)
                    continue;

                dtNet.Rows[i]["使能选择"] = false;
            }
        }
    }

    /// <summary>
    /// 定义扩展接口类
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// 通过反射让DataGridView启用双缓冲。解决滚动条滚动时闪烁的问题。
        /// </summary>
        /// <param name="dgv">DataGridView对象</param>
        /// <param name="setting">开启或关闭双缓冲，true为开启，false为关闭，一般采用true开启</param>
        public static void DoubleBuffered(this DataGridView dgv, bool setting)
        {
            Type dgvType = dgv.GetType();
            System.Reflection.PropertyInfo pi = dgvType.GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            pi.SetValue(dgv, setting, null);
        }
    }
}
