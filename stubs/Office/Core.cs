// Stand-in for Microsoft.Office.Core (Office's shared types), which cannot run here: only the
// members the add-in calls.
namespace Microsoft.Office.Core
{
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3 }

    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    /// <summary>Only the "Standard" bar's first control is read: it is disabled while a cell is being edited.</summary>
    public class CommandBars
    {
        private readonly Microsoft.Office.Interop.Excel.Application app;

        internal CommandBars(Microsoft.Office.Interop.Excel.Application app)
        {
            this.app = app;
        }

        public CommandBar this[object Index] => new CommandBar(app);
    }

    public class CommandBar
    {
        private readonly Microsoft.Office.Interop.Excel.Application app;

        internal CommandBar(Microsoft.Office.Interop.Excel.Application app)
        {
            this.app = app;
        }

        public CommandBar Controls => this;
        public CommandBarControl this[object Index] => new CommandBarControl { Enabled = !app.Editing };
    }

    public class CommandBarControl
    {
        public bool Enabled { get; set; }
    }
}
