/*
 * Shows and edits per-account rights for the active Excel sheet: which accounts may see it, which
 * ranges each may edit and which are hidden. LoadContent fills in the book and sheet names, then
 * fetches the saved schema on a background thread and passes it to UpdateUI. UpdateUI moves back
 * to the UI thread and merges the schema with the user's accounts into RegAccountMore rows bound
 * to the grid. The grid handlers keep those rows consistent while they are edited. btn_save_Click
 * checks the required fields, turns the visible rows into rights, sends them with
 * UpdateTableSchema, and on success updates add-in state and saves the workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using System.ComponentModel;

namespace MoreExcel
{
    public partial class EhTemplateControl : UserControl,abs.TabUserControl
    {
        /// <summary>
        /// Lets UpdateUI call itself again through Invoke when it is entered from the loader
        /// thread.
        /// </summary>
        delegate void DelUpdateUI(RegTableInfo nameAndrights);
        /// <summary>
        /// The rows currently bound to the grid; UpdateUI replaces the whole list on each load.
        /// </summary>
        private List<RegAccountMore> mores = new List<RegAccountMore>();
        public EhTemplateControl()
        {
            InitializeComponent();
        }

        #region 内部函数  
        public void LoadContent()
        {
            Excel.Worksheet sheet = Globals.ThisAddIn.Application.ActiveSheet;
            Excel.Workbook wb = Globals.ThisAddIn.Application.ActiveWorkbook;
            // Returns before touching any control when not logged in or when there is no active
            // sheet or workbook, so the fields keep their previous values.
            if (!Globals.ThisAddIn.BLogin || sheet == null || wb == null) return;
            // Turned off so that only the three designer columns, bound to Bsee, EditArea and
            // UnvisiArea, are shown instead of every public property of RegAccountMore.
            tb_userrights.AutoGenerateColumns = false;
            tb_bookname.Text = wb.Name;
            tb_sheetname.Text = sheet.Name;
            // The server call runs off the UI thread. With no current RegWorksheet, UpdateUI gets
            // null and builds rows with no rights set.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                RegWorksheet rws = Globals.ThisAddIn.CurrentSheet;
                if (rws != null)
                {
                    RegTableInfo nameAndrights = RegClient.GetInstance().PreloadTableSchema(rws.Wsid);
                    UpdateUI(nameAndrights);
                }
                else
                    UpdateUI(null);
            });
            // The apartment state has to be set before Start; it cannot be changed once the thread
            // is running.
            th.SetApartmentState(System.Threading.ApartmentState.STA);
            th.Start();
        }
        #endregion


        #region 自定义事件
        /// <summary>
        /// Sets each row header to the bound account's FullName; the row headers size themselves to
        /// fit these names.
        /// </summary>
        private void tb_userrights_DataSourceChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow ce in tb_userrights.Rows)
            {
                RegAccount ra = ce.DataBoundItem as RegAccount;
                ce.HeaderCell.Value = ra.FullName;
            }
        }
        /// <summary>
        /// Shared by all three text boxes, and whitespace-only text counts as empty. Setting Cancel
        /// makes Validate return false, which btn_save_Click relies on. An empty error string
        /// clears the icon.
        /// </summary>
        private void tb_blank_Validating(object sender, CancelEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (tb.Text.Trim() == string.Empty)
                {
                    e.Cancel = true;
                    Errp1.SetError(tb, Properties.Resources.TB_ERR_REQUIRED);
                }
                else
                    Errp1.SetError(tb, string.Empty);
            }
        }
        /// <summary>
        /// The area columns are read-only, so a click opens an Excel input box instead. When the
        /// cell value is null, the catch leaves the prefilled text empty. Send runs the prompt
        /// synchronously on the add-in's main context.
        /// </summary>
        private void tb_userrights_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var c = tb_userrights.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (c is DataGridViewTextBoxCell)
            {
                var editbox = c as DataGridViewTextBoxCell;
                string the_first_value = string.Empty;
                try
                {
                    the_first_value = c.Value.ToString();
                }
                catch (Exception) { }
                Globals.ThisAddIn.MainContext.Send((state) =>
                {
                    // With Type 2 the typed text comes back, or false when cancelled.
                    object rg = Globals.ThisAddIn.Application.InputBox("调整楼栋可见区域，按ALT+回车可以换行，右键删除换行", "调整楼栋可见性区域", the_first_value,
                         Type: 2);
                    // A cancelled box returns false rather than a string, so the cell keeps its
                    // old value.
                    if (rg is string)
                    {
                        editbox.Value = rg;
                    }
                }, null);
            }
        }
        /// <summary>
        /// A checkbox change normally stays pending until the cell loses focus. Committing it here
        /// makes CellValueChanged fire on the click itself.
        /// </summary>
        private void tb_userrights_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var c = tb_userrights.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (c is DataGridViewCheckBoxCell)
            {
                tb_userrights.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        /// <summary>
        /// Unchecking visibility clears both area cells, and through binding this clears the row's
        /// EditArea and UnvisiArea. For example, a row with EditArea "A1:B5" ends up with both
        /// areas empty.
        /// </summary>
        private void tb_userrights_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var c = tb_userrights.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (c is DataGridViewCheckBoxCell)
            {
                RegAccountMore ra = c.OwningRow.DataBoundItem as RegAccountMore;
                if (ra.Bsee == false)
                {
                    foreach (var v in c.OwningRow.Cells.OfType<DataGridViewTextBoxCell>())
                    {
                        v.Value = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// An unsaved workbook has an empty Path, so syncing is refused until the file is saved.
        /// </summary>
        private void btn_save_Click(object sender, EventArgs e)
        {
            Excel.Worksheet sheet = Globals.ThisAddIn.Application.ActiveSheet;
            //如果文件没有保存
            if (string.IsNullOrEmpty(Globals.ThisAddIn.Application.ActiveWorkbook.Path))
            {
               MessageBox.Show(Properties.Resources.Hint_save_before_sync_content,Properties.Resources.Control_upload_title);
               return;
            }
            //验证
            tb_tbpwd.Focus();
            if (!this.Validate()) return;
            tb_bookname.Focus();
            if (!this.Validate()) return;
            tb_sheetname.Focus();
            if (!this.Validate()) return;
            
            //设置对象
            List<RegTableRightDef> rights = new List<RegTableRightDef>();
            var dataSource = tb_userrights.DataSource as List<RegAccountMore>;
            //取出并构造新列表
            if (dataSource != null)
            {
                // Only rows marked visible become rights. Their areas are trimmed, and a null area
                // becomes an empty string.
                foreach (RegAccountMore account in dataSource.Where(x=>x.Bsee).ToList())
                {
                    RegTableRightDef right = new RegTableRightDef();
                    right.uid = account.uid;
                    right.edit = account.EditArea == null ? string.Empty : account.EditArea.Trim();
                    right.unvisi = account.UnvisiArea == null ? string.Empty : account.UnvisiArea.Trim();
                    rights.Add(right);
                }
            }
            // At least one account must be able to see the sheet.
            if (rights.Count <= 0)
            {
                MessageBox.Show(Properties.Resources.TB_ERR_ONEVISIBLE, Properties.Resources.Control_upload_title);
                return;
            }
            string dbpwd = tb_tbpwd.Text.Trim();
            string sheetname = tb_sheetname.Text.Trim();
            string bookname = tb_bookname.Text.Trim();
            if (MessageBox.Show(string.Format(Properties.Resources.Hint_save_before_sync_content2,bookname,sheetname), Properties.Resources.Control_upload_title
                , MessageBoxButtons.OKCancel) == DialogResult.Cancel) return;

            // 开始更改
            RegTableInfo rti = RegClient.GetInstance().UpdateTableSchema(dbpwd, rights, bookname, sheetname);
            // A null result means the update was not applied, so no toast is shown, no state
            // changes and the workbook is not saved.
            if (rti != null)
            {
                // The toast, the add-in state update and the workbook save all run synchronously
                // on the main context.
                Globals.ThisAddIn.MainContext.Send((state) =>
                {
                    Globals.Ribbons.MoreExcelRibbon.Toast(Properties.Resources.Control_upload_title,
                        Properties.Resources.Sync_save_ok, ToolTipIcon.Info);
                    Globals.ThisAddIn.UpdateTableSchemaInfo(rti);
                    Globals.ThisAddIn.Application.ActiveWorkbook.Save();
                }, null);
            }
        }

        #endregion
        /// <summary>
        /// Must build the rows on the UI thread; when called from another thread it re-enters
        /// itself through Invoke and returns.
        /// </summary>
        private void UpdateUI(RegTableInfo nameAndrights)
        {
            if (tb_userrights.InvokeRequired && tb_tbpwd.InvokeRequired)
            {
                DelUpdateUI func = new DelUpdateUI(UpdateUI);
                this.Invoke(func, new object[] { nameAndrights });
                return;
            }

            //拿到当前的Sheet
            RegWorksheet thisSheet = Globals.ThisAddIn.CurrentSheet;

            //生成UI数据源
            mores = new List<RegAccountMore>();
            // Builds one row per account. Rights are matched by uid, and a later matching right
            // overwrites an earlier one. Empty edit or unvisi strings keep the default empty
            // areas.
            foreach (RegAccount ra in Globals.ThisAddIn.UserProperties.Accounts)
            {
                RegAccountMore ram = new RegAccountMore(ra);
                if (thisSheet != null && nameAndrights != null)
                {
                    foreach(RegTableRightDef rtrd in nameAndrights.Rights)
                    {
                        if (rtrd.uid == ram.uid)
                        {
                            ram.Bsee = true;
                            if (!string.IsNullOrEmpty(rtrd.edit))
                                ram.EditArea = rtrd.edit;
                            if (!string.IsNullOrEmpty(rtrd.unvisi))
                                ram.UnvisiArea = rtrd.unvisi;
                        }
                    }
                }
                mores.Add(ram);
            }
            // Assigning the list raises DataSourceChanged, which fills in the row headers.
            tb_userrights.DataSource = mores;
            if (nameAndrights != null)
            {
                // The stored password and names replace the book and sheet names that LoadContent
                // took from Excel.
                tb_tbpwd.Text = nameAndrights.ProtectPwd;
                tb_bookname.Text = nameAndrights.bookname;
                tb_sheetname.Text = nameAndrights.sheetname;
            }
   
        }
    }
    /// <summary>
    /// Copies only uid, Name, Dep and Bsuper from the account and adds the three properties the
    /// grid columns bind to.
    /// </summary>
    class RegAccountMore : RegAccount
    {
        public RegAccountMore(RegAccount ra) 
        {
            this.uid = ra.uid;
            this.Name = ra.Name;
            this.Dep = ra.Dep;
            this.Bsuper = ra.Bsuper;
        }
        /// <summary>
        /// Starts false, so an account with no matching right is not visible.
        /// </summary>
        public bool Bsee { get; set; }
        public string EditArea { get; set; } = string.Empty;
        public string UnvisiArea { get; set; } = string.Empty;
    }
}
