// Stand-in for Excel's window (part of the Excel stand-in): the ribbon as a tool strip, task
// panes docked left, the active sheet's cells in a grid, its sheet tabs and the open workbooks.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Interop.Excel
{
    public class ExcelWindow : Form
    {
        private readonly Application app;
        private readonly ToolStrip ribbon = new ToolStrip { Dock = DockStyle.Top };
        private readonly Panel panes = new Panel { Dock = DockStyle.Left, AutoSize = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        private readonly ToolStrip tabs = new ToolStrip { Dock = DockStyle.Bottom };
        private readonly Timer timer = new Timer { Interval = 300 };
        internal bool Dirty;

        internal ExcelWindow(Application app)
        {
            this.app = app;
            Text = "Excel";
            Size = new Size(1200, 760);
            Controls.Add(grid);
            Controls.Add(panes);
            Controls.Add(tabs);
            Controls.Add(ribbon);
            grid.CellBeginEdit += (s, e) =>
            {
                var ws = app.ActiveSheet;
                e.Cancel = ws.ProtectContents && ws.Xl.Cell(e.RowIndex + 1, e.ColumnIndex + 1).Style.Protection.Locked;
                if (e.Cancel) MessageBox.Show("您试图更改的单元格位于受保护的工作表中。", Text);
                app.Editing = !e.Cancel;
            };
            // The edit is taken after the grid has finished moving to the next cell.
            grid.CellEndEdit += (s, e) => BeginInvoke((Action)(() => Try(() =>
            {
                app.Editing = false;
                string text = Convert.ToString(grid[e.ColumnIndex, e.RowIndex].Value);
                // Only numbers are recognised: dates, TRUE or FALSE and formulas typed into a cell
                // stay text, which Excel would convert.
                object value = double.TryParse(text, out double d) ? d : (object)(text.Length == 0 ? null : text);
                app.UserEdit(app.ActiveSheet, XLHelper.GetColumnLetterFromNumber(e.ColumnIndex + 1) + (e.RowIndex + 1), value);
            })));
            grid.MouseUp += (s, e) =>
            {
                var hit = grid.HitTest(e.X, e.Y);
                if (e.Button != MouseButtons.Right) return;
                if (hit.Type == DataGridViewHitTestType.RowHeader) Menu(e, (hit.RowIndex + 1) + ":" + (hit.RowIndex + 1), "行");
                if (hit.Type == DataGridViewHitTestType.ColumnHeader) Menu(e, string.Format("{0}:{0}", XLHelper.GetColumnLetterFromNumber(hit.ColumnIndex + 1)), "列");
            };
            // Quitting Excel closes every workbook, whatever a task pane's control says in validation.
            FormClosing += (s, e) =>
            {
                e.Cancel = false;
                // A handler that sets Cancel does not stop the window closing here, unlike Excel,
                // where cancelling WorkbookBeforeClose stops the quit; the workbooks are also left
                // in app.Workbooks.
                foreach (var wb in app.Workbooks.ToList()) app.BeforeClose(wb, true);
            };
            timer.Tick += (s, e) =>
            {
                if (Dirty && !grid.IsCurrentCellInEditMode) ShowSheet();
            };
            timer.Start();
        }

        internal void ShowRibbons(RibbonBase[] ribbons)
        {
            foreach (var tab in ribbons.SelectMany(r => r.Tabs))
            {
                ribbon.Items.Add(new ToolStripLabel("【" + tab.Label + "】") { Font = new System.Drawing.Font(Font, FontStyle.Bold) });
                foreach (var group in tab.Groups)
                {
                    ribbon.Items.Add(new ToolStripSeparator());
                    ribbon.Items.Add(new ToolStripLabel(group.Label + "：") { Name = group.Name });
                    foreach (var control in group.Items) ribbon.Items.Add(Item(control));
                }
            }
        }

        private ToolStripItem Item(RibbonControl control)
        {
            ToolStripItem item;
            if (control is RibbonSeparator) return new ToolStripSeparator();
            if (control is RibbonMenu menu)
            {
                var drop = new ToolStripDropDownButton();
                foreach (var c in menu.Items) drop.DropDownItems.Add(Item(c));
                item = drop;
            }
            else
            {
                item = new ToolStripButton();
                item.Click += (s, e) => Try(control.PerformClick);
            }
            item.Name = control.Name;
            item.ToolTipText = control.SuperTip;
            control.Item = item;
            control.Update();
            return item;
        }

        internal void AddPane(Control host)
        {
            panes.Controls.Add(host);
        }

        /// <summary>Shows the active workbook's active sheet, its tabs and the open workbooks.</summary>
        internal void ShowSheet()
        {
            Dirty = false;
            tabs.Items.Clear();
            var books = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (var wb in app.Workbooks) books.Items.Add(wb.Name);
            var ws = app.ActiveSheet;
            if (ws == null)
            {
                grid.RowCount = 0;
                return;
            }
            books.SelectedItem = ws.Parent.Name;
            // Workbooks are found by name, so among several unsaved ones, all called Book1,
            // choosing any of them activates the first.
            books.SelectedIndexChanged += (s, e) => app.Workbooks.First(w => w.Name == (string)books.SelectedItem).Activate();
            tabs.Items.Add(books);
            foreach (var sheet in ws.Parent.Worksheets)
            {
                var b = new ToolStripButton(sheet.Name) { Checked = sheet == ws };
                b.Click += (s, e) => Try(sheet.Activate);
                tabs.Items.Add(b);
            }
            var used = ws.UsedRange;
            int rows = Math.Max(used.Row + used.Rows.Count + 20, 40), cols = Math.Max(used.Column + used.Columns.Count + 5, 12);
            grid.ColumnCount = cols;
            for (int c = 0; c < cols; c++)
            {
                grid.Columns[c].HeaderText = XLHelper.GetColumnLetterFromNumber(c + 1);
                grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            grid.RowCount = rows;
            for (int r = 0; r < rows; r++)
            {
                grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
                for (int c = 0; c < cols; c++)
                {
                    var cell = ws.Xl.Cell(r + 1, c + 1);
                    // Only the formatted text is shown; fills, font colours, font sizes and merged
                    // cells are not drawn as Excel would draw them.
                    grid[c, r].Value = cell.IsEmpty() ? null : cell.GetFormattedString();
                }
            }
            grid.ClearSelection();
            if (app.Selection != null && app.Selection.Worksheet == ws)
            {
                foreach (Range c in app.Selection)
                {
                    if (c.Row <= rows && c.Column <= cols) grid[c.Column - 1, c.Row - 1].Selected = true;
                }
            }
        }

        private void Menu(MouseEventArgs e, string address, string what)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("插入" + what, null, (s, a) => Try(() => app.UserInsertDelete(app.ActiveSheet, address, true)));
            menu.Items.Add("删除" + what, null, (s, a) => Try(() => app.UserInsertDelete(app.ActiveSheet, address, false)));
            menu.Show(grid, e.Location);
        }

        private void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text);
            }
            Dirty = true;
        }

        /// <summary>Excel's InputBox: the typed text, or null when cancelled.</summary>
        internal string Ask(string prompt, string title, string value)
        {
            using (var form = new Form { Text = title, Size = new Size(420, 170), StartPosition = FormStartPosition.CenterParent })
            {
                var box = new TextBox { Text = value, Dock = DockStyle.Top };
                var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                form.Controls.Add(box);
                form.Controls.Add(new Label { Text = prompt, Dock = DockStyle.Top });
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK ? box.Text : null;
            }
        }
    }
}
