using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools.Ribbon;

namespace MoreExcel
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        
        internal MoreExcelRibbon MoreExcelRibbon
        {
            get
            {
                return this.GetRibbon<MoreExcelRibbon>();
            }
        }
        
        internal ThisRibbonCollection(RibbonFactory factory) : 
                base(factory)
        {
        }
    }
}
