using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel
{
    /// <summary>
    /// An Outlook mail as the menu pages use it: its fields by name, and its attachments staged in
    /// an upload folder and checked (extension, single size, combined sizes) before they are
    /// uploaded to the Norroro item made from the mail.
    /// </summary>
    public class OlMail
    {
        private static Logger logger = new Logger(typeof(OlMail));

        /// <summary>
        /// The extensions an attachment may have to be uploaded.
        /// </summary>
        private static readonly string[] AllowedExtensions = new string[]
        {
            "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "txt", "rtf", "csv", "xml",
            "htm", "html", "msg", "eml", "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff", "zip"
        };

        /// <summary>
        /// A Norroro ticket number, e.g. T20261201.0001.
        /// </summary>
        private static readonly Regex TicketPattern = new Regex(@"T\d{8}\.\d{4}");

        private const string ZipFileName = "Attachments.zip";

        private readonly Outlook.MailItem _mailItem;

        public OlMail(Outlook.MailItem mailItem)
        {
            _mailItem = mailItem;
            UploadDirectory = string.Empty;
            InvalidExtensions = new List<string>();
            ValidAttachments = new List<Attachment>();
            Attachments = new List<Attachment>();
        }

        /// <summary>
        /// The folder the attachments are saved into by GetUploadedAttachments.
        /// </summary>
        public string UploadDirectory { get; private set; }

        /// <summary>
        /// The extensions of the attachments left out because they are not allowed.
        /// </summary>
        public List<string> InvalidExtensions { get; private set; }

        /// <summary>
        /// The saved attachments that passed the checks (FileName is the saved file's path).
        /// </summary>
        public List<Attachment> ValidAttachments { get; private set; }

        /// <summary>
        /// What gets uploaded: the one valid file, or one archive of them all (Zipped) when there
        /// are more (FileName is the file's path).
        /// </summary>
        public List<Attachment> Attachments { get; private set; }

        /// <summary>
        /// An attachment was left out for being larger than Constant.MaxSingleFileSize.
        /// </summary>
        public bool ExceedSingleFileSize { get; private set; }

        /// <summary>
        /// The valid attachments together are larger than Constant.BatchFileSize.
        /// </summary>
        public bool ExceedBatchFileSize { get; private set; }

        /// <summary>
        /// The valid attachments together are larger than Constant.MaxBatchFileSize.
        /// </summary>
        public bool ExceedMaxBatchFileSize { get; private set; }

        public bool HasAttachment
        {
            get { return _mailItem.Attachments.Count > 0; }
        }

        /// <summary>
        /// True when there is something to upload.
        /// </summary>
        public bool NeededUpload
        {
            get { return Attachments.Count > 0; }
        }

        /// <summary>
        /// The mail's Subject, Body, SenderName, SenderEmailAddress, ReceivedTime
        /// (yyyy-MM-ddTHH:mm:ss), Ticket (the ticket number in the subject) or EmailAddresses (the
        /// sender's and recipients' addresses joined by "|"); empty for anything else.
        /// </summary>
        public string GetAttribute(string name)
        {
            string value = null;
            switch (name)
            {
                case "Subject":
                    value = _mailItem.Subject;
                    break;
                case "Body":
                    value = _mailItem.Body;
                    break;
                case "SenderName":
                    value = _mailItem.SenderName;
                    break;
                case "SenderEmailAddress":
                    value = _mailItem.SenderEmailAddress;
                    break;
                case "ReceivedTime":
                    value = _mailItem.ReceivedTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    break;
                case "Ticket":
                    Match match = TicketPattern.Match(_mailItem.Subject ?? string.Empty);
                    value = match.Success ? match.Value : string.Empty;
                    break;
                case "EmailAddresses":
                    value = GetEmailAddresses();
                    break;
            }
            return value ?? string.Empty;
        }

        /// <summary>
        /// Saves the attachments into a new UploadDirectory and sorts them: not allowed extensions
        /// into InvalidExtensions, too large ones out (ExceedSingleFileSize), the rest into
        /// ValidAttachments with the combined size checks; then fills Attachments.
        /// </summary>
        public void GetUploadedAttachments()
        {
            UploadDirectory = Utils.GetDirectory(Utils.RandomString(10));
            InvalidExtensions = new List<string>();
            ValidAttachments = new List<Attachment>();
            Attachments = new List<Attachment>();
            ExceedSingleFileSize = false;
            ExceedBatchFileSize = false;
            ExceedMaxBatchFileSize = false;

            long totalSize = 0;
            foreach (Outlook.Attachment attachment in _mailItem.Attachments)
            {
                string fileName = attachment.FileName;
                string extension = Utils.GetExtension(fileName);
                if (!Utils.IsValidExtension(extension, AllowedExtensions))
                {
                    InvalidExtensions.Add(string.IsNullOrEmpty(extension) ? fileName : extension);
                    logger.ExtendLog("Attachment not allowed: " + fileName);
                    continue;
                }

                string path = GetFilePath(fileName);
                attachment.SaveAsFile(path);
                long size = new FileInfo(path).Length;
                if (size > Constant.MaxSingleFileSize)
                {
                    ExceedSingleFileSize = true;
                    File.Delete(path);
                    logger.ExtendLog("Attachment too large: " + fileName + " (" + size + " bytes)");
                    continue;
                }

                ValidAttachments.Add(new Attachment(path, size, false));
                totalSize += size;
            }

            ExceedMaxBatchFileSize = totalSize > Constant.MaxBatchFileSize;
            ExceedBatchFileSize = totalSize > Constant.BatchFileSize;

            if (ValidAttachments.Count == 1)
            {
                Attachments.Add(ValidAttachments[0]);
            }
            else if (ValidAttachments.Count > 1 && !ExceedMaxBatchFileSize)
            {
                List<string> files = new List<string>();
                foreach (Attachment valid in ValidAttachments)
                {
                    files.Add(valid.FileName);
                }

                string zipPath = GetFilePath(ZipFileName);
                Utils.ZipFile(zipPath, files);
                long zipSize = new FileInfo(zipPath).Length;
                Attachments.Add(new Attachment(zipPath, totalSize, true, zipSize));
            }

            logger.ExtendLog(string.Format("Attachments staged in {0}: {1} valid, {2} not allowed, {3} to upload.", UploadDirectory, ValidAttachments.Count, InvalidExtensions.Count, Attachments.Count));
        }

        public void DeleteFolderAndFiles(string path)
        {
            Utils.DeleteFolderAndFiles(path);
        }

        /// <summary>
        /// A path in UploadDirectory for the file name.
        /// </summary>
        private string GetFilePath(string fileName)
        {
            return Path.Combine(UploadDirectory, fileName);
        }

        private string GetEmailAddresses()
        {
            List<string> addresses = new List<string>();
            if (!string.IsNullOrEmpty(_mailItem.SenderEmailAddress))
            {
                addresses.Add(_mailItem.SenderEmailAddress);
            }
            foreach (Outlook.Recipient recipient in _mailItem.Recipients)
            {
                if (!string.IsNullOrEmpty(recipient.Address) && !addresses.Contains(recipient.Address))
                {
                    addresses.Add(recipient.Address);
                }
            }
            return string.Join("|", addresses);
        }
    }
}
