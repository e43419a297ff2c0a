/*
 * Runs three ribbon jobs with Internet Explorer as the default browser and checks what reaches the
 * service: a ticket with its one allowed attachment, the NorroroId saved back on a sent contact,
 * and a note for each unknown address on a mail.
 */
using System;
using System.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>Job 12: the browser jobs with Internet Explorer (the IE stand-in) as the default browser.</summary>
    public class InternetExplorerTests
    {
        [Fact]
        public void TicketFromMailUploadsTheAllowedAttachment()
        {
            using (var run = new SignedIn(internetExplorer: true))
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderInbox, "MAIL0003");
                run.AddIn.Click("mnuAddTicketFromEmail");

                // The wait is on the attachment record; the ticket is then found by the mail's
                // title.
                Wait.Until(() => run.Service.Records("attachments").Any());
                var ticket = run.Service.Records("tickets").Single(t => (string)t["title"] == "Quarterly report and installer");
                var attachment = run.Service.Records("attachments").Single();
                // The attachment hangs off the ticket made from the same mail.
                Assert.Equal(ticket["id"], attachment["parent_id"]);
                Assert.Equal("report.pdf", attachment["name"]);
                // The exe attachment is left out, and the user is told which extensions were
                // skipped.
                Assert.Contains(run.Dialogs.Shown, text => text.EndsWith("cannot be uploaded and are skipped: exe"));
            }
        }

        [Fact]
        public void SendContactsSavesTheReturnedIds()
        {
            using (var run = new SignedIn(internetExplorer: true))
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderContacts, "CONTACT0002");
                run.AddIn.Click("mnuSendContact");

                var bob = run.AddIn.Items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts).Single(c => c.EntryID == "CONTACT0002");
                // The id is written back to the contact some time after the click, so the test
                // waits for it.
                Wait.Until(() => AddIn.NorroroId(bob) != null);
                // The service keeps the id as a number, and the contact holds it as text, so the
                // service value is converted first.
                Assert.Equal(Convert.ToString(run.Service.Records("contacts").Single(c => (string)c["entryid"] == "CONTACT0002")["id"]), AddIn.NorroroId(bob));
            }
        }

        [Fact]
        public void SendToNorroroOpensTheContactNotePageForTheUnknownAddresses()
        {
            using (var run = new SignedIn(internetExplorer: true))
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderInbox, "MAIL0002");
                run.AddIn.Click("btnSendToNorroro");

                // Two notes are expected, one for each address on the mail.
                Wait.Until(() => run.Service.Records("notes").Count() == 2);
                Assert.Equal(new[] { "support@example.com", "zed@unknown.example" }, run.Service.Records("notes").Select(n => (string)n["email"]).OrderBy(e => e));
                // The addresses match no contact, so each note has an empty contact_ids list.
                Assert.All(run.Service.Records("notes"), n => Assert.Empty((object[])n["contact_ids"]));
            }
        }
    }
}
