/*
 * Runs a dialog for configuring networked devices, with all device work going through one
 * CBrimerioDevice instance. On load that object reads its configuration, the toolbar boxes show
 * its port, ID range and timeout, and its "Items" table is bound to the grid. The toolbar scans
 * for devices, saves to the device's own XML file or exports to a chosen file. A context menu
 * edits the IP, MAC, gateway or mask of the selected row, or reboots it. Log messages raised by
 * the device object and caught exceptions go to the log tab.
 */
using CommonLib.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using CommonLib.Translate;

using SystemID = System.Byte;

namespace PGDRIVER2DLL
{
    public class FormDevice : Form
    {
        #region 成员
        /// <summary>
        /// Static, so every FormDevice shares one translator; it only turns grid column property
        /// names into header text.
        /// </summary>
        public static Translate translate = new Translate();
        /// <summary>
        /// Single owner of the configuration dataset and of all scan, save, edit and reboot work;
        /// the grid is bound straight to its "Items" table.
        /// </summary>
        private CBrimerioDevice Device = new CBrimerioDevice();
        #endregion

        /// <summary>
        /// While false, each scan checks for duplicate IP or MAC entries and warns; set it true to
        /// skip that check.
        /// </summary>
        public bool bEnableDuplicateIPMAC = false;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton BtnScan;
        private System.Windows.Forms.ToolStripButton BtnExport;
        private System.Windows.Forms.ToolStripButton BtnSave;
        private System.Windows.Forms.ToolStripButton BtnExit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripTextBox TxtPort;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripTextBox TxtStartID;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripTextBox TxtEndID;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripTextBox TxtTimeout;
        private System.Windows.Forms.DataGridView dViewItem;
        private System.Windows.Forms.TabControl tabCtrl;
        private System.Windows.Forms.TabPage tabPageInst;
        private System.Windows.Forms.TabPage tabPageLog;
        private System.Windows.Forms.RichTextBox richTextBoxLog;
        private System.Windows.Forms.ContextMenuStrip MenuCtrl;
        private System.Windows.Forms.ToolStripMenuItem MenuItemModifyIP;
        private System.Windows.Forms.ToolStripMenuItem MenuItemModifyMAC;
        private System.Windows.Forms.ToolStripMenuItem MenuItemModifyGate;
        private System.Windows.Forms.ToolStripMenuItem MenuItemModifyMask;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem MenuItemReboot;
        private System.ComponentModel.IContainer components = null;

        public FormDevice()
        {
            InitializeComponent();
            // Subscribed before Load runs, so messages raised during LoadConfig already reach the
            // log tab.
            Device.eventLog += new EventHandler<LogEventArgs>(OnEventLog);
        }

