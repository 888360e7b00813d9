// Stand-in for the VSTO runtime (Microsoft.Office.Tools and its Ribbon and Excel parts), which
// cannot run here: the add-in base class, the factories, task panes and ribbon controls, with
// only the members the add-in calls. Ribbons and panes are shown in ExcelWindow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public class AddInBase : Component
    {
        private readonly IServiceProvider services;
        private RibbonBase[] ribbons = new RibbonBase[0];

        protected AddInBase(Excel.ApplicationFactory factory, IServiceProvider serviceProvider)
        {
            Factory = factory;
            services = serviceProvider;
        }

        internal Excel.ApplicationFactory Factory { get; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual RibbonBase[] CreateRibbonObjects() => new RibbonBase[0];

        protected T GetHostItem<T>() => (T)services.GetService(typeof(T));

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        /// <summary>The runtime's order: initialize, create the ribbons, start up, then load the ribbons' UI.</summary>
        internal void Run()
        {
            Initialize();
            ribbons = CreateRibbonObjects();
            FinishInitialization();
            Factory.App.Window.ShowRibbons(ribbons);
            foreach (var r in ribbons) r.OnLoad();
        }

        internal void Stop()
        {
            OnShutdown();
            foreach (var r in ribbons) r.Dispose();
        }
    }

    public class CustomTaskPane
    {
        internal readonly Panel Host = new Panel { Dock = DockStyle.Left, Visible = false, Width = 300 };
        private bool visible;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            control.Dock = DockStyle.Fill;
            Host.Controls.Add(control);
            Host.Controls.Add(new Label { Text = title, Dock = DockStyle.Top, BackColor = SystemColors.ControlDark });
        }

        public UserControl Control { get; }
        /// <summary>
        /// DockPosition is only stored in this stub, and the pane's Host always docks on the left;
        /// in Office, setting DockPosition moves the task pane to that side of the window.
        /// </summary>
        public Microsoft.Office.Core.MsoCTPDockPosition DockPosition { get; set; }
        public int Width { get => Host.Width; set => Host.Width = value; }
        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = Host.Visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();
        private readonly Microsoft.Office.Interop.Excel.ExcelWindow window;

        internal CustomTaskPaneCollection(Microsoft.Office.Interop.Excel.ExcelWindow window)
        {
            this.window = window;
        }

        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            panes.Add(pane);
            window.AddPane(pane.Host);
            return pane;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public ApplicationFactory(Microsoft.Office.Interop.Excel.Application app)
        {
            App = app;
        }

        internal Microsoft.Office.Interop.Excel.Application App { get; }

        public RibbonFactory GetRibbonFactory() => ribbonFactory;

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection() => new CustomTaskPaneCollection(App.Window);
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Loads an add-in assembly into the stand-in Excel as the VSTO runtime does.</summary>
    public static class AddInRuntime
    {
        public static Microsoft.Office.Tools.AddInBase Load(System.Reflection.Assembly assembly, Microsoft.Office.Interop.Excel.Application app)
        {
            Type type = assembly.GetTypes().First(t => typeof(Microsoft.Office.Tools.AddInBase).IsAssignableFrom(t));
            var addIn = (Microsoft.Office.Tools.AddInBase)Activator.CreateInstance(type, new Microsoft.Office.Tools.Excel.ApplicationFactory(app), app);
            addIn.Run();
            app.Window.FormClosed += (s, e) => addIn.Stop();
            return addIn;
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public enum RibbonControlIdType { Custom = 0, Office = 1 }

    public class RibbonControlEventArgs : EventArgs
    {
        internal RibbonControlEventArgs(RibbonControl control)
        {
            Control = control;
        }

        public RibbonControl Control { get; }
    }

    /// <summary>
    /// This stub's RibbonUIEventArgs carries nothing, unlike VSTO's, whose RibbonUI property gives
    /// the loaded ribbon's IRibbonUI.
    /// </summary>
    public class RibbonUIEventArgs : EventArgs
    {
    }

    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonCheckBox CreateRibbonCheckBox() => new RibbonCheckBox();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
        public RibbonSeparator CreateRibbonSeparator() => new RibbonSeparator();
    }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        internal void OnLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase => factory.Ribbons.OfType<T>().FirstOrDefault();
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
    }

    public class RibbonGroup : RibbonComponent
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    /// <summary>The window's tool strip item follows the control's state.</summary>
    public class RibbonControl : RibbonComponent
    {
        private bool enabled = true;
        private bool isChecked;
        private string label;
        internal ToolStripItem Item;

        public bool Enabled { get => enabled; set { enabled = value; Update(); } }
        public bool Checked { get => isChecked; set { isChecked = value; Update(); } }
        public new string Label { get => label; set { label = value; Update(); } }
        /// <summary>
        /// This stub stores Image, ShowImage, ScreenTip, SuperTip, Description and ControlSize but
        /// never passes them to the tool strip item, which shows only label, enabled and checked
        /// state; Office draws the image, size and tips from these properties.
        /// </summary>
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string Description { get; set; }
        public Microsoft.Office.Core.RibbonControlSize ControlSize { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>What the user's click does: a toggle or check box flips first, then Click is raised.</summary>
        public void PerformClick()
        {
            if (!Enabled) return;
            if (this is RibbonToggleButton || this is RibbonCheckBox) Checked = !Checked;
            Click?.Invoke(this, new RibbonControlEventArgs(this));
        }

        internal void Update()
        {
            if (Item == null) return;
            Item.Text = label;
            Item.Enabled = enabled;
            if (Item is ToolStripButton b) b.Checked = isChecked;
        }
    }

    public class RibbonButton : RibbonControl
    {
    }

    public class RibbonToggleButton : RibbonControl
    {
    }

    public class RibbonCheckBox : RibbonControl
    {
    }

    public class RibbonSeparator : RibbonControl
    {
    }

    public class RibbonMenu : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }
}
