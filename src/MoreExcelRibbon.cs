/*
 * Builds the add-in's Excel ribbon tab and connects its buttons to sheet syncing, sign-in, help
 * and update actions. Other add-in code calls UpdateButtonsBySheet and ActiveButtons to enable
 * controls based on the signed-in user and the current sheet's owner. Three toggle buttons open
 * docked task panes through GetTaskPane, which creates each pane once per Excel window and stores
 * it in a static cache. A three-minute timer, switched on by a check box, repeats the refresh
 * button's remote reload. A tray NotifyIcon shows balloon notices and displays the assembly
 * version.
 */
namespace MoreExcel
{
    using MoreExcel.abs;
    using MoreExcel.cmp;
    using MoreExcel.reg;
    using Microsoft.Office.Tools.Ribbon;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;

    public partial class MoreExcelRibbon : RibbonBase
    {
        /// <summary>
        /// Static cache of task panes, keyed by pane title plus Excel window handle, so each window
        /// gets its own pane per title and a pane is reused on later clicks.
        /// </summary>
        private static Dictionary<string, Microsoft.Office.Tools.CustomTaskPane> _createdPanes = new Dictionary<string, Microsoft.Office.Tools.CustomTaskPane>();

        /// <summary>
        /// Owns RibNotify and timer_autoupdate, so disposing it removes the tray icon and stops the
        /// timer.
        /// </summary>
        private IContainer components;
        internal RibbonTab tab1;
        internal RibbonGroup group1;
        internal RibbonSeparator separator1;
        internal RibbonSeparator separator2;
        internal RibbonSeparator separator3;
        /// <summary>
        /// Tray icon used by Toast for balloon notices; its hover text holds the assembly version
        /// after Load.
        /// </summary>
        private NotifyIcon RibNotify;
        internal RibbonGroup group2;
        internal RibbonCheckBox cb_autoupdate;
        private System.Windows.Forms.Timer timer_autoupdate;

        public MoreExcelRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

        private void MoreExcelRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            this.RibNotify.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void Toast(string title, string content, ToolTipIcon tti = ToolTipIcon.Info)
        {
            this.RibNotify.ShowBalloonTip(5000, title, content, tti);
        }

        public void UpdateButtonsBySheet(RegWorksheet newsheet)
        {
            // Example: a signed-in user with uid 7 on a sheet whose Owner_id is 9 gets refresh and
            // history, but not upload or share; on an unsynced sheet that user gets upload only.
            bool signedin = Globals.ThisAddIn.UserProperties != null;
            bool synced = signedin && (newsheet != null);
            bool canUpload = signedin && (!synced || (newsheet.Info.Owner_id == Globals.ThisAddIn.UserProperties.Me.uid));
            bool canShare = signedin && (synced && (newsheet.Info.Owner_id == Globals.ThisAddIn.UserProperties.Me.uid));
            this.btn_upload.Enabled = canUpload;
            this.btn_share.Enabled = canShare;
            this.btn_refresh.Enabled = synced;
            this.Btn_history.Enabled = synced;
            this.cb_highlightEdit.Enabled = synced;
            // The owner lookup below is reached only when signed in, since synced already
            // requires that.
            if (synced)
            {
                // The label shows GetLogVersion(), whereas the tooltip's latest-version line below
                // uses Info.maxv; for a sheet named "Budget" at version 3 the label reads
                // 更新【Budget】V3.
                this.btn_refresh.Label = string.Format("更新【{0}】V{1}", newsheet.Info.Name, newsheet.GetLogVersion().ToString());
                this.btn_refresh.ScreenTip = "表格信息";
                StringBuilder builder = new StringBuilder();
                builder.Append("名称：");
                builder.AppendLine(newsheet.Info.Name);
                builder.Append("最新版本：");
                builder.AppendLine(newsheet.Info.maxv.ToString());
                builder.Append("创建者：");
                builder.AppendLine(Globals.ThisAddIn.UserProperties.GetAccountById(newsheet.Info.Owner_id).Name);
                builder.Append("修改区域：");
                builder.AppendLine(newsheet.Info.EditArea);
                builder.Append("最新修改日期：");
                builder.AppendLine(newsheet.Info.Update_date.ToShortDateString());
                builder.Append("创建日期：");
                builder.AppendLine(newsheet.Info.Create_date.ToShortDateString());
                this.btn_refresh.SuperTip = builder.ToString();
                // A frozen sheet shows the padlock image instead of the cloud image on the refresh
                // button.
                if (newsheet.Info.frozen)
                {
                    this.btn_refresh.Image = Properties.Resources.padlock17;
                }
                else
                {
                    this.btn_refresh.Image = Properties.Resources.cloud31;
                }
            }
            else
            {
                this.btn_refresh.Label = "更新";
                this.btn_refresh.ScreenTip = string.Empty;
                this.btn_refresh.SuperTip = string.Empty;
                this.btn_refresh.Image = Properties.Resources.cloud31;
            }
            // Hides every pane in the add-in's collection when the sheet changes; a pane reopened
            // later loads its content again through its VisibleChanged handler.
            this.CloseAllPanes();
        }

