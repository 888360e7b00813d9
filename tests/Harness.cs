using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using MoreExcel.abs;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MoreExcel.Tests
{
    [CollectionDefinition("addin", DisableParallelization = true)]
    public class AddInCollection : ICollectionFixture<AddInCollection>, IDisposable
    {
        /// <summary>
        /// The last add-in is shut down on the UI thread, so that its tray icon goes with it; then the
        /// UI thread ends, as Mono would abort it mid-paint when the test domain is unloaded.
        /// </summary>
        public void Dispose()
        {
            Harness.Close();
            Harness.Ui(Application.ExitThread);
            Harness.Loop.Join();
        }
    }

    /// <summary>
    /// The replacement server and one UI thread shared by all tests; each test starts the add-in
    /// afresh in the stand-in Excel, as the example host does. Modal dialogs are answered by
    /// Answers (else OK or Yes), and their texts kept in Messages.
    /// </summary>
    public static class Harness
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "moreexcel-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly List<string> Messages = new List<string>();
        public static readonly Queue<Action<Form>> Answers = new Queue<Action<Form>>();
        public static readonly string Server;
        private static readonly Control ui;
        public static readonly Thread Loop;
        private static Excel.Application current;

        static Harness()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Server = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("MOREEXCEL_SERVER", "http://127.0.0.1:" + Link.Port);
            var main = Type.GetType("Program, SheetServer").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString(), Path.Combine(Path.GetDirectoryName(new Uri(typeof(Harness).Assembly.CodeBase).LocalPath), "seed.json") } })) { IsBackground = true }.Start();
            var ready = new ManualResetEvent(false);
            Control made = null;
            Loop = new Thread(() =>
            {
                made = new Control();
                var unused = made.Handle;
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            Loop.SetApartmentState(ApartmentState.STA);
            Loop.Start();
            ready.WaitOne();
            ui = made;
            WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, false);
        }

        private static void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text != null) Messages.Add((string)text.GetValue(form));
                if (Answers.Count > 0) Answers.Dequeue()(form);
                else form.DialogResult = form.GetType().Name == "MessageBoxForm" && form.Controls.OfType<Button>().Any(b => b.Text.Contains("Yes")) ? DialogResult.Yes : DialogResult.OK;
            }
        }

        /// <summary>The add-in reaches the server through Link, which Down cuts off.</summary>
        public static readonly Forwarder Link = new Forwarder();

        public static void Ui(Action action) => Ui(() => { action(); return 0; });

        public static T Ui<T>(Func<T> func)
        {
            try
            {
                return (T)ui.Invoke(func);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static void WaitFor(Func<bool> condition, bool onUi = true)
        {
            for (int i = 0; i < 200; i++)
            {
                if (onUi ? Ui(condition) : condition()) return;
                Thread.Sleep(50);
            }
            Assert.True(false, "timed out");
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        public static void Call(object owner, string method, params object[] args) =>
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);

        public static MoreExcelRibbon Ribbon => Globals.Factory == null ? null : Globals.Ribbons.MoreExcelRibbon;

        /// <summary>
        /// Opens the workbook files (created in Root when missing) and loads the add-in as the
        /// host does, on a fresh user profile; signed in as user when given. Waits for the sheet match.
        /// </summary>
        public static Excel.Application Start(string user, params string[] books)
        {
            Ui(RegCookie.Clear);
            string profile = Path.Combine(Root, "config", "MoreExcel");
            if (Directory.Exists(profile)) Directory.Delete(profile, true);
            var excel = Launch(books);
            if (user != null) SignIn(user, Password(user));
            Settle();
            return excel;
        }

        public static void Close()
        {
            Settle();
            // The tray icon is hidden and the ribbon disposed here, as Mono's NotifyIcon.Dispose
            // leaves the icon to its finalizer, which fails once the display is gone.
            Ui(() =>
            {
                if (Ribbon == null) return;
                Field<NotifyIcon>(Ribbon, "RibNotify").Visible = false;
                Ribbon.Dispose();
                current.Window.Close();
            });
        }

        /// <summary>The host's start, with whatever session was saved.</summary>
        public static Excel.Application Launch(params string[] books)
        {
            Close();
            var excel = Ui(() =>
            {
                typeof(Globals).GetField("_ThisRibbonCollection", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                Messages.Clear();
                var app = new Excel.Application();
                foreach (string book in books)
                {
                    string file = Path.Combine(Root, book);
                    if (File.Exists(file)) app.Workbooks.Open(file);
                    else app.Workbooks.Add().SaveAs(file);
                }
                app.Window.Show();
                AddInRuntime.Load(typeof(ThisAddIn).Assembly, app);
                return current = app;
            });
            Settle();
            return excel;
        }

        public static string Password(string user) => user == "张三" ? "zhang123" : user == "李四" ? "li123" : "wang123";

        /// <summary>Signs in through the login dialog's own handler; true when it closed signed in.</summary>
        public static bool SignIn(string user, string pwd, string group = "demo")
        {
            return Ui(() =>
            {
                var win = new MoreExcel.cmp.EhLoginWin();
                Field<TextBox>(win, "tb_group").Text = group;
                Field<TextBox>(win, "tb_username").Text = user;
                Field<TextBox>(win, "tb_pwd").Text = pwd;
                Call(win, "btn_login_Click", win, EventArgs.Empty);
                return win.DialogResult == DialogResult.OK;
            });
        }

        /// <summary>Lets the matching threads finish and their results reach the UI thread.</summary>
        public static void Settle()
        {
            for (int i = 0; i < 2; i++)
            {
                Thread.Sleep(300);
                lock (typeof(RegWorksheetManager).GetField("async_sheet_lock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
                {
                }
                Ui(() => { });
            }
        }

        /// <summary>Makes the active sheet a synced table through the sync settings pane, with the given editable areas by user name.</summary>
        public static RegWorksheet Register(Excel.Application excel, string pwd, params string[] userAreas)
        {
            var pane = Ui(() => new EhTemplateControl());
            Ui(() =>
            {
                excel.Window.Controls.Add(pane);
                pane.LoadContent();
            });
            var grid = Ui(() => Field<DataGridView>(pane, "tb_userrights"));
            WaitFor(() => grid.Rows.Count > 0);
            Ui(() =>
            {
                Field<TextBox>(pane, "tb_tbpwd").Text = pwd;
                for (int i = 0; i < userAreas.Length; i += 2)
                {
                    var row = grid.Rows.Cast<DataGridViewRow>().First(r => ((RegAccount)r.DataBoundItem).Name == userAreas[i]);
                    row.Cells["ColVisible"].Value = true;
                    row.Cells["ColEdit"].Value = userAreas[i + 1];
                }
                Call(pane, "btn_save_Click", pane, EventArgs.Empty);
                pane.Dispose();
            });
            return Ui(() => Globals.ThisAddIn.CurrentSheet);
        }
    }

    /// <summary>A TCP forwarder to the server that can be cut off, as a lost network is.</summary>
    public class Forwarder
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> open = new List<TcpClient>();
        public readonly int Port;
        public volatile bool Down;

        public Forwarder()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    if (Down)
                    {
                        client.Close();
                        continue;
                    }
                    var server = new TcpClient("127.0.0.1", new Uri(Harness.Server).Port);
                    lock (open) open.AddRange(new[] { client, server });
                    client.GetStream().CopyToAsync(server.GetStream()).ContinueWith(t => server.Close());
                    server.GetStream().CopyToAsync(client.GetStream()).ContinueWith(t => client.Close());
                }
            }) { IsBackground = true }.Start();
        }

        public void Cut()
        {
            Down = true;
            lock (open)
            {
                open.ForEach(c => c.Close());
                open.Clear();
            }
        }
    }

    /// <summary>Another user of the group, talking to the server directly.</summary>
    public class Peer
    {
        private readonly CookieContainer cookies = new CookieContainer();

        public Peer(string user)
        {
            Post("call/activate", null, "group", "demo", "username", user, "pwd", Harness.Password(user));
        }

        public string Post(string route, string wsid, params string[] form)
        {
            var request = (HttpWebRequest)WebRequest.Create(Harness.Server + "/erp/cooladmin/" + route + "/");
            request.Method = "POST";
            request.CookieContainer = cookies;
            if (wsid != null) request.Headers["wsid"] = wsid;
            bool json = form.Length == 1;
            var body = new StringBuilder(json ? form[0] : string.Empty);
            for (int i = 0; !json && i < form.Length; i += 2) body.Append((i > 0 ? "&" : "") + form[i] + "=" + Uri.EscapeDataString(form[i + 1]));
            request.ContentType = json ? "application/json" : "application/x-www-form-urlencoded";
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (var s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse()) return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        /// <summary>Saves an UpObject as the table's next version.</summary>
        public string Save(string wsid, string upobject) => Post("tabledb/savedata", wsid, upobject);
    }
}
