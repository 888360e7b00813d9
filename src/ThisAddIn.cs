using System;
using System.Deployment.Application;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using MoreExcel.abs;

namespace MoreExcel
{
    public partial class ThisAddIn
    {
        private RegWorksheetManager manager;

        /// <summary>
        /// Excel's UI thread, captured at startup; sheets and the ribbon are only touched on it.
        /// </summary>
        public SynchronizationContext MainContext { get; private set; }
        /// <summary>
        /// Null while signed out.
        /// </summary>
        public RegAppUserProperties UserProperties { get; set; }
        public bool BLogin
        {
            get { return this.UserProperties != null; }
        }
        /// <summary>
        /// The synced sheet that is active, or null.
        /// </summary>
        public RegWorksheet CurrentSheet { get; private set; }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            this.MainContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            this.manager = new RegWorksheetManager();
            this.manager.findSheetReplace += (rws) =>
            {
                this.CurrentSheet = rws;
                Globals.Ribbons.MoreExcelRibbon.UpdateButtonsBySheet(rws);
            };
            this.Application.WorkbookOpen += (wb) => this.MatchSheet(wb.ActiveSheet, wb);
            this.Application.WorkbookActivate += (wb) => this.MatchSheet(wb.ActiveSheet, wb);
            this.Application.SheetActivate += (sh) => this.MatchSheet((Worksheet)sh, ((Worksheet)sh).Parent);
            this.Application.SheetChange += (sh, target) => this.CurrentSheet?.Sheet_Change((Worksheet)sh, target);
            this.Application.WorkbookBeforeClose += Application_WorkbookBeforeClose;
            // A session saved at the last sign-in is taken up again.
            if (RegCookie.Restore())
            {
                this.UserProperties = RegClient.GetInstance().ValidateUser();
            }
            Globals.Ribbons.MoreExcelRibbon.ActiveButtons();
            this.MatchActiveSheet();
        }

        private void Application_WorkbookBeforeClose(Workbook wb, ref bool cancel)
        {
            foreach (Worksheet ws in wb.Worksheets)
            {
                this.manager.TryGetInstance(ws, wb)?.BeforeWorkbookClose();
            }
        }

        public void MatchActiveSheet()
        {
            this.MatchSheet(this.Application.ActiveSheet, this.Application.ActiveWorkbook);
        }

        /// <summary>
        /// Matches the sheet to its table off the UI thread; findSheetReplace follows on it.
        /// </summary>
        private void MatchSheet(Worksheet ws, Workbook wb)
        {
            bool blogin = this.BLogin;
            new Thread(() => this.manager.AsyncGetInstance(ws, wb, blogin)).Start();
        }

        /// <summary>
        /// The active sheet becomes, or stays, the table just saved in the sync settings; a new
        /// table gets the sheet's data as its first version.
        /// </summary>
        public void UpdateTableSchemaInfo(RegTableInfo rti)
        {
            Worksheet ws = this.Application.ActiveSheet;
            Workbook wb = this.Application.ActiveWorkbook;
            RegCache.SaveInfoCache(rti);
            RegWorksheet rws = this.manager.TryGetInstance(ws, wb);
            if (rws != null)
            {
                // Unprotected with the password it was protected with, before that changes.
                rws.Protect(false);
                this.manager.UpdateInfo(rti);
            }
            else
            {
                rws = this.manager.TryGetInstance(ws, wb, rti);
                if (rws != null && rti.maxv == 0)
                {
                    rws.UploadAll();
                }
            }
            if (rws != null)
            {
                rws.Protect(true);
                this.CurrentSheet = rws;
                Globals.Ribbons.MoreExcelRibbon.UpdateButtonsBySheet(rws);
            }
        }

        /// <summary>
        /// Exports the table's latest data into a new worksheet of the active workbook.
        /// </summary>
        public void DownloadNewTable(RegTableInfo tinfo)
        {
            Worksheet ws = this.Application.ActiveWorkbook.Worksheets.Add();
            this.manager.TryGetTempInstanceForExport(ws, tinfo);
        }

        public void CheckForAppUpdate()
        {
            string title = Properties.Resources.Hint_appupdate_title;
            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                MessageBox.Show(Properties.Resources.Hint_appupdate_notdeployed, title);
                return;
            }
            ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
            UpdateCheckInfo info = deployment.CheckForDetailedUpdate();
            if (!info.UpdateAvailable)
            {
                MessageBox.Show(string.Format(Properties.Resources.Hint_appupdate_latest, deployment.CurrentVersion), title);
                return;
            }
            deployment.Update();
            MessageBox.Show(string.Format(Properties.Resources.Hint_appupdate_done, info.AvailableVersion), title);
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion
    }
}
