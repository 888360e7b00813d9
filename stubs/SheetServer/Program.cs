// Replaces the sheet server, which cannot be reached from here: a small working server for the
// add-in's RegClient, on HttpListener bound to loopback. Usage: SheetServer.exe <port> [seed.json]
// Groups and accounts come from the seed file (seed.json beside the program by default); a user
// signs in with the account's Name or uid. Tables,
// versions, history and share codes live in memory. A refusal is status 500 with a short text.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Refusal : Exception
{
    public Refusal(string message) : base(message) { }
}

class Session
{
    public JObject Group;
    public string Uid;
}

class Table
{
    public string Id, Group, Name, Owner, Pwd, Book, Sheet, Share;
    public DateTime Created = DateTime.Now, Updated = DateTime.Now;
    public bool Frozen;
    public JArray Rights = new JArray();
    public List<JObject> Versions = new List<JObject>();
    public JArray History = new JArray();
}

static class Program
{
    static readonly string[] Sections = { "mergedCells", "bkColors", "fontColors", "fontSizes" };
    static readonly string[] ActionNames = { "XlModify", "XlAddColumn", "XlAddRow", "XlRemoveColumn", "XlRemoveRow" };
    static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    static readonly List<Table> tables = new List<Table>();
    static readonly Random random = new Random();
    static JArray groups;

