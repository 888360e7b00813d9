/*
 * One history entry from TableHistory. Username resolves name as an account uid through the
 * logged-in user's account list.
 */
using System;

namespace MoreExcel
{
    public class RegTableHistoryLog
    {
        public int ver { get; set; }
        public string action { get; set; }
        public string cell { get; set; }
        public string name { get; set; }
        public DateTime Create_date { get; set; }
        public string Remark { get; set; } = string.Empty;
        public string Username
        {
            get
            {
                // Returns empty when not logged in, when name is null, or when no account matches.
                if (Globals.ThisAddIn.BLogin && name != null)
                {
                    var acct = Globals.ThisAddIn.UserProperties.GetAccountById(this.name);
                    if (acct != null)
                        return acct.Name;
                }
                return string.Empty;
            }
        }

    }
}
