/*
 * Shows the signed-in user's and company's details above a grid of the company's accounts, with a
 * button that signs out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MoreExcel.abs;

namespace MoreExcel.reg
{
    /// <summary>
    /// The signed-in user, the company and its accounts; signs out.
    /// </summary>
    public class RegUserManager : Form
    {
        private Label lb_info;
        private DataGridView gv_accounts;
        private Button btn_logout;

        public RegUserManager()
        {
            InitializeComponent();
            // Read once at construction, so the window shows the properties as they were when it
            // opened.
            RegAppUserProperties properties = Globals.ThisAddIn.UserProperties;
            lb_info.Text = string.Format("当前用户：{0}\r\n公司：{1}\r\n电话：{2}\r\n最多用户：{3}\r\n创建日期：{4}",
                properties.Me.FullName, properties.Company.Companyname, properties.Company.Phone,
                properties.Company.MaxUsers, properties.Company.Create_date.ToShortDateString());
            gv_accounts.DataSource = properties.Accounts;
        }

        private void btn_logout_Click(object sender, EventArgs e)
        {
            // Only when the server confirms the sign-out are the saved session file and cookies
            // cleared and the ribbon refreshed; otherwise the window stays open.
            if (RegClient.GetInstance().DisactivateUser())
            {
                RegCookie.Clear();
                Globals.Ribbons.MoreExcelRibbon.ActiveButtons();
                Globals.Ribbons.MoreExcelRibbon.UpdateButtonsBySheet(Globals.ThisAddIn.CurrentSheet);
                this.Close();
            }
        }

        private void InitializeComponent()
        {
            this.lb_info = new Label { Dock = DockStyle.Top, Height = 80, Padding = new Padding(8) };
            this.gv_accounts = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            this.gv_accounts.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Dep", HeaderText = "部门" });
            this.gv_accounts.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "用户名" });
            this.gv_accounts.Columns.Add(new DataGridViewCheckBoxColumn { DataPropertyName = "Available", HeaderText = "可用" });
            this.gv_accounts.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Remark", HeaderText = "备注" });
            this.btn_logout = new Button { Text = "退出登录", Dock = DockStyle.Bottom, Height = 28 };
            this.btn_logout.Click += new EventHandler(this.btn_logout_Click);
            this.Controls.Add(this.gv_accounts);
            this.Controls.Add(this.lb_info);
            this.Controls.Add(this.btn_logout);
            this.ClientSize = new Size(420, 360);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "账号";
        }
    }
}
