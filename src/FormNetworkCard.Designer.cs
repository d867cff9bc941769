namespace PGDRIVER2DLL
{
    partial class FormNetworkCard
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panelRight = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radSingleCard = new System.Windows.Forms.RadioButton();
            this.BtnSelect = new System.Windows.Forms.Button();
            this.radMultiCard = new System.Windows.Forms.RadioButton();
            this.dViewNetInfo = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanel1.SuspendLayout();
            this.panelRight.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dViewNetInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 220F));
            this.tableLayoutPanel1.Controls.Add(this.panelRight, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.dViewNetInfo, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1361, 205);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.groupBox1);
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRight.Location = new System.Drawing.Point(1144, 3);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(214, 199);
            this.panelRight.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radSingleCard);
            this.groupBox1.Controls.Add(this.BtnSelect);
            this.groupBox1.Controls.Add(this.radMultiCard);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(214, 199);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // radSingleCard
            // 
            this.radSingleCard.AutoSize = true;
            this.radSingleCard.Checked = true;
            this.radSingleCard.Location = new System.Drawing.Point(54, 66);
            this.radSingleCard.Name = "radSingleCard";
            this.radSingleCard.Size = new System.Drawing.Size(107, 16);
            this.radSingleCard.TabIndex = 2;
            this.radSingleCard.TabStop = true;
            this.radSingleCard.Text = "单网卡扫描方式";
            this.radSingleCard.UseVisualStyleBackColor = true;
            this.radSingleCard.CheckedChanged += new System.EventHandler(this.radSingleCard_CheckedChanged);
            // 
            // BtnSelect
            // 
            this.BtnSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnSelect.Location = new System.Drawing.Point(54, 133);
            this.BtnSelect.Name = "BtnSelect";
            this.BtnSelect.Size = new System.Drawing.Size(122, 40);
            this.BtnSelect.TabIndex = 0;
            this.BtnSelect.Text = "选择网卡";
            this.BtnSelect.UseVisualStyleBackColor = true;
            // 
            // radMultiCard
            // 
            this.radMultiCard.AutoSize = true;
            this.radMultiCard.Location = new System.Drawing.Point(54, 19);
            this.radMultiCard.Name = "radMultiCard";
            this.radMultiCard.Size = new System.Drawing.Size(107, 16);
            this.radMultiCard.TabIndex = 1;
            this.radMultiCard.Text = "多网卡扫描方式";
            this.radMultiCard.UseVisualStyleBackColor = true;
            // 
            // dViewNetInfo
            // 
            this.dViewNetInfo.AllowUserToAddRows = false;
            this.dViewNetInfo.AllowUserToDeleteRows = false;
            this.dViewNetInfo.AllowUserToResizeRows = false;
            this.dViewNetInfo.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dViewNetInfo.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            headerStyle.BackColor = System.Drawing.SystemColors.Control;
            headerStyle.Font = new System.Drawing.Font("SimSun", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dViewNetInfo.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dViewNetInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dViewNetInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dViewNetInfo.Location = new System.Drawing.Point(3, 3);
            this.dViewNetInfo.Name = "dViewNetInfo";
            this.dViewNetInfo.ReadOnly = true;
            this.dViewNetInfo.RowHeadersVisible = false;
            this.dViewNetInfo.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.dViewNetInfo.RowTemplate.Height = 23;
            this.dViewNetInfo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dViewNetInfo.Size = new System.Drawing.Size(1135, 199);
            this.dViewNetInfo.TabIndex = 2;
            this.dViewNetInfo.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dViewNetInfo_CellClick);
            // 
            // FormNetworkCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1361, 205);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormNetworkCard";
            this.Text = "网卡适配器信息";
            this.Load += new System.EventHandler(this.FormNetworkCard_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panelRight.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dViewNetInfo)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.Button BtnSelect;
        private System.Windows.Forms.RadioButton radSingleCard;
        private System.Windows.Forms.RadioButton radMultiCard;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dViewNetInfo;
    }
}
