/*
 * Reads a service answer body into a LoginInfo node taken from the document's root element, and
 * exposes its values through getters that look each one up again on every access. Create also
 * keeps the node as the shared Instance, while GetStatus and IsActive read a separate node and
 * leave Instance unchanged. Status text is matched to LoginStatus by name ignoring case, and a
 * flag counts as set only for "Y" in either case.
 */
using System;

namespace EvnoVel
{
    /// <summary>
    /// The service's answer to a login, second-factor, username or initialize request: an XML
    /// document whose root holds one element per value, for example
    /// &lt;LoginInfo&gt;&lt;status&gt;Ok&lt;/status&gt;&lt;servicedeskenabled&gt;Y&lt;/servicedeskenabled&gt;...&lt;/LoginInfo&gt;.
    /// Flags are "Y" or "N". Instance is the last answer created.
    /// </summary>
    public class LoginInfo : BaseNode
    {
        /// <summary>
        /// The names matter: ParseStatus matches the status text against them, so renaming a member
        /// changes which answers map to it.
        /// </summary>
        public enum LoginStatus
        {
            Error,
            Ok,
            UserNameIsValid,
            LoginNotValid,
            AccountLocked,
            PasswordChangeRequired,
            ModuleNotLoaded,
            SecondFactorAuthentication,
            OnetimePasswordWasEmailed,
            SingleSignOnRequired,
            DoesNotMeetMinVersion,
            ZoneSwitchRequest,
            ZoneAndMoeOutOfSync
        }

        /// <summary>
        /// Null until Create first runs; each Create replaces it, and a Create whose Read throws
        /// leaves the earlier answer in place.
        /// </summary>
        public static LoginInfo Instance { get; private set; }

        public LoginStatus Status
        {
            // Parsed again on each read: "ok" or "OK" gives Ok, while a missing or unknown status
            // gives Error.
            get { return ParseStatus(GetAttribute("status")); }
        }

        public bool ModuleEnabled
        {
            get { return IsYes("servicedeskenabled"); }
        }

        public bool TechScheduleEnabled
        {
            get { return IsYes("techschedenabled"); }
        }

        public bool ProjectEnabled
        {
            get { return IsYes("projectenabled"); }
        }

        public bool AccountOnly
        {
            get { return IsYes("accountonly"); }
        }

        public bool ToDoEnabled
        {
            get { return IsYes("todoenabled"); }
        }

        public bool NotesEnabled
        {
            get { return IsYes("notesenabled"); }
        }

        public bool HasTooManySessions
        {
            get { return IsYes("toomanysessions"); }
        }

        public string MinimumVersion
        {
            // The string getters turn a null lookup into an empty string, so callers can compare
            // or concatenate without a null check.
            get { return GetAttribute("minversion") ?? string.Empty; }
        }

        public string CurrentVersion
        {
            get { return GetAttribute("curversion") ?? string.Empty; }
        }

        public string AddressToUse
        {
            get { return GetAttribute("addresstouse") ?? string.Empty; }
        }

        public string SecondFactorType
        {
            get { return GetAttribute("secondfactortype") ?? string.Empty; }
        }

        public static LoginInfo Create(string body)
        {
            Instance = Read(body);
            return Instance;
        }

        public static LoginStatus GetStatus(string body)
        {
            return Read(body).Status;
        }

        /// <summary>
        /// Reads the SessionStatus answer, &lt;SessionStatus&gt;&lt;active&gt;Y&lt;/active&gt;&lt;/SessionStatus&gt;.
        /// </summary>
        public static bool IsActive(string body)
        {
            return Read(body).IsYes("active");
        }

        private static LoginInfo Read(string body)
        {
            return new XmlDomHelper(body ?? string.Empty).ReadNode<LoginInfo>("/*");
        }

        private static LoginStatus ParseStatus(string status)
        {
            LoginStatus result;
            return Enum.TryParse(status, true, out result) ? result : LoginStatus.Error;
        }

        private bool IsYes(string name)
        {
            // A lowercase "y" also counts; "Yes", "N" or a missing element give false.
            return "Y".Equals(GetAttribute(name), StringComparison.OrdinalIgnoreCase);
        }
    }
}
