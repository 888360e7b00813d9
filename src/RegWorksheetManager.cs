/*
 * Keeps one RegWorksheet per RegTableInfo key and matches open Excel worksheets to entries by
 * workbook name and sheet name. TryGetInstance does the lookup at once and may register a new
 * entry. AsyncGetInstance fetches table info from RegClient when logged in, or from RegCache
 * otherwise or on failure. It then posts the dictionary update and the findSheetReplace event to
 * the add-in's main context. Access to the shared dictionary is taken under the static
 * async_sheet_lock.
 */
using Microsoft.Office.Interop.Excel;
using MoreExcel.abs;
using System;
using System.Collections.Generic;

namespace MoreExcel {
    public class RegWorksheetManager {
        public event FindSheetReplaceHandler findSheetReplace;
        public delegate void FindSheetReplaceHandler(RegWorksheet rws);
        private Dictionary<RegTableInfo, RegWorksheet> sheets = new Dictionary<RegTableInfo, RegWorksheet>();

        /// <summary>
        /// Builds a throwaway RegWorksheet and loads remote data into it; it is never added to the
        /// dictionary, so later lookups will not find it.
        /// </summary>
        public void TryGetTempInstanceForExport(Worksheet _ws, RegTableInfo tinfo) {
            RegWorksheet r = new RegWorksheet(_ws, tinfo);
            r.LoadDataFromRemote();
        }

        private static readonly Object async_sheet_lock = new Object();
        /// <summary>
        /// Returns an entry whose key names match the workbook and sheet. Otherwise it creates and
        /// registers one only when tinfo is given and not yet a key. It returns null in every other
        /// case, including when tinfo is already a key under different names.
        /// </summary>
        public RegWorksheet TryGetInstance(Worksheet _ws, Workbook _wb, RegTableInfo tinfo = null) {
            if(_ws != null && _wb != null) {
                // 检查指定的worksheet 是否已打开
                foreach(var kv in sheets) {
                    if(kv.Key.bookname == _wb.Name && kv.Key.sheetname == _ws.Name) {
                        // Points the stored entry at the worksheet object just passed in, so later
                        // work on that entry uses this instance.
                        kv.Value.MyWs = _ws;
                        return kv.Value;
                    }
                }
            }

            // 如果没有打开的 就返回null
            RegWorksheet result = null;
            lock (async_sheet_lock) {
                // The ContainsKey check is needed because Dictionary.Add throws on a duplicate
                // key.
                if (tinfo != null && !sheets.ContainsKey(tinfo)) {
                    result = new RegWorksheet(_ws, tinfo);
                    sheets.Add(tinfo, result);
                }
            }
            return result;
        }

        /// <summary>
        /// 动态匹配工作表的关键方法，对应三种认证情况/工作表/工作簿的组合存在与否状况
        /// </summary>
        public void AsyncGetInstance(Worksheet _ws, Workbook _wb, bool blogin) {
            lock (async_sheet_lock) {
                if (_ws == null || _wb == null) {
                    findSheetReplace(null);
                    return;
                }
                // 检查指定的worksheet 是否已打开
                foreach (var kv in sheets) {
                    if (kv.Key.bookname == _wb.Name && kv.Key.sheetname == _ws.Name) {
                        kv.Value.MyWs = _ws;
                        findSheetReplace(kv.Value);
                        return;
                    }
                }

                // Table info comes from the server when logged in, with a successful result also
                // saved to the cache. After an ApplicationException, or when not logged in, only
                // the cached copy is used.
                RegTableInfo tinfo = null;
                if (blogin) {
                    try {
                        tinfo = RegClient.GetInstance().GetTableInfo(_wb.Name, _ws.Name);
                        if (tinfo != null) { // cached for offline mode
                            RegCache.SaveInfoCache(tinfo);
                        }
                    } catch (System.ApplicationException) { // offline or network exception
                        tinfo = MoreExcel.abs.RegCache.GetInfoCache(_wb.Name, _ws.Name);
                    }
                } else { // only clear properties
                    tinfo = MoreExcel.abs.RegCache.GetInfoCache(_wb.Name, _ws.Name);
                }

                // The dictionary change and the event run on the add-in's main context, under
                // the lock again, once this thread has let it go: the main thread may be waiting
                // for the lock in TryGetInstance.
                Globals.ThisAddIn.MainContext.Post(state => { lock (async_sheet_lock) {
                    // tinfo is checked against the dictionary again inside the posted callback
                    // because another call may have added the same key meanwhile; that entry is
                    // then reused rather than added twice.
                    RegWorksheet result = null;
                    if (tinfo != null) {
                        if (sheets.ContainsKey(tinfo)) {  // 本地已打开表格
                            result = sheets[tinfo];
                            result.MyWs = _ws; // REPLACE OLD EXCEL TABLE
                        } else {   // 本地未打开该表格
                            result = new RegWorksheet(_ws, tinfo);
                            sheets.Add(tinfo, result);
                        }
                    } else { // 普通表格 或 可能为只读情况, only clear props
                        // Without table info no entry is created, and subscribers receive null.
                        RegWorksheet.ClearSheetProperties(_ws);
                    }
                    findSheetReplace(result);
                }}, null);
            }
        }

        /// <summary>
        /// Matches by _id rather than by names and updates the first matching key in place,
        /// returning false when no key has that _id.
        /// </summary>
        public bool UpdateInfo(RegTableInfo info) {
            foreach(var kv in sheets) {
                if(kv.Key._id == info._id) {
                    kv.Key.UpdateInfo(info);
                    return true;
                }
            }
            return false;
        }
    }
}
