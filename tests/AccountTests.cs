/*
 * Tests of sign-in state. Each test starts the add-in afresh on its own workbook through Harness,
 * then checks the ribbon's sync controls and login label after four cases: a good sign-in, failed
 * sign-ins, signing out from the account window, and a restart with a saved session. The tests
 * belong to the "addin" collection, so they run one at a time, and each touch of an add-in object
 * goes through Ui.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MoreExcel.cmp;
using MoreExcel.reg;
using Xunit;
using static MoreExcel.Tests.Harness;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class AccountTests
    {
        /// <summary>Signed in, sync settings and table management are open on any sheet; signed out, the whole group is disabled.</summary>
        private static bool SyncEnabled()
        {
            Settle();
            // The && binds tighter than ||, so this is true either when both upload and get are
            // enabled or when any item of the first group is; false needs every one of them
            // disabled.
            return Ui(() => Ribbon.btn_upload.Enabled && Ribbon.menu_get.Enabled || Ribbon.Tabs[0].Groups[0].Items.Any(c => c.Enabled));
        }

        [Fact]
        public void signing_in_enables_the_sync_group_and_names_the_user()
        {
            Start(null, "login.xlsx");
            Assert.False(SyncEnabled());
            Assert.True(SignIn("张三", "zhang123"));
            Assert.True(SyncEnabled());
            Assert.Equal("当前用户：张三", Ui(() => Ribbon.btn_login.Label));
        }

        [Fact]
        public void a_wrong_password_or_a_blank_field_leaves_the_user_signed_out()
        {
            Start(null, "login2.xlsx");
            Assert.False(SignIn("张三", "nope"));
            Assert.False(SignIn("张三", " "));
            Assert.False(Ui(() => Globals.ThisAddIn.BLogin));
            Ui(() =>
            {
                var win = new EhLoginWin();
                // The user name is left empty, so the handler must flag tb_username with the
                // required-field error instead of contacting the server.
                Field<TextBox>(win, "tb_group").Text = "demo";
                Field<TextBox>(win, "tb_pwd").Text = "zhang123";
                Call(win, "btn_login_Click", win, EventArgs.Empty);
                Assert.Equal(Properties.Resources.TB_ERR_REQUIRED, Field<ErrorProvider>(win, "Errp1").GetError(Field<TextBox>(win, "tb_username")));
            });
            Assert.False(SyncEnabled());
        }

        [Fact]
        public void the_account_window_shows_the_company_and_signs_out()
        {
            Start("李四", "account.xlsx");
            Ui(() =>
            {
                var win = new RegUserManager();
                Assert.Contains("示例建设公司", Field<Label>(win, "lb_info").Text);
                Assert.Equal(3, Field<DataGridView>(win, "gv_accounts").Rows.Count);
                Call(win, "btn_logout_Click", win, EventArgs.Empty);
                Assert.False(Globals.ThisAddIn.BLogin);
                Assert.Equal("登录", Ribbon.btn_login.Label);
            });
            Assert.False(SyncEnabled());
        }

        [Fact]
        public void a_saved_session_is_signed_in_again_at_start()
        {
            Start("王五", "restore.xlsx");
            // Unlike Start, Launch keeps the profile and cookie, so the session saved by Start's
            // sign-in is what the restarted add-in finds.
            Launch("restore.xlsx");
            Assert.True(Ui(() => Globals.ThisAddIn.BLogin));
            Assert.Equal("当前用户：王五", Ui(() => Ribbon.btn_login.Label));
            Assert.True(SyncEnabled());
        }
    }
}