        public void ActiveButtons()
        {
            RegAppUserProperties userProperties = Globals.ThisAddIn.UserProperties;
            bool signedin = userProperties != null;
            // Enables or disables every control in the sync group at once; group2 (login, help,
            // updater) is never touched, so those controls stay usable when signed out.
            foreach (RibbonControl control in this.group1.Items)
            {
                control.Enabled = signedin;
            }
            this.btn_login.Label = signedin ? ("当前用户：" + userProperties.Me.Name) : Properties.Resources.Menu_btn_Login;
        }

        private void btn_login_Click(object sender, RibbonControlEventArgs e)
        {
            // Signed out opens the login dialog; signed in opens the user manager instead.
            if (Globals.ThisAddIn.UserProperties == null)
            {
                new EhLoginWin().ShowDialog();
            }
            else
            {
                new RegUserManager().ShowDialog();
            }
        }

        private Microsoft.Office.Tools.CustomTaskPane GetTaskPane(string taskPaneTitle,
            RibbonToggleButton tgBtn, Func<UserControl> taskPaneCreatorFunc)
        {
            // Example: title "History" in the window with handle 1234 gives the key
            // "History(1234)".
            string key = string.Format("{0}({1})", taskPaneTitle, Globals.ThisAddIn.Application.Hwnd);
            if (!_createdPanes.ContainsKey(key))
            {
                // The creator delegate runs only on this first request for a key; later calls
                // return the cached pane without building a new control.
                Microsoft.Office.Tools.CustomTaskPane pane = Globals.ThisAddIn.CustomTaskPanes.Add(
                    taskPaneCreatorFunc(), taskPaneTitle);
                // Fires on every show or hide, including when the user closes the pane with its
                // own close box, so the toggle button's Checked state follows the pane. The cast
                // assumes each created control derives from TabUserControl.
                pane.VisibleChanged += (sender1, e1) =>
                {
                    if (pane.Visible)
                    {
                        (pane.Control as TabUserControl).LoadContent();
                    }
                    if (tgBtn != null)
                    {
                        tgBtn.Checked = pane.Visible;
                    }
                };
                _createdPanes[key] = pane;
            }
            return _createdPanes[key];
        }

        private void btn_upload_Click(object sender, RibbonControlEventArgs e)
        {
            if (Globals.ThisAddIn.Application.ActiveSheet == null)
            {
                return;
            }
            // Does nothing when Excel has no active sheet; otherwise flips the pane's visibility,
            // and the VisibleChanged handler then loads content and syncs the toggle.
            Microsoft.Office.Tools.CustomTaskPane pane = this.GetTaskPane(Properties.Resources.Control_upload_title, this.btn_upload, () => new EhTemplateControl());
            pane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft;
            pane.Width = 400;
            pane.Visible = !pane.Visible;
        }