    static void Main(string[] args)
    {
        groups = JArray.Parse(File.ReadAllText(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        listener.Start();
        Console.WriteLine("Sheet server on http://127.0.0.1:" + args[0]);
        while (true)
        {
            var ctx = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
        }
    }

    static void Serve(HttpListenerContext ctx)
    {
        int status = 200;
        string body;
        try
        {
            string raw = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var form = (ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded") ? HttpUtility.ParseQueryString(raw) : new NameValueCollection();
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            const string prefix = "erp/cooladmin/";
            lock (tables)
            {
                body = ctx.Request.HttpMethod == "POST" && path.StartsWith(prefix) ? Handle(ctx, path.Substring(prefix.Length), form, raw) : null;
            }
            if (body == null)
            {
                status = 404;
                body = "Not found";
            }
        }
        catch (Refusal e)
        {
            status = 500;
            body = e.Message;
        }
        catch (Exception e)
        {
            status = 500;
            body = "服务器错误：" + e.Message;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        try
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
        catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException)
        {
            // The client has gone; the server carries on.
        }
    }

    static string Handle(HttpListenerContext ctx, string route, NameValueCollection form, string raw)
    {
        if (route == "call/activate")
        {
            var group = groups.FirstOrDefault(g => (string)g["group"] == form["group"]) as JObject;
            var user = group?["Users"].FirstOrDefault(u => ((string)u["Name"] == form["username"] || (string)u["uid"] == form["username"]) && (string)u["pwd"] == form["pwd"]);
            if (user == null) throw new Refusal("集团、用户名或密码错误");
            if (!(bool)user["Available"]) throw new Refusal("此账号已停用");
            string sid = Guid.NewGuid().ToString("N");
            sessions[sid] = new Session { Group = group, Uid = (string)user["uid"] };
            ctx.Response.SetCookie(new Cookie("sid", sid, "/"));
            return Me(sessions[sid]);
        }
        var cookie = ctx.Request.Cookies["sid"];
        if (cookie == null || !sessions.TryGetValue(cookie.Value, out Session s)) throw new Refusal("请先登录");
        switch (route)
        {
            case "call/validate":
                return Me(s);
            case "call/disactivate":
                sessions.Remove(cookie.Value);
                return "OK";
            case "call/tableschema/update":
                {
                    var t = tables.FirstOrDefault(x => Visible(x, s) && x.Book == form["bookname"] && x.Sheet == form["sheetname"]);
                    if (string.IsNullOrWhiteSpace(form["pwd"])) throw new Refusal("保护密码不能为空");
                    if (t == null)
                    {
                        t = new Table { Id = Guid.NewGuid().ToString("N"), Group = (string)s.Group["group"], Owner = s.Uid, Name = form["sheetname"], Book = form["bookname"], Sheet = form["sheetname"] };
                        tables.Add(t);
                    }
                    else if (t.Owner != s.Uid) throw new Refusal("只有创建者可以修改同步设置");
                    t.Pwd = form["pwd"];
                    t.Rights = JArray.Parse(form["rights"]);
                    t.Updated = DateTime.Now;
                    return Info(t, s).ToString();
                }
            case "call/tableschema/preload":
            case "call/one/tableinfo":
                return Info(Find(form["tablecode"], s), s).ToString();
            case "call/try/tableinfo":
                {
                    var t = tables.FirstOrDefault(x => Visible(x, s) && x.Book == form["bookname"] && x.Sheet == form["sheetname"]);
                    return t == null ? "null" : Info(t, s).ToString();
                }
            case "call/one/tablechange/rename":
                {
                    var t = Owned(form["tablecode"], s);
                    string value = form["propertyvalue"];
                    switch (form["propertyname"])
                    {
                        case "Name": t.Name = value; break;
                        case "bookname": t.Book = value; break;
                        case "sheetname": t.Sheet = value; break;
                        case "frozen": t.Frozen = bool.Parse(value); break;
                        default: throw new Refusal("不能修改此项");
                    }
                    t.Updated = DateTime.Now;
                    return Info(t, s).ToString();
                }
            case "call/one/tablechange/del":
                tables.Remove(Owned(form["tablecode"], s));
                return "OK";
            case "call/tables/list/simple":
                return new JArray(tables.Where(x => Visible(x, s)).Select(x => Info(x, s))).ToString();
            case "call/tables/history":
                return Find(form["wsid"], s).History.ToString();
            case "tabledb/beginedit":
                {
                    var t = Editable(form["wsid"], s);
                    long lognow = long.Parse(form["lognow"]);
                    return lognow >= t.Versions.Count ? "OK" : new JArray(Changes(t, lognow), t.Versions.Count).ToString();
                }
            case "tabledb/savedata":
                {
                    var t = Editable(ctx.Request.Headers["wsid"], s);
                    var upo = JObject.Parse(raw);
                    t.Versions.Add(upo);
                    t.Updated = DateTime.Now;
                    foreach (var action in upo["values"] ?? new JArray())
                    {
                        t.History.Add(new JObject { ["ver"] = t.Versions.Count, ["action"] = ActionNames[(int)action["a"]], ["cell"] = action["c"], ["name"] = s.Uid, ["Create_date"] = DateTime.Now, ["Remark"] = "" });
                    }
                    return t.Versions.Count.ToString();
                }
            case "tabledb/clearcache":
                Find(ctx.Request.Headers["wsid"], s);
                return "OK";
            case "tabledb/loaddata":
                {
                    var t = Find(form["wsid"], s);
                    return new JArray(Changes(t, long.Parse(form["lognow"])), t.Versions.Count).ToString();
                }
            case "table/subshare":
                {
                    var t = Find(form["wsid"], s);
                    if (t.Share == null || string.Equals(form["bnew"], "true", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Share = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[random.Next(32)]).ToArray());
                    }
                    return t.Share;
                }
        }
        return null;
    }

    static string Me(Session s)
    {
        var me = (JObject)s.Group.DeepClone();
        foreach (JObject user in me["Users"]) user.Remove("pwd");
        me["currentuserid"] = s.Uid;
        return me.ToString();
    }

    static bool Visible(Table t, Session s)
    {
        return t.Group == (string)s.Group["group"] && (t.Owner == s.Uid || t.Rights.Any(r => (string)r["uid"] == s.Uid));
    }

    static Table Find(string id, Session s)
    {
        return tables.FirstOrDefault(x => x.Id == id && Visible(x, s)) ?? throw new Refusal("表格不存在或不可见");
    }

    static Table Owned(string id, Session s)
    {
        var t = Find(id, s);
        return t.Owner == s.Uid ? t : throw new Refusal("只有创建者可以修改此表格");
    }

    static Table Editable(string id, Session s)
    {
        var t = Find(id, s);
        return t.Frozen ? throw new Refusal("表格已冻结，不能修改") : t;
    }

    /// <summary>The table as the caller sees it: EditArea is the caller's own editable area.</summary>
    static JObject Info(Table t, Session s)
    {
        var right = t.Rights.FirstOrDefault(r => (string)r["uid"] == s.Uid);
        return new JObject
        {
            ["_id"] = t.Id, ["Name"] = t.Name, ["Owner_id"] = t.Owner, ["EditArea"] = (string)right?["edit"] ?? "",
            ["ProtectPwd"] = t.Pwd, ["Create_date"] = t.Created, ["Update_date"] = t.Updated, ["maxv"] = t.Versions.Count,
            ["frozen"] = t.Frozen, ["bookname"] = t.Book, ["sheetname"] = t.Sheet, ["Rights"] = t.Rights
        };
    }

    /// <summary>The versions after v joined into one UpObject, or null when none is newer.</summary>
    static JObject Changes(Table t, long v)
    {
        if (v >= t.Versions.Count) return null;
        var later = t.Versions.Skip((int)Math.Max(v, 0)).ToList();
        var joined = new JObject { ["values"] = new JArray(later.SelectMany(x => x["values"] ?? new JArray())) };
        foreach (string section in Sections)
        {
            joined[section] = new JArray(later.SelectMany(x => x[section] ?? new JArray()));
        }
        return joined;
    }
}
