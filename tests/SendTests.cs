/*
 * Tests the send actions started from the ribbon. Each test selects items in an Outlook folder,
 * clicks a control, and waits until ids are written back on the items or service records appear.
 * It then compares the service's records with the Outlook items. Two tests pass SignedIn a
 * function that edits the store's XML text before the run, to change a mail's recipients.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>Jobs 6, 7 and 10: sending Outlook items and mails to Norroro with chrome.exe as the default browser.</summary>
    public class SendTests
    {
        [Fact]
        public void SendContactsSavesTheReturnedIdsOnTheContacts()
        {
            using (var run = new SignedIn())
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderContacts, "CONTACT0001", "CONTACT0002");
                run.AddIn.Click("mnuSendContact");

                var contacts = run.AddIn.Items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts);
                // Two of the three contacts are selected, so the wait ends once two items carry an
                // id. Each sent record is then matched back by entry id.
                Wait.Until(() => contacts.Count(c => AddIn.NorroroId(c) != null) == 2);
                foreach (var contact in contacts.Where(c => c.EntryID != "CONTACT0003"))
                {
                    var sent = run.Service.Records("contacts").Single(c => (string)c["entryid"] == contact.EntryID);
                    Assert.Equal(Convert.ToString(sent["id"]), AddIn.NorroroId(contact));
                    Assert.Equal(contact.Email1Address, sent["email"]);
                    Assert.Equal(contact.LastName, sent["lastname"]);
                }
                // The contact that was not selected is not sent and gets no id.
                Assert.Null(AddIn.NorroroId(contacts.Single(c => c.EntryID == "CONTACT0003")));
            }
        }

        [Fact]
        public void SendCalendarExpandsRecurringItemsAndLeavesFreeTimeOut()
        {
            using (var run = new SignedIn())
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderCalendar, "APPT0001", "APPT0002", "APPT0003");
                run.AddIn.Click("mnuSendCalendar");

                var items = run.AddIn.Items<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar);
                // Only the recurring item and the single item get ids; the free-time item is left
                // out.
                Wait.Until(() => items.Count(a => AddIn.NorroroId(a) != null) == 2);
                var sent = run.Service.Records("calendar").Where(i => ((string)i["entryid"]).StartsWith("APPT")).ToList();
                // Weekly from 2026-12-01, sent one month ahead (the shipped setting): five occurrences.
                Assert.Equal(new[] { "2026-12-01T09:00:00", "2026-12-08T09:00:00", "2026-12-15T09:00:00", "2026-12-22T09:00:00", "2026-12-29T09:00:00" },
                    sent.Where(i => (string)i["entryid"] == "APPT0001").Select(i => (string)i["start"]).OrderBy(s => s));
                // The single item keeps its own end time when sent.
                Assert.Equal("2026-12-17T15:30:00", sent.Single(i => (string)i["entryid"] == "APPT0003")["end"]);
                Assert.DoesNotContain(sent, i => (string)i["entryid"] == "APPT0002");
                Assert.Null(AddIn.NorroroId(items.Single(a => a.EntryID == "APPT0002")));
                // The record's id is converted to text because the JSON id is numeric, while the
                // user property is compared as text.
                Assert.Equal(Convert.ToString(sent.Single(i => (string)i["entryid"] == "APPT0003")["id"]), AddIn.NorroroId(items.Single(a => a.EntryID == "APPT0003")));

                // Free-time items go once the setting asks for them.
                AIFOManager.SetAttribute(ConfigKey.CalSendFreeTimeAppointments, "1");
                // After the setting change, selecting only the free-time item again sends it, and
                // the wait ends once it has an id.
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderCalendar, "APPT0002");
                run.AddIn.Click("mnuSendCalendar");
                Wait.Until(() => AddIn.NorroroId(items.Single(a => a.EntryID == "APPT0002")) != null);
            }
        }

        [Fact]
        public void SendToNorroroNotesTheMatchingContactAndOpensTheContactNotePageForTheRest()
        {
            // Alice's mail, to support@ (no contact's) and dave@ (two contacts').
            Func<string, string> toDave = store => new Regex("<Recipients>").Replace(store, "<Recipients><Recipient Name=\"Dave\" Address=\"dave@example.com\" />", 1);
            // The edit uses Regex.Replace with a count of 1, so only the first Recipients element
            // gets the extra recipient.
            using (var run = new SignedIn(false, toDave))
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderInbox, "MAIL0001");
                run.AddIn.Click("btnSendToNorroro");

                // The sender's note is read without waiting, so it is made during the click; it
                // lists the one contact whose address matched.
                var note = run.Service.Records("notes").Single(n => (string)n["email"] == "alice@example.com");
                Assert.Equal(new object[] { 101 }, note["contact_ids"]);
                Assert.Equal("Printer still broken - Ticket#T20261201.0001", note["title"]);
                // The notes for the other two addresses come later. One address matches two
                // contacts and the other matches none.
                Wait.Until(() => run.Service.Records("notes").Count() == 3);
                Assert.Equal(new object[] { 104, 105 }, run.Service.Records("notes").Single(n => (string)n["email"] == "dave@example.com")["contact_ids"]);
                Assert.Empty((object[])run.Service.Records("notes").Single(n => (string)n["email"] == "support@example.com")["contact_ids"]);
                Assert.DoesNotContain("FrmConfirm", run.Dialogs.Shown);
            }
        }

        [Fact]
        public void SendToNorroroConfirmsWhenEveryAddressMatchedOneContact()
        {
            // Mails without recipients: Bob's one address is contact 102's.
            Func<string, string> noRecipients = store => Regex.Replace(store, "<Recipient [^>]*/>", string.Empty);
            // Every self-closing Recipient element is removed, so each mail keeps only its
            // sender's address.
            using (var run = new SignedIn(false, noRecipients, "ShowSendToNorroroConfirmation", "1"))
            {
                run.AddIn.Select(Outlook.OlDefaultFolders.olFolderInbox, "MAIL0003");
                run.AddIn.Click("btnSendToNorroro");

                Assert.Equal(new object[] { 102 }, run.Service.Records("notes").Single()["contact_ids"]);
                // The confirmation form is recorded by Dialogs and closed with Cancel by its
                // default handler.
                Assert.Contains("FrmConfirm", run.Dialogs.Shown);
            }
        }
    }
}
