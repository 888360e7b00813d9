// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), which cannot run here.
// Only the members the add-in and the example host call. Workbooks are real .xlsx files kept
// by ClosedXML; worksheet custom properties are saved as the workbook's custom properties.
using ClosedXML.Excel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }

    public class Application : IServiceProvider
    {
        private Action undo;
        private Workbook active;
        internal bool Editing;

        public Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new Microsoft.Office.Core.CommandBars(this);
            Window = new ExcelWindow(this);
        }

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        /// <summary>The host's screen: ribbon, task panes, the active sheet's cells and tabs.</summary>
        public ExcelWindow Window { get; }
        public Workbooks Workbooks { get; }
        public Microsoft.Office.Core.CommandBars CommandBars { get; }
        public bool Interactive { get; set; } = true;
        public Range Selection { get; private set; }
        public int Hwnd => Window.Handle.ToInt32();
        public Workbook ActiveWorkbook => active;
        public Worksheet ActiveSheet => active?.ActiveSheet;

        public object GetService(Type serviceType) => serviceType == typeof(Application) ? this : null;

        public Range Intersect(Range Arg1, Range Arg2)
        {
            var areas = new List<Area>();
            foreach (var a in Arg1.Areas)
            {
                foreach (var b in Arg2.Areas)
                {
                    var r = new Area(Math.Max(a.R1, b.R1), Math.Max(a.C1, b.C1), Math.Min(a.R2, b.R2), Math.Min(a.C2, b.C2));
                    if (r.R1 <= r.R2 && r.C1 <= r.C2) areas.Add(r);
                }
            }
            // Ranges on different sheets give null here, whereas Excel's Intersect raises an error
            // for them; only two ranges are taken, where Excel accepts up to thirty.
            return areas.Count == 0 || Arg1.Worksheet != Arg2.Worksheet ? null : new Range(Arg1.Worksheet, areas);
        }

        /// <summary>Restores the last edit made by the user, as Excel's Undo does.</summary>
        public void Undo()
        {
            var u = undo;
            undo = null;
            u?.Invoke();
        }

        /// <summary>Type 2 asks for text: the typed text, or false when cancelled.</summary>
        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null,
            object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            // Type, Left, Top and the help arguments are ignored, so the text always comes back as
            // a string; in Excel, Type 1 returns a number and Type 8 a Range.
            string text = Window.Ask(Prompt, Title as string ?? "Microsoft Excel", Default as string ?? string.Empty);
            return text == null ? (object)false : text;
        }

        internal void Activate(Workbook wb, bool opened = false)
        {
            active = wb;
            if (opened) WorkbookOpen?.Invoke(wb);
            WorkbookActivate?.Invoke(wb);
            Window.ShowSheet();
        }

        internal void RaiseSheetActivate(Worksheet ws)
        {
            SheetActivate?.Invoke(ws);
            Window.ShowSheet();
        }

        internal void Select(Range r)
        {
            Selection = r;
            Window.ShowSheet();
        }

        internal void BeforeClose(Workbook wb, bool quitting)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(wb, ref cancel);
            if (cancel || quitting) return;
            Workbooks.List.Remove(wb);
            if (active == wb) active = null;
            if (Workbooks.Count > 0) Activate(Workbooks.List[0]);
            else Window.ShowSheet();
        }

        /// <summary>The user typed a value into one cell.</summary>
        public void UserEdit(Worksheet ws, string address, object value)
        {
            Range r = ws.Range[address];
            object old = r.Value[Type.Missing];
            r.Write(value, true);
            undo = () => { r.Write(old, true); SheetChange?.Invoke(ws, r); };
            SheetChange?.Invoke(ws, r);
        }

        /// <summary>The user inserted (or deleted) the whole rows or columns of address, e.g. "3:3" or "C:C".</summary>
        public void UserInsertDelete(Worksheet ws, string address, bool insert)
        {
            Range r = ws.Range[address];
            bool rows = r.Areas[0].WholeRows;
            if (!ws.Allowed(rows, insert))
            {
                throw new COMException("不能在受保护的工作表上进行此操作。");
            }
            object[,] old = insert ? null : ws.UsedCells(r);
            Action insertRows = () => r.Insert(rows ? XlInsertShiftDirection.xlShiftDown : XlInsertShiftDirection.xlShiftToRight, true);
            Action deleteRows = () => r.Delete(rows ? XlDeleteShiftDirection.xlShiftUp : XlDeleteShiftDirection.xlShiftToLeft, true);
            (insert ? insertRows : deleteRows)();
            undo = () =>
            {
                (insert ? deleteRows : insertRows)();
                if (old != null) ws.Range[address].Write(old, true);
                SheetChange?.Invoke(ws, r);
            };
            SheetChange?.Invoke(ws, r);
        }
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        private readonly Application app;
        internal readonly List<Workbook> List = new List<Workbook>();

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public int Count => List.Count;

        /// <summary>
        /// Opening a path that is already open adds a second Workbook here, whereas Excel returns
        /// to the workbook it already has open.
        /// </summary>
        public Workbook Open(string Filename)
        {
            // ClosedXML copies its source over the file it saves to unless the two paths are
            // written alike, so it is given the full path that Save uses.
            string fullName = Path.GetFullPath(Filename);
            var wb = new Workbook(app, new XLWorkbook(fullName), fullName);
            List.Add(wb);
            app.Activate(wb, true);
            return wb;
        }

        public Workbook Add()
        {
            var xl = new XLWorkbook();
            xl.AddWorksheet("Sheet1");
            var wb = new Workbook(app, xl, null);
            List.Add(wb);
            app.Activate(wb, true);
            return wb;
        }

        public IEnumerator<Workbook> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workbook
    {
        private const char Sep = '|';
        private const string TextMark = "text:";
        internal readonly Application App;
        internal readonly XLWorkbook Xl;
        private string fullName;
        internal Worksheet Active;

        internal Workbook(Application app, XLWorkbook xl, string fullName)
        {
            App = app;
            Xl = xl;
            this.fullName = fullName;
            Worksheets = new Sheets(this);
            foreach (var x in xl.Worksheets) Worksheets.List.Add(new Worksheet(this, x));
            foreach (var p in xl.CustomProperties)
            {
                int i = p.Name.LastIndexOf(Sep);
                Worksheets.List.FirstOrDefault(w => w.Name == p.Name.Substring(0, Math.Max(i, 0)))?.CustomProperties.Add(p.Name.Substring(i + 1),
                    p.Value is string s && s.StartsWith(TextMark) ? s.Substring(TextMark.Length) : p.Value);
            }
            Active = Worksheets.List[0];
        }

        /// <summary>
        /// Every unsaved workbook is named Book1 here, where Excel numbers new workbooks Book1,
        /// Book2 and so on.
        /// </summary>
        public string Name => fullName == null ? "Book1" : System.IO.Path.GetFileName(fullName);
        /// <summary>Empty for a workbook that was never saved.</summary>
        public string Path => fullName == null ? string.Empty : System.IO.Path.GetDirectoryName(fullName);
        public Sheets Worksheets { get; }
        public Worksheet ActiveSheet => Active;

        public void Activate() => App.Activate(this);

        public void Save()
        {
            // A workbook that was never saved is not written at all here, whereas Excel's Save
            // stores it under its default name.
            if (fullName != null) SaveAs(fullName);
        }

        public void SaveAs(string Filename)
        {
            foreach (var p in Xl.CustomProperties.Select(x => x.Name).ToList()) Xl.CustomProperties.Delete(p);
            foreach (var ws in Worksheets)
            {
                foreach (CustomProperty p in ws.CustomProperties)
                {
                    // ClosedXML would keep numeric text as a number, so text is marked.
                    object v = p.Value is string ? TextMark + p.Value : p.Value is bool || p.Value is DateTime ? p.Value : Convert.ToDouble(p.Value);
                    Xl.CustomProperties.Add(ws.Name + Sep + p.Name, (dynamic)v);
                }
            }
            fullName = System.IO.Path.GetFullPath(Filename);
            Xl.SaveAs(fullName);
        }

        public void Close() => App.BeforeClose(this, false);
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly Workbook wb;
        internal readonly List<Worksheet> List = new List<Worksheet>();

        internal Sheets(Workbook wb)
        {
            this.wb = wb;
        }

        public int Count => List.Count;

        /// <summary>Adds a new sheet and makes it the active one.</summary>
        public Worksheet Add()
        {
            // The new sheet goes to the end of the list here; Excel's Add with no Before or After
            // puts it in front of the active sheet.
            int n = List.Count + 1;
            while (List.Any(w => w.Name == "Sheet" + n)) n++;
            var ws = new Worksheet(wb, wb.Xl.AddWorksheet("Sheet" + n));
            List.Add(ws);
            ws.Activate();
            return ws;
        }

        public IEnumerator<Worksheet> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet Xl;

        internal Worksheet(Workbook wb, IXLWorksheet xl)
        {
            Parent = wb;
            Xl = xl;
            Range = new RangeAccess(this);
        }

        public Workbook Parent { get; }
        public string Name { get => Xl.Name; set => Xl.Name = value; }
        public RangeAccess Range { get; }
        public Range Rows => Range["1:" + Microsoft.Office.Interop.Excel.Range.MaxRow].Rows;
        public Range Columns => Range["A:XFD"].Columns;
        public CustomProperties CustomProperties { get; } = new CustomProperties();
        public bool ProtectContents => Xl.IsProtected;

        /// <summary>The used cells, A1 when the sheet is empty.</summary>
        public Range UsedRange
        {
            get
            {
                var u = Xl.RangeUsed();
                return u == null ? Range["A1"] : new Range(this, new[] { new Area(u.FirstRow().RowNumber(), u.FirstColumn().ColumnNumber(), u.LastRow().RowNumber(), u.LastColumn().ColumnNumber()) });
            }
        }

        public void Activate()
        {
            Parent.Active = this;
            if (Parent.App.ActiveWorkbook != Parent) Parent.Activate();
            Parent.App.RaiseSheetActivate(this);
        }

        /// <summary>
        /// Positional arguments do not line up with Excel's, where DrawingObjects, Contents,
        /// Scenarios, UserInterfaceOnly and the formatting flags come between Password and the
        /// Allow flags, so callers must pass these by name.
        /// </summary>
        public void Protect(object Password = null, bool AllowInsertingColumns = false, bool AllowInsertingRows = false,
            bool AllowDeletingColumns = false, bool AllowDeletingRows = false)
        {
            if (Xl.IsProtected) throw new COMException("工作表已受保护。");
            Xl.Protect(Password as string ?? string.Empty)
                .AllowElement(XLSheetProtectionElements.InsertColumns, AllowInsertingColumns)
                .AllowElement(XLSheetProtectionElements.InsertRows, AllowInsertingRows)
                .AllowElement(XLSheetProtectionElements.DeleteColumns, AllowDeletingColumns)
                .AllowElement(XLSheetProtectionElements.DeleteRows, AllowDeletingRows);
        }

        /// <summary>A wrong password throws, as Excel does; an unprotected sheet is left as it is.</summary>
        public void Unprotect(object Password = null)
        {
            try
            {
                Xl.Unprotect(Password as string ?? string.Empty);
            }
            catch (ArgumentException e)
            {
                throw new COMException(e.Message);
            }
        }

        internal bool Allowed(bool rows, bool insert) => !Xl.IsProtected || Xl.Protection.AllowedElements.HasFlag(insert
            ? (rows ? XLSheetProtectionElements.InsertRows : XLSheetProtectionElements.InsertColumns)
            : (rows ? XLSheetProtectionElements.DeleteRows : XLSheetProtectionElements.DeleteColumns));

        internal object[,] UsedCells(Range r)
        {
            var used = Parent.App.Intersect(r, UsedRange);
            return used == null ? null : used.Value[Type.Missing] as object[,] ?? new[,] { { used.Value[Type.Missing] } };
        }
    }

    public sealed class RangeAccess
    {
        private readonly Worksheet ws;

        internal RangeAccess(Worksheet ws)
        {
            this.ws = ws;
        }

        public Range this[string Cell1] => new Range(ws, Area.Parse(Cell1));
    }

    internal struct Area
    {
        public int R1, C1, R2, C2;

        public Area(int r1, int c1, int r2, int c2)
        {
            R1 = r1; C1 = c1; R2 = r2; C2 = c2;
        }

        /// <summary>"A1", "$A$1:B2", "3:5", "C:E", and lists of them joined by commas.</summary>
        public static List<Area> Parse(string address)
        {
            var list = new List<Area>();
            foreach (string part in (address ?? string.Empty).Replace("$", string.Empty).ToUpperInvariant().Split(','))
            {
                string[] ends = part.Trim().Split(':');
                var m = ends.Select(e => Regex.Match(e, "^([A-Z]{0,3})([0-9]{0,7})$")).ToArray();
                if (ends.Length > 2 || m.Any(x => !x.Success || x.Length == 0) || m.Select(x => x.Groups[1].Length == 0).Distinct().Count() > 1
                    || m.Select(x => x.Groups[2].Length == 0).Distinct().Count() > 1)
                {
                    throw new COMException("引用无效：" + address);
                }
                var a = new Area(Row(m[0], 1), Col(m[0], 1), Row(m.Last(), Range.MaxRow), Col(m.Last(), Range.MaxCol));
                list.Add(new Area(Math.Min(a.R1, a.R2), Math.Min(a.C1, a.C2), Math.Max(a.R1, a.R2), Math.Max(a.C1, a.C2)));
            }
            return list;
        }

        public bool WholeRows => C1 == 1 && C2 == Range.MaxCol;

        public bool WholeColumns => R1 == 1 && R2 == Range.MaxRow;

        private static int Row(Match m, int whole) => m.Groups[2].Length == 0 ? whole : int.Parse(m.Groups[2].Value);

        private static int Col(Match m, int whole) => m.Groups[1].Length == 0 ? whole : XLHelper.GetColumnNumberFromLetter(m.Groups[1].Value);

        public override string ToString()
        {
            if (WholeRows) return "$" + R1 + ":$" + R2;
            if (WholeColumns) return "$" + XLHelper.GetColumnLetterFromNumber(C1) + ":$" + XLHelper.GetColumnLetterFromNumber(C2);
            string a = "$" + XLHelper.GetColumnLetterFromNumber(C1) + "$" + R1;
            return R1 == R2 && C1 == C2 ? a : a + ":$" + XLHelper.GetColumnLetterFromNumber(C2) + "$" + R2;
        }
    }

    public class Range : IEnumerable
    {
        public const int MaxRow = 1048576;
        public const int MaxCol = 16384;
        internal readonly List<Area> Areas;

        internal Range(Worksheet ws, IEnumerable<Area> areas)
        {
            Worksheet = ws;
            Areas = areas.ToList();
            Value = new RangeValue(this);
        }

        private Area First => Areas[0];
        private IXLRange XlRange => Worksheet.Xl.Range(First.R1, First.C1, First.R2, First.C2);
        private IEnumerable<IXLCell> XlCells => Areas.SelectMany(a => Worksheet.Xl.Range(a.R1, a.C1, a.R2, a.C2).Cells(false));

        public Worksheet Worksheet { get; }
        public string Address => string.Join(",", Areas);
        public int Row => First.R1;
        public int Column => First.C1;
        /// <summary>
        /// Only Row, Count and the use of the first area are like Excel's Rows: the result is a
        /// one-column block, so its Address and Value are not those of the whole rows.
        /// </summary>
        public Range Rows => new Range(Worksheet, new[] { new Area(First.R1, 1, First.R2, 1) });
        /// <summary>
        /// As with Rows, this is a one-row block whose Count is the number of columns, not the
        /// whole columns Excel returns.
        /// </summary>
        public Range Columns => new Range(Worksheet, new[] { new Area(1, First.C1, 1, First.C2) });
        public int Count => Areas.Sum(a => (a.R2 - a.R1 + 1) * (a.C2 - a.C1 + 1));
        public Range Cells => this;
        /// <summary>Value[Type.Missing]: one cell's value, or a 2-D array for a block (0-based here).</summary>
        public RangeValue Value { get; }
        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        /// <summary>
        /// Only the top-left cell of the first area is read; Excel looks at the whole range and
        /// gives Null when only part of it is merged.
        /// </summary>
        public bool MergeCells => Worksheet.Xl.Cell(Row, Column).IsMerged();
        public Range MergeArea
        {
            get
            {
                var m = Worksheet.Xl.MergedRanges.FirstOrDefault(x => x.Contains(Worksheet.Xl.Cell(Row, Column)));
                return m == null ? new Range(Worksheet, new[] { new Area(Row, Column, Row, Column) })
                    : Worksheet.Range[m.RangeAddress.ToStringRelative()];
            }
        }

        /// <summary>
        /// Write-only here, while Excel's Locked can also be read.
        /// </summary>
        public bool Locked
        {
            set
            {
                Check();
                foreach (var a in Areas) Worksheet.Xl.Range(a.R1, a.C1, a.R2, a.C2).Style.Protection.Locked = value;
            }
        }

        public void Select() => Worksheet.Parent.App.Select(this);

        public void Merge()
        {
            Check();
            XlRange.Merge();
            Changed();
        }

        public void Insert(XlInsertShiftDirection Shift) => Insert(Shift, false);

        public void Delete(XlDeleteShiftDirection Shift) => Delete(Shift, false);

        internal void Insert(XlInsertShiftDirection shift, bool byUser)
        {
            if (!byUser) Check();
            int rows = First.R2 - First.R1 + 1, cols = First.C2 - First.C1 + 1;
            if (First.WholeRows) Worksheet.Xl.Row(First.R1).InsertRowsAbove(rows);
            else if (First.WholeColumns) Worksheet.Xl.Column(First.C1).InsertColumnsBefore(cols);
            else if (shift == XlInsertShiftDirection.xlShiftDown) XlRange.InsertRowsAbove(rows);
            else XlRange.InsertColumnsBefore(cols);
            Changed();
        }

        internal void Delete(XlDeleteShiftDirection shift, bool byUser)
        {
            if (!byUser) Check();
            if (First.WholeRows) Worksheet.Xl.Rows(First.R1, First.R2).Delete();
            else if (First.WholeColumns) Worksheet.Xl.Columns(First.C1, First.C2).Delete();
            else XlRange.Delete(shift == XlDeleteShiftDirection.xlShiftUp ? XLShiftDeletedCells.ShiftCellsUp : XLShiftDeletedCells.ShiftCellsLeft);
            Changed();
        }

        internal object Read()
        {
            if (First.R1 == First.R2 && First.C1 == First.C2) return Get(Worksheet.Xl.Cell(First.R1, First.C1));
            var arr = new object[First.R2 - First.R1 + 1, First.C2 - First.C1 + 1];
            for (int r = 0; r < arr.GetLength(0); r++)
                for (int c = 0; c < arr.GetLength(1); c++)
                    arr[r, c] = Get(Worksheet.Xl.Cell(First.R1 + r, First.C1 + c));
            return arr;
        }

        /// <summary>A 2-D array fills the block from its top left cell; any other value fills every cell.</summary>
        internal void Write(object value, bool byUser)
        {
            var arr = value as Array;
            foreach (var a in Areas)
            {
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        var cell = Worksheet.Xl.Cell(r, c);
                        if (!byUser && Worksheet.Xl.IsProtected && cell.Style.Protection.Locked)
                        {
                            throw new COMException("您试图更改的单元格或图表位于受保护的工作表中。");
                        }
                        // When the array is smaller than an area, the cells beyond it are cleared
                        // here, whereas Excel fills them with #N/A.
                        object v = arr == null ? value
                            : r - a.R1 < arr.GetLength(0) && c - a.C1 < arr.GetLength(1) ? arr.GetValue(arr.GetLowerBound(0) + r - a.R1, arr.GetLowerBound(1) + c - a.C1) : null;
                        if (v == null) cell.Clear(XLClearOptions.Contents);
                        else cell.Value = v is float f ? (double)f : v;
                    }
                }
            }
            Changed();
        }

        private static object Get(IXLCell cell)
        {
            object v = cell.Value;
            return v is string s && s.Length == 0 ? null : v;
        }

        /// <summary>Formatting and structure need an unprotected sheet, as in Excel.</summary>
        internal void Check()
        {
            if (Worksheet.Xl.IsProtected) throw new COMException("不能在受保护的工作表上更改此项。");
        }

        internal void Changed() => Worksheet.Parent.App.Window.Dirty = true;

        internal IEnumerable<IXLStyle> Styles(bool write)
        {
            if (write) Check();
            var styles = XlCells.Select(c => c.Style).ToList();
            if (write) Changed();
            return styles;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in Areas)
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                        yield return new Range(Worksheet, new[] { new Area(r, c, r, c) });
        }
    }

    public sealed class RangeValue
    {
        private readonly Range range;

        internal RangeValue(Range range)
        {
            this.range = range;
        }

        public object this[object RangeValueDataType]
        {
            get => range.Read();
            set => range.Write(value, false);
        }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range)
        {
            this.range = range;
        }

        /// <summary>Excel's palette index, -4142 for no fill.</summary>
        public object ColorIndex
        {
            get
            {
                var fill = range.Styles(false).First().Fill;
                // Only the first cell is read, and a colour that is not a palette entry reads as
                // no fill; Excel gives Null for cells of mixed fills and the nearest palette index
                // for other colours.
                return fill.PatternType == XLFillPatternValues.None || fill.BackgroundColor.ColorType != XLColorType.Indexed ? -4142 : fill.BackgroundColor.Indexed - 7;
            }
            set
            {
                int i = Convert.ToInt32(value);
                foreach (var s in range.Styles(true))
                {
                    if (i < 0) s.Fill.PatternType = XLFillPatternValues.None;
                    else s.Fill.BackgroundColor = XLColor.FromIndex(i + 7);
                }
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object ColorIndex
        {
            get
            {
                var c = range.Styles(false).First().Font.FontColor;
                return c.ColorType == XLColorType.Indexed ? c.Indexed - 7 : 1;
            }
            set
            {
                foreach (var s in range.Styles(true)) s.Font.FontColor = XLColor.FromIndex(Convert.ToInt32(value) + 7);
            }
        }

        public object Size
        {
            // As with the colour index, only the first cell is read, where Excel gives Null for a
            // range of mixed sizes.
            get => range.Styles(false).First().Font.FontSize;
            set
            {
                foreach (var s in range.Styles(true)) s.Font.FontSize = Convert.ToDouble(value);
            }
        }
    }

    public class CustomProperties : IEnumerable
    {
        internal readonly List<CustomProperty> List = new List<CustomProperty>();

        public CustomProperty Add(string Name, object Value)
        {
            var p = new CustomProperty(this) { Name = Name, Value = Value };
            List.Add(p);
            return p;
        }

        // A copy, so that deleting while enumerating works as it does on Excel's collection.
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class CustomProperty
    {
        private readonly CustomProperties owner;

        internal CustomProperty(CustomProperties owner)
        {
            this.owner = owner;
        }

        public string Name { get; internal set; }
        public object Value { get; set; }

        public void Delete() => owner.List.Remove(this);
    }
}
