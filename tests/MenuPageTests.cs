/*
 * Tests two ribbon menu actions from end to end. Each test signs in, clicks a ribbon control, then
 * polls the service's data file until the expected records appear; the calendar test also polls
 * the Outlook folder. The assertions read the records the add-in created and the message-box texts
 * that Dialogs recorded.
 */
using System;
using System.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>Job 8: the Norroro menu pages, opened through the default browser (chrome.exe).</summary>
    public class MenuPageTests
    {
        [Fact]
        public void TicketFromMailUploadsTheAllowedAttachmentToTheTicketMade()
        {
            using (var run = new SignedIn())
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderInbox, "MAIL0003");
                run.AddIn.Click("mnuAddTicketFromEmail");

                // The upload finishes after the click returns, so the test pumps messages until an
                // attachment record exists. Single then also proves that exactly one attachment,
                // the allowed one, was stored.
                Wait.Until(() => run.Service.Records("attachments").Any());
                var ticket = run.Service.Records("tickets").Single(t => (string)t["title"] == "Quarterly report and installer");
                var attachment = run.Service.Records("attachments").Single();
                Assert.Equal("bob@example.com", ticket["email"]);
                Assert.Equal(102, ticket["contact_id"]);
                Assert.Equal(ticket["id"], attachment["parent_id"]);
                Assert.Equal("report.pdf", attachment["name"]);
                Assert.Equal("Ticket", attachment["destination_type"]);
                Assert.Equal("1", attachment["publish_status"]);
                // Both boxes are matched by prefix or suffix only, because their middle parts vary
                // with the mail.
                Assert.Contains(run.Dialogs.Shown, text => text.StartsWith("Upload the attachments to the ticket?"));
                Assert.Contains(run.Dialogs.Shown, text => text.EndsWith("cannot be uploaded and are skipped: exe"));
            }
        }

        [Fact]
        public void ClosingTheAddAppointmentPageGetsTheCalendar()
        {
            using (var run = new SignedIn())
            {
                run.AddIn.Click("mnuAddAppointmentToAT");

                Wait.Until(() => run.Service.Records("calendar").Any(i => (string)i["subject"] == "Appointment"));
                string made = Convert.ToString(run.Service.Records("calendar").Single(i => (string)i["subject"] == "Appointment")["id"]);
                // The appointment made on the page must come back into the Outlook calendar,
                // matched by its id user property against the service record's id as text.
                Wait.Until(() => run.AddIn.Items<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar).Any(a => AddIn.NorroroId(a) == made));
            }
        }
    }
}
