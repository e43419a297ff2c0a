/*
 * Holds the add-in's user-facing texts as public static string fields that callers read by name.
 * The fields are neither const nor readonly, so any code can assign them. Texts with {n} items are
 * composite format strings: passing fewer arguments than the highest index plus one makes
 * string.Format throw a FormatException, and a literal brace in such a text would have to be
 * written doubled.
 */
namespace EvnoVel
{
    /// <summary>
    /// The texts the add-in shows to the user. Texts with {n} placeholders are formatted by their
    /// callers.
    /// </summary>
    public static class MessageResource
    {
        /// <summary>
        /// Same text as LockedAccount further down; changing one does not change the other.
        /// </summary>
        public static string AccountLocked = "Your Norroro account is locked. Please contact your Norroro administrator.";
        public static string CalendarDisabled = "Calendar integration is disabled. Turn it on in Options to get appointments.";
        public static string CheckNetWork = "No answer came from Norroro. Please check your network connection and try again.";
        public static string CloseIE = "Changing the login closes every open Norroro browser window. Continue?";
        public static string ContactDisabled = "Contact integration is disabled. Turn it on in Options to get contacts.";
        public static string DomainIsChanged = "You logged in to another Norroro account. The Norroro links on your Outlook contacts have been removed.";
        public static string EncounteredError = "MS Outlook Extension encountered an error. See the log file for details.";
        public static string ErrorConnect = "MS Outlook Extension could not connect to Norroro. Please check the address and your network connection.";
        /// <summary>
        /// Takes four arguments, {0} through {3}; the first sits between "larger than" and "MB", so
        /// a number such as 10 reads "larger than 10 MB".
        /// </summary>
        public static string ExceedCombinedFileSize = "The attachments together are larger than {0} MB. Uploading them may take a while before the {1} is saved. Press OK to upload them to the {2}, or Cancel to save the {3} without them.";
        /// <summary>
        /// One argument, the size placed before "MB", as in the single-file texts below.
        /// </summary>
        public static string ExceedMaxBatchFileSize = "The attachments together are larger than {0} MB and cannot be uploaded.";
        public static string ExceedSingleFileSize = "Attachments larger than {0} MB will not be uploaded. Press OK to upload the others, or Cancel to upload none.";
        public static string ExceedSingleFileSizeError = "Every attachment is larger than {0} MB; none will be uploaded.";
        public static string ExtendLog = "Extended logging writes more detail to the log file and may slow Outlook down. Turn it off when you no longer need it.";
        public static string GetAllContact = "Get all Norroro contacts, not only those of the accounts you own?";
        public static string GetItemIsProcess = "A Norroro get is already running. Please wait until it has finished.";
        /// <summary>
        /// One argument, placed after "to the" at the end of the sentence.
        /// </summary>
        public static string GetUploadedAttachmentFailed = "The attachments could not be read, so none will be uploaded to the {0}.";
        public static string HasTooManySessions = "You have too many Norroro sessions open. Close one and restart Outlook.";
        public static string InvalidAttachments = "None of the attachments can be uploaded.";
        /// <summary>
        /// {0} takes the skipped types as one string after the colon, so a caller with several must
        /// join them itself before formatting.
        /// </summary>
        public static string InvalidExtensions = "Attachments of these types cannot be uploaded and are skipped: {0}";
        public static string InvalidLogin = "The username or password is not valid.";
        /// <summary>
        /// One argument, placed after "The" at the start of the sentence.
        /// </summary>
        public static string InvalidParentObjectId = "The {0} was not saved, so the attachments were not uploaded.";
        public static string LockedAccount = "Your Norroro account is locked. Please contact your Norroro administrator.";
        public static string LoginInforNotBeVerified = "Your Norroro login could not be verified. Please enter it again.";
        public static string LoginParamBlank = "Please enter the Norroro address, username and password.";
        public static string NavigateError = "The Norroro page could not be opened.";
        public static string NoLicensed = "The MS Outlook Extension module is not enabled for your Norroro account.";
        public static string NotCurVersion = "A newer version of MS Outlook Extension is available.";
        public static string NotLoadAIFO = "MS Outlook Extension could not be loaded because of an error connecting to Norroro.";
        public static string NotMeetMinVersion = "This version of MS Outlook Extension is too old for Norroro. Please install the current version.";
        public static string OtpTokenIsNotValid = "The verification code is not valid.";
        public static string PasswordChangeRequired = "Your Norroro password has expired. Please change it in Norroro and log in again.";
        /// <summary>
        /// {0} is put after "error ID"; formatting with no argument throws rather than leaving the
        /// placeholder.
        /// </summary>
        public static string PsaServerError = "Norroro reported an error. Please contact Norroro support and quote error ID {0}.";
        /// <summary>
        /// Starts with a space, so appended straight after a sentence ending in a period it keeps
        /// the two sentences apart.
        /// </summary>
        public static string PublishToAllUser = " The attachments will be published to all users.";
        public static string RebuildContactList = "Rebuild the contact list? Every Norroro contact will be imported again.";
        public static string RestartOutlook = "Please restart Outlook for the changes to take effect.";
        public static string SelectAppt = "Please select one or more appointments to send.";
        public static string SelectContact = "Please select one or more contacts to send.";
        public static string SelectRecurApptValue = "Please enter a whole number for how far ahead to send recurring appointments.";
        public static string SetAutoGetCalRangeValue = "Please enter a whole number for how often to get the calendar.";
        public static string SingleSignOnFailure = "Single sign-on failed.";
        /// <summary>
        /// Used in two parts around a number: the first ends and the second begins with a space, so
        /// 15 placed between them reads "The calendar can be got at most every 15 minutes."
        /// </summary>
        public static string SyncCalendarLimitMinute1 = "The calendar can be got at most every ";
        public static string SyncCalendarLimitMinute2 = " minutes.";
        public static string TimedOut = "Norroro did not answer in time.";
        /// <summary>
        /// Needs four arguments; {3} sits right after the last period with no space, so a text
        /// placed there supplies its own leading space, as PublishToAllUser does, or is empty.
        /// </summary>
        public static string UploadAttachments = "Upload the attachments to the {0}? They are saved with the {1} once the {2} is saved.{3}";
        /// <summary>
        /// One argument, appended after the final period in the same way as {3} in
        /// UploadAttachments.
        /// </summary>
        public static string UploadAttachmentsForTicketNote = "Upload the attachments to the ticket note? They are saved once the note is saved.{0}";
        /// <summary>
        /// Two arguments side by side with one space between, e.g. "ticket" and "42" read "uploaded
        /// to the ticket 42."
        /// </summary>
        public static string UploadFailed = "The attachments could not be uploaded to the {0} {1}.";
        public static string UserNameFormat = "The username must be an e-mail address.";
        public static string UsingMoeWithOlderZone = "Your Norroro zone does not support this version of MS Outlook Extension.";
        public static string ValidLogin = "Your Norroro login is valid.";
        public static string sendToNorroroFailureMessage = "The mail could not be sent to Norroro.";
        /// <summary>
        /// Shown by NorroroRibbon.SendToNorroro as a warning when no mail is selected.
        /// </summary>
        public static string SelectMail = "Please select a mail to send to Norroro.";
    }
}
