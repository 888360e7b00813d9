/*
 * Starts the host signed out and checks the ribbon's first state. It expects a single MoreExcel
 * tab with the 同步 and 账号 groups, every control in the first group disabled, and a 登录 button. It
 * also expects the assembly version as the tray text and a 【MoreExcel】 item on a tool strip of the
 * Excel window.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using static MoreExcel.Tests.Harness;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class StartTests
    {
        [Fact]
        public void the_host_loads_the_ribbon_signed_out_with_the_version_in_the_tray()
        {
            var excel = Start(null, "start.xlsx");
            Ui(() =>
            {
                var tab = Ribbon.Tabs.Single();
                Assert.Equal("MoreExcel", tab.Label);
                Assert.Equal(new[] { "同步", "账号" }, tab.Groups.Select(g => g.Label));
                Assert.All(tab.Groups[0].Items, c => Assert.False(c.Enabled));
                Assert.False(Ribbon.btn_refresh.Enabled);
                Assert.Equal("登录", Ribbon.btn_login.Label);
                var tray = Field<System.Windows.Forms.NotifyIcon>(Ribbon, "RibNotify");
                Assert.Equal(typeof(ThisAddIn).Assembly.GetName().Version.ToString(), tray.Text);
                // The item is searched for across every tool strip on the window, not in one fixed
                // strip.
                Assert.Contains(excel.Window.Controls.OfType<System.Windows.Forms.ToolStrip>().SelectMany(s => s.Items.Cast<System.Windows.Forms.ToolStripItem>()), i => i.Text == "【MoreExcel】");
            });
        }
    }
}
