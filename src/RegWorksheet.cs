/*
 * Wraps one registered Excel worksheet and applies remote updates to it. The sheet's metadata (id,
 * edit area, last applied version, saved action list) is kept in worksheet custom properties,
 * which the static helpers read and write. The constructor loads the saved action list and the
 * used-range size on the main context. LoadDataFromRemote reads the MAXV version and asks
 * RegClient for changes since it. ApplyRemoteChanges then writes the values, row and column
 * inserts and deletes, merges, colors and font sizes, stores the new version and protects the
 * sheet again. The b_allowrecord flag is cleared while this class changes the sheet itself.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using static MoreExcel.MoreExcelRibbon;

namespace MoreExcel
{
    /// <summary>
    /// 常用，顾名思义，已经注册过的sheet
    /// 
    /// 已经注册过的工作薄在app启动的时候就已经确定了下来
    /// 更新数据需要通过该类进行
    /// </summary>
    public partial class RegWorksheet
    {
        /// <summary>
        /// Keys of the worksheet custom properties through which metadata persists with the
        /// workbook. MAXV holds the last applied log version, REGOBJECT the serialized action list,
        /// and WSID and EDITAREA are the keys removed by ClearSheetProperties.
        /// </summary>
        public static readonly string WSID = "WSID";
        public static readonly string PWD = "PWD";
        public static readonly string MAXV = "MAXV";
        public static readonly string EDITAREA = "EDITAREA";
        public static readonly string REGOBJECT = "REGOBJECT";

        /// <summary>
        /// Comma-joined addresses touched by the last ApplyRemoteChanges, e.g. "A1,B2:C3" after two
        /// actions.
        /// </summary>
        private string updated_cell_address = string.Empty;
        /// <summary>
        /// Cleared while ApplyRemoteChanges or Undo change the sheet, and set back afterwards;
        /// ApplyRemoteChanges restores it in a finally block.
        /// </summary>
        private bool b_allowrecord = true;
        /// <summary>
        /// Row and column counts of UsedRange, captured in the constructor on the main context.
        /// </summary>
        private int used_row_count;
        private int used_col_count;
        private Worksheet ws;
        private RegTableInfo info;
        /// <summary>
        /// Action list loaded from REGOBJECT by LoadActionsFromMeta and written back by SaveREGOBJ;
        /// BeforeWorkbookClose checks its count.
        /// </summary>
        private JArray actions = new JArray();

        private readonly Int64 DEFAULT_FONT_SIZE = 11;

        Dictionary<string, bool> _old_mergedCells = new Dictionary<string, bool>();
        Dictionary<string, Int64> _old_bkColors = new Dictionary<string, Int64>();
        Dictionary<string, Int64> _old_fontColors = new Dictionary<string, Int64>();
        Dictionary<string, Int64> _old_fontSizes = new Dictionary<string, Int64>();

        public string Wsid
        {
            get
            {
                // Comes from the registration info, not from the WSID sheet property.
                return this.info._id;
            }
        }
        public RegTableInfo Info
        {
            get { return info; }
        }

        /// <summary>
        /// Scans the custom properties linearly by name. It returns null when the key is absent and
        /// an empty string when the value can't be cast to string, so callers using IsNullOrEmpty
        /// treat both as missing.
        /// </summary>
        public static string GetSheetProperty(Worksheet _ws, string itemkey)
        {
            foreach (Microsoft.Office.Interop.Excel.CustomProperty item in _ws.CustomProperties)
            {
                if (item.Name == itemkey)
                {
                    try
                    {
                        return (string)item.Value;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Overwrites the first property with a matching name and returns false; otherwise it adds
        /// a new property and returns true, so the result tells whether the property was created.
        /// </summary>
        public static bool UpdateSheetProperty(Worksheet _ws, string itemkey, object itemvalue)
        {
            foreach (Microsoft.Office.Interop.Excel.CustomProperty item in _ws.CustomProperties)
            {
                if (item.Name == itemkey)
                {
                    item.Value = itemvalue;
                    return false;
                }
            }
            _ws.CustomProperties.Add(itemkey, itemvalue);
            return true;
        }
        public static void DelSheetProperty(Worksheet _ws, string itemkey)
        {
            foreach (Microsoft.Office.Interop.Excel.CustomProperty item in _ws.CustomProperties)
            {
                if (item.Name == itemkey)
                {
                    item.Delete();
                }
            }
        }
        /// <summary>
        /// Removes only WSID and EDITAREA; MAXV and REGOBJECT stay on the sheet.
        /// </summary>
        public static void ClearSheetProperties(Worksheet _ws)
        {
            DelSheetProperty(_ws, RegWorksheet.WSID);
            DelSheetProperty(_ws, RegWorksheet.EDITAREA);
        }

        public RegWorksheet(Worksheet _ws, RegTableInfo _info)
        {
            info = _info;
            ws = _ws;
            // Send runs the delegate synchronously on the main context, so the constructor returns
            // only after the action list and used-range sizes are loaded there.
            Globals.ThisAddIn.MainContext.Send((state) => {
                LoadActionsFromMeta();
                used_row_count = ws.UsedRange.Rows.Count;
                used_col_count = ws.UsedRange.Columns.Count;
            }, null);
        }

        /// <summary>
        /// Write-only; replaces the wrapped Worksheet object while keeping the same registration
        /// info.
        /// </summary>
        public Worksheet MyWs
        {
            set { ws = value; }
        }

        /// <summary>
        /// 可有可无
        /// </summary>
        private void LoadActionsFromMeta()
        {
            // A missing property (null) or an unreadable one (empty) leaves actions as the empty
            // array from the field initializer.
            string jsonstr = GetSheetProperty(this.ws, REGOBJECT);
            if (!string.IsNullOrEmpty(jsonstr))
            {
                actions = JArray.Parse(jsonstr);
                // The prompt appears only when the saved list holds at least one action.
                if (actions.Count > 0)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.Hint_saved_forupdate_content, Properties.Resources.Hint_saved_forupdate_title, MessageBoxButtons.YesNo);
                }
            }
        }
        private void DeleteREGOBJ()
        {
            RegWorksheet.DelSheetProperty(this.ws, RegWorksheet.REGOBJECT);
        }
        private void SaveREGOBJ()
        {
            UpdateSheetProperty(this.ws, RegWorksheet.REGOBJECT, JsonConvert.SerializeObject(this.actions));
        }
        /// <summary>
        /// Returns 0 when MAXV is absent or unreadable; a non-numeric string makes Int64.Parse
        /// throw.
        /// </summary>
        public Int64 GetLogVersion()
        {
            string maxvstr = GetSheetProperty(ws, MAXV);
            Int64 maxv = 0;
            if (!string.IsNullOrEmpty(maxvstr))
            {
                maxv = Int64.Parse(maxvstr);
            }
            return maxv;
        }
        public void BeforeWorkbookClose()
        {
            // The remote cache is closed only when the sheet has at least one recorded action.
            if (this.actions.Count > 0)
            {
                RegClient.GetInstance().CloseSheetCache(this.Wsid);
            }
        }

        /// <summary>
        /// make sure you execute this method in mainthread
        /// will not notify change;
        /// </summary>
        public void LoadDataFromRemote()
        {
            // The current version is passed so RegClient can answer relative to it. The returned
            // tuple carries the change object and the new version that ends up in MAXV.
            var curv = GetLogVersion();
            var result = RegClient.GetInstance().ReloadSheetDataOrSync(Wsid, curv);
            ApplyRemoteChanges(result);
        }
        /// <summary>
        /// The order of steps matters. User input is disabled and the sheet unprotected, then
        /// actions are applied in list order, followed by merges, background colors, font colors
        /// and font sizes. Finally MAXV is stored and the sheet is protected. A null change object
        /// applies nothing and shows a different toast, but MAXV is still updated.
        /// </summary>
        private void ApplyRemoteChanges(Tuple<UpObject, Int64> result)
        {
            // In edit mode nothing is changed and MAXV keeps its old value.
            if (CheckExcelStatus() == EnumExcelStatus.Edited)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.Err_excelInEditMode, Properties.Resources.Hint_updatetable_title);
                return;
            }
            try
            {
                // This blocks user input while changes are applied. It is set back to true once
                // they are applied, or have failed.
                Globals.ThisAddIn.Application.Interactive = false;
            }
            catch (COMException)
            {
                // Setting Interactive can throw a COMException; it is handled like edit mode and
                // returns before anything is touched.
                System.Windows.Forms.MessageBox.Show(Properties.Resources.Err_excelInEditMode, Properties.Resources.Hint_updatetable_title);
                return;
            }

            // Cleared before the try block so that the finally block restores it whether applying
            // succeeds or fails.
            b_allowrecord = false;
            try
            {
                UpObject obj = result.Item1;
                if (obj != null)
                {
                    StringBuilder sb = new StringBuilder();
                    Protect(false);
                    foreach (JObject item in obj.values)
                    {
                        // Each item carries "a" (action type), "c" (target address) and "v" (the
                        // value, read only for XlModify).
                        ModifyActionType cur_ma_type = item["a"].ToObject<ModifyActionType>();
                        string cell = item["c"].ToString();
                        switch (cur_ma_type)
                        {
                            case ModifyActionType.XlModify:
                                {
                                    // The JSON token type picks the CLR type written to the range.
                                    // An array becomes a 2D block for a multi-cell range, integers
                                    // are written as Int64, floats as double, dates as DateTime,
                                    // and anything else as its string form.
                                    var type = item["v"].Type;
                                    Range range = ws.Range[cell];
                                    switch (type)
                                    {
                                        case Newtonsoft.Json.Linq.JTokenType.Array:
                                            range.Value[Type.Missing] = item["v"].ToObject<object[,]>();
                                            break;
                                        case Newtonsoft.Json.Linq.JTokenType.Float:
                                            range.Value[Type.Missing] = item["v"].ToObject<double>();
                                            break;
                                        case Newtonsoft.Json.Linq.JTokenType.Integer:
                                            range.Value[Type.Missing] = item["v"].ToObject<Int64>();
                                            break;
                                        case Newtonsoft.Json.Linq.JTokenType.Date:
                                            range.Value[Type.Missing] = item["v"].ToObject<DateTime>();
                                            break;
                                        default:
                                            range.Value[Type.Missing] = item["v"].ToString();
                                            break;
                                    }
                                }
                                break;
                            case ModifyActionType.XlAddColumn:
                                // Inserts and deletes shift existing cells, so each later address
                                // refers to the sheet as earlier actions left it; reordering the
                                // list would hit different cells.
                                ws.Range[cell].Insert(XlInsertShiftDirection.xlShiftToRight);
                                break;
                            case ModifyActionType.XlAddRow:
                                ws.Range[cell].Insert(XlInsertShiftDirection.xlShiftDown);
                                break;
                            case ModifyActionType.XlRemoveColumn:
                                ws.Range[cell].Delete(XlDeleteShiftDirection.xlShiftToLeft);
                                break;
                            case ModifyActionType.XlRemoveRow:
                                ws.Range[cell].Delete(XlDeleteShiftDirection.xlShiftUp);
                                break;
                            default:
                                break;
                        }
                        // Every action's address is appended, including actions of an unhandled
                        // type that fall to default.
                        if (sb.Length == 0)
                        {
                            sb.Append(cell);
                        }
                        else
                        {
                            sb.Append(',');
                            sb.Append(cell);
                        }
                    }//end of foreach action

                    updated_cell_address = sb.ToString();

                    if (obj.mergedCells != null)
                    {
                        // mergedCells is a JSON list of addresses, and each one is merged as a
                        // single range.
                        List<string> mergecells = JsonConvert.DeserializeObject<List<string>>(obj.mergedCells.ToString());
                        foreach (var item in mergecells)
                        {
                            Range range = ws.Range[item];
                            range.Merge();
                        }
                    }
                    if (obj.bkColors != null)
                    {
                        // Each entry is an [address, value] pair. Json.NET reads whole numbers
                        // into object arrays as Int64, so the cast unboxes the value directly.
                        // Values are Excel color indexes, not RGB.
                        List<object[]> bkcolors = JsonConvert.DeserializeObject<List<object[]>>(obj.bkColors.ToString());
                        foreach (dynamic item in bkcolors)
                        {
                            ws.Range[(string)item[0]].Interior.ColorIndex = (Int64)item[1];
                        }
                    }
                    if (obj.fontColors != null)
                    {
                        List<object[]> fontcolors = JsonConvert.DeserializeObject<List<object[]>>(obj.fontColors.ToString());
                        foreach (dynamic item in fontcolors)
                        {
                            ws.Range[(string)item[0]].Font.ColorIndex = (Int64)item[1];
                        }
                    }
                    if (obj.fontSizes != null)
                    {
                        List<object[]> fontSizes = JsonConvert.DeserializeObject<List<object[]>>(obj.fontSizes.ToString());
                        foreach (dynamic item in fontSizes)
                        {
                            // Font sizes arrive in the same [address, value] form, so only whole
                            // sizes fit this cast.
                            ws.Range[(string)item[0]].Font.Size = (Int64)item[1];
                        }
                    }
                    // result.Item2, the version just applied, is shown in the toast.
                    Globals.Ribbons.MoreExcelRibbon.Toast(MoreExcel.Properties.Resources.Hint_update_finish_title, string.Format(MoreExcel.Properties.Resources.Hint_update_finish_content, this.Info.Name, result.Item2), ToolTipIcon.Info);
                }
                else
                {
                    Globals.Ribbons.MoreExcelRibbon.Toast(MoreExcel.Properties.Resources.Hint_update_new_title, string.Format(MoreExcel.Properties.Resources.Hint_update_new_content, this.Info.Name, result.Item2), ToolTipIcon.Info);
                }
            }
            finally
            {
                b_allowrecord = true;
                Globals.ThisAddIn.Application.Interactive = true;
            }

            // A missing stored edit area, or one that differs from the registration info, leads to
            // another unprotect before MAXV is written and Protect(true) runs.
            string editArea = GetSheetProperty(this.ws, EDITAREA);
            if (string.IsNullOrEmpty(editArea) || editArea != this.Info.EditArea)
            {
                this.Protect(false);
            }
            // MAXV is stored as text, as GetLogVersion reads it back through a string cast.
            UpdateSheetProperty(ws, MAXV, result.Item2.ToString());

            this.Protect(true);
            // Refreshes the ribbon buttons for the current sheet once protection is back on.
            Globals.Ribbons.MoreExcelRibbon.UpdateButtonsBySheet(Globals.ThisAddIn.CurrentSheet);
        }
        public void HighlightEditArea()
        {
            // Selects the edit area; nothing happens when the info defines none.
            Range EditArea = this.Info.GetEditAreaRange(this.ws);
            if (null != EditArea)
            {
                EditArea.Select();
            }
        }
        /// <summary>
        /// 撤销上一次修改 excel自动
        /// </summary>
        /// <remarks>
        /// http://stackoverflow.com/questions/1437426/catch-paste-event-in-excel/2657839#2657839
        /// http://stackoverflow.com/questions/18518575/how-can-i-check-if-i-can-undo-in-excel-vsto
        /// http://stackoverflow.com/questions/2704934/how-to-undo-changes-on-a-range-in-vsto-excel
        /// </remarks>
        private void Undo()
        {
            // The flag is off only for the duration of Application.Undo.
            b_allowrecord = false;
            Globals.ThisAddIn.Application.Undo();
            b_allowrecord = true;
        }
        private bool InEditableArea(Range cellrange)
        {
            // True only when the range shares at least one cell with the edit area, because
            // Intersect returns null for disjoint ranges. A sheet without an edit area reports no
            // editable cells.
            Range EditArea = this.Info.GetEditAreaRange(this.ws);
            if (null != EditArea)
            {
                var intersectRange = Globals.ThisAddIn.Application.Intersect(cellrange, EditArea);
                if (intersectRange == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }
        private JArray GetAllData()
        {
            // This local array shadows the field and holds a single XlModify action that covers
            // the whole used range.
            JArray actions = new JArray();
            actions.Add(this.AddModifyCells(ws.UsedRange, ModifyActionType.XlModify, 0));
            return actions;
        }
        /// <summary>
        /// Reads the enabled state of the first control on the Standard command bar: disabled means
        /// a cell edit is in progress. Any exception is read as UndEdited, so a failed probe never
        /// blocks an update.
        /// </summary>
        private static EnumExcelStatus CheckExcelStatus()
        {
            Microsoft.Office.Interop.Excel.Application app = Globals.ThisAddIn.Application;
            try
            {
                if (app.Workbooks.Count == 0)
                {
                    return EnumExcelStatus.NoneWorkbook;
                }
                else
                {
                    if (app.CommandBars["Standard"].Controls[1].Enabled)
                    {
                        return EnumExcelStatus.UndEdited;
                    }
                    else
                    {
                        return EnumExcelStatus.Edited;
                    }
                }
            }
            catch
            {
                return EnumExcelStatus.UndEdited;
            }
        }
    }
}
