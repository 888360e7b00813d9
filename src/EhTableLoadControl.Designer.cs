namespace MoreExcel
{
    partial class EhTableLoadControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gv_tables = new System.Windows.Forms.DataGridView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tb_tablename = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Errp1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.ColBook = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColSheet = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColMaxV = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TableOwner = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColOut = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ColFro = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColDel = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gv_tables)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Errp1)).BeginInit();
            this.SuspendLayout();
            // 
            // gv_tables
            // 
            this.gv_tables.AllowUserToAddRows = false;
            this.gv_tables.AllowUserToDeleteRows = false;
            this.gv_tables.AllowUserToOrderColumns = true;
            this.gv_tables.AllowUserToResizeRows = false;
            this.gv_tables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gv_tables.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColBook,
            this.ColSheet,
            this.ColMaxV,
            this.TableOwner,
            this.ColDate,
            this.ColOut,
            this.ColFro,
            this.ColDel});
            this.gv_tables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gv_tables.Location = new System.Drawing.Point(5, 64);
            this.gv_tables.MultiSelect = false;
            this.gv_tables.Name = "gv_tables";
            this.gv_tables.RowHeadersVisible = false;
            this.gv_tables.RowTemplate.Height = 23;
            this.gv_tables.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gv_tables.Size = new System.Drawing.Size(463, 415);
            this.gv_tables.TabIndex = 2;
            this.gv_tables.DataSourceChanged += new System.EventHandler(this.gv_tables_DataSourceChanged);
            this.gv_tables.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gv_tables_CellContentClick);
            this.gv_tables.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gv_tables_CellValidating);
            this.gv_tables.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gv_tables_CellValueChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tb_tablename);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(5, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(463, 59);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "搜索";
            // 
            // tb_tablename
            // 
            this.tb_tablename.Location = new System.Drawing.Point(66, 18);
            this.tb_tablename.Name = "tb_tablename";
            this.tb_tablename.Size = new System.Drawing.Size(121, 21);
            this.tb_tablename.TabIndex = 1;
            this.tb_tablename.TextChanged += new System.EventHandler(this.tb_tablename_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "表格名称";
            // 
            // Errp1
            // 
            this.Errp1.ContainerControl = this;
            // 
            // ColBook
            // 
            this.ColBook.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColBook.DataPropertyName = "bookname";
            this.ColBook.Frozen = true;
            this.ColBook.HeaderText = "工作簿";
            this.ColBook.Name = "ColBook";
            this.ColBook.Width = 66;
            // 
            // ColSheet
            // 
            this.ColSheet.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColSheet.DataPropertyName = "sheetname";
            this.ColSheet.Frozen = true;
            this.ColSheet.HeaderText = "工作表";
            this.ColSheet.Name = "ColSheet";
            this.ColSheet.Width = 66;
            // 
            // ColMaxV
            // 
            this.ColMaxV.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColMaxV.DataPropertyName = "maxv";
            this.ColMaxV.HeaderText = "版本";
            this.ColMaxV.Name = "ColMaxV";
            this.ColMaxV.ReadOnly = true;
            this.ColMaxV.Width = 54;
            // 
            // TableOwner
            // 
            this.TableOwner.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.TableOwner.HeaderText = "创建者";
            this.TableOwner.Name = "TableOwner";
            this.TableOwner.ReadOnly = true;
            this.TableOwner.Width = 66;
            // 
            // ColDate
            // 
            this.ColDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColDate.DataPropertyName = "Update_date";
            this.ColDate.HeaderText = "最近修改";
            this.ColDate.Name = "ColDate";
            this.ColDate.ReadOnly = true;
            this.ColDate.Width = 78;
            // 
            // ColOut
            // 
            this.ColOut.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColOut.HeaderText = "导出最新";
            this.ColOut.Name = "ColOut";
            this.ColOut.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ColOut.Text = "导出最新";
            this.ColOut.ToolTipText = "导出到新建工作表";
            this.ColOut.UseColumnTextForButtonValue = true;
            this.ColOut.Width = 59;
            // 
            // ColFro
            // 
            this.ColFro.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColFro.DataPropertyName = "frozen";
            this.ColFro.HeaderText = "冻结";
            this.ColFro.Name = "ColFro";
            this.ColFro.ToolTipText = "冻结表格后，此表停止同步，仍然保留修改记录";
            this.ColFro.Width = 35;
            // 
            // ColDel
            // 
            this.ColDel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColDel.HeaderText = "删除";
            this.ColDel.Name = "ColDel";
            this.ColDel.Text = "删除";
            this.ColDel.UseColumnTextForButtonValue = true;
            this.ColDel.Width = 35;
            // 
            // EhTableLoadControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gv_tables);
            this.Controls.Add(this.groupBox1);
            this.Name = "EhTableLoadControl";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(473, 484);
            ((System.ComponentModel.ISupportInitialize)(this.gv_tables)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Errp1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView gv_tables;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tb_tablename;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ErrorProvider Errp1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColBook;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColSheet;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColMaxV;
        private System.Windows.Forms.DataGridViewTextBoxColumn TableOwner;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColDate;
        private System.Windows.Forms.DataGridViewButtonColumn ColOut;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColFro;
        private System.Windows.Forms.DataGridViewButtonColumn ColDel;
    }
}
