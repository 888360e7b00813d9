/*
 * Lists registered tables fetched from the server in a grid, filters them by the search box, and
 * sends deletions, renames and freeze toggles back through RegClient. LoadContent fetches the list
 * on a new thread, then UpdateUI moves onto the UI thread and searchTable rebinds the grid to a
 * filtered copy of sinfos. Each rebind raises DataSourceChanged, which fills the creator column
 * and locks rows the current user does not own. Server calls for edits and deletions run on a
 * BackgroundWorker, and their results are reported with a toast.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace MoreExcel
{
    public partial class EhTableLoadControl : UserControl, abs.TabUserControl
    {
        /// <summary>
        /// Full list from the server, null until it has loaded; the grid shows a copy of it
        /// filtered by the search text.
        /// </summary>
        List<RegTableInfo> sinfos;
        public EhTableLoadControl()
        {
            InitializeComponent();
        }

        private delegate void DelUpdateUI();

        /// <summary>
        /// Does nothing when not logged in, so the grid keeps its previous contents. The fetch runs
        /// off the UI thread and sets sinfos before UpdateUI rebinds the grid.
        /// </summary>
        public void LoadContent()
        {
            if (Globals.ThisAddIn.BLogin)
            {
                System.Threading.Thread th = new System.Threading.Thread(() =>
                {
                    sinfos = RegClient.GetInstance().GetTableSimpleList();
                    UpdateUI();
                });
                th.Start();
            }
        }
        private void UpdateUI()
        {
            // The worker thread arrives here first, and Invoke re-enters this method on the
            // control's thread, where the else branch runs.
            if (this.gv_tables.InvokeRequired)
            {
                DelUpdateUI dlg = new DelUpdateUI(UpdateUI);
                this.Invoke(dlg);
            }
            else
            {
                // Columns are declared with DataPropertyName, so auto-generation is turned off to
                // avoid an extra column for every RegTableInfo property.
                this.gv_tables.AutoGenerateColumns = false;
                searchTable();
            }
        }

        private void tb_tablename_TextChanged(object sender, EventArgs e)
        {
            searchTable();
        }
        private void searchTable()
        {
            string tbname = tb_tablename.Text;
            // Filtering is a case-insensitive substring match on Name, and empty text matches
            // every row; for example, "ab" matches "Sales_AB". While sinfos is null, the source
            // becomes null and the grid is empty. ToList builds a new list, so every keystroke
            // raises DataSourceChanged.
            gv_tables.DataSource = sinfos?.Where(m => { return string.IsNullOrEmpty(tbname) || m.Name.ToLower().Contains(tbname.ToLower()); }).ToList();
        }

        private void gv_tables_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            string colname = gv_tables.Rows[e.RowIndex].Cells[e.ColumnIndex].OwningColumn.DataPropertyName;
            // Cancelling on empty text keeps the user in a bound name, workbook or sheet cell
            // until a value is typed.
            if (colname == "Name" || colname == "bookname" || colname == "sheetname")
            {
                if(e.FormattedValue.ToString() == string.Empty)
                {
                    e.Cancel = true;
                    Globals.Ribbons.MoreExcelRibbon.Toast(Properties.Resources.Hint_type_error_title, Properties.Resources.TB_ERR_REQUIRED, ToolTipIcon.Warning);
                }
            }
        }

        private void gv_tables_DataSourceChanged(object sender, EventArgs e)
        {
            // Runs after each rebind to redo the per-row setup for the newly bound rows.
            foreach (DataGridViewRow row in gv_tables.Rows)
            {
                RegTableInfo info = row.DataBoundItem as RegTableInfo;
                if(info.Owner_id != Globals.ThisAddIn.UserProperties.Me.uid)
                {
                    //非本人创建则无法删除
                    row.Cells["ColDel"] = new DataGridViewTextBoxCell();
                    // Swapping in a text cell removes the delete button, and ReadOnly also blocks
                    // edits to the names and to the frozen checkbox.
                    row.ReadOnly = true;
                }
                // A failed owner lookup is swallowed, which leaves the creator cell blank.
                try
                {
                    row.Cells["TableOwner"].Value = Globals.ThisAddIn.UserProperties.GetAccountById(info.Owner_id).Name;
                }
                catch { }
            }
        }

        private void gv_tables_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Negative indexes come from clicks on a header.
            if(e.RowIndex >= 0 && e.ColumnIndex >= 0 )
            {
                DataGridViewCell cell = gv_tables.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (cell.OwningColumn.Name == "ColOut")
                {
                    RegTableInfo tinfo = cell.OwningRow.DataBoundItem as RegTableInfo;
                    if (tinfo != null)
                    {
                        Globals.ThisAddIn.DownloadNewTable(tinfo);
                        return;
                    }
                }
                else if(cell.OwningColumn.Name == "ColDel")
                {
                    // Answering No returns before any server call is made.
                    if (DialogResult.No == System.Windows.Forms.MessageBox.Show("注意，删除表格后不可恢复，是否继续？", MoreExcel.Properties.Resources.Hint_updatetable_title, MessageBoxButtons.YesNo))
                    {
                        return;
                    }

                    RegTableInfo info = cell.OwningRow.DataBoundItem as RegTableInfo;

                    using (BackgroundWorker bw = new BackgroundWorker())
                    {
                        bw.DoWork += (s1, e1) =>
                        {
                            // The bool from DelTableInfo reaches RunWorkerCompleted, where true
                            // shows a toast and calls LoadContent to refetch the list. An
                            // exception arrives as e1.Error and goes to NotifyServerError.
                            e1.Result = RegClient.GetInstance().DelTableInfo(info._id);
                        };
                        bw.RunWorkerCompleted += (s1, e1) =>
                        {
                            if (e1.Error != null)
                            {
                                RegClient.GetInstance().NotifyServerError(e1.Error.Message);
                            }
                            else if((bool)e1.Result)
                            {
                                Globals.Ribbons.MoreExcelRibbon.Toast(MoreExcel.Properties.Resources.Hint_updatetable_title, string.Format("表格更新为[{0}]", info.Name), ToolTipIcon.Info);
                                this.LoadContent();
                            }
                        };
                        bw.RunWorkerAsync();
                    }

                }
                else if (cell.OwningColumn.Name == "ColFro" && cell is DataGridViewCheckBoxCell)
                {
                    // A checkbox click stays an uncommitted edit until this commit, which raises
                    // CellValueChanged at once so the frozen change is sent.
                    gv_tables.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }
        }

        private void gv_tables_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                DataGridViewCell cell = gv_tables.Rows[e.RowIndex].Cells[e.ColumnIndex];
                string colname = cell.OwningColumn.DataPropertyName;
                // Only these bound properties are sent. The value is read by reflection through
                // the column's DataPropertyName, so each name must match a RegTableInfo property.
                if (colname == "Name" || colname == "bookname" || colname == "sheetname" || colname == "frozen")
                {
                    using (BackgroundWorker bw = new BackgroundWorker())
                    {
                        bw.DoWork += (s1, e1) =>
                        {
                            RegTableInfo info = cell.OwningRow.DataBoundItem as RegTableInfo;
                            // The value is sent as text, so a frozen flag goes as "True" or
                            // "False".
                            info = RegClient.GetInstance().RenameTableInfo(info._id, colname, info.GetType().GetProperty(colname).GetValue(info).ToString());
                            e1.Result = info;
                        };
                        bw.RunWorkerCompleted += (s1, e1) =>
                        {
                            if (e1.Error != null)
                            {
                                RegClient.GetInstance().NotifyServerError(e1.Error.Message);
                                return;
                            }
                            // A null result shows no toast.
                            RegTableInfo linfo = e1.Result as RegTableInfo;
                            if(linfo != null)
                            {
                                Globals.Ribbons.MoreExcelRibbon.Toast(MoreExcel.Properties.Resources.Hint_updatetable_title, string.Format("表格更新为[{0}]", linfo.Name), ToolTipIcon.Info);
                            }
                        };
                        bw.RunWorkerAsync();
                    }
                }
            }
        }
    }
}
