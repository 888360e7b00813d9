/*
 * Checks how edits in a registered sheet travel to the server and how other users' changes come
 * back. After reads the changes saved after a given version. The tests edit as 张三 in Owned's
 * sheet. They cut the link or freeze the table to see edits kept in the REGOBJECT sheet property,
 * and send changes as 李四 through Peer. Each refresh, by button or by the timer's tick, is then
 * checked against cell values, formats, protection and the stored version.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static MoreExcel.Tests.Harness;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class SyncTests
    {
        /// <summary>
        /// Item1 is null when nothing newer exists, so After is used only where changes are
        /// expected.
        /// </summary>
        private static JArray After(RegWorksheet sheet, long version) =>
            Ui(() => RegClient.GetInstance().ReloadSheetDataOrSync(sheet.Wsid, version)).Item1.values;

        [Fact]
        public void an_edit_in_my_area_goes_up_one_outside_is_undone_and_offline_edits_wait_in_the_workbook()
        {
            var sheet = SheetTests.Owned("edit.xlsx", out var excel);
            var ws = Ui(() => excel.ActiveSheet);
            Ui(() => excel.UserEdit(ws, "B3", 3.14159265358979));
            // Each accepted upload raises MAXV by one: it is 1 after Owned and 2 after this edit.
            Assert.Equal("2", RegWorksheet.GetSheetProperty(ws, RegWorksheet.MAXV));
            // After version 1 there is exactly one change, and it keeps the full double value.
            var up = After(sheet, 1).Single();
            Assert.Equal("$B$3", (string)up["c"]);
            Assert.Equal(3.14159265358979, (double)up["v"]);

            Ui(() => excel.UserEdit(ws, "F1", "outside"));
            // F1 is outside A1:D9, so the edit is undone, the cell is left empty and the
            // out-of-area message names the area.
            Assert.Null(Ui(() => ws.Range["F1"].Value[Type.Missing]));
            Assert.Contains(string.Format(Properties.Resources.Err_outof_editarea, "A1:D9"), Messages);

            Link.Cut();
            try
            {
                Ui(() => excel.UserEdit(ws, "B4", 7.0));
            }
            finally
            {
                Link.Down = false;
            }
            // The unsent change is kept in REGOBJECT, and the version stays at 2.
            Assert.Contains("$B$4", RegWorksheet.GetSheetProperty(ws, RegWorksheet.REGOBJECT));
            Assert.Equal("2", RegWorksheet.GetSheetProperty(ws, RegWorksheet.MAXV));
            // The next online edit sends the waiting B4 together with B5 as one version, 3, and
            // clears REGOBJECT.
            Ui(() => excel.UserEdit(ws, "B5", 8.0));
            Assert.Equal(new[] { "$B$4", "$B$5" }, After(sheet, 2).Select(x => (string)x["c"]));
            Assert.Null(RegWorksheet.GetSheetProperty(ws, RegWorksheet.REGOBJECT));
            Assert.Equal("3", RegWorksheet.GetSheetProperty(ws, RegWorksheet.MAXV));

            // Inserting row 3 is sent as an XlAddRow action with the address $3:$3.
            Ui(() => excel.UserInsertDelete(ws, "3:3", true));
            var row = After(sheet, 3).Single();
            Assert.Equal((int)ModifyActionType.XlAddRow, (int)row["a"]);
            Assert.Equal("$3:$3", (string)row["c"]);
        }

        [Fact]
        public void an_edit_of_a_frozen_table_is_refused_and_kept_in_the_workbook()
        {
            var sheet = SheetTests.Owned("frozen.xlsx", out var excel);
            var ws = Ui(() => excel.ActiveSheet);
            // The table is frozen through RenameTableInfo, using the field name frozen and the
            // text True.
            Ui(() => RegClient.GetInstance().RenameTableInfo(sheet.Wsid, "frozen", "True"));
            Ui(() => excel.UserEdit(ws, "B3", 5.0));
            // The refused edit leaves the version at 1 and keeps B3 in REGOBJECT, and the server
            // holds nothing newer than version 1.
            Assert.Equal("1", RegWorksheet.GetSheetProperty(ws, RegWorksheet.MAXV));
            Assert.Contains("$B$3", RegWorksheet.GetSheetProperty(ws, RegWorksheet.REGOBJECT));
            Assert.Null(Ui(() => RegClient.GetInstance().ReloadSheetDataOrSync(sheet.Wsid, 1)).Item1);
        }

        private static void PeerEdits(RegWorksheet sheet)
        {
            // 李四's payload inserts row 2 (a is 2) and sets B2 and C3. It also merges C5:D5 and
            // gives B2 a fill colour of 3, a font colour of 5 and a font size of 16.
            new Peer("李四").Save(sheet.Wsid, @"{""values"":[{""a"":2,""c"":""$2:$2"",""v"":1},{""a"":0,""c"":""$B$2"",""v"":""李四改""},{""a"":0,""c"":""$C$3"",""v"":3.14159265358979}],
                ""mergedCells"":[""$C$5:$D$5""],""bkColors"":[[""$B$2"",3]],""fontColors"":[[""$B$2"",5]],""fontSizes"":[[""$B$2"",16]]}");
        }

        [Fact]
        public void refresh_applies_the_others_changes_once_and_stores_the_version()
        {
            var sheet = SheetTests.Owned("refresh.xlsx", out var excel);
            var ws = Ui(() => excel.ActiveSheet);
            PeerEdits(sheet);
            // The row insert is applied before the values, so 钢筋 moves from A2 to A3 and B2 keeps
            // 李四改. The sheet is protected again afterwards.
            Ui(() => Ribbon.btn_refresh.PerformClick());
            Ui(() =>
            {
                Assert.Equal("钢筋", ws.Range["A3"].Value[Type.Missing]);
                Assert.Equal("李四改", ws.Range["B2"].Value[Type.Missing]);
                Assert.Equal(3.14159265358979, ws.Range["C3"].Value[Type.Missing]);
                Assert.True(ws.Range["D5"].MergeCells);
                Assert.Equal(3, Convert.ToInt32(ws.Range["B2"].Interior.ColorIndex));
                Assert.Equal(5, Convert.ToInt32(ws.Range["B2"].Font.ColorIndex));
                Assert.Equal(16.0, ws.Range["B2"].Font.Size);
                Assert.True(ws.ProtectContents);
            });
            Assert.Equal("2", RegWorksheet.GetSheetProperty(ws, RegWorksheet.MAXV));
            Assert.Equal("更新【Sheet1】V2", Ui(() => Ribbon.btn_refresh.Label));

            // A second refresh finds nothing newer than version 2. The insert is not applied
            // again, so 钢筋 does not move to A4 and the version stays at 2.
            Ui(() => Ribbon.btn_refresh.PerformClick());
            Assert.Equal("钢筋", Ui(() => ws.Range["A3"].Value[Type.Missing]));
            Assert.Null(Ui(() => ws.Range["A4"].Value[Type.Missing]));
            Assert.Equal("2", RegWorksheet.GetSheetProperty(ws, RegWorksheet.MAXV));

            // A change that cannot be applied still gives Excel back to the user.
            new Peer("李四").Save(sheet.Wsid, @"{""values"":[{""a"":0,""c"":""$B$0"",""v"":1}]}");
            // $B$0 is not a valid address, so applying the change throws, and Excel must still be
            // interactive afterwards.
            Assert.ThrowsAny<Exception>(() => Ui(() => Ribbon.btn_refresh.PerformClick()));
            Assert.True(Ui(() => excel.Interactive));
        }

        [Fact]
        public void the_check_box_runs_the_timer_whose_tick_refreshes_the_sheet()
        {
            var sheet = SheetTests.Owned("auto.xlsx", out var excel);
            var timer = Ui(() => Field<System.Windows.Forms.Timer>(Ribbon, "timer_autoupdate"));
            Ui(() => Ribbon.cb_autoupdate.PerformClick());
            Assert.True(Ui(() => timer.Enabled));
            // The interval is 180000 ms, which is three minutes between automatic refreshes.
            Assert.Equal(180000, timer.Interval);
            PeerEdits(sheet);
            // The tick handler is called directly, so the test does not wait for the interval.
            Ui(() => Call(Ribbon, "timer_autoupdate_Tick", timer, EventArgs.Empty));
            Assert.Equal("李四改", Ui(() => excel.ActiveSheet.Range["B2"].Value[Type.Missing]));
            Ui(() => Ribbon.cb_autoupdate.PerformClick());
            Assert.False(Ui(() => timer.Enabled));
        }
    }
}
