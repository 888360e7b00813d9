using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MoreExcel
{
    public enum ModifyActionType
    {
        XlModify,
        XlAddColumn,
        XlAddRow,
        XlRemoveColumn,
        XlRemoveRow
    }

    public enum EnumExcelStatus
    {
        NoneWorkbook,
        UndEdited,
        Edited
    }

    /// <summary>
    /// The recording half: the user's edits become actions and go up as new versions.
    /// </summary>
    public partial class RegWorksheet
    {
        private JArray mergedCells = new JArray();
        private JArray bkColors = new JArray();
        private JArray fontColors = new JArray();
        private JArray fontSizes = new JArray();

        /// <summary>
        /// true: records EDITAREA, unlocks the editable area and protects the sheet with the
        /// table's password; false: unprotects it.
        /// </summary>
        public void Protect(bool bprotect)
        {
            ws.Unprotect(this.Info.ProtectPwd);
            if (bprotect)
            {
                UpdateSheetProperty(ws, EDITAREA, this.Info.EditArea ?? string.Empty);
                Range EditArea = this.Info.GetEditAreaRange(ws);
                if (null != EditArea)
                {
                    EditArea.Locked = false;
                }
                ws.Protect(this.Info.ProtectPwd, AllowInsertingColumns: true, AllowInsertingRows: true,
                    AllowDeletingColumns: true, AllowDeletingRows: true);
            }
        }

        /// <summary>
        /// One action {"a","c","v"} as ApplyRemoteChanges applies it: for XlModify v is the
        /// cell's value or the block's 2-D array, else the number of rows or columns. The edited
        /// cells' merges, colours and font sizes that changed go into their lists.
        /// </summary>
        private JObject AddModifyCells(Range cells, ModifyActionType type, int count)
        {
            JObject action = new JObject();
            action["a"] = (int)type;
            action["c"] = cells.Address;
            if (type != ModifyActionType.XlModify)
            {
                action["v"] = count;
                return action;
            }
            object value = cells.Value[Type.Missing];
            Array block = value as Array;
            if (block == null)
            {
                action["v"] = new JValue(value);
            }
            else
            {
                JArray rows = new JArray();
                for (int r = block.GetLowerBound(0); r <= block.GetUpperBound(0); r++)
                {
                    JArray row = new JArray();
                    for (int c = block.GetLowerBound(1); c <= block.GetUpperBound(1); c++)
                    {
                        row.Add(new JValue(block.GetValue(r, c)));
                    }
                    rows.Add(row);
                }
                action["v"] = rows;
            }
            foreach (Range cell in cells.Cells)
            {
                string address = cell.Address;
                bool merged = cell.MergeCells;
                if (merged != (_old_mergedCells.TryGetValue(address, out bool oldmerged) && oldmerged))
                {
                    _old_mergedCells[address] = merged;
                    string area = cell.MergeArea.Address;
                    if (merged && !mergedCells.Any(x => x.ToString() == area))
                    {
                        mergedCells.Add(area);
                    }
                }
                RecordFormat(_old_bkColors, bkColors, address, Convert.ToInt64(cell.Interior.ColorIndex), -4142);
                RecordFormat(_old_fontColors, fontColors, address, Convert.ToInt64(cell.Font.ColorIndex), 1);
                RecordFormat(_old_fontSizes, fontSizes, address, Convert.ToInt64(cell.Font.Size), DEFAULT_FONT_SIZE);
            }
            return action;
        }

        private static void RecordFormat(Dictionary<string, Int64> old, JArray list, string address, Int64 value, Int64 defaultValue)
        {
            if (value != (old.TryGetValue(address, out Int64 oldvalue) ? oldvalue : defaultValue))
            {
                list.Add(new JArray(address, value));
            }
            old[address] = value;
        }

        /// <summary>
        /// SheetChange of the current synced sheet: an edit outside my editable area is undone;
        /// inside it, it is recorded and uploaded.
        /// </summary>
        internal void Sheet_Change(Worksheet sh, Range Target)
        {
            if (!b_allowrecord || sh != ws)
            {
                return;
            }
            if (!InEditableArea(Target))
            {
                Undo();
                MessageBox.Show(string.Format(Properties.Resources.Err_outof_editarea, this.Info.EditArea), this.Info.Name);
                return;
            }
            Range used = ws.UsedRange;
            int rows = used.Rows.Count;
            int cols = used.Columns.Count;
            ModifyActionType type = ModifyActionType.XlModify;
            int count = 0;
            // A whole row or column inserted or deleted changes the used range's size.
            if (Target.Columns.Count == ws.Columns.Count && rows != used_row_count)
            {
                type = rows > used_row_count ? ModifyActionType.XlAddRow : ModifyActionType.XlRemoveRow;
                count = Target.Rows.Count;
            }
            else if (Target.Rows.Count == ws.Rows.Count && cols != used_col_count)
            {
                type = cols > used_col_count ? ModifyActionType.XlAddColumn : ModifyActionType.XlRemoveColumn;
                count = Target.Columns.Count;
            }
            used_row_count = rows;
            used_col_count = cols;
            actions.Add(AddModifyCells(Target, type, count));
            Upload();
        }

        /// <summary>
        /// The whole sheet goes up as the table's first version.
        /// </summary>
        internal void UploadAll()
        {
            actions = GetAllData();
            Upload();
        }

        /// <summary>
        /// Uploads the recorded actions as the next version, after applying the others' changes
        /// when behind. Disconnected or refused, they stay in REGOBJECT for the next edit.
        /// </summary>
        private void Upload()
        {
            RegClient client = RegClient.GetInstance();
            object begin = client.BeginEditData(Wsid, actions.Select(x => x["c"].ToString()), GetLogVersion());
            Tuple<UpObject, Int64> behind = begin as Tuple<UpObject, Int64>;
            if (behind != null)
            {
                ApplyRemoteChanges(behind);
            }
            long version;
            if (behind != null || (int)begin == 1)
            {
                version = client.SaveSheetData(Wsid, new UpObject()
                {
                    values = actions,
                    mergedCells = mergedCells,
                    bkColors = bkColors,
                    fontColors = fontColors,
                    fontSizes = fontSizes
                });
            }
            else
            {
                // 2: disconnected; 0: refused, and RegClient has told the user.
                version = (int)begin == 2 ? -2 : -1;
            }
            if (version < 0)
            {
                SaveREGOBJ();
                if (version == -2)
                {
                    Globals.Ribbons.MoreExcelRibbon.Toast(this.Info.Name, Properties.Resources.Hint_disconnected_content, ToolTipIcon.Warning);
                }
                return;
            }
            UpdateSheetProperty(ws, MAXV, version.ToString());
            actions = new JArray();
            mergedCells = new JArray();
            bkColors = new JArray();
            fontColors = new JArray();
            fontSizes = new JArray();
            DeleteREGOBJ();
            Globals.Ribbons.MoreExcelRibbon.UpdateButtonsBySheet(this);
        }
    }
}