        private void btn_download_Click(object sender, RibbonControlEventArgs e)
        {
            if (Globals.ThisAddIn.Application.ActiveSheet == null)
            {
                return;
            }
            // Same pattern as the upload pane, but docked at a width of 500 instead of 400.
            Microsoft.Office.Tools.CustomTaskPane pane = this.GetTaskPane(Properties.Resources.Control_download_title, btn_download, () => new EhTableLoadControl());
            pane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft;
            pane.Width = 500;
            pane.Visible = !pane.Visible;
        }

        private void Btn_history_Click(object sender, RibbonControlEventArgs e)
        {
            if (Globals.ThisAddIn.Application.ActiveSheet == null)
            {
                return;
            }
            Microsoft.Office.Tools.CustomTaskPane pane = this.GetTaskPane(Properties.Resources.Control_history_title, this.Btn_history, () => new EhHistory());
            pane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft;
            pane.Width = 400;
            pane.Visible = !pane.Visible;
        }

        public void CloseAllPanes()
        {
            foreach (Microsoft.Office.Tools.CustomTaskPane pane in Globals.ThisAddIn.CustomTaskPanes)
            {
                pane.Visible = false;
            }
        }

        private void btn_refresh_Click(object sender, RibbonControlEventArgs e)
        {
            // Reloads only when the add-in has a current registered sheet; otherwise the click is
            // ignored.
            RegWorksheet sheet = Globals.ThisAddIn.CurrentSheet;
            if (sheet != null)
            {
                sheet.LoadDataFromRemote();
            }
        }

        private void btn_about_Click(object sender, RibbonControlEventArgs e)
        {
            // Opens the help address with the shell's default handler, normally the browser.
            Process.Start(RegClient.URI_HELPONLINE);
        }

        private void cb_highlightEdit_Click(object sender, RibbonControlEventArgs e)
        {
            RegWorksheet sheet = Globals.ThisAddIn.CurrentSheet;
            if (sheet != null)
            {
                sheet.HighlightEditArea();
            }
        }

        private void btn_share_Click(object sender, RibbonControlEventArgs e)
        {
            new SharePwdWin().ShowDialog();
        }

        private void btn_dispose_Click(object sender, RibbonControlEventArgs e)
        {
            this.Toast(Properties.Resources.Control_download_title, Properties.Resources.Hint_dispose_content, ToolTipIcon.Info);
        }

        private void btn_updater_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.CheckForAppUpdate();
        }

        private void cb_autoupdate_Click(object sender, RibbonControlEventArgs e)
        {
            // The Enabled checks keep the timer in step with the check box, so repeated clicks
            // neither restart a running timer nor stop an idle one.
            if (this.cb_autoupdate.Checked)
            {
                if (this.timer_autoupdate.Enabled == false)
                {
                    this.timer_autoupdate.Start();
                }
            }
            else if (this.timer_autoupdate.Enabled)
            {
                this.timer_autoupdate.Stop();
            }
        }

        private void timer_autoupdate_Tick(object sender, EventArgs e)
        {
            // Runs every 180000 ms (three minutes) while enabled and does the same remote reload
            // as the refresh button, skipping ticks when there is no current sheet.
            RegWorksheet sheet = Globals.ThisAddIn.CurrentSheet;
            if (sheet != null)
            {
                sheet.LoadDataFromRemote();
            }
        }

