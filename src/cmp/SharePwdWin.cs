/*
 * A dialog showing the current synced sheet's share code and the link built from it. On load it
 * asks the server for the existing code, and the button asks for a new one, both through ShowCode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MoreExcel.cmp
{
    /// <summary>
    /// The current synced sheet's share code and link; a new code on request.
    /// </summary>
    public class SharePwdWin : Form
    {
        private TextBox tb_code;
        private TextBox tb_link;
        private Button btn_new;

        public SharePwdWin()
        {
            InitializeComponent();
        }

        private void SharePwdWin_Load(object sender, EventArgs e)
        {
            ShowCode("false");
        }

        private void btn_new_Click(object sender, EventArgs e)
        {
            ShowCode("true");
        }

        private void ShowCode(string bnew)
        {
            RegWorksheet sheet = Globals.ThisAddIn.CurrentSheet;
            if (sheet == null) return;
            // bnew goes to the server as the text "true" or "false". With no synced sheet active,
            // the boxes stay empty.
            string code = RegClient.GetInstance().ShareCodeSub(sheet.Wsid, bnew);
            // An empty code means the server refused; RegClient has told the user.
            if (code == string.Empty) return;
            tb_code.Text = code;
            tb_link.Text = string.Format(RegClient.URI_SHARE, code);
        }

        private void InitializeComponent()
        {
            this.tb_code = new TextBox { Location = new Point(80, 15), Size = new Size(150, 21), ReadOnly = true };
            this.tb_link = new TextBox { Location = new Point(80, 45), Size = new Size(330, 21), ReadOnly = true };
            this.btn_new = new Button { Text = "新分享码", Location = new Point(240, 13), Size = new Size(90, 23) };
            this.btn_new.Click += new EventHandler(this.btn_new_Click);
            this.Controls.Add(new Label { Text = "分享码", Location = new Point(15, 18), AutoSize = true });
            this.Controls.Add(new Label { Text = "分享地址", Location = new Point(15, 48), AutoSize = true });
            this.Controls.Add(this.tb_code);
            this.Controls.Add(this.tb_link);
            this.Controls.Add(this.btn_new);
            this.ClientSize = new Size(430, 85);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "公示表格";
            this.Load += new EventHandler(this.SharePwdWin_Load);
        }
    }
}
