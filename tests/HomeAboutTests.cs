/*
 * Clicks three ribbon commands on a signed-in add-in and checks what each leaves behind: a
 * home_visits record and the launch query logged by chrome.exe, the version label in the About
 * dialog, and a visible Internet Explorer window on the online page.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SHDocVw;
using Xunit;

namespace EvnoVel.Tests
{
    /// <summary>Jobs 9 and 11: Home, About and Norroro Online.</summary>
    public class HomeAboutTests
    {
        [Fact]
        public void HomeOpensTheHomePageSignedInInAFullWindow()
        {
            // ChromeLog is created first, so its log variable is already set when the add-in
            // starts the browser.
            using (var launches = new ChromeLog())
            using (var run = new SignedIn())
            {
                run.AddIn.Click("mnuHome");

                Wait.Until(() => run.Service.Records("home_visits").Any());
                var visit = run.Service.Records("home_visits").Single();
                Assert.Equal(SignedIn.User, visit["user"]);
                var launch = launches.Launches().Single();
                // Home launches with rxg and rx2 set to 1 and no rxp, the reverse of a posted mail
                // page.
                Assert.Equal("1", launch["rxg"]);
                Assert.Equal("1", launch["rx2"]);
                Assert.Null(launch["rxp"]);
            }
        }

        [Fact]
        public void AboutShowsTheAddInsVersion()
        {
            using (var run = new SignedIn())
            {
                string version = null;
                // OnForm runs while the dialog is shown; setting DialogResult closes the modal
                // form, so Click can return.
                run.Dialogs.OnForm = form =>
                {
                    version = form.Controls.Find("lblVersion", true).Single().Text;
                    form.DialogResult = DialogResult.OK;
                };

                run.AddIn.Click("btnAbout");

                Assert.Equal(new[] { "FrmAbout" }, run.Dialogs.Shown);
                // The label must read "Version " and then the add-in assembly's version.
                Assert.Equal("Version " + typeof(ThisAddIn).Assembly.GetName().Version, version);
            }
        }

        [Fact]
        public void NorroroOnlineOpensInInternetExplorer()
        {
            using (var run = new SignedIn(internetExplorer: true))
            {
                run.AddIn.Click("btnNorroroOnline");

                // ShellWindows lists the open Internet Explorer windows; the wait ends once a
                // visible one shows the online page.
                Wait.Until(() => new ShellWindows().Cast<InternetExplorer>().Any(ie => ie.Visible && ie.LocationURL == "https://localhost/Online.aspx"));
            }
        }
    }
}