        /// <summary>
        /// The components container owns MenuCtrl, so disposing it also releases the context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All four modify menu items share MenuItemModify_Click, which picks its action from the
        /// item's Text, so these Text values must match the case labels there exactly.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.BtnScan = new System.Windows.Forms.ToolStripButton();
            this.BtnExport = new System.Windows.Forms.ToolStripButton();
            this.BtnSave = new System.Windows.Forms.ToolStripButton();
            this.BtnExit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.TxtPort = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.TxtStartID = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.TxtEndID = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.TxtTimeout = new System.Windows.Forms.ToolStripTextBox();
            this.dViewItem = new System.Windows.Forms.DataGridView();
            this.MenuCtrl = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MenuItemModifyIP = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemModifyMAC = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemModifyGate = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemModifyMask = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.MenuItemReboot = new System.Windows.Forms.ToolStripMenuItem();
            this.tabCtrl = new System.Windows.Forms.TabControl();
            this.tabPageInst = new System.Windows.Forms.TabPage();
            this.tabPageLog = new System.Windows.Forms.TabPage();
            this.richTextBoxLog = new System.Windows.Forms.RichTextBox();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dViewItem)).BeginInit();
            this.MenuCtrl.SuspendLayout();
            this.tabCtrl.SuspendLayout();
            this.tabPageInst.SuspendLayout();
            this.tabPageLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BtnScan,
            this.BtnExport,
            this.BtnSave,
            this.BtnExit,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.TxtPort,
            this.toolStripLabel2,
            this.TxtStartID,
            this.toolStripLabel3,
            this.TxtEndID,
            this.toolStripLabel4,
            this.TxtTimeout});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1188, 39);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // BtnScan
            // 
            this.BtnScan.Image = global::PGDRIVER2DLL.Properties.Resources.file_search;
            this.BtnScan.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnScan.Name = "BtnScan";
            this.BtnScan.Size = new System.Drawing.Size(92, 36);
            this.BtnScan.Text = "搜索设备";
            this.BtnScan.Click += new System.EventHandler(this.BtnScan_Click);
            // 
            // BtnExport
            // 
            this.BtnExport.Image = global::PGDRIVER2DLL.Properties.Resources.document_export;
            this.BtnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnExport.Name = "BtnExport";
            this.BtnExport.Size = new System.Drawing.Size(92, 36);
            this.BtnExport.Text = "导出配置";
            this.BtnExport.Click += new System.EventHandler(this.BtnExport_Click);
            // 
            // BtnSave
            // 
            this.BtnSave.Image = global::PGDRIVER2DLL.Properties.Resources.filesave;
            this.BtnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnSave.Name = "BtnSave";
            this.BtnSave.Size = new System.Drawing.Size(68, 36);
            this.BtnSave.Text = "保存";
            this.BtnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // BtnExit
            // 
            this.BtnExit.Image = global::PGDRIVER2DLL.Properties.Resources.folder_close_blue;
            this.BtnExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnExit.Name = "BtnExit";
            this.BtnExit.Size = new System.Drawing.Size(68, 36);
            this.BtnExit.Text = "关闭";
            this.BtnExit.Click += new System.EventHandler(this.BtnExit_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(56, 36);
            this.toolStripLabel1.Text = "扫描端口";
            // 
            // TxtPort
            // 
            this.TxtPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TxtPort.Name = "TxtPort";
            this.TxtPort.Size = new System.Drawing.Size(100, 39);
            this.TxtPort.Text = "7000";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(69, 36);
            this.toolStripLabel2.Text = "扫描开始ID";
            // 
            // TxtStartID
            // 
            this.TxtStartID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TxtStartID.Name = "TxtStartID";
            this.TxtStartID.Size = new System.Drawing.Size(100, 39);
            this.TxtStartID.Text = "0";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(69, 36);
            this.toolStripLabel3.Text = "扫描结束ID";
            // 
            // TxtEndID
            // 
            this.TxtEndID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TxtEndID.Name = "TxtEndID";
            this.TxtEndID.Size = new System.Drawing.Size(100, 39);
            this.TxtEndID.Text = "10";
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(56, 36);
            this.toolStripLabel4.Text = "扫描超时";
            // 
            // TxtTimeout
            // 
            this.TxtTimeout.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TxtTimeout.Name = "TxtTimeout";
            this.TxtTimeout.Size = new System.Drawing.Size(100, 39);
            this.TxtTimeout.Text = "50";
            // 
            // dViewItem
            // 
            this.dViewItem.AllowUserToAddRows = false;
            this.dViewItem.AllowUserToDeleteRows = false;
            this.dViewItem.AllowUserToResizeRows = false;
            this.dViewItem.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dViewItem.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dViewItem.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dViewItem.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dViewItem.ContextMenuStrip = this.MenuCtrl;
            this.dViewItem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dViewItem.Location = new System.Drawing.Point(3, 3);
            this.dViewItem.Name = "dViewItem";
            this.dViewItem.RowHeadersVisible = false;
            this.dViewItem.RowTemplate.Height = 23;
            this.dViewItem.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dViewItem.Size = new System.Drawing.Size(1174, 443);
            this.dViewItem.TabIndex = 3;
            this.dViewItem.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dViewItem_DataBindingComplete);
            // 
            // MenuCtrl
            // 
            this.MenuCtrl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemModifyIP,
            this.MenuItemModifyMAC,
            this.MenuItemModifyGate,
            this.MenuItemModifyMask,
            this.toolStripMenuItem1,
            this.MenuItemReboot});
            this.MenuCtrl.Name = "MenuCtrl";
            this.MenuCtrl.Size = new System.Drawing.Size(149, 120);
            // 
            // MenuItemModifyIP
            // 
            this.MenuItemModifyIP.Name = "MenuItemModifyIP";
            this.MenuItemModifyIP.Size = new System.Drawing.Size(148, 22);
            this.MenuItemModifyIP.Text = "修改IP";
            this.MenuItemModifyIP.Click += new System.EventHandler(this.MenuItemModify_Click);
            // 
            // MenuItemModifyMAC
            // 
            this.MenuItemModifyMAC.Name = "MenuItemModifyMAC";
            this.MenuItemModifyMAC.Size = new System.Drawing.Size(148, 22);
            this.MenuItemModifyMAC.Text = "修改MAC";
            this.MenuItemModifyMAC.Click += new System.EventHandler(this.MenuItemModify_Click);
            // 
            // MenuItemModifyGate
            // 
            this.MenuItemModifyGate.Name = "MenuItemModifyGate";
            this.MenuItemModifyGate.Size = new System.Drawing.Size(148, 22);
            this.MenuItemModifyGate.Text = "修改网关";
            this.MenuItemModifyGate.Click += new System.EventHandler(this.MenuItemModify_Click);
            // 
            // MenuItemModifyMask
            // 
            this.MenuItemModifyMask.Name = "MenuItemModifyMask";
            this.MenuItemModifyMask.Size = new System.Drawing.Size(148, 22);
            this.MenuItemModifyMask.Text = "修改子网掩码";
            this.MenuItemModifyMask.Click += new System.EventHandler(this.MenuItemModify_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(145, 6);
            // 
            // MenuItemReboot
            // 
            this.MenuItemReboot.Name = "MenuItemReboot";
            this.MenuItemReboot.Size = new System.Drawing.Size(148, 22);
            this.MenuItemReboot.Text = "重启";
            this.MenuItemReboot.Click += new System.EventHandler(this.MenuItemReboot_Click);
            // 
            // tabCtrl
            // 
            this.tabCtrl.Controls.Add(this.tabPageInst);
            this.tabCtrl.Controls.Add(this.tabPageLog);
            this.tabCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabCtrl.Location = new System.Drawing.Point(0, 39);
            this.tabCtrl.Name = "tabCtrl";
            this.tabCtrl.SelectedIndex = 0;
            this.tabCtrl.Size = new System.Drawing.Size(1188, 475);
            this.tabCtrl.TabIndex = 4;
            // 
            // tabPageInst
            // 
            this.tabPageInst.Controls.Add(this.dViewItem);
            this.tabPageInst.Location = new System.Drawing.Point(4, 22);
            this.tabPageInst.Name = "tabPageInst";
            this.tabPageInst.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageInst.Size = new System.Drawing.Size(1180, 449);
            this.tabPageInst.TabIndex = 0;
            this.tabPageInst.Text = "常规";
            this.tabPageInst.UseVisualStyleBackColor = true;
            // 
            // tabPageLog
            // 
            this.tabPageLog.Controls.Add(this.richTextBoxLog);
            this.tabPageLog.Location = new System.Drawing.Point(4, 22);
            this.tabPageLog.Name = "tabPageLog";
            this.tabPageLog.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLog.Size = new System.Drawing.Size(1180, 449);
            this.tabPageLog.TabIndex = 1;
            this.tabPageLog.Text = "日志";
            this.tabPageLog.UseVisualStyleBackColor = true;
            // 
            // richTextBoxLog
            // 
            this.richTextBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxLog.Location = new System.Drawing.Point(3, 3);
            this.richTextBoxLog.Name = "richTextBoxLog";
            this.richTextBoxLog.Size = new System.Drawing.Size(1174, 443);
            this.richTextBoxLog.TabIndex = 0;
            this.richTextBoxLog.Text = "";
            // 
            // FormDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1188, 514);
            this.Controls.Add(this.tabCtrl);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FormDevice";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "硬件配置(网络通信)";
            this.Load += new System.EventHandler(this.FormDevice_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dViewItem)).EndInit();
            this.MenuCtrl.ResumeLayout(false);
            this.tabCtrl.ResumeLayout(false);
            this.tabPageInst.ResumeLayout(false);
            this.tabPageLog.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        //日志输出
        private void OnEventLog(object sender, LogEventArgs e)
        {
            string log = e.Msg;
            // Each message becomes its own CRLF-terminated line, appended after the earlier ones.
            this.richTextBoxLog.Text += log + "\r\n";
        }
        #region 窗体加载
        /// <summary>
        /// LoadConfig must run before UpdateText and the binding, because both read
        /// Device.dsDeviceConfig. Setting DataSource raises DataBindingComplete, which renames the
        /// headers.
        /// </summary>
        private void FormDevice_Load(object sender, EventArgs e)
        {
            this.InitVer();
            Device.LoadConfig();
            this.UpdateText();
            this.dViewItem.DataSource = Device.dsDeviceConfig.Tables["Items"];
            CustomWindows.AutoColumnSize(dViewItem, true);
            CustomWindows.EnableColumnSort(dViewItem, false);
        }

        private void UpdateText()
        {
            DataTable dtHead = Device.dsDeviceConfig.Tables["Head"];
            DataRow DtRow = dtHead.Rows[0];
            // Replaces the designer defaults (7000, 0, 10, 50) with the values loaded into the
            // device object.
            this.TxtPort.Text = Device.TargetPort.ToString();
            this.TxtStartID.Text = Device.MainBoardStartID.ToString();
            this.TxtEndID.Text = Device.MainBoardMaxID.ToString();
            this.TxtTimeout.Text = Device.DefaultTimeout.ToString();
        }

        
        private void InitVer()
        {
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string ver = asm.GetName().Version.ToString();
            string datezt = File.GetLastWriteTime(this.GetType().Assembly.Location).ToString("yyyyMMdd");
            this.Text = this.Text + "   版本号" + ver.Remove(ver.Length - 2) + "." + datezt + ".01";
        }
        #endregion

        #region 字段控件显示中文
        private void dViewItem_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            DataGridView dgView = sender as DataGridView;
            foreach (DataGridViewColumn col in dgView.Columns)
            {
                // Headers come from the translator, keyed by the bound column name rather than the
                // current header text.
                col.HeaderText = translate.GetTranslate(col.DataPropertyName);
            }
        }
        #endregion

        #region 控件参数设置
        /// <summary>
        /// Parses all four toolbar values before calling SaveConfig, so a bad entry stops the save
        /// before anything is written. Convert.ToByte throws for text outside 0 to 255, for example
        /// an end ID of 300. Any exception is logged with its stack trace and yields false.
        /// </summary>
        bool SaveParam(string FileName)
        {
            try
            {
                int Port = Convert.ToInt32(TxtPort.Text);
                SystemID startID = Convert.ToByte(TxtStartID.Text);
                SystemID endID = Convert.ToByte(TxtEndID.Text);
                int nTimeout = Convert.ToInt32(TxtTimeout.Text);

                // Stays empty when no row is selected; otherwise it takes the LanIP of the first
                // selected row.
                string SelectedIP = "";
                if (this.dViewItem.SelectedRows.Count > 0)
                {
                    int nCurIndex = dViewItem.SelectedRows[0].Index;
                    DataGridViewRow row = dViewItem.Rows[nCurIndex];
                    // The cell is looked up by the enum name, so the grid column must be named
                    // exactly like InstParam.LanIP.
                    SelectedIP = row.Cells[CBrimerioDevice.DataSetDevcie.InstParam.LanIP.ToString()].Value.ToString();
                }

                Device.SaveConfig(Port, startID, endID, nTimeout, SelectedIP, FileName, 0);
                return true;
            }
            catch (Exception e)
            {
                AddLOG(e.Message + "\n" + e.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Same line format as OnEventLog, so form errors and device messages mix in one log.
        /// </summary>
        private void AddLOG(string log)
        {
            this.richTextBoxLog.Text += log + "\r\n";
        }
        #endregion

        #region 保存按钮
        /// <summary>
        /// On failure SaveParam has already logged the error, so the dialog simply stays open.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            //保存配置文件
            // DialogResult is set to OK only when SaveParam saved; a failure is logged and the
            // dialog stays open.
            if (SaveParam(Device.XMLFileName))
                this.DialogResult = DialogResult.OK;
        }
        #endregion
        #region 导出按钮
        /// <summary>
        /// The result of SaveParam is ignored here, and DialogResult is left unchanged, so an
        /// export failure shows only in the log tab.
        /// </summary>
        private void BtnExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = @"XML 参数（*.xml）|*.xml";
                sfd.DefaultExt = ".XML";
                sfd.FileName = Device.XMLFileName;
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // The path chosen by the user replaces Device.XMLFileName for this save only.
                    SaveParam(sfd.FileName);
                }
            }
        }
        #endregion

        #region 搜索设备按钮
        private void BtnScan_Click(object sender, EventArgs e)
        {
            try
            {
                NetworkInfo localInfo = new NetworkInfo();
                string[] ipAddress = localInfo.GetScanIPS();
                // With no local addresses to scan nothing happens, and no message is shown.
                if (ipAddress.Count() > 0)
                {
                    // The toolbar values are copied into the device object before scanning, so the
                    // scan uses what is typed, not what was loaded. A parse failure jumps to the
                    // catch below before any scan starts.
                    this.Device.MainBoardStartID = Convert.ToByte(TxtStartID.Text);
                    this.Device.MainBoardMaxID = Convert.ToByte(TxtEndID.Text);
                    this.Device.TargetPort = Convert.ToInt32(TxtPort.Text);
                    this.Device.DefaultTimeout = Convert.ToInt32(TxtTimeout.Text);
                    this.Device.ScanAndSaveDeviceInfo(ipAddress, Device.TargetPort);

                    if (!bEnableDuplicateIPMAC)
                    {
                        if (this.Device.FindDuplicateIPMAC())
                        {
                            MessageBox.Show("存在重复的IP地址或者MAC地址,详细信息请检查LOG ", "提示",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    // Runs after every scan, whatever bEnableDuplicateIPMAC is set to.
                    if (Device.FindNullInfo())
                    {
                        MessageBox.Show("版本信息为空!\n请确保网络中无IP重复，且设备与电脑的IP处于同一个网段！", "提示",
                             MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    } 
                }
            }
            catch (Exception ex)
            {
                AddLOG(ex.Message + "\n" + ex.StackTrace);
            }
        }
        #endregion

        #region 退出按钮
        private void BtnExit_Click(object sender, EventArgs e)
        {
            // Marks the dialog as cancelled so the caller can tell a close apart from a successful
            // save.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion
       
        #region 菜单修改事件
        /// <summary>
        /// Picks the action from the clicked item's text; text matching no case does nothing. Each
        /// edit identifies the device by system ID and its current MAC and sends one new value with
        /// the matching enumNetInfo kind.
        /// </summary>
        private void MenuItemModify_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            string strMenu = item.Text;

            DataGridViewSelectedRowCollection dataGridViewRow = dViewItem.SelectedRows;
            if (dataGridViewRow.Count > 0)
            {
                // Only the first selected row is used, and its grid index is passed to
                // FindItemByIndex to find the dataset row.
                int nRowIndex = dataGridViewRow[0].Index;
                DataRow inst = Device.dsDeviceConfig.FindItemByIndex(nRowIndex);
                SystemID systemid = Convert.ToByte(Device.dsDeviceConfig.GetParam(inst, CBrimerioDevice.DataSetDevcie.InstParam.SystemID));
                string MAC = Device.dsDeviceConfig.GetParam(inst, CBrimerioDevice.DataSetDevcie.InstParam.MAC);
                string IP = Device.dsDeviceConfig.GetParam(inst, CBrimerioDevice.DataSetDevcie.InstParam.LanIP);
                string Mask = Device.dsDeviceConfig.GetParam(inst, CBrimerioDevice.DataSetDevcie.InstParam.NetMask);
                string Name = Device.dsDeviceConfig.GetParam(inst, CBrimerioDevice.DataSetDevcie.InstParam.LocalPCName);
                string GateWay = Device.dsDeviceConfig.GetParam(inst, CBrimerioDevice.DataSetDevcie.InstParam.NetGate);

                string MACRAW; 

                switch(strMenu)
                {
                    case "修改IP":
                    string strIP;
                    // A null result from InputBox skips the edit, so EditNetInfo is only called
                    // when a value comes back.
                    if ((strIP = CustomWindows.InputBox("修改IP", "请输入新的IP地址", IP)) != null)
                    {
                        Device.EditNetInfo(systemid, MAC, strIP, CBrimerioDevice.enumNetInfo.eIP, Name);
                        
                    }
                    break;
                    case "修改MAC":
                    // Pre-fills the prompt with the current MAC, while the unchanged MAC is still
                    // passed separately so the device can be matched.
                    MACRAW = MAC;
                    if((MACRAW = CustomWindows.InputBox("修改MAC地址", "请输入新的MAC地址", MACRAW))!=null)
                    {
                        Device.EditNetInfo(systemid, MAC, MACRAW, CBrimerioDevice.enumNetInfo.eMAC, Name);
                    }
                    break;
                    case "修改子网掩码":
                    string strMask;
                    if ((strMask = CustomWindows.InputBox("修改子网掩码", "请输入新的子网掩码", Mask))!=null)
                    {
                        Device.EditNetInfo(systemid, MAC, strMask, CBrimerioDevice.enumNetInfo.eNetMask, Name);
                    }                        
                    break;
                    case "修改网关":
                    string GateWayRAW;
                    if ((GateWayRAW = CustomWindows.InputBox("修改网关", "请输入新的网关", GateWay))!= null)
                    {
                        Device.EditNetInfo(systemid, MAC, GateWayRAW, CBrimerioDevice.enumNetInfo.eGateWay, Name);
                    }
                    break;
                }
                
            }
        }
        #endregion

        #region 菜单重启动
        /// <summary>
        /// Reboots the device at the first selected row's index and reports the boolean result.
        /// Nothing happens when no row is selected.
        /// </summary>
        private void MenuItemReboot_Click(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection dataGridViewRow = dViewItem.SelectedRows;
            if (dataGridViewRow.Count > 0)
            {
                int nRowIndex = dataGridViewRow[0].Index;
                if (Device.Reboot(nRowIndex))
                {
                    MessageBox.Show("重启成功!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("重启失败!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        #endregion
    }
}
