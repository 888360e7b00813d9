/*
 * Signs the user in from a fixed dialog. Each text box refuses blank input through its Validating
 * handler. The login button sends the trimmed group and user name with the untrimmed password to
 * RegClient, then saves the session and refreshes the add-in's state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MoreExcel.abs;

namespace MoreExcel.cmp
{
    /// <summary>
    /// Sign in with group, user name and password.
    /// </summary>
    public class EhLoginWin : Form
    {
        private TextBox tb_group;
        private TextBox tb_username;
        private TextBox tb_pwd;
        private Button btn_login;
        private Button btn_cancel;
        private ErrorProvider Errp1;

        public EhLoginWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whitespace-only input counts as blank, as in the sync settings pane.
        /// </summary>
        private void tb_blank_Validating(object sender, CancelEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Text.Trim() == string.Empty)
            {
                e.Cancel = true;
                Errp1.SetError(tb, Properties.Resources.TB_ERR_REQUIRED);
            }
            else
                Errp1.SetError(tb, string.Empty);
        }

        private void btn_login_Click(object sender, EventArgs e)
        {
            // ValidationConstraints.None validates every child, so all three blank checks run even
            // on fields never focused, and any cancelled Validating makes this false.
            if (!this.ValidateChildren(ValidationConstraints.None)) return;
            // On failure RegClient has already shown the server's message and the dialog stays.
            RegAppUserProperties properties = RegClient.GetInstance().ActivateUser(tb_group.Text.Trim(), tb_username.Text.Trim(), tb_pwd.Text);
            if (properties == null) return;
            // The session is saved first so that RegCookie.Restore finds it at the next start.
            // UserProperties is set before MatchActiveSheet because MatchSheet reads BLogin when
            // it is called.
            RegCookie.Save();
            Globals.ThisAddIn.UserProperties = properties;
            Globals.Ribbons.MoreExcelRibbon.ActiveButtons();
            Globals.ThisAddIn.MatchActiveSheet();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.Errp1 = new ErrorProvider();
            this.tb_group = new TextBox { Location = new Point(90, 15), Size = new Size(180, 21) };
            this.tb_username = new TextBox { Location = new Point(90, 45), Size = new Size(180, 21) };
            this.tb_pwd = new TextBox { Location = new Point(90, 75), Size = new Size(180, 21), PasswordChar = '*' };
            this.btn_login = new Button { Text = "登录", Location = new Point(110, 110), Size = new Size(75, 23) };
            this.btn_cancel = new Button { Text = "取消", Location = new Point(195, 110), Size = new Size(75, 23), DialogResult = DialogResult.Cancel, CausesValidation = false };
            foreach (TextBox tb in new[] { tb_group, tb_username, tb_pwd })
            {
                tb.Validating += new CancelEventHandler(this.tb_blank_Validating);
                this.Controls.Add(tb);
            }
            this.Controls.Add(new Label { Text = "集团", Location = new Point(20, 18), AutoSize = true, ForeColor = Color.DarkRed });
            this.Controls.Add(new Label { Text = "用户名", Location = new Point(20, 48), AutoSize = true, ForeColor = Color.DarkRed });
            this.Controls.Add(new Label { Text = "密码", Location = new Point(20, 78), AutoSize = true, ForeColor = Color.DarkRed });
            this.btn_login.Click += new EventHandler(this.btn_login_Click);
            this.Controls.Add(this.btn_login);
            this.Controls.Add(this.btn_cancel);
            this.AcceptButton = this.btn_login;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new Size(300, 150);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "登录";
        }
    }
}
