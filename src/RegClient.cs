/*
 * Sends the add-in's requests to its server. Each request method builds a POST RestRequest and
 * sends it through GetClient, which rewrites the address with AtServer and attaches the shared
 * cookie container. A 200 response becomes a parsed result; any other response goes to
 * NotGoodResponseHandler, which shows a toast or a message box. Failures reach callers as null,
 * false, empty strings or sentinel numbers, except that the book-and-sheet GetTableInfo overload
 * throws when disconnected. The class keeps no per-instance state, so the singleton and any other
 * instance behave alike.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;
using System.Net;
using System.Windows.Forms;
using MoreExcel.abs;
using Newtonsoft.Json.Linq;

namespace MoreExcel
{
    public class RegClient
    {
        #region singleton
        /// <summary>
        /// Created lazily by GetInstance. The constructor is public, so other instances can exist,
        /// but they share the same static cookie container and server root.
        /// </summary>
        private static RegClient instance;
        public RegClient()
        {
        }
        public static RegClient GetInstance()
        {
            if (instance == null)
                instance = new RegClient();
            return instance;
        }
        #endregion
        #region consts

        /// <summary>
        /// The server root, e.g. http://127.0.0.1:8090, from the MOREEXCEL_SERVER setting; every
        /// address below is sent to it. Unset, the addresses stay as written.
        /// </summary>
        private static readonly string ServerRoot = Environment.GetEnvironmentVariable("MOREEXCEL_SERVER");

        private static string AtServer(string uri)
        {
            return string.IsNullOrEmpty(ServerRoot) ? uri : ServerRoot.TrimEnd('/') + uri.Substring(uri.IndexOf('/', uri.IndexOf("//") + 2));
        }

        /// <summary>
        /// These constants are not rewritten here; GetClient passes each through AtServer when a
        /// request is sent.
        /// </summary>
        const string UriRegisterCode = "https://sheetserver.example/erp/cooladmin/call/registration/getcode/";
        const string UriRegisterCompany = "https://sheetserver.example/erp/cooladmin/call/registration/now/";
        const string UriActivateUser = "https://sheetserver.example/erp/cooladmin/call/activate/";
        const string UriDisactivateUser = "https://sheetserver.example/erp/cooladmin/call/disactivate/";
        const string UriValidateUser = "https://sheetserver.example/erp/cooladmin/call/validate/";
        const string UriModifyCompany = "https://sheetserver.example/erp/cooladmin/call/company/modify/";
        const string UriUpdateTableSchema = "https://sheetserver.example/erp/cooladmin/call/tableschema/update/";
        const string UriPreloadTableSchema = "https://sheetserver.example/erp/cooladmin/call/tableschema/preload/";
        const string UriGetTableInfo = "https://sheetserver.example/erp/cooladmin/call/one/tableinfo/";
        const string UriTryTableInfo = "https://sheetserver.example/erp/cooladmin/call/try/tableinfo/";
        const string UriRenameTableInfo = "https://sheetserver.example/erp/cooladmin/call/one/tablechange/rename/";
        const string UriDelTableInfo = "https://sheetserver.example/erp/cooladmin/call/one/tablechange/del/";
        const string UriGetTableSimpleList = "https://sheetserver.example/erp/cooladmin/call/tables/list/simple/";

        const string UriBeginEditData = "https://sheetserver.example/erp/cooladmin/tabledb/beginedit/";
        const string UriSaveSheetData = "https://sheetserver.example/erp/cooladmin/tabledb/savedata/";
        const string UriCloseSheetCache = "https://sheetserver.example/erp/cooladmin/tabledb/clearcache/";
        const string UriReloadSheetData = "https://sheetserver.example/erp/cooladmin/tabledb/loaddata/";
        const string UriShareCodeSub = "https://sheetserver.example/erp/cooladmin/table/subshare/";
        const string UriTableHistory = "https://sheetserver.example/erp/cooladmin/call/tables/history/";
        #endregion

        #region helping
        /// <summary>
        /// Static initializers run in textual order, so ServerRoot is already read when these
        /// fields call AtServer. Moving these fields above it would leave them pointing at the
        /// written host.
        /// </summary>
        public static string URI_HELPONLINE = AtServer("http://www.sheetserver.example/portfoliotype/moreexcel/");
        public static string URI_GROUPPAGE = AtServer("https://sheetserver.example/admin/login/");
        /// <summary>
        /// The {0} placeholder sits in the path, so it survives the host rewrite and is still there
        /// for formatting.
        /// </summary>
        public static string URI_SHARE = AtServer("https://sheetserver.example/erp/cooladmin/table/share/{0}/");
        #endregion
        #region privates
        /// <summary>
        /// Picks the fastest interface whose physical address string has at least 12 characters.
        /// The comparison is strict, so on equal speeds the first interface found wins. Returns an
        /// empty string when no interface qualifies.
        /// </summary>
        private string GetMacAddress()
        {
            string macAddress = string.Empty;
            long maxSpeed = -1;

            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > maxSpeed &&
                    !string.IsNullOrEmpty(tempMac) &&
                    tempMac.Length >= 12)
                {
                    maxSpeed = nic.Speed;
                    macAddress = tempMac;
                }
            }

            return macAddress;
        }

        internal void NotifyServerError(string content)
        {
            Globals.Ribbons.MoreExcelRibbon.Toast(Properties.Resources.Server_error_title, content, ToolTipIcon.Error);
        }

        /// <summary>
        /// Maps a failed response to user feedback, checking 500 first. Status 0, which RestSharp
        /// leaves when no response arrived, and 504 both count as a timeout. 404 and 413 get fixed
        /// messages. Any other status shows the raw body in a message box.
        /// </summary>
        private void NotGoodResponseHandler(IRestResponse resp)
        {
            if (resp.StatusCode == HttpStatusCode.InternalServerError)
            {
                // A 500 with an empty body produces no feedback at all.
                if (!string.IsNullOrEmpty(resp.Content))
                {
                    // A short body, for example 30 characters, fits a toast; anything over 50
                    // characters goes to a message box instead.
                    if (resp.Content.Length <= 50)
                        NotifyServerError(resp.Content);
                    else
                        MessageBox.Show(resp.Content, Properties.Resources.Server_error_title);
                    return;
                }
                return;
            }
            else if (resp.StatusCode == default(HttpStatusCode)
                || resp.StatusCode == HttpStatusCode.GatewayTimeout)
            {
                Globals.Ribbons.MoreExcelRibbon.Toast(Properties.Resources.Server_error_title, Properties.Resources.ERR_TIMEOUT, ToolTipIcon.Info);
                return;
            }
            else if (resp.StatusCode == HttpStatusCode.NotFound)
            {
                NotifyServerError(Properties.Resources.ERR_NOTFOUND);
                return;
            }
            else if (resp.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
                NotifyServerError(Properties.Resources.ERR_DATATOOLARGE);
                return;
            }
            // Reached for every status not handled above, including other 4xx and 5xx codes.
            MessageBox.Show(resp.Content, Properties.Resources.Server_error_title);
        }
        /// <summary>
        /// Checks the same two statuses as the timeout branch above. Callers that test this first
        /// can return their own "disconnected" value instead of a toast.
        /// </summary>
        private bool IsDisconnected(IRestResponse resp)
        {
            return resp.StatusCode == HttpStatusCode.GatewayTimeout
                || resp.StatusCode == default(HttpStatusCode);
        }
        /// <summary>
        /// A new RestClient is built for every call. All of them share RegCookie.MainCookie, so
        /// cookies set by one response are sent with later requests.
        /// </summary>
        private RestClient GetClient(string url)
        {
            return new RestClient()
            {
                BaseUrl = new Uri(AtServer(url)),
                CookieContainer = RegCookie.MainCookie,
            };
        }
        #endregion

        /// <summary>
        /// Credentials go as POST form parameters. Returns null on any non-200 response after the
        /// handler has notified the user.
        /// </summary>
        public RegAppUserProperties ActivateUser(string group, string username, string pwd)
        {
            var request = new RestRequest();
            request.AddParameter("group", group);
            request.AddParameter("username", username);
            request.AddParameter("pwd", pwd);
            request.Method = Method.POST;
            var response = GetClient(UriActivateUser).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The RegAppUserProperties constructor parses the body, so malformed JSON throws
                // out of this method instead of returning null.
                return new RegAppUserProperties(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }
        public bool DisactivateUser()
        {
            var request = new RestRequest();
            request.Method = Method.POST;
            var response = GetClient(UriDisactivateUser).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The add-in's user properties are cleared only when the server confirms; on
                // failure they stay as they were.
                Globals.ThisAddIn.UserProperties = null;
                return true;
            }
            NotGoodResponseHandler(response);
            return false;
        }
        /// <summary>
        /// Sends no parameters; the server identifies the user by the cookies in the shared
        /// container.
        /// </summary>
        public RegAppUserProperties ValidateUser()
        {
            var request = new RestRequest();
            request.Method = Method.POST;
            var response = GetClient(UriValidateUser).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return new RegAppUserProperties(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }

        #region remote ajax
        public RegTableInfo UpdateTableSchema(string pwd, List<RegTableRightDef> rights, string bookname, string sheetname)
        {
            var request = new RestRequest();
            request.AddParameter("pwd", pwd);
            // The rights list travels as one JSON string inside a form field, not as separate
            // parameters.
            request.AddParameter("rights", JsonConvert.SerializeObject(rights));
            request.AddParameter("bookname", bookname);
            request.AddParameter("sheetname", sheetname);
            request.Method = Method.POST;
            var response = GetClient(UriUpdateTableSchema).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<RegTableInfo>(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }
        /// <summary>
        /// Returns null on failure. An empty JSON array on success gives an empty list, not null.
        /// </summary>
        public List<RegTableHistoryLog> TableHistory(string wsid)
        {
            var request = new RestRequest();
            request.AddParameter("wsid", wsid);
            request.Method = Method.POST;
            var response = GetClient(UriTableHistory).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<List<RegTableHistoryLog>>(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }

        public RegTableInfo PreloadTableSchema(string tablecode)
        {
            var request = new RestRequest();
            request.AddParameter("tablecode", tablecode);
            request.Method = Method.POST;
            var response = GetClient(UriPreloadTableSchema).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<RegTableInfo>(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }
        public RegTableInfo GetTableInfo(string tablecode)
        {
            var request = new RestRequest();
            request.AddParameter("tablecode", tablecode);
            request.Method = Method.POST;
            var response = GetClient(UriGetTableInfo).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<RegTableInfo>(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }
        /// <summary>
        /// Unlike the other lookups, a disconnect throws ApplicationException here without
        /// notifying the user. That lets a caller tell "server unreachable" apart from the null
        /// that follows other failures.
        /// </summary>
        public RegTableInfo GetTableInfo(string bookname, string sheetname)
        {
            var request = new RestRequest();
            request.AddParameter("bookname", bookname);
            request.AddParameter("sheetname", sheetname);
            request.Method = Method.POST;
            // This uses the "try" address, not the one used by the tablecode overload.
            var response = GetClient(UriTryTableInfo).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<RegTableInfo>(response.Content);
            }
            else if (IsDisconnected(response))
                throw new ApplicationException();

            NotGoodResponseHandler(response);
            return null;
        }
        public RegTableInfo RenameTableInfo(string tablecode, string propertyname, string propertyvalue)
        {
            var request = new RestRequest();
            request.AddParameter("tablecode", tablecode);
            request.AddParameter("propertyname", propertyname);
            request.AddParameter("propertyvalue", propertyvalue);
            request.Method = Method.POST;
            var response = GetClient(UriRenameTableInfo).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<RegTableInfo>(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }
        /// <summary>
        /// Returns true on any 200, whatever the body says.
        /// </summary>
        public bool DelTableInfo(string tablecode)
        {
            var request = new RestRequest();
            request.AddParameter("tablecode", tablecode);
            request.Method = Method.POST;
            var response = GetClient(UriDelTableInfo).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            NotGoodResponseHandler(response);
            return false;
        }
        public List<RegTableInfo> GetTableSimpleList()
        {
            var request = new RestRequest();
            request.Method = Method.POST;
            var response = GetClient(UriGetTableSimpleList).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<List<RegTableInfo>>(response.Content);
            }
            NotGoodResponseHandler(response);
            return null;
        }

        #endregion

        #region club dataset

        /// <summary>
        /// The result type depends on the reply. A body of exactly "OK" gives boxed int 1. A JSON
        /// array gives a Tuple of UpObject and long. A disconnect gives 2, and any other failure
        /// gives 0 after notification. Callers must type-test the result.
        /// </summary>
        public object BeginEditData(string wsid, IEnumerable<string> cells,long logv)
        {
            var request = new RestRequest();
            request.AddParameter("wsid", wsid);
            request.AddParameter("cells", JsonConvert.SerializeObject(cells));
            // The version number goes out under the name "lognow", not "logv".
            request.AddParameter("lognow", logv);
            request.Method = Method.POST;
            var response = GetClient(UriBeginEditData).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (response.Content == "OK")
                    return 1;
                else
                {
                    // For a body like [x, 42], jarr[0] is re-serialized and passed to
                    // UpObject.Parse, and 42 becomes the long.
                    var jarr = JArray.Parse(response.Content);
                    return Tuple.Create<UpObject, long>(UpObject.Parse(jarr[0].ToString()), long.Parse(jarr[1].ToString()));
                }
            }
            else if (IsDisconnected(response))
                return 2;

            NotGoodResponseHandler(response);
            return 0;
        }
        /// <summary>
        /// Returns the number the server sends back on success, -2 when disconnected, and -1 for
        /// other failures.
        /// </summary>
        public long SaveSheetData(string wsid, UpObject upo)
        {
            var request = new RestRequest();
            request.RequestFormat = DataFormat.Json;
            // wsid goes in an HTTP header here, because the body carries the JSON payload.
            request.AddParameter("wsid", wsid, ParameterType.HttpHeader);
            request.AddParameter("BODY", JsonConvert.SerializeObject(upo.toObject()), ParameterType.RequestBody);
            request.Method = Method.POST;
            var response = GetClient(UriSaveSheetData).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The body must be a bare integer; anything else makes long.Parse throw.
                return long.Parse(response.Content);
            }
            else if (IsDisconnected(response))
                return -2;

            NotGoodResponseHandler(response);
            return -1;
        }
        /// <summary>
        /// Returns 0 on success and -1 otherwise. A disconnect is not singled out, so it also goes
        /// through the handler and shows the timeout toast.
        /// </summary>
        public long CloseSheetCache(string wsid)
        {
            var request = new RestRequest();
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("wsid", wsid, ParameterType.HttpHeader);
            request.Method = Method.POST;
            var response = GetClient(UriCloseSheetCache).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return 0;
            }
            NotGoodResponseHandler(response);
            return -1;
        }
        /// <summary>
        /// On success, returns the parsed object and the server's version from a two-element JSON
        /// array, read the same way as in BeginEditData.
        /// </summary>
        public Tuple<UpObject, long> ReloadSheetDataOrSync(string wsid, long logv)
        {
            var request = new RestRequest();
            request.AddParameter("wsid", wsid);
            request.AddParameter("lognow", logv);
            request.Method = Method.POST;
            var response = GetClient(UriReloadSheetData).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var jarr = JArray.Parse(response.Content);
                return Tuple.Create<UpObject, long>(UpObject.Parse(jarr[0].ToString()), long.Parse(jarr[1].ToString()));
            }
            NotGoodResponseHandler(response);
            // On any failure the caller gets a null object and its own logv back, so its version
            // number does not move.
            return Tuple.Create<UpObject, long>(null, logv);
        }
        #endregion

        #region Share
        /// <summary>
        /// The body is returned as-is. Every failure yields an empty string, which callers cannot
        /// tell apart from a 200 with an empty body.
        /// </summary>
        public string ShareCodeSub(string wsid,string bnew)
        {
            var request = new RestRequest();
            request.AddParameter("wsid", wsid);
            request.AddParameter("bnew", bnew);
            request.Method = Method.POST;
            var response = GetClient(UriShareCodeSub).Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Content;
            }
            NotGoodResponseHandler(response);
            return string.Empty;
        }
        #endregion
    }
}
