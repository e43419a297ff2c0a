/*
 * Tests how an OlMail picks, sizes and zips its attachments for upload, when NorroRoHelper asks
 * the user or refuses, and how the helper reads the made item from a page's script. The
 * constructor sets the three static Constant size limits to 1, 2 and 3 MB, and Dispose writes back
 * the values saved in _sizes, so each test sees the same limits and other test classes get the old
 * ones again. Mail builds each mail in an XML store file of its own. HasUploadedAttachments,
 * Refused and PageHelper reach private members of NorroRoHelper and Browser through reflection. A
 * test sets _dialogs.Answer before a run and reads the messages back from Shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using EvnoVel.Browsers;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>
    /// What the mail pages' uploads rest on: the checks on a mail's attachments, the questions and
    /// answers around them, and the item a made page names in its NorroroMOEEnhancement script.
    /// </summary>
    public class AttachmentRulesTests : IDisposable
    {
        /// <summary>
        /// 1,048,576 bytes, so MB + 1 is one byte over the single-file limit and MB - 1 is one byte
        /// under it.
        /// </summary>
        private const int MB = 1024 * 1024;
        /// <summary>
        /// Reflection flags for the private instance fields, property and method of NorroRoHelper
        /// and Browser that the helpers below set or call.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the limits as they
        /// were before the constructor overwrote them.
        /// </summary>
        private readonly long[] _sizes = { Constant.MaxSingleFileSize, Constant.BatchFileSize, Constant.MaxBatchFileSize };
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test starts with its own
        /// Dialogs and an empty Shown list.
        /// </summary>
        private readonly Dialogs _dialogs = new Dialogs();

        public AttachmentRulesTests()
        {
            // Single files up to 1 MB, together up to 2 MB without asking, 3 MB at most.
            Constant.MaxSingleFileSize = MB;
            Constant.BatchFileSize = 2 * MB;
            Constant.MaxBatchFileSize = 3 * MB;
        }

        /// <summary>
        /// Restores each static limit from the slot it was saved in; without this, later test
        /// classes would run with the 1/2/3 MB limits.
        /// </summary>
        public void Dispose()
        {
            Constant.MaxSingleFileSize = _sizes[0];
            Constant.BatchFileSize = _sizes[1];
            Constant.MaxBatchFileSize = _sizes[2];
            _dialogs.Dispose();
        }

        [Fact]
        public void UploadChecksLeaveOutBadTypesAndLargeFilesAndZipTheRest()
        {
            // Two allowed files (one with an upper-case extension), an exe, a name with no
            // extension, and a PDF one byte over the single-file limit.
            OlMail mail = Mail(("report.PDF", 100), ("notes.txt", 200), ("setup.exe", 10), ("README", 10), ("huge.pdf", MB + 1));
            mail.GetUploadedAttachments();

            // A name with no extension is reported whole, the others by extension without the dot;
            // ordinal order puts upper-case README before exe.
            Assert.Equal(new[] { "README", "exe" }, mail.InvalidExtensions.OrderBy(e => e, StringComparer.Ordinal));
            Assert.True(mail.ExceedSingleFileSize);
            Assert.Equal(new[] { "notes.txt", "report.PDF" }, mail.ValidAttachments.Select(a => Path.GetFileName(a.FileName)).OrderBy(n => n));
            // Both valid files are packed into one zip, which becomes the mail's only attachment.
            Attachment zip = mail.Attachments.Single();
            Assert.True(zip.Zipped);
            Assert.Equal(new[] { "notes.txt", "report.PDF" }, Utils.GetZipEntry(zip.FileName).Select(a => a.FileName).OrderBy(n => n));
            // Opening with FileShare.None throws if any handle to the zip is still open, so this
            // shows the zip was closed after it was written.
            File.Open(zip.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            // The oversized file is never copied into the upload directory.
            Assert.False(File.Exists(Path.Combine(mail.UploadDirectory, "huge.pdf")));

            // A single allowed file is staged as it is: not zipped, with its 300 bytes unchanged.
            OlMail single = Mail(("report.pdf", 300));
            single.GetUploadedAttachments();
            Assert.False(single.Attachments.Single().Zipped);
            Assert.Equal(300, new FileInfo(single.Attachments.Single().FileName).Length);
        }

        [Fact]
        public void NothingIsStagedWhenTheUserOrTheChecksRefuse()
        {
            // With Cancel as the answer, HasUploadedAttachments returns false even for one small
            // allowed file, and UploadDirectory is never set.
            _dialogs.Answer = DialogResult.Cancel;
            OlMail declined = Mail(("report.pdf", 100));
            Assert.False(HasUploadedAttachments(declined));
            Assert.Equal(string.Empty, declined.UploadDirectory);

            // From here OK is the answer, so each refusal below comes from the checks and not from
            // the user.
            _dialogs.Answer = DialogResult.OK;
            Assert.Equal("None of the attachments can be uploaded.", Refused(("setup.exe", 10)));
            Assert.Equal("Every attachment is larger than 1 MB; none will be uploaded.", Refused(("huge.pdf", MB + 1)));
            // Four files of MB - 1 bytes are each under the single-file limit but total 4 MB - 4
            // bytes, over the 3 MB limit.
            Assert.Equal("The attachments together are larger than 3 MB and cannot be uploaded.",
                Refused(("a.pdf", MB - 1), ("b.pdf", MB - 1), ("c.pdf", MB - 1), ("d.pdf", MB - 1)));
        }

        [Fact]
        public void LargeSingleOrCombinedSizesAskFirst()
        {
            // One file over 1 MB among allowed ones raises a prompt; OK drops the large file and
            // uploads report.pdf alone.
            OlMail oneTooLarge = Mail(("report.pdf", 100), ("huge.pdf", MB + 1));
            Assert.True(HasUploadedAttachments(oneTooLarge));
            Assert.Equal("Attachments larger than 1 MB will not be uploaded. Press OK to upload the others, or Cancel to upload none.", _dialogs.Shown.Last());
            Assert.Equal("report.pdf", Path.GetFileName(oneTooLarge.Attachments.Single().FileName));

            // Three files of MB - 1 bytes total 3 MB - 3 bytes: above the 2 MB prompt limit, below
            // the 3 MB hard limit, so the user is asked, OK goes on, and the files are zipped.
            OlMail large = Mail(("a.pdf", MB - 1), ("b.pdf", MB - 1), ("c.pdf", MB - 1));
            Assert.True(HasUploadedAttachments(large));
            Assert.StartsWith("The attachments together are larger than 2 MB. Uploading them may take a while before the ticket is saved.", _dialogs.Shown.Last());
            Assert.True(large.Attachments.Single().Zipped);
        }

        [Fact]
        public void TheMadeItemIsReadFromTheEnhancementScriptOfTheUploadPagesOnly()
        {
            // Non-ASCII letters show that the Base64 item info is decoded as UTF-8 and comes back
            // exactly.
            string title = "Drucker – Störung";
            string script = "<script id=\"NorroroMOEEnhancement\">var NorroroMOEParentObjectId=4711;var NorroroMOEPublishStatus=2;" +
                "var NorroroMOEItemInfo='" + Convert.ToBase64String(Encoding.UTF8.GetBytes(title)) + "';</script>";
            string ticketPage = "https://localhost/ServiceDesk/TicketNew.aspx?RequestType=Manual&version=1.0.0.0&rxid=ABC";

            NorroRoHelper helper = PageHelper(script, out OlMail mail);
            // Besides returning the parent id, GetParentObjectId fills the private publishStatus
            // and itemInformation fields from the same script.
            Assert.Equal("4711", ParentObjectId(helper, ticketPage));
            Assert.Equal("2", typeof(NorroRoHelper).GetField("publishStatus", Private).GetValue(helper));
            Assert.Equal(title, typeof(NorroRoHelper).GetField("itemInformation", Private).GetValue(helper));
            // The same script on a calendar page gives no id, since only the upload pages are
            // read; neither page shows a message.
            Assert.Equal(string.Empty, ParentObjectId(PageHelper(script, out mail), "https://localhost/Calendar/AddAppointment.aspx?rxid=ABC"));
            Assert.Empty(_dialogs.Shown);

            // A page that made nothing: the user is told and the staged files go.
            helper = PageHelper("<p>No ticket numbered '' was found.</p>", out mail);
            // A ticket page without the script gives no id.
            Assert.Equal(string.Empty, ParentObjectId(helper, ticketPage));
            Assert.EndsWith("was not saved, so the attachments were not uploaded.", _dialogs.Shown.Single());
            // The staged upload directory is deleted once the page turns out to have made nothing.
            Assert.False(Directory.Exists(mail.UploadDirectory));
        }

        /// <summary>A mail with attachments of these names and sizes, in an Outlook store of its own.</summary>
        private static OlMail Mail(params (string Name, int Size)[] files)
        {
            // A new temp folder for each mail keeps every store separate.
            string store = Path.Combine(Paths.NewTempFolder(), "store.xml");
            // Each attachment's content is Size zero bytes, Base64-encoded into the store XML, so
            // each file's size on disk is exact.
            File.WriteAllText(store, "<OutlookStore><Folder Name=\"Inbox\"><MailItem EntryID=\"M1\"><Subject>Files</Subject><Attachments>" +
                string.Concat(files.Select(f => "<Attachment FileName=\"" + f.Name + "\">" + Convert.ToBase64String(new byte[f.Size]) + "</Attachment>")) +
                "</Attachments></MailItem></Folder></OutlookStore>");
            var outlook = new Outlook.Application(store);
            // The store holds a single inbox mail, so Single picks it out.
            return new OlMail(outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items.Cast<Outlook.MailItem>().Single());
        }

        /// <summary>HasUploadedAttachments for the ticket-from-mail menu, on this mail.</summary>
        private static bool HasUploadedAttachments(OlMail mail)
        {
            // The menu's name and upload type are the attributes HasUploadedAttachments reads for
            // the ticket-from-mail command.
            var menu = new Menu();
            menu.SetAttribute("Name", "AddTicketFromEmail");
            menu.SetAttribute("LocalTerm", "ticket");
            menu.SetAttribute("UploadAttachmentType", "Ticket");
            var helper = new NorroRoHelper();
            // outlookMail is private, so the mail under test is set by reflection.
            typeof(NorroRoHelper).GetField("outlookMail", Private).SetValue(helper, mail);
            return helper.HasUploadedAttachments(menu);
        }

        /// <summary>The last message shown when the mail's attachments are refused; the staged files must be gone.</summary>
        private string Refused(params (string Name, int Size)[] files)
        {
            OlMail mail = Mail(files);
            Assert.False(HasUploadedAttachments(mail));
            // Each refusal case also checks that the staged files were removed.
            Assert.False(Directory.Exists(mail.UploadDirectory));
            // The last message shown is the refusal text the caller compares.
            return _dialogs.Shown.Last();
        }

        /// <summary>A helper whose browser's page (as the launch status returns it) is this, with a mail's file staged.</summary>
        private static NorroRoHelper PageHelper(string page, out OlMail mail)
        {
            mail = Mail(("report.pdf", 100));
            mail.GetUploadedAttachments();
            var browser = new ChromeBrowser("chrome.exe");
            // _responseContent is the page text GetParentObjectId reads, so setting it is all the
            // browser needs here.
            typeof(Browser).GetField("_responseContent", Private).SetValue(browser, page);
            var helper = new NorroRoHelper();
            typeof(NorroRoHelper).GetField("outlookMail", Private).SetValue(helper, mail);
            typeof(NorroRoHelper).GetProperty("Browser", Private).SetValue(helper, browser);
            return helper;
        }

        private static string ParentObjectId(NorroRoHelper helper, string url)
        {
            // GetParentObjectId is private, so it is called through reflection with the page url
            // as its only argument.
            return (string)typeof(NorroRoHelper).GetMethod("GetParentObjectId", Private).Invoke(helper, new object[] { url });
        }
    }
}
