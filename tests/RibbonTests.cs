/*
 * Presses single ribbon buttons on a freshly started host and checks three things: the
 * cancel-receive notice, the help address built from the server setting, and the updater comparing
 * the published and installed files in a folder named by MOREEXCEL_DEPLOYMENT.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MoreExcel.Tests.Harness;

namespace MoreExcel.Tests
{
    [Collection("addin")]
    public class RibbonTests
    {
        [Fact]
        public void cancel_receive_shows_its_notice()
        {
            Start("张三", "dispose.xlsx");
            Ui(() => Ribbon.btn_dispose.PerformClick());
            // The notice counts as shown only if an open form has the resource text as its title.
            Assert.Contains(Ui(() => Application.OpenForms.Cast<Form>().Select(f => f.Text).ToList()), t => t == Properties.Resources.Hint_dispose_content);
        }

        [Fact]
        public void the_help_address_follows_the_server_setting()
        {
            Start(null, "help.xlsx");
            Assert.Equal("http://127.0.0.1:" + Link.Port + "/portfoliotype/moreexcel/", RegClient.URI_HELPONLINE);
        }

        [Fact]
        public void a_newer_published_version_is_taken_and_then_reported_as_the_newest()
        {
            Start(null, "update.xlsx");
            string deployment = Path.Combine(Root, "deployment");
            Directory.CreateDirectory(deployment);
            // Only the published file is written here. The installed file exists only after the
            // first click takes the update.
            File.WriteAllText(Path.Combine(deployment, "published"), "1.2.0.0");
            Environment.SetEnvironmentVariable("MOREEXCEL_DEPLOYMENT", deployment);
            try
            {
                Ui(() => Ribbon.btn_updater.PerformClick());
                Assert.Contains(string.Format(Properties.Resources.Hint_appupdate_done, "1.2.0.0"), Messages);
                Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(deployment, "installed")));
                Ui(() => Ribbon.btn_updater.PerformClick());
                Assert.Contains(string.Format(Properties.Resources.Hint_appupdate_latest, "1.2.0.0"), Messages);
            }
            finally
            {
                // This is cleared in finally so that later tests in the collection never see this
                // folder.
                Environment.SetEnvironmentVariable("MOREEXCEL_DEPLOYMENT", null);
            }
        }
    }
}
