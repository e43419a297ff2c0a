/*
 * Tests importing contacts and calendar items into Outlook. The requests go either to the full
 * Service or to CannedService, a small HttpListener that answers every request with one reply and
 * logs each url. CannedService.UseFor writes plain http, its port and the user into the add-in's
 * settings, so AIFOManager's imports reach it. The theories call ImportContacts and
 * ImportCalendarItems directly after setting ThisAddIn.ManualGetItem; the facts click ribbon
 * commands and wait for the background get through ManualGet. Imported items are told apart by
 * their NorroroId user property; items without one were in the store before and must stay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>
    /// A tiny HTTP service on a free port of localhost and 127.0.0.1 that answers every request
    /// with the text Answer gives, for the replies the service stand-in never sends. UseFor points
    /// the add-in's settings at it.
    /// </summary>
    internal sealed class CannedService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public CannedService(Func<string, string> answer)
        {
            // Binding port 0 lets the system pick a free loopback port; the probe stops at once so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://localhost:" + Port + "/");
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            // A background thread does not keep the test process alive after the tests end.
            new Thread(() => Serve(answer)) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }
        /// <summary>
        /// Each requested url in arrival order; Serve adds to it under a lock on the list, since
        /// Serve runs on its own thread.
        /// </summary>
        public List<string> Urls { get; } = new List<string>();

        public void UseFor(string user)
        {
            AIFOManager.CheckForRegistry();
            // UseSSL holds the scheme prefix itself, here plain http.
            AIFOManager.SetAttribute(ConfigKey.UseSSL, "http://");
            AIFOManager.SetAttribute(UserKey.Address, "localhost:" + Port);
            AIFOManager.SetAttribute(UserKey.Username, user);
        }

        private void Serve(Func<string, string> answer)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives; once Dispose closes the listener
                    // it throws, and the thread ends.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string url = context.Request.Url.ToString();
                lock (Urls)
                {
                    Urls.Add(url);
                }
                // The reply is computed per url, so a test can build it from the request, for
                // example from its port.
                byte[] body = Encoding.UTF8.GetBytes(answer(url));
                context.Response.ContentType = "text/xml; charset=utf-8";
                // The length is set before the body is written, so the response is not sent
                // chunked.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>Jobs 4 and 5, and the import replies they rest on.</summary>
    public class ImportTests
    {
        private const string Tester = "tester@norroro.example";
        private const Outlook.OlDefaultFolders Contacts = Outlook.OlDefaultFolders.olFolderContacts;
        private const Outlook.OlDefaultFolders Calendar = Outlook.OlDefaultFolders.olFolderCalendar;

        [Theory]
        [InlineData("0", "101,102,103,104,105,107")]
        [InlineData("1", "101,102,104")]
        public void GetContactsBringsNorroroContactsIntoOutlookOnce(string ownerOnly, string ids)
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            {
                // ownerOnly is saved as the ConAcctOwn setting; with 1 the import brings ids 101,
                // 102 and 104 instead of all six.
                AddIn.SaveLogin(Tester, "Secret1!", "ConAcctOwn", ownerOnly);
                using (var addIn = new AddIn())
                {
                    addIn.Start();
                    ManualGet(addIn, "mnuGetContact");
                    // A second get that still leaves each id once shows that a repeat import
                    // updates items instead of adding them again.
                    ManualGet(addIn, "mnuGetContact");

                    Assert.Empty(dialogs.Shown);
                    Assert.Equal(ids, NorroroIds(addIn.Items<Outlook.ContactItem>(Contacts)));
                    Outlook.ContactItem alice = addIn.Items<Outlook.ContactItem>(Contacts).Single(c => AddIn.NorroroId(c) == "101");
                    Assert.Equal("Alice Adams <alice@example.com> Example Ltd", alice.FullName + " <" + alice.Email1Address + "> " + alice.CompanyName);
                    // The three contacts without a NorroroId were in the store before and are left
                    // alone.
                    Assert.Equal(3, addIn.Items<Outlook.ContactItem>(Contacts).Count(c => AddIn.NorroroId(c) == null));
                }
            }
        }

        [Fact]
        public void GetCalendarReplacesWhatTheLastGetPutThere()
        {
            using (var signedIn = new SignedIn())
            {
                var addIn = signedIn.AddIn;
                var dialogs = signedIn.Dialogs;
                ManualGet(addIn, "mnuGetCalendar");
                // A get that fails on the way (the store cannot be written) does not hold up the next.
                File.Delete(addIn.StorePath);
                // A directory at the store path makes the store impossible to write, so this get
                // fails part way.
                Directory.CreateDirectory(addIn.StorePath);
                addIn.Click("mnuGetCalendar");
                // Only ManualGetItem is awaited here; the next assert checks that IsItemProcess
                // was also cleared after the failure.
                Wait.Until(() => !ThisAddIn.ManualGetItem);
                Directory.Delete(addIn.StorePath);
                Assert.False(AIFOManager.IsItemProcess);
                // A third get must replace the first one's items, so each of 201, 202 and 203 is
                // found once.
                ManualGet(addIn, "mnuGetCalendar");

                Assert.Empty(dialogs.Shown);
                List<Outlook.AppointmentItem> items = addIn.Items<Outlook.AppointmentItem>(Calendar).ToList();
                Assert.Equal("201,202,203", NorroroIds(items));
                Outlook.AppointmentItem call = items.Single(a => AddIn.NorroroId(a) == "202");
                Assert.Equal("Server maintenance at Example Ltd", call.Subject);
                // Item 202 starts two days from today at 13:00, so its date follows the day the
                // test runs.
                Assert.Equal(DateTime.Today.AddDays(2).AddHours(13), call.Start);
                Assert.Equal(3, items.Count(a => AddIn.NorroroId(a) == null));
            }
        }

        [Theory]
        [InlineData("<?xml version=\"1.0\" encoding=\"utf-8\"?><AIFODATA><contact><norroroid>101</norroroid><firstname>Alicia</firstname><deleted>0</deleted></contact>"
            + "<contact><norroroid>102</norroroid><deleted>1</deleted></contact><contact><norroroid>109</norroroid><firstname>Nina</firstname><deleted>0</deleted></contact></AIFODATA>",
            "-:Zed,101:Alicia,109:Nina", false)]
        [InlineData("NOREC", "-:Zed,101:Alice,102:Bob", false)]
        [InlineData("", "-:Zed,101:Alice,102:Bob", true)]
        public void ContactRepliesAreMatchedByNorroroId(string reply, string expected, bool networkWarning)
        {
            AddIn.ResetMachine();
            using (var dialogs = new Dialogs())
            using (var canned = new CannedService(url => reply))
            using (var addIn = new AddIn())
            {
                canned.UseFor(Tester);
                List<Outlook.ContactItem> contacts = addIn.Items<Outlook.ContactItem>(Contacts).ToList();
                // The first two store contacts are tagged 101 and 102 so that the reply can match
                // them by id.
                SetProperty(contacts[0].UserProperties, "NorroroId", "101");
                SetProperty(contacts[1].UserProperties, "NorroroId", "102");
                ThisAddIn.ManualGetItem = true;

                // The second argument true shows up as Reset=TRUE in the requested url.
                AIFOManager.ImportContacts("/Outlook/GetContacts.aspx", true, false);

                // An item without an id shows as "-"; ordinal order puts "-" before the digits.
                Assert.Equal(expected, string.Join(",", addIn.Items<Outlook.ContactItem>(Contacts).Select(c => (AddIn.NorroroId(c) ?? "-") + ":" + c.FirstName).OrderBy(s => s, StringComparer.Ordinal)));
                Assert.Equal(networkWarning ? new[] { MessageResource.CheckNetWork } : new string[0], dialogs.Shown);
                // Exactly one request is made, with the user and Reset=TRUE in its query.
                Assert.Equal("http://localhost:" + canned.Port + "/Outlook/GetContacts.aspx?username=" + Tester + "&Reset=TRUE", canned.Urls.Single());
            }
        }

        [Theory]
        [InlineData("<AIFODATA><item><norroroid>302</norroroid><type>ToDo</type><subject>New</subject><start>{D}T09:00:00</start><end>{D}T09:30:00</end></item></AIFODATA>", "300:Appointment,302:ToDo")]
        [InlineData("<AIFODATA />", "300:Appointment,301:Appointment")]
        [InlineData("", "300:Appointment,301:Appointment")]
        public void CalendarRepliesReplaceOnlyWhenTheyHoldItems(string reply, string expected)
        {
            DateTime day = DateTime.Today.AddDays(1);
            AddIn.ResetMachine();
            using (var dialogs = new Dialogs())
            using (var canned = new CannedService(url => reply.Replace("{D}", day.ToString("yyyy-MM-dd"))))
            using (var addIn = new AddIn())
            {
                canned.UseFor(Tester);
                // Item 300 starts 30 days out, outside the 14-day window, and item 301 starts
                // tomorrow, inside it.
                AddImported(addIn, "300", day.AddDays(30));
                AddImported(addIn, "301", day);
                string lastImport = AIFOManager.GetAttribute(ConfigKey.CalLastImportDate);
                ThisAddIn.ManualGetItem = true;

                AIFOManager.ImportCalendarItems("/Outlook/GetCalendar.aspx", DateTime.Today, DateTime.Today.AddDays(14));

                // A reply with items replaces 301 by 302 and keeps 300, which lies outside the
                // window; the other two replies keep both items.
                Assert.Equal(expected, string.Join(",", addIn.Items<Outlook.AppointmentItem>(Calendar).Where(a => AddIn.NorroroId(a) != null)
                    .Select(a => AddIn.NorroroId(a) + ":" + a.UserProperties.Find("NorroroType").Value).OrderBy(s => s)));
                // Only the empty reply counts as a network failure; "<AIFODATA />" is a valid
                // empty answer.
                Assert.Equal(reply.Length == 0 ? new[] { MessageResource.CheckNetWork } : new string[0], dialogs.Shown);
                // "<AIFODATA />" does not start with "<AIFODATA>", so only the reply holding an
                // item changes the last import date.
                Assert.Equal(reply.StartsWith("<AIFODATA>"), AIFOManager.GetAttribute(ConfigKey.CalLastImportDate) != lastImport);
                Assert.EndsWith("&GetAppointments=true&GetServiceCalls=true&GetToDos=true&StartDate=" + DateTime.Today.ToString("yyyy-MM-dd")
                    + "&EndDate=" + DateTime.Today.AddDays(14).ToString("yyyy-MM-dd"), canned.Urls.Single());
            }
        }

        /// <summary>Clicks a get on the ribbon and waits for its background thread to end.</summary>
        private static void ManualGet(AddIn addIn, string id)
        {
            addIn.Click(id);
            // Both flags must be clear before the get counts as done; waiting on one alone could
            // return while the import is still running.
            Wait.Until(() => !ThisAddIn.ManualGetItem && !AIFOManager.IsItemProcess);
        }

        private static string NorroroIds(IEnumerable<object> items)
        {
            return string.Join(",", items.Select(AddIn.NorroroId).Where(id => id != null).OrderBy(id => id));
        }

        private static void SetProperty(Outlook.UserProperties properties, string name, string value)
        {
            properties.Add(name, Outlook.OlUserPropertyType.olText).Value = value;
        }

        /// <summary>An appointment as an earlier get left it.</summary>
        private static void AddImported(AddIn addIn, string norroroId, DateTime start)
        {
            // Builds an appointment carrying NorroroId and NorroroType, as an earlier get would
            // have left it.
            var item = (Outlook.AppointmentItem)addIn.Outlook.Session.GetDefaultFolder(Calendar).Items.Add(Outlook.OlItemType.olAppointmentItem);
            item.Subject = "Earlier " + norroroId;
            item.Start = start;
            item.End = start.AddHours(1);
            SetProperty(item.UserProperties, "NorroroId", norroroId);
            SetProperty(item.UserProperties, "NorroroType", "Appointment");
            item.Save();
        }
    }
}
