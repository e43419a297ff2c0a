using System;
using System.Linq;
using System.Web;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>
    /// What the default browser's pages rest on: the post data handed to the launch connector and
    /// the rx, rxp, rxg, rx2 and rxid parameters the launched browser is given.
    /// </summary>
    public class LaunchConnectorTests
    {
        [Fact]
        public void AMailPageIsPostedThroughTheConnectorAndItsDataStaysOffTheLaunchUrl()
        {
            using (var launches = new ChromeLog())
            using (var run = new SignedIn())
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderInbox, "MAIL0001");
                run.AddIn.Click("mnuAddContactNoteFromEmail");

                // The page's rxid is seen complete (closing a contact-note page gets the calendar)
                // and its note holds the mail as it is.
                Wait.Until(() => run.AddIn.Items<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar).Any(a => AddIn.NorroroId(a) == "201"));
                var note = run.Service.Records("notes").Single();
                Assert.Equal("Printer still broken - Ticket#T20261201.0001", note["title"]);
                Assert.Equal("Hi,\nthe printer on the 2nd floor is still broken. Could you look at it again?\nAlice", ((string)note["body"]).Replace("\r\n", "\n"));
                Assert.Equal("Alice Smith", note["sender"]);
                Assert.Equal("2026-12-10T09:15:00", note["received"]);
                Assert.Equal(new object[] { 101 }, note["contact_ids"]);

                var launch = launches.Launches().Single();
                Assert.Equal("1", launch["rxp"]);
                Assert.Null(launch["rxg"]);
                Assert.Null(launch["rx2"]);
                var target = new Uri(launch["rx"]);
                Assert.Equal("/Contacts/AddContactNoteFromEmail.aspx", target.AbsolutePath);
                Assert.Equal(launch["rxid"], HttpUtility.ParseQueryString(target.Query)["rxid"]);
                Assert.DoesNotContain(launch.AllKeys, key => new[] { "username", "password", "subject", "body" }.Contains(key.ToLowerInvariant()));
            }
        }
    }
}
