/*
 * Replaces the add-in's static defaults by name from one settings node, converting each setting's
 * text to the matching field's type. The same pass collects every value that looks like a site
 * path into a lookup table. Fields keep their built-in defaults until that pass runs. A value set
 * by an earlier pass stays until a later settings node carries that key again.
 */
using System;
using System.Collections;
using System.Reflection;

namespace EvnoVel
{
    /// <summary>
    /// The service paths, sizes, limits and timeouts the add-in uses. ResetConstant overwrites any of
    /// them from the config's GeneralAppSettings and fills MenuLinkTable with the service paths found
    /// there, keyed by the path itself, which is what the menus give as their ConnectUrl.
    /// </summary>
    public static class Constant
    {
        public static string AifoMsgTitle = "MS Outlook Extension";
        public static string ConAutRoot = "localhost";
        public static string NorroroOnLine = "https://localhost/Online.aspx";
        public static string InitLogFile = "NorroroLogs/Last-Norroro-User.log";

        public static string RequestSystem = "System";
        public static string RequestManual = "Manual";

        /// <summary>
        /// Each of these paths is relative to the service address and starts with a slash;
        /// LaunchOpenIDConnectUrl ends in an open domain= query parameter.
        /// </summary>
        public static string LoginUrlStr = "/Mvc/Framework/Authentication.mvc/Login";
        public static string Login2FAUrlStr = "/Mvc/Framework/Authentication.mvc/LoginSecondFactor";
        public static string CheckUserNameUrlStr = "/Mvc/Framework/Authentication.mvc/CheckUserName";
        public static string InitializeMicrosoftOutlookExtensionUrl = "/Mvc/Framework/Authentication.mvc/InitializeMicrosoftOutlookExtension";
        public static string LaunchOpenIDConnectUrl = "/Mvc/Framework/OpenIDConnect.mvc/Launch?domain=";
        public static string OpenIDConnectNorroroCookiesUrl = "/Mvc/Framework/OpenIDConnect.mvc/NorroroCookies";
        public static string OpenIDConnectNorroroErrorUrl = "/Mvc/Framework/OpenIDConnect.mvc/Error";
        public static string PreLoginUrlStr = "/Outlook/PreLogin.aspx";
        public static string LaunchDefaultBrowserUrl = "/Outlook/LaunchConnector.aspx";
        public static string CheckDefaultBrowserStatusUrl = "/Outlook/LaunchStatus.aspx";
        public static string SendToNorroroUrlStr = "/Outlook/SendToNorroro.aspx";
        public static string ServiceTicketUploadURL = "/Outlook/UploadAttachment.aspx";
        public static string AddTicket = "/ServiceDesk/AddTicket.aspx";
        public static string ServiceTicketURL = "/ServiceDesk/Ticket.aspx";
        public static string ServiceTicketNewURL = "/ServiceDesk/TicketNew.aspx";
        public static string TicketNoteURL = "/ServiceDesk/TicketNote.aspx";
        public static string JournalPopURL = "/Journal/JournalPop.aspx";
        public static string AddTicketNoteFromEmail = "/ServiceDesk/AddTicketNoteFromEmail.aspx";
        public static string AddProjectNoteFromEmail = "/Projects/AddProjectNoteFromEmail.aspx";
        public static string AddTaskNoteFromEmail = "/Projects/AddTaskNoteFromEmail.aspx";

        /// <summary>
        /// Attachment sizes in bytes.
        /// </summary>
        public static long MaxSingleFileSize = 5 * 1024 * 1024;
        /// <summary>
        /// Worked out, 5 * 1024 * 1024 = 5,242,880, 10 * 1024 * 1024 = 10,485,760 and 15 * 1024 *
        /// 1024 = 15,728,640 bytes.
        /// </summary>
        public static long BatchFileSize = 10 * 1024 * 1024;
        public static long MaxBatchFileSize = 15 * 1024 * 1024;
        public static int UploadAttachmentMaxRetryCount = 3;
        /// <summary>
        /// Upload timeouts in milliseconds.
        /// </summary>
        public static int UploadAttachmentTimeout = 300000;
        /// <summary>
        /// 300000 ms is five minutes.
        /// </summary>
        public static int UploadAttachmentReadWriteTimeout = 300000;

        /// <summary>
        /// QueryTimeOut bounds in seconds; the default is stored as the setting's text.
        /// </summary>
        public static double MaxQueryTimeOut = 300;
        public static double MinQueryTimeOut = 10;
        public static string DefaultTimeOutInterval = "30";
        /// <summary>
        /// The shortest calendar timer interval, in milliseconds.
        /// </summary>
        public static double DetectInterval = 60 * 1000;
        public static int SyncCalendarMinMinute = 5;

        /// <summary>
        /// Starts empty, so until ResetConstant runs, no path is in the table.
        /// </summary>
        public static Hashtable MenuLinkTable = new Hashtable();

        /// <summary>
        /// A null settings node throws at GetAttributeKeys, after the table has already been
        /// replaced by an empty one.
        /// </summary>
        public static void ResetConstant(DomNode settings)
        {
            // Because the table is rebuilt on each call, paths from an earlier settings node do
            // not carry over, unlike the fields.
            MenuLinkTable = new Hashtable();
            IEnumerator keys = settings.GetAttributeKeys();
            while (keys.MoveNext())
            {
                string key = keys.Current.ToString();
                string value = settings.GetAttribute(key);
                // The match on the public static field name is exact and case-sensitive, so a key
                // such as maxquerytimeout finds no field.
                FieldInfo field = typeof(Constant).GetField(key, BindingFlags.Public | BindingFlags.Static);
                // MenuLinkTable is the only Hashtable field, so no setting can overwrite it; an
                // empty value leaves the field's current value in place.
                if (field != null && field.FieldType != typeof(Hashtable) && !string.IsNullOrEmpty(value))
                {
                    // For example, key MaxQueryTimeOut with value "60" gives the double 60. Text
                    // that does not convert, such as "abc" for a double, throws out of the loop
                    // and leaves the later keys unread.
                    field.SetValue(null, Convert.ChangeType(value, field.FieldType));
                }

                // This check does not depend on the field match: key LoginUrlStr with
                // "/Custom/Login" both sets the field and adds "/Custom/Login" keyed by itself. A
                // full https address has no leading slash and is never added.
                if (!string.IsNullOrEmpty(value) && value.StartsWith("/"))
                {
                    MenuLinkTable[value] = value;
                }
            }
        }
    }
}
