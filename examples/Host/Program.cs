// The example host does Excel's part: it opens the workbook files named on its command line in
// the stand-in Excel (a missing one is created), loads the add-in as the VSTO runtime would and
// runs the window. Like Excel, it shows an exception that an add-in's handler lets out and goes on.
using System;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var excel = new Microsoft.Office.Interop.Excel.Application();
        foreach (string file in args)
        {
            if (File.Exists(file)) excel.Workbooks.Open(file);
            else excel.Workbooks.Add().SaveAs(file);
        }
        AddInRuntime.Load(Assembly.Load("MoreExcel"), excel);
        System.Windows.Forms.Application.ThreadException += (s, e) => System.Windows.Forms.MessageBox.Show(e.Exception.GetBaseException().Message, excel.Window.Text);
        System.Windows.Forms.Application.Run(excel.Window);
    }
}
