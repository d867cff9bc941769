/*
 * Static helpers for the library's dialogs. Two of them switch a DataGridView's column sizing or
 * header sorting on or off, and one builds a small fixed-size modal form on the fly to ask for a
 * line of text.
 */
using System.Windows.Forms;

namespace CommonLib.Windows
{
    /// <summary>
    /// Helpers for the library's dialogs.
    /// </summary>
    public static class CustomWindows
    {
        public static void AutoColumnSize(DataGridView dgv, bool bAuto)
        {
            // AllCells fits each column to its header and every cell, so each resize measures all
            // rows. None keeps whatever widths the columns have.
            dgv.AutoSizeColumnsMode = bAuto ? DataGridViewAutoSizeColumnsMode.AllCells : DataGridViewAutoSizeColumnsMode.None;
        }

        public static void EnableColumnSort(DataGridView dgv, bool bEnable)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                // Only the columns present at this call change. Columns added later keep their own
                // sort mode.
                col.SortMode = bEnable ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// A modal text prompt: the text entered on OK, null on Cancel.
        /// </summary>
        public static string InputBox(string title, string prompt, string defaultText)
        {
            using (Form dlg = new Form())
            {
                Label label = new Label() { Text = prompt, Left = 10, Top = 10, Width = 280 };
                TextBox textBox = new TextBox() { Text = defaultText, Left = 10, Top = 35, Width = 280 };
                Button btnOK = new Button() { Text = "确定", Left = 130, Top = 65, DialogResult = DialogResult.OK };
                Button btnCancel = new Button() { Text = "取消", Left = 215, Top = 65, DialogResult = DialogResult.Cancel };
                dlg.Text = title;
                dlg.ClientSize = new System.Drawing.Size(300, 100);
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MaximizeBox = dlg.MinimizeBox = false;
                dlg.Controls.AddRange(new Control[] { label, textBox, btnOK, btnCancel });
                dlg.AcceptButton = btnOK;
                dlg.CancelButton = btnCancel;
                // Enter presses OK through AcceptButton, and Escape or the close box give Cancel,
                // so only OK returns the text. The text is read before the using block disposes
                // the form.
                return dlg.ShowDialog() == DialogResult.OK ? textBox.Text : null;
            }
        }
    }
}
