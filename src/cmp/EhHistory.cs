/*
 * Shows the current synced sheet's change log in a read-only grid. LoadContent fetches the log on
 * a worker thread and stores it in logs. UpdateUI then binds it on the UI thread, and each column
 * maps to one property of the log entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MoreExcel.cmp
{
    /// <summary>
    /// The current synced sheet's change log.
    /// </summary>
    public class EhHistory : UserControl, abs.TabUserControl
    {
        private DataGridView gv_history;
        private List<RegTableHistoryLog> logs;

        private delegate void DelUpdateUI();

        public EhHistory()
        {
            InitializeComponent();
        }

        public void LoadContent()
        {
            RegWorksheet sheet = Globals.ThisAddIn.CurrentSheet;
            // When signed out or with no synced sheet active, nothing is fetched and the grid
            // keeps what it last showed.
            if (!Globals.ThisAddIn.BLogin || sheet == null) return;
            // The server call runs off the UI thread; UpdateUI hands the result back to it.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                logs = RegClient.GetInstance().TableHistory(sheet.Wsid);
                UpdateUI();
            });
            th.Start();
        }

        private void UpdateUI()
        {
            if (this.gv_history.InvokeRequired)
            {
                // Invoke waits until this same method has run on the grid's thread, where
                // InvokeRequired is false.
                this.Invoke(new DelUpdateUI(UpdateUI));
                return;
            }
            this.gv_history.DataSource = logs;
        }

        private void InitializeComponent()
        {
            this.gv_history = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            this.gv_history.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "ver", HeaderText = "版本", Width = 50 });
            this.gv_history.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "action", HeaderText = "操作" });
            this.gv_history.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "cell", HeaderText = "单元格" });
            this.gv_history.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Username", HeaderText = "用户" });
            this.gv_history.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Create_date", HeaderText = "日期" });
            this.gv_history.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Remark", HeaderText = "备注" });
            this.Controls.Add(this.gv_history);
            this.Name = "EhHistory";
            this.Size = new System.Drawing.Size(370, 463);
        }
    }
}
