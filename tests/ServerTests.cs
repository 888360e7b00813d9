/*
 * Calls RegClient directly, without the ribbon, to check user activation and how saved sheet data
 * is numbered. Up builds the smallest upload payload, a single value change, which SaveSheetData
 * takes. The second test then reads changes back from given versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static MoreExcel.Tests.Harness;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class ServerTests
    {
        /// <summary>
        /// Builds {values:[{a:0,c:cell,v:value}]}. An a of 0 is the same code the peer payloads use
        /// for setting one cell's value.
        /// </summary>
        public static UpObject Up(string cell, object value) =>
            UpObject.Parse(new JObject { ["values"] = new JArray(new JObject { ["a"] = 0, ["c"] = cell, ["v"] = JToken.FromObject(value) }) }.ToString());

        [Fact]
        public void ActivateUser_with_the_seed_password_gives_the_user_and_a_wrong_one_null()
        {
            Start(null, "server1.xlsx");
            var me = Ui(() => RegClient.GetInstance().ActivateUser("demo", "李四", "li123"));
            Assert.Equal("u2", me.Me.uid);
            Assert.Equal("示例建设公司", me.Company.Companyname);
            Assert.Equal(3, me.Accounts.Count);
            Assert.Null(Ui(() => RegClient.GetInstance().ActivateUser("demo", "李四", "wrong")));
        }

        [Fact]
        public void Versions_are_numbered_one_by_one_and_the_changes_after_a_version_come_back()
        {
            Start("张三", "server2.xlsx");
            var client = RegClient.GetInstance();
            var rights = new List<RegTableRightDef> { new RegTableRightDef { uid = "u1", edit = "A1:C9", unvisi = "" } };
            var table = Ui(() => client.UpdateTableSchema("pw", rights, "server2.xlsx", "Versions"));
            // A newly registered table starts at version 0, before any data has been saved.
            Assert.Equal(0, table.maxv);
            Assert.Equal("A1:C9", table.EditArea);
            // Starting an edit from the current version 0 returns the plain value 1. Starting from
            // an older version returns a tuple instead, as shown below.
            Assert.Equal(1, Ui(() => client.BeginEditData(table._id, new[] { "A1" }, 0)));
            Assert.Equal(1L, Ui(() => client.SaveSheetData(table._id, Up("A1", 1))));
            Assert.Equal(2L, Ui(() => client.SaveSheetData(table._id, Up("A2", 2))));
            // The edit starts from version 1 while the table is at 2, so it gets back the changes
            // it missed together with the latest version. Here that is only A2, saved as version
            // 2.
            var behind = (Tuple<UpObject, long>)Ui(() => client.BeginEditData(table._id, new[] { "A3" }, 1));
            Assert.Equal(2L, behind.Item2);
            Assert.Equal("A2", (string)behind.Item1.values.Single()["c"]);
            var all = Ui(() => client.ReloadSheetDataOrSync(table._id, 0));
            Assert.Equal(new[] { "A1", "A2" }, all.Item1.values.Select(x => (string)x["c"]));
            // Asking from the latest version returns no payload but still reports the version, 2.
            var none = Ui(() => client.ReloadSheetDataOrSync(table._id, 2));
            Assert.Null(none.Item1);
            Assert.Equal(2L, none.Item2);
        }
    }
}
