/*
 * Covers registering a worksheet with the server and how the add-in treats it afterwards: matching
 * on open, protection, refused registrations, the rights editor, area highlighting and the table
 * list pane. Owned is the common setup used here and by the pane and sync tests. In it 张三 fills
 * two rows and colours one cell, then registers the sheet with A1:D9 for himself and B2:C5 for 李四.
 * Tests then restart Excel as another user, cut the link or call pane handlers by name, and check
 * the result both in Excel and through RegClient.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MoreExcel.abs;
using Xunit;
using static MoreExcel.Tests.Harness;
using Excel = Microsoft.Office.Interop.Excel;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class SheetTests
    {
        /// <summary>张三 registers a sheet of book with data, 李四 sees it with B2:C5 to edit.</summary>
        public static RegWorksheet Owned(string book, out Excel.Application excel)
        {
            // The copy into app is needed because C# lambdas cannot capture an out parameter.
            excel = Start("张三", book);
            var app = excel;
            Ui(() =>
            {
                // This is a header row and one data row. Later tests read 钢筋 and colour index 6
                // back from the server or the sheet.
                app.ActiveSheet.Range["A1:B2"].Value[Type.Missing] = new object[,] { { "名称", "数量" }, { "钢筋", 12.5 } };
                app.ActiveSheet.Range["A1"].Interior.ColorIndex = 6;
            });
            // Register takes the password followed by pairs of user and edit area. The sheet it
            // returns is at version 1, as the settings test checks.
            return Register(excel, "pw", "张三", "A1:D9", "李四", "B2:C5");
        }

        [Fact]
        public void a_matching_sheet_lights_the_ribbon_an_unmatched_one_is_cleared_and_offline_the_cache_is_used()
        {
            Owned("match.xlsx", out var excel);
            // Opening the same book as 李四 must find the registered sheet and give 李四 the area
            // B2:C5, not the owner's area.
            excel = Start("李四", "match.xlsx");
            var sheet = Ui(() => Globals.ThisAddIn.CurrentSheet);
            Assert.Equal("B2:C5", sheet.Info.EditArea);
            Assert.Equal("更新【Sheet1】V1", Ui(() => Ribbon.btn_refresh.Label));
            // As a user who is not the owner, 李四 can refresh but can neither share nor upload.
            Assert.True(Ui(() => Ribbon.btn_refresh.Enabled && !Ribbon.btn_share.Enabled && !Ribbon.btn_upload.Enabled));

            var app = excel;
            var other = Ui(() =>
            {
                var ws = app.ActiveWorkbook.Worksheets.Add();
                // The new sheet carries the wsid "x" and an area. Activating it must clear both
                // properties and leave no current sheet.
                RegWorksheet.UpdateSheetProperty(ws, RegWorksheet.WSID, "x");
                RegWorksheet.UpdateSheetProperty(ws, RegWorksheet.EDITAREA, "A1");
                return ws;
            });
            Ui(() => other.Activate());
            Settle();
            Assert.Null(Ui(() => Globals.ThisAddIn.CurrentSheet));
            Assert.Null(RegWorksheet.GetSheetProperty(other, RegWorksheet.WSID));
            Assert.Null(RegWorksheet.GetSheetProperty(other, RegWorksheet.EDITAREA));
            Assert.False(Ui(() => Ribbon.btn_refresh.Enabled));

            // A book closed while its sheet is still being matched: the close waits for the match,
            // which must not wait for the close.
            var closed = new ManualResetEvent(false);
            // BeginInvoke returns at once, which leaves the test thread free to wait on closed
            // while the window's thread activates the sheet, sleeps 500 ms and closes the book.
            Ui(() => app.Window.BeginInvoke((Action)(() => { other.Activate(); Thread.Sleep(500); app.ActiveWorkbook.Close(); closed.Set(); })));
            // If the close has not finished within 5 s the loop is interrupted, so the assertion
            // below fails instead of the run hanging.
            if (!closed.WaitOne(5000)) Loop.Interrupt();
            Assert.True(closed.WaitOne(5000));

            // With the link cut, relaunching must still restore the same sheet, matched by its
            // wsid, without reaching the server.
            Link.Cut();
            try
            {
                Launch("match.xlsx");
                Assert.Equal(sheet.Wsid, Ui(() => Globals.ThisAddIn.CurrentSheet?.Wsid));
            }
            finally
            {
                // This is reset in finally so the link is up for the next test even if the
                // relaunch fails.
                Link.Down = false;
            }
        }

        [Fact]
        public void saving_the_settings_registers_the_sheet_with_its_rights_and_protects_it()
        {
            var sheet = Owned("settings.xlsx", out var excel);
            var info = Ui(() => RegClient.GetInstance().PreloadTableSchema(sheet.Wsid));
            // Rights are keyed by uid: 张三 is u1 and 李四 is u2, each with the area given in Owned.
            Assert.Equal(new[] { "u1:A1:D9", "u2:B2:C5" }, info.Rights.Select(r => r.uid + ":" + r.edit));
            Assert.Equal("pw", info.ProtectPwd);
            Assert.Equal(1, info.maxv);
            // The version is also stored on the sheet as the string "1".
            Assert.Equal("1", RegWorksheet.GetSheetProperty(Ui(() => excel.ActiveSheet), RegWorksheet.MAXV));
            Assert.True(Ui(() => excel.ActiveSheet.ProtectContents));
            // F1 lies outside every granted area, so writing to it on the protected sheet must
            // raise a COM error.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => Ui(() => excel.ActiveSheet.Range["F1"].Value[Type.Missing] = 1));
            Assert.Equal("更新【Sheet1】V1", Ui(() => Ribbon.btn_refresh.Label));
            var saved = Ui(() => RegClient.GetInstance().ReloadSheetDataOrSync(sheet.Wsid, 0)).Item1;
            // values[0] holds the whole initial block, and ["v"][1][0] is row 2, column 1 of
            // A1:B2, which is 钢筋.
            Assert.Equal("钢筋", (string)saved.values[0]["v"][1][0]);
            // Background colours come back as pairs of address and colour index.
            Assert.Contains(saved.bkColors, c => (string)c[0] == "$A$1" && (long)c[1] == 6);
        }

        [Fact]
        public void an_unsaved_book_a_blank_password_or_no_visible_user_is_refused()
        {
            var excel = Start("张三", "refuse.xlsx");
            // A new, unsaved workbook becomes active, so the first Register must be refused with
            // the save-first hint.
            Ui(() => excel.Workbooks.Add());
            Settle();
            Register(excel, "pw", "张三", "A1");
            Assert.Contains(Properties.Resources.Hint_save_before_sync_content, Messages);
            Ui(() => excel.ActiveWorkbook.SaveAs(System.IO.Path.Combine(Root, "refuse2.xlsx")));
            // With no user and no area, no user can see the sheet, so registration is refused.
            Register(excel, "pw");
            Assert.Contains(Properties.Resources.TB_ERR_ONEVISIBLE, Messages);
            // A password of one space is refused. No current sheet is set, and the server has no
            // table for refuse2.xlsx, Sheet1.
            Register(excel, " ", "张三", "A1");
            Assert.Null(Ui(() => Globals.ThisAddIn.CurrentSheet));
            Assert.Null(Ui(() => RegClient.GetInstance().GetTableInfo("refuse2.xlsx", "Sheet1")));
        }

        [Fact]
        public void the_area_typed_into_the_input_box_goes_into_the_cell_and_a_cancel_changes_nothing()
        {
            var excel = Start("张三", "inputbox.xlsx");
            var pane = Ui(() => new EhTemplateControl());
            // The rights pane is built directly and added to the Excel window before LoadContent
            // runs.
            Ui(() => { excel.Window.Controls.Add(pane); pane.LoadContent(); });
            var grid = Ui(() => Field<DataGridView>(pane, "tb_userrights"));
            // Three rows are expected, one for each account of the demo company.
            WaitFor(() => grid.Rows.Count == 3);
            // This answer fills the dialog's only text box and confirms. The click on column 1,
            // row 0 is what opens that dialog.
            Answers.Enqueue(f => { f.Controls.OfType<TextBox>().Single().Text = "B2:C5"; f.DialogResult = DialogResult.OK; });
            Ui(() => Call(pane, "tb_userrights_CellClick", grid, new DataGridViewCellEventArgs(1, 0)));
            Assert.Equal("B2:C5", Ui(() => grid.Rows[0].Cells[1].Value));
            // A cancel must leave the earlier value, B2:C5, in place.
            Answers.Enqueue(f => f.DialogResult = DialogResult.Cancel);
            Ui(() => Call(pane, "tb_userrights_CellClick", grid, new DataGridViewCellEventArgs(1, 0)));
            Assert.Equal("B2:C5", Ui(() => grid.Rows[0].Cells[1].Value));
        }

        [Fact]
        public void showing_the_editable_area_selects_it()
        {
            Owned("area.xlsx", out var excel);
            // The toggle selects the signed-in owner's area, which is A1:D9 from Owned.
            Ui(() => Ribbon.cb_highlightEdit.PerformClick());
            Assert.Equal("$A$1:$D$9", Ui(() => excel.Selection.Address));
        }

        [Fact]
        public void the_table_list_filters_renames_freezes_deletes_and_exports()
        {
            var sheet = Owned("tables.xlsx", out var excel);
            Ui(() => Ribbon.btn_download.PerformClick());
            var pane = Ui(() => Globals.ThisAddIn.CustomTaskPanes.First(p => p.Control is EhTableLoadControl).Control);
            // Setting the filter on a new control, before any list has loaded, has to complete
            // without error.
            Ui(() => Field<TextBox>(new EhTableLoadControl(), "tb_tablename").Text = "typed before the list came");
            var grid = Ui(() => Field<DataGridView>(pane, "gv_tables"));
            WaitFor(() => grid.Rows.Count > 0);
            var row = Ui(() => grid.Rows.Cast<DataGridViewRow>().First(r => ((RegTableInfo)r.DataBoundItem)._id == sheet.Wsid));
            Assert.Equal("张三", Ui(() => row.Cells["TableOwner"].Value));

            // The filter applies as the text changes. "no such table" empties the grid, and
            // "SHEET" still finds Sheet1, so the match ignores case.
            Ui(() => Field<TextBox>(pane, "tb_tablename").Text = "no such table");
            Assert.Equal(0, Ui(() => grid.Rows.Count));
            Ui(() => Field<TextBox>(pane, "tb_tablename").Text = "SHEET");
            // The row is looked up again after filtering, because the earlier row object may no
            // longer be in the grid.
            row = Ui(() => grid.Rows.Cast<DataGridViewRow>().First(r => ((RegTableInfo)r.DataBoundItem)._id == sheet.Wsid));

            // Edits to the name and frozen cells must reach the server. WaitFor covers the update
            // arriving after the edit.
            Ui(() => { row.Cells["ColSheet"].Value = "改名"; row.Cells["ColFro"].Value = true; });
            WaitFor(() => { var i = RegClient.GetInstance().GetTableInfo(sheet.Wsid); return i.sheetname == "改名" && i.frozen; });

            int sheets = Ui(() => excel.ActiveWorkbook.Worksheets.Count);
            // Calling the export column's handler adds one sheet filled with the table's data, so
            // 钢筋 appears in A2.
            Ui(() => Call(pane, "gv_tables_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["ColOut"].Index, row.Index)));
            Assert.Equal(sheets + 1, Ui(() => excel.ActiveWorkbook.Worksheets.Count));
            Assert.Equal("钢筋", Ui(() => excel.ActiveSheet.Range["A2"].Value[Type.Missing]));

            // Deleting must remove the row from the grid and the table from the server's simple
            // list.
            Ui(() => Call(pane, "gv_tables_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["ColDel"].Index, row.Index)));
            WaitFor(() => !grid.Rows.Cast<DataGridViewRow>().Any(r => ((RegTableInfo)r.DataBoundItem)._id == sheet.Wsid));
            Assert.DoesNotContain(Ui(() => RegClient.GetInstance().GetTableSimpleList()), t => t._id == sheet.Wsid);
        }
    }
}
