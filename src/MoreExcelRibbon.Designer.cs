namespace MoreExcel
{
    partial class MoreExcelRibbon
    {
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btn_refresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btn_upload;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menu_get;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btn_download;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btn_dispose;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton cb_highlightEdit;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton Btn_history;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btn_share;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btn_login;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btn_about;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btn_updater;
    }
}
