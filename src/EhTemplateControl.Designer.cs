namespace MoreExcel
{
    partial class EhTemplateControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btn_save = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tb_userrights = new System.Windows.Forms.DataGridView();
            this.ColVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColEdit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColUnvisi = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.tb_sheetname = new System.Windows.Forms.TextBox();
            this.cb_oneedit = new System.Windows.Forms.CheckBox();
            this.tb_bookname = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_tbpwd = new System.Windows.Forms.TextBox();
            this.Errp1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tb_userrights)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Errp1)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btn_save);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(8, 426);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(354, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // btn_save
            // 
            this.btn_save.Location = new System.Drawing.Point(276, 3);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(75, 23);
            this.btn_save.TabIndex = 0;
            this.btn_save.Text = "保存设置";
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tb_userrights);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(5);
            this.groupBox1.Size = new System.Drawing.Size(354, 418);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "设置和权限（红色必填）";
            // 
            // tb_userrights
            // 
            this.tb_userrights.AllowUserToAddRows = false;
            this.tb_userrights.AllowUserToDeleteRows = false;
            this.tb_userrights.AllowUserToOrderColumns = true;
            this.tb_userrights.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.tb_userrights.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColVisible,
            this.ColEdit,
            this.ColUnvisi});
            this.tb_userrights.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_userrights.Location = new System.Drawing.Point(5, 144);
            this.tb_userrights.Name = "tb_userrights";
            this.tb_userrights.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.tb_userrights.RowTemplate.Height = 23;
            this.tb_userrights.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.tb_userrights.Size = new System.Drawing.Size(344, 269);
            this.tb_userrights.TabIndex = 0;
            this.tb_userrights.DataSourceChanged += new System.EventHandler(this.tb_userrights_DataSourceChanged);
            this.tb_userrights.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.tb_userrights_CellClick);
            this.tb_userrights.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.tb_userrights_CellContentClick);
            this.tb_userrights.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.tb_userrights_CellValueChanged);
            // 
            // ColVisible
            // 
            this.ColVisible.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColVisible.DataPropertyName = "Bsee";
            this.ColVisible.HeaderText = "可见";
            this.ColVisible.Name = "ColVisible";
            this.ColVisible.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColVisible.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.ColVisible.Width = 54;
            // 
            // ColEdit
            // 
            this.ColEdit.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColEdit.DataPropertyName = "EditArea";
            this.ColEdit.HeaderText = "可修改区域";
            this.ColEdit.Name = "ColEdit";
            this.ColEdit.ReadOnly = true;
            this.ColEdit.Width = 90;
            // 
            // ColUnvisi
            // 
            this.ColUnvisi.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColUnvisi.DataPropertyName = "UnvisiArea";
            this.ColUnvisi.HeaderText = "隐藏区域";
            this.ColUnvisi.Name = "ColUnvisi";
            this.ColUnvisi.ReadOnly = true;
            this.ColUnvisi.Width = 78;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.tb_sheetname);
            this.panel1.Controls.Add(this.cb_oneedit);
            this.panel1.Controls.Add(this.tb_bookname);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.tb_tbpwd);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(5, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(344, 125);
            this.panel1.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.DarkRed;
            this.label3.Location = new System.Drawing.Point(25, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 9;
            this.label3.Text = "工作表";
            // 
            // tb_sheetname
            // 
            this.tb_sheetname.Enabled = false;
            this.tb_sheetname.Location = new System.Drawing.Point(72, 69);
            this.tb_sheetname.Name = "tb_sheetname";
            this.tb_sheetname.Size = new System.Drawing.Size(220, 21);
            this.tb_sheetname.TabIndex = 8;
            this.tb_sheetname.Validating += new System.ComponentModel.CancelEventHandler(this.tb_blank_Validating);
            // 
            // cb_oneedit
            // 
            this.cb_oneedit.AutoSize = true;
            this.cb_oneedit.Location = new System.Drawing.Point(72, 96);
            this.cb_oneedit.Name = "cb_oneedit";
            this.cb_oneedit.Size = new System.Drawing.Size(144, 16);
            this.cb_oneedit.TabIndex = 6;
            this.cb_oneedit.Text = "同一时间仅一人可编辑";
            this.cb_oneedit.UseVisualStyleBackColor = true;
            this.cb_oneedit.Visible = false;
            // 
            // tb_bookname
            // 
            this.tb_bookname.Enabled = false;
            this.tb_bookname.Location = new System.Drawing.Point(72, 41);
            this.tb_bookname.Name = "tb_bookname";
            this.tb_bookname.Size = new System.Drawing.Size(220, 21);
            this.tb_bookname.TabIndex = 3;
            this.tb_bookname.Validating += new System.ComponentModel.CancelEventHandler(this.tb_blank_Validating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.DarkRed;
            this.label2.Location = new System.Drawing.Point(25, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "工作簿";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.DarkRed;
            this.label1.Location = new System.Drawing.Point(13, 12);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(0, 6, 0, 5);
            this.label1.Size = new System.Drawing.Size(53, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "保护密码";
            // 
            // tb_tbpwd
            // 
            this.tb_tbpwd.Location = new System.Drawing.Point(72, 14);
            this.tb_tbpwd.Name = "tb_tbpwd";
            this.tb_tbpwd.PasswordChar = '*';
            this.tb_tbpwd.Size = new System.Drawing.Size(132, 21);
            this.tb_tbpwd.TabIndex = 1;
            this.tb_tbpwd.Validating += new System.ComponentModel.CancelEventHandler(this.tb_blank_Validating);
            // 
            // Errp1
            // 
            this.Errp1.ContainerControl = this;
            // 
            // EhTemplateControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "EhTemplateControl";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.Size = new System.Drawing.Size(370, 463);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tb_userrights)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Errp1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btn_save;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView tb_userrights;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tb_tbpwd;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ErrorProvider Errp1;
        private System.Windows.Forms.TextBox tb_bookname;
        private System.Windows.Forms.CheckBox cb_oneedit;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tb_sheetname;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColVisible;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColEdit;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColUnvisi;
    }
}
