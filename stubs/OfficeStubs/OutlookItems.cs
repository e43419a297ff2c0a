// Stands in for Outlook's items (Microsoft.Office.Interop.Outlook): ContactItem, AppointmentItem with
// its RecurrencePattern, and MailItem, each kept in a folder of the stand-in store. OutlookItem is
// the stand-in's own base (Outlook's items share these members without one).
using System;
using System.Globalization;
using System.Xml;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Keeps Outlook-style contacts, appointments and mails in memory and persists them as XML.
    /// Save gives a new item a GUID EntryID, joins it to its folder's Items and has the Application
    /// write the store file. Read and Write map each item to an element named for its type, with
    /// its fields as child elements and its UserProperties (and an appointment's Recurrence) nested
    /// inside. Unlike Outlook's items, these carry only a few of Outlook's properties.
    /// </summary>
    public enum OlBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
        olWorkingElsewhere = 4
    }

    public enum OlRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    public abstract class OutlookItem
    {
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";
        private readonly MAPIFolder _folder;

        internal OutlookItem(MAPIFolder folder)
        {
            _folder = folder;
            EntryID = string.Empty;
            UserProperties = new UserProperties();
        }

        /// <summary>
        /// Unique in the store; empty until the item is first saved.
        /// </summary>
        public string EntryID { get; private set; }

        public UserProperties UserProperties { get; private set; }

        /// <summary>
        /// Keeps the item: a new one joins its folder. The store file is written.
        /// </summary>
        public void Save()
        {
            lock (_folder.Application.SyncRoot)
            {
                if (string.IsNullOrEmpty(EntryID))
                {
                    EntryID = NewEntryID();
                }
                _folder.Items.Join(this);
            }
            _folder.Application.Save();
        }

        /// <summary>
        /// Takes the item out of its folder (and the selection). The store file is written.
        /// </summary>
        public void Delete()
        {
            // Outlook moves a deleted item to the Deleted Items folder, while this stub only
            // removes it from its own folder's Items.
            _folder.Items.Remove(this);
            _folder.Application.Removed(this);
            _folder.Application.Save();
        }

        internal abstract string ElementName { get; }

        internal abstract void ReadFields(XmlElement element);

        internal abstract void WriteFields(XmlElement element);

        internal static OutlookItem Create(string elementName, MAPIFolder folder)
        {
            switch (elementName)
            {
                case "ContactItem":
                    return new ContactItem(folder);
                case "AppointmentItem":
                    return new AppointmentItem(folder);
                case "MailItem":
                    return new MailItem(folder);
                default:
                    return null;
            }
        }

        internal void Read(XmlElement element)
        {
            EntryID = element.GetAttribute("EntryID");
            if (string.IsNullOrEmpty(EntryID))
            {
                EntryID = NewEntryID();
            }
            ReadFields(element);
            UserProperties.Read(element["UserProperties"]);
        }

        internal XmlElement Write(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement(ElementName);
            element.SetAttribute("EntryID", EntryID);
            WriteFields(element);
            if (UserProperties.Count > 0)
            {
                element.AppendChild(UserProperties.Write(doc));
            }
            return element;
        }

        internal static string GetText(XmlElement element, string name)
        {
            XmlElement child = element[name];
            return child == null ? string.Empty : child.InnerText;
        }

        internal static void SetText(XmlElement element, string name, string value)
        {
            XmlElement child = element.OwnerDocument.CreateElement(name);
            child.InnerText = value ?? string.Empty;
            element.AppendChild(child);
        }

        internal static DateTime ParseDate(string value)
        {
            return string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        internal static string FormatDate(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        private static string NewEntryID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(MAPIFolder folder)
            : base(folder)
        {
            FirstName = string.Empty;
            LastName = string.Empty;
            Email1Address = string.Empty;
            CompanyName = string.Empty;
            JobTitle = string.Empty;
            BusinessTelephoneNumber = string.Empty;
            MobileTelephoneNumber = string.Empty;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// First and last name; setting it splits at the last space.
        /// </summary>
        public string FullName
        {
            get { return ((FirstName ?? string.Empty) + " " + (LastName ?? string.Empty)).Trim(); }
            // Outlook parses a full name into Title, FirstName, MiddleName, LastName and Suffix.
            // This stub has none of the others, so "Mary Ann Smith" leaves "Mary Ann" in FirstName
            // and "Smith" in LastName.
            set
            {
                string name = (value ?? string.Empty).Trim();
                int space = name.LastIndexOf(' ');
                FirstName = space < 0 ? name : name.Substring(0, space);
                LastName = space < 0 ? string.Empty : name.Substring(space + 1);
            }
        }

        public string Email1Address { get; set; }

        public string CompanyName { get; set; }

        public string JobTitle { get; set; }

        public string BusinessTelephoneNumber { get; set; }

        public string MobileTelephoneNumber { get; set; }

        internal override string ElementName
        {
            get { return "ContactItem"; }
        }

        internal override void ReadFields(XmlElement element)
        {
            FirstName = GetText(element, "FirstName");
            LastName = GetText(element, "LastName");
            Email1Address = GetText(element, "Email1Address");
            CompanyName = GetText(element, "CompanyName");
            JobTitle = GetText(element, "JobTitle");
            BusinessTelephoneNumber = GetText(element, "BusinessTelephoneNumber");
            MobileTelephoneNumber = GetText(element, "MobileTelephoneNumber");
        }

        internal override void WriteFields(XmlElement element)
        {
            SetText(element, "FirstName", FirstName);
            SetText(element, "LastName", LastName);
            SetText(element, "Email1Address", Email1Address);
            SetText(element, "CompanyName", CompanyName);
            SetText(element, "JobTitle", JobTitle);
            SetText(element, "BusinessTelephoneNumber", BusinessTelephoneNumber);
            SetText(element, "MobileTelephoneNumber", MobileTelephoneNumber);
        }

        public override string ToString()
        {
            return "Contact: " + FullName + " <" + Email1Address + ">" +
                (string.IsNullOrEmpty(CompanyName) ? string.Empty : ", " + CompanyName) +
                UserProperties.ToString();
        }
    }

    public class AppointmentItem : OutlookItem
    {
        private RecurrencePattern _pattern;

        internal AppointmentItem(MAPIFolder folder)
            : base(folder)
        {
            Subject = string.Empty;
            Location = string.Empty;
            Body = string.Empty;
            BusyStatus = OlBusyStatus.olBusy;
        }

        public string Subject { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Location { get; set; }

        public string Body { get; set; }

        public OlBusyStatus BusyStatus { get; set; }

        public bool IsRecurring
        {
            get { return _pattern != null; }
        }

        /// <summary>
        /// The item's pattern; as in Outlook, asking a single item for one makes it recurring
        /// (weekly from its start, no end).
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            // When Outlook makes an item recurring, it also sets DayOfWeekMask, StartTime, EndTime
            // and Duration from the appointment. This stub has none of those. There is also no
            // ClearRecurrencePattern here, so once asked, the item stays recurring.
            if (_pattern == null)
            {
                _pattern = new RecurrencePattern();
                _pattern.PatternStartDate = Start.Date;
            }
            return _pattern;
        }

        internal override string ElementName
        {
            get { return "AppointmentItem"; }
        }

        internal override void ReadFields(XmlElement element)
        {
            Subject = GetText(element, "Subject");
            Start = ParseDate(GetText(element, "Start"));
            End = ParseDate(GetText(element, "End"));
            Location = GetText(element, "Location");
            Body = GetText(element, "Body");
            string busyStatus = GetText(element, "BusyStatus");
            BusyStatus = string.IsNullOrEmpty(busyStatus) ? OlBusyStatus.olBusy : (OlBusyStatus)Enum.Parse(typeof(OlBusyStatus), busyStatus);

            XmlElement recurrence = element["Recurrence"];
            if (recurrence != null)
            {
                _pattern = new RecurrencePattern();
                _pattern.Read(recurrence, Start);
            }
        }

        internal override void WriteFields(XmlElement element)
        {
            SetText(element, "Subject", Subject);
            SetText(element, "Start", FormatDate(Start));
            SetText(element, "End", FormatDate(End));
            SetText(element, "Location", Location);
            SetText(element, "Body", Body);
            SetText(element, "BusyStatus", BusyStatus.ToString());
            if (_pattern != null)
            {
                element.AppendChild(_pattern.Write(element.OwnerDocument));
            }
        }

        public override string ToString()
        {
            return "Appointment: " + Start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "-" +
                End.ToString("HH:mm", CultureInfo.InvariantCulture) + " " + Subject +
                (string.IsNullOrEmpty(Location) ? string.Empty : " @ " + Location) +
                (IsRecurring ? " (" + _pattern.RecurrenceType.ToString().Replace("olRecurs", string.Empty).ToLowerInvariant() +
                    (_pattern.Interval > 1 ? " every " + _pattern.Interval : string.Empty) + ")" : string.Empty) +
                (BusyStatus == OlBusyStatus.olFree ? " (free)" : string.Empty) +
                UserProperties.ToString();
        }
    }

    public class RecurrencePattern
    {
        internal RecurrencePattern()
        {
            RecurrenceType = OlRecurrenceType.olRecursWeekly;
            Interval = 1;
            PatternEndDate = new DateTime(4501, 1, 1);
            NoEndDate = true;
        }

        public OlRecurrenceType RecurrenceType { get; set; }

        /// <summary>
        /// Days, weeks, months or years between occurrences, by RecurrenceType.
        /// </summary>
        public int Interval { get; set; }

        public DateTime PatternStartDate { get; set; }

        /// <summary>
        /// The last day occurrences may fall on; 4501-01-01 when NoEndDate.
        /// </summary>
        public DateTime PatternEndDate { get; set; }

        /// <summary>
        /// How many occurrences the series has; 0 when it is bounded by PatternEndDate or endless.
        /// </summary>
        public int Occurrences { get; set; }

        /// <summary>
        /// In Outlook, setting Occurrences or PatternEndDate clears NoEndDate and keeps the end
        /// date and count consistent with each other. Here each setter changes only its own value,
        /// and only Read ties them together. For example, setting Occurrences to 5 leaves NoEndDate
        /// true until the item is read back.
        /// </summary>
        public bool NoEndDate { get; set; }

        internal void Read(XmlElement element, DateTime start)
        {
            string type = element.GetAttribute("RecurrenceType");
            if (!string.IsNullOrEmpty(type))
            {
                RecurrenceType = (OlRecurrenceType)Enum.Parse(typeof(OlRecurrenceType), type);
            }

            int interval;
            if (int.TryParse(element.GetAttribute("Interval"), out interval) && interval > 0)
            {
                Interval = interval;
            }

            string startDate = element.GetAttribute("PatternStartDate");
            PatternStartDate = string.IsNullOrEmpty(startDate) ? start.Date : OutlookItem.ParseDate(startDate);

            string endDate = element.GetAttribute("PatternEndDate");
            if (!string.IsNullOrEmpty(endDate))
            {
                PatternEndDate = OutlookItem.ParseDate(endDate);
                NoEndDate = false;
            }

            int occurrences;
            if (int.TryParse(element.GetAttribute("Occurrences"), out occurrences) && occurrences > 0)
            {
                Occurrences = occurrences;
                NoEndDate = false;
            }
        }

        internal XmlElement Write(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("Recurrence");
            element.SetAttribute("RecurrenceType", RecurrenceType.ToString());
            element.SetAttribute("Interval", Interval.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("PatternStartDate", PatternStartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            if (!NoEndDate && PatternEndDate.Year < 4501)
            {
                element.SetAttribute("PatternEndDate", PatternEndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            if (Occurrences > 0)
            {
                element.SetAttribute("Occurrences", Occurrences.ToString(CultureInfo.InvariantCulture));
            }
            return element;
        }
    }

    public class MailItem : OutlookItem
    {
        internal MailItem(MAPIFolder folder)
            : base(folder)
        {
            Subject = string.Empty;
            Body = string.Empty;
            SenderName = string.Empty;
            SenderEmailAddress = string.Empty;
            Recipients = new Recipients();
            Attachments = new Attachments();
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// Outlook's SenderName, SenderEmailAddress and ReceivedTime are read-only, but this stub
        /// lets them be set.
        /// </summary>
        public string SenderName { get; set; }

        public string SenderEmailAddress { get; set; }

        public DateTime ReceivedTime { get; set; }

        /// <summary>
        /// Outlook's Recipients and Attachments offer Add and Remove, but these have neither, so
        /// their entries come only from the store file through ReadFields.
        /// </summary>
        public Recipients Recipients { get; private set; }

        public Attachments Attachments { get; private set; }

        internal override string ElementName
        {
            get { return "MailItem"; }
        }

        internal override void ReadFields(XmlElement element)
        {
            Subject = GetText(element, "Subject");
            Body = GetText(element, "Body");
            SenderName = GetText(element, "SenderName");
            SenderEmailAddress = GetText(element, "SenderEmailAddress");
            ReceivedTime = ParseDate(GetText(element, "ReceivedTime"));
            Recipients.Read(element["Recipients"]);
            Attachments.Read(element["Attachments"]);
        }

        internal override void WriteFields(XmlElement element)
        {
            SetText(element, "Subject", Subject);
            SetText(element, "Body", Body);
            SetText(element, "SenderName", SenderName);
            SetText(element, "SenderEmailAddress", SenderEmailAddress);
            SetText(element, "ReceivedTime", FormatDate(ReceivedTime));
            element.AppendChild(Recipients.Write(element.OwnerDocument));
            element.AppendChild(Attachments.Write(element.OwnerDocument));
        }

        public override string ToString()
        {
            return "Mail: " + ReceivedTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) +
                " from " + SenderName + " <" + SenderEmailAddress + ">: " + Subject +
                (Attachments.Count > 0 ? " (" + Attachments.Count + " attachments)" : string.Empty) +
                UserProperties.ToString();
        }
    }
}
