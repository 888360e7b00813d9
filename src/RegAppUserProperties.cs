/*
 * Parses the JSON body that ActivateUser and ValidateUser return on success. The same body is read
 * twice: as a RegCompany from its top-level fields, and as a JObject for the current user id and
 * the Users array. Me is then looked up in that list.
 */
using System.Collections.Generic;

namespace MoreExcel
{
    public class RegAppUserProperties
    {
        public RegAppUserProperties(string response_content)
        {
            var jobj = Newtonsoft.Json.Linq.JObject.Parse(response_content);
            // The company fields sit at the top level of the same object that also holds
            // currentuserid and Users.
            this.Company = Newtonsoft.Json.JsonConvert.DeserializeObject<RegCompany>(response_content);
            string mid = jobj["currentuserid"].ToString();
            this.Accounts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RegAccount>>(jobj["Users"].ToString());
            // This must run after Accounts is set, because GetAccountById walks that list. Me is
            // null when the current id is not among the users.
            this.Me = GetAccountById(mid);
        }

        public RegAccount Me { get; }
        public RegCompany Company { get; }
        public List<RegAccount> Accounts { get; }

        /// <summary>
        /// Linear search with an exact, case-sensitive string match. Returns the first account with
        /// that uid, or null.
        /// </summary>
        public RegAccount GetAccountById(string uid)
        {
            foreach (var acct in Accounts)
            {
                if (acct.uid == uid)
                    return acct;
            }
            return null;
        }
    }
}
