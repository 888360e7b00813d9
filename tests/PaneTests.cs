/*
 * Drives the add-in's task panes and share window through the ribbon and checks what they show
 * against the server. Both tests start from SheetTests.Owned, so 张三 is signed in and the sheet is
 * already at version 1.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MoreExcel.Tests.Harness;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class PaneTests
    {
        [Fact]
        public void the_history_pane_lists_each_version_with_the_user_name()
        {
            var sheet = SheetTests.Owned("history.xlsx", out var excel);
            Ui(() => excel.UserEdit(excel.ActiveSheet, "C4", "新"));
            Ui(() => Ribbon.Btn_history.PerformClick());
            var grid = Ui(() => Field<DataGridView>(Globals.ThisAddIn.CustomTaskPanes.First(p => p.Control is MoreExcel.cmp.EhHistory).Control, "gv_history"));
            // Two rows are expected: version 1 from registration and version 2 from the C4 edit.
            // WaitFor covers the grid filling after the click has returned.
            WaitFor(() => grid.Rows.Count == 2);
            Ui(() =>
            {
                var logs = grid.Rows.Cast<DataGridViewRow>().Select(r => (RegTableHistoryLog)r.DataBoundItem).ToList();
                Assert.Equal(new[] { 1, 2 }, logs.Select(l => l.ver));
                Assert.Equal("$C$4", logs[1].cell);
                Assert.All(logs, l => Assert.Equal("张三", l.Username));
                // Column 3 is checked as well, so the user name is confirmed as the grid shows it
                // and not only on the bound object.
                Assert.Equal("张三", grid.Rows[1].Cells[3].FormattedValue);
            });
        }

        [Fact]
        public void the_share_window_shows_the_server_code_and_a_new_one_on_request()
        {
            var sheet = SheetTests.Owned("share.xlsx", out var excel);
            string code = null, link = null, renewed = null;
            // The answer is queued before the click so that it is ready when the share window
            // opens. It reads both fields, asks for a new code, reads the code again and closes
            // the window with OK.
            Answers.Enqueue(f =>
            {
                code = Field<TextBox>(f, "tb_code").Text;
                link = Field<TextBox>(f, "tb_link").Text;
                Call(f, "btn_new_Click", f, EventArgs.Empty);
                renewed = Field<TextBox>(f, "tb_code").Text;
                f.DialogResult = DialogResult.OK;
            });
            Ui(() => Ribbon.btn_share.PerformClick());
            Assert.Equal(6, code.Length);
            // The expected link uses the configured server address with its port replaced by
            // Link.Port, followed by the share path and the code.
            Assert.Equal(Server.Replace(new Uri(Server).Port.ToString(), Link.Port.ToString()) + "/erp/cooladmin/table/share/" + code + "/", link);
            Assert.NotEqual(code, renewed);
            // The renewed code must be the one the server now reports for the sheet, so btn_new
            // reached the server and did not only change the text box.
            Assert.Equal(renewed, Ui(() => RegClient.GetInstance().ShareCodeSub(sheet.Wsid, "false")));
        }
    }
}