        /// <summary>
        /// Standard component disposal that releases the tray icon and timer before the ribbon base
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tab with two groups: sync controls (with the download and cancel buttons
        /// nested in a menu) and account controls. It wires each Click handler, makes the tray icon
        /// visible, sets the timer interval, and attaches Load. The timer is created stopped and
        /// starts only through the check box.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MoreExcelRibbon));
            this.tab1 = this.Factory.CreateRibbonTab();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.btn_refresh = this.Factory.CreateRibbonButton();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.btn_upload = this.Factory.CreateRibbonToggleButton();
            this.menu_get = this.Factory.CreateRibbonMenu();
            this.btn_download = this.Factory.CreateRibbonToggleButton();
            this.separator2 = this.Factory.CreateRibbonSeparator();
            this.btn_dispose = this.Factory.CreateRibbonButton();
            this.separator3 = this.Factory.CreateRibbonSeparator();
            this.cb_highlightEdit = this.Factory.CreateRibbonButton();
            this.Btn_history = this.Factory.CreateRibbonToggleButton();
            this.btn_share = this.Factory.CreateRibbonButton();
            this.cb_autoupdate = this.Factory.CreateRibbonCheckBox();
            this.group2 = this.Factory.CreateRibbonGroup();
            this.btn_login = this.Factory.CreateRibbonButton();
            this.btn_about = this.Factory.CreateRibbonButton();
            this.btn_updater = this.Factory.CreateRibbonButton();
            this.RibNotify = new NotifyIcon(this.components);
            this.timer_autoupdate = new System.Windows.Forms.Timer(this.components);
            this.tab1.SuspendLayout();
            this.group1.SuspendLayout();
            this.group2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab1
            // 
            this.tab1.ControlId.ControlIdType = RibbonControlIdType.Office;
            this.tab1.Groups.Add(this.group1);
            this.tab1.Groups.Add(this.group2);
            this.tab1.Label = "MoreExcel";
            this.tab1.Name = "tab1";
            // 
            // group1
            // 
            this.group1.Items.Add(this.btn_refresh);
            this.group1.Items.Add(this.separator1);
            this.group1.Items.Add(this.btn_upload);
            this.group1.Items.Add(this.menu_get);
            this.group1.Items.Add(this.separator3);
            this.group1.Items.Add(this.cb_highlightEdit);
            this.group1.Items.Add(this.Btn_history);
            this.group1.Items.Add(this.btn_share);
            this.group1.Items.Add(this.cb_autoupdate);
            this.group1.Label = "同步";
            this.group1.Name = "group1";
            // 
            // btn_refresh
            // 
            this.btn_refresh.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btn_refresh.Description = "刷新，下载最新的更新到当前表格";
            this.btn_refresh.Image = Properties.Resources.cloud31;
            this.btn_refresh.Label = "更新";
            this.btn_refresh.Name = "btn_refresh";
            this.btn_refresh.ShowImage = true;
            this.btn_refresh.Click += new RibbonControlEventHandler(this.btn_refresh_Click);
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            // 
            // btn_upload
            // 
            this.btn_upload.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btn_upload.Image = Properties.Resources.upload13;
            this.btn_upload.Label = "同步设置";
            this.btn_upload.Name = "btn_upload";
            this.btn_upload.ScreenTip = "同步设置";
            this.btn_upload.ShowImage = true;
            this.btn_upload.SuperTip = "将此表提交为同步表格，你可以设置编辑区域权限。当同步完成后，你就是此表的管理者，其它用户是不能修改权限的。";
            this.btn_upload.Click += new RibbonControlEventHandler(this.btn_upload_Click);
            // 
            // menu_get
            // 
            this.menu_get.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menu_get.Image = Properties.Resources.download21;
            this.menu_get.Items.Add(this.btn_download);
            this.menu_get.Items.Add(this.separator2);
            this.menu_get.Items.Add(this.btn_dispose);
            this.menu_get.Label = "接收设置";
            this.menu_get.Name = "menu_get";
            this.menu_get.ShowImage = true;
            // 
            // btn_download
            // 
            this.btn_download.Label = "可见表格管理及导出";
            this.btn_download.Name = "btn_download";
            this.btn_download.ScreenTip = "可见表格管理及导出";
            this.btn_download.ShowImage = true;
            this.btn_download.SuperTip = "新建一个工作表，并导出同步表格。此功能用于，备份的同步文件导出和管理。";
            this.btn_download.Click += new RibbonControlEventHandler(this.btn_download_Click);
            // 
            // separator2
            // 
            this.separator2.Name = "separator2";
            // 
            // btn_dispose
            // 
            this.btn_dispose.Label = "取消接收...";
            this.btn_dispose.Name = "btn_dispose";
            this.btn_dispose.ScreenTip = "取消接收...";
            this.btn_dispose.ShowImage = true;
            this.btn_dispose.SuperTip = "取消接收，即断开同步关系，此表不再更新。但表格任然存在，你可以继续其它用途。";
            this.btn_dispose.Click += new RibbonControlEventHandler(this.btn_dispose_Click);
            // 
            // separator3
            // 
            this.separator3.Name = "separator3";
            // 
            // cb_highlightEdit
            // 
            this.cb_highlightEdit.Image = Properties.Resources.flashlight6;
            this.cb_highlightEdit.Label = "显示可编辑区域";
            this.cb_highlightEdit.Name = "cb_highlightEdit";
            this.cb_highlightEdit.ShowImage = true;
            this.cb_highlightEdit.Click += new RibbonControlEventHandler(this.cb_highlightEdit_Click);
            // 
            // Btn_history
            // 
            this.Btn_history.Image = Properties.Resources.backup;
            this.Btn_history.Label = "修改历史";
            this.Btn_history.Name = "Btn_history";
            this.Btn_history.ShowImage = true;
            this.Btn_history.Click += new RibbonControlEventHandler(this.Btn_history_Click);
            // 
            // btn_share
            // 
            this.btn_share.Image = Properties.Resources.tv_show;
            this.btn_share.Label = "公示表格";
            this.btn_share.Name = "btn_share";
            this.btn_share.ScreenTip = "公示表格";
            this.btn_share.ShowImage = true;
            this.btn_share.SuperTip = "将此表分享到浏览器，手机，电视屏等设备";
            this.btn_share.Click += new RibbonControlEventHandler(this.btn_share_Click);
            // 
            // cb_autoupdate
            // 
            this.cb_autoupdate.Label = "三分钟自动更新";
            this.cb_autoupdate.Name = "cb_autoupdate";
            this.cb_autoupdate.ScreenTip = "定时更新";
            this.cb_autoupdate.SuperTip = "勾选后，左侧的更新按钮定时自动执行";
            this.cb_autoupdate.Click += new RibbonControlEventHandler(this.cb_autoupdate_Click);
            // 
            // group2
            // 
            this.group2.Items.Add(this.btn_login);
            this.group2.Items.Add(this.btn_about);
            this.group2.Items.Add(this.btn_updater);
            this.group2.Label = "账号";
            this.group2.Name = "group2";
            // 
            // btn_login
            // 
            this.btn_login.Image = Properties.Resources.settings;
            this.btn_login.Label = "登录";
            this.btn_login.Name = "btn_login";
            this.btn_login.ShowImage = true;
            this.btn_login.Click += new RibbonControlEventHandler(this.btn_login_Click);
            // 
            // btn_about
            // 
            this.btn_about.Image = Properties.Resources.help_473px_1173927_easyicon_net;
            this.btn_about.Label = "帮助";
            this.btn_about.Name = "btn_about";
            this.btn_about.ScreenTip = "帮助内容，请访问www.help-portal.example";
            this.btn_about.ShowImage = true;
            this.btn_about.Click += new RibbonControlEventHandler(this.btn_about_Click);
            // 
            // btn_updater
            // 
            this.btn_updater.Image = Properties.Resources.updater;
            this.btn_updater.Label = "软件更新";
            this.btn_updater.Name = "btn_updater";
            this.btn_updater.ShowImage = true;
            this.btn_updater.Click += new RibbonControlEventHandler(this.btn_updater_Click);
            // 
            // RibNotify
            // 
            this.RibNotify.BalloonTipIcon = ToolTipIcon.Info;
            this.RibNotify.Icon = (Icon)resources.GetObject("RibNotify.Icon");
            this.RibNotify.Text = "MoreExcel";
            this.RibNotify.Visible = true;
            // 
            // timer_autoupdate
            // 
            this.timer_autoupdate.Interval = 180000;
            this.timer_autoupdate.Tick += new EventHandler(this.timer_autoupdate_Tick);
            // 
            // MoreExcelRibbon
            // 
            this.Name = "MoreExcelRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tab1);
            this.Load += new RibbonUIEventHandler(this.MoreExcelRibbon_Load);
            this.tab1.ResumeLayout(false);
            this.tab1.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.group2.ResumeLayout(false);
            this.group2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
