/*
 * Moves data both ways between Outlook and Norroro as XML built from DomNode lists. The send side
 * reads the active explorer's selection and turns the contacts or appointments in it into an XML
 * string with XmlDomHelper.toXml. The get side reads replies with XmlDomHelper.ReadNodes and
 * writes contacts or calendar items into the session's default folders. Items are tied to Norroro
 * by a text user property holding its id: SaveNorroroIds writes that id onto sent items found by
 * EntryID, ImportContacts matches on it, and SaveCalendarItems uses it, together with the type
 * property, to pick the calendar items it replaces. The import and id-saving loops log a failing
 * item and go on with the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel
{
    /// <summary>
    /// Reads and writes the Outlook items the add-in moves to and from Norroro. Outlook items carry
    /// the Norroro id in the user property NorroroId; items put into the calendar by a get also
    /// carry NorroroType (Appointment, ServiceCall or ToDo).
    /// </summary>
    public static class OutlookHelper
    {
        private static Logger logger = new Logger(typeof(OutlookHelper));

        /// <summary>
        /// GetUserProperty and ClearOutUserProperties find the property by this name, so a
        /// different name would leave ids already stored on items unseen.
        /// </summary>
        private const string NorroroIdProperty = "NorroroId";
        /// <summary>
        /// Only items a get created carry this, and SaveCalendarItems removes only items that carry
        /// it.
        /// </summary>
        private const string NorroroTypeProperty = "NorroroType";
        /// <summary>
        /// Twenty-four-hour time with no zone or fractions, written with the invariant culture, so
        /// a start at 14:05 reads "...T14:05:00" whatever the user's locale.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        #region Send to Norroro

        /// <summary>
        /// The selected contacts as &lt;contacts&gt;&lt;contact&gt;...&lt;/contacts&gt;, or an empty
        /// string when no contact is selected.
        /// </summary>
        public static string GetSelectedContacts()
        {
            List<DomNode> contacts = new List<DomNode>();
            // GetSelection gives an empty list when there is no explorer, which makes the result
            // an empty string; items that are not contacts are passed over without a log.
            foreach (object item in GetSelection())
            {
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                if (contact == null)
                {
                    continue;
                }

                DomNode node = new DomNode();
                node.SetAttribute("nodename", "contact");
                // Carried so that SaveNorroroIds can find this contact again through GetItemFromID
                // when the reply comes back.
                node.SetAttribute("entryid", contact.EntryID);
                node.SetAttribute("firstname", contact.FirstName);
                node.SetAttribute("lastname", contact.LastName);
                node.SetAttribute("email", contact.Email1Address);
                node.SetAttribute("company", contact.CompanyName);
                node.SetAttribute("title", contact.JobTitle);
                node.SetAttribute("phone", contact.BusinessTelephoneNumber);
                node.SetAttribute("mobile", contact.MobileTelephoneNumber);
                contacts.Add(node);
            }

            // An empty string rather than an empty root element, so a caller can tell that there
            // is nothing to send.
            if (contacts.Count == 0)
            {
                return string.Empty;
            }

            return new XmlDomHelper().toXml(contacts, "contacts");
        }

        /// <summary>
        /// The selected appointments as &lt;appointments&gt;&lt;appointment&gt;...&lt;/appointments&gt;,
        /// one element per occurrence of a recurring one up to the recurring horizon; free-time
        /// ones only when CalSendFreeTimeAppointments is set. Empty when none is selected.
        /// </summary>
        public static string GetSelectedCalendarItems()
        {
            // These three settings are read once and written into every appointment node; an unset
            // item type becomes "0" and an unset action type becomes "-1".
            bool sendFreeTime = AIFOManager.GetBoolAttribute(ConfigKey.CalSendFreeTimeAppointments);
            string itemType = AIFOManager.GetAttribute(ConfigKey.CalItemType);
            if (string.IsNullOrEmpty(itemType))
            {
                itemType = "0";
            }
            string actionTypeId = AIFOManager.GetAttribute(ConfigKey.CalToDoActionTypeID);
            if (string.IsNullOrEmpty(actionTypeId))
            {
                actionTypeId = "-1";
            }

            List<DomNode> appointments = new List<DomNode>();
            foreach (object item in GetSelection())
            {
                Outlook.AppointmentItem appointment = item as Outlook.AppointmentItem;
                if (appointment == null)
                {
                    continue;
                }

                // Free-time appointments are skipped and logged unless the setting asks for them.
                if (appointment.BusyStatus == Outlook.OlBusyStatus.olFree && !sendFreeTime)
                {
                    logger.ExtendLog("Free time appointment left out: " + appointment.Subject);
                    continue;
                }

                if (appointment.IsRecurring)
                {
                    // The master's length is applied to each occurrence, so a 09:00 to 10:30
                    // series gives every occurrence 90 minutes, ending at start plus 1:30.
                    TimeSpan duration = appointment.End - appointment.Start;
                    foreach (DateTime start in GetOccurrences(appointment))
                    {
                        // Each occurrence node carries the master's EntryID, so SaveNorroroIds
                        // writes every returned id onto the one master item, and the id processed
                        // last stays.
                        appointments.Add(CreateAppointmentNode(appointment, start, start + duration, itemType, actionTypeId));
                    }
                }
                else
                {
                    appointments.Add(CreateAppointmentNode(appointment, appointment.Start, appointment.End, itemType, actionTypeId));
                }
            }

            if (appointments.Count == 0)
            {
                return string.Empty;
            }

            return new XmlDomHelper().toXml(appointments, "appointments");
        }

        /// <summary>
        /// The selected mail, or null when no mail is selected.
        /// </summary>
        public static OlMail GetSelectedMail()
        {
            // Returns the first mail in selection order; any further mails are ignored.
            foreach (object item in GetSelection())
            {
                Outlook.MailItem mail = item as Outlook.MailItem;
                if (mail != null)
                {
                    return new OlMail(mail);
                }
            }
            return null;
        }

        #endregion

        #region Get from Norroro

        /// <summary>
        /// Puts Norroro's contacts (&lt;AIFODATA&gt;&lt;contact&gt;...) into the Contacts folder,
        /// matched by NorroroId: updated when found, added when not, removed when marked deleted.
        /// </summary>
        public static void ImportContacts(string xml)
        {
            XmlDomHelper helper = new XmlDomHelper(xml);
            List<DomNode> contacts = helper.ReadNodes<DomNode>("//contact");
            Outlook.MAPIFolder folder = GetFolder(Outlook.OlDefaultFolders.olFolderContacts);

            // Index of the contacts that already have a Norroro id. Contacts without one are never
            // matched, and if two contacts share an id the one enumerated later is kept.
            Dictionary<string, Outlook.ContactItem> existing = new Dictionary<string, Outlook.ContactItem>();
            foreach (object item in folder.Items)
            {
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                string norroroId = contact == null ? string.Empty : GetUserProperty(contact.UserProperties, NorroroIdProperty);
                if (!string.IsNullOrEmpty(norroroId))
                {
                    existing[norroroId] = contact;
                }
            }

            int added = 0, updated = 0, removed = 0;
            foreach (DomNode node in contacts)
            {
                string norroroId = node.GetAttribute("norroroid");
                // Nodes without an id are skipped and not counted.
                if (string.IsNullOrEmpty(norroroId))
                {
                    continue;
                }

                try
                {
                    Outlook.ContactItem contact;
                    // contact stays null when the id is not in the folder.
                    existing.TryGetValue(norroroId, out contact);

                    if (node.GetBoolAttribute("deleted"))
                    {
                        // A delete for an id with no local contact does nothing and is not
                        // counted.
                        if (contact != null)
                        {
                            contact.Delete();
                            // Dropped from the index, so a later node with the same id adds a new
                            // contact.
                            existing.Remove(norroroId);
                            removed++;
                        }
                        continue;
                    }

                    if (contact == null)
                    {
                        contact = (Outlook.ContactItem)folder.Items.Add(Outlook.OlItemType.olContactItem);
                        // Indexed at once, so a later node in the same reply with this id updates
                        // this contact and counts as an update.
                        existing[norroroId] = contact;
                        added++;
                    }
                    else
                    {
                        updated++;
                    }

                    // An attribute missing from the node keeps the current value, and an empty one
                    // clears the field; a new contact starts from Outlook's empty fields.
                    contact.FirstName = GetValue(node, "firstname", contact.FirstName);
                    contact.LastName = GetValue(node, "lastname", contact.LastName);
                    contact.Email1Address = GetValue(node, "email", contact.Email1Address);
                    contact.CompanyName = GetValue(node, "company", contact.CompanyName);
                    contact.JobTitle = GetValue(node, "title", contact.JobTitle);
                    contact.BusinessTelephoneNumber = GetValue(node, "phone", contact.BusinessTelephoneNumber);
                    contact.MobileTelephoneNumber = GetValue(node, "mobile", contact.MobileTelephoneNumber);
                    // Stored before Save so the next import matches this contact. The counters
                    // were raised before Save, so a contact whose save throws is still counted.
                    SetUserProperty(contact.UserProperties, NorroroIdProperty, norroroId);
                    contact.Save();
                }
                catch (Exception ex)
                {
                    logger.ExtendLog("Import of contact " + norroroId + " failed.");
                    logger.ErrorLog(ex);
                }
            }

            logger.BasicLog(string.Format("Contacts imported: {0} added, {1} updated, {2} removed.", added, updated, removed));
        }

        /// <summary>
        /// Puts Norroro's appointments, service calls and to-dos (&lt;AIFODATA&gt;&lt;item&gt;...)
        /// into the Calendar folder, after removing the items an earlier get put there whose start
        /// lies in the days from start to end.
        /// </summary>
        public static void SaveCalendarItems(DateTime start, DateTime end, string xml)
        {
            Outlook.MAPIFolder folder = GetFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            // The window covers whole days: from midnight of start up to midnight after end. For
            // example, a start at 10:30 on day 1 and an end at 08:00 on day 3 give day 1 00:00 up
            // to day 4 00:00.
            DateTime windowStart = start.Date;
            DateTime windowEnd = end.Date.AddDays(1);

            int removed = 0;
            foreach (object item in folder.Items)
            {
                Outlook.AppointmentItem appointment = item as Outlook.AppointmentItem;
                // Only items with both properties, meaning those a get created, are removed;
                // appointments sent to Norroro carry only the id and stay.
                if (appointment != null
                    && !string.IsNullOrEmpty(GetUserProperty(appointment.UserProperties, NorroroIdProperty))
                    && !string.IsNullOrEmpty(GetUserProperty(appointment.UserProperties, NorroroTypeProperty))
                    && appointment.Start >= windowStart
                    && appointment.Start < windowEnd)
                {
                    appointment.Delete();
                    removed++;
                }
            }

            XmlDomHelper helper = new XmlDomHelper(xml);
            List<DomNode> items = helper.ReadNodes<DomNode>("//item");
            int added = 0;
            foreach (DomNode node in items)
            {
                try
                {
                    // Every node becomes a new item, because the earlier ones in the window were
                    // removed above rather than matched.
                    Outlook.AppointmentItem appointment = (Outlook.AppointmentItem)folder.Items.Add(Outlook.OlItemType.olAppointmentItem);
                    appointment.Subject = GetValue(node, "subject", string.Empty);
                    // A missing or unreadable start makes ParseDate throw; the catch below logs
                    // it, and that item is not saved or counted.
                    appointment.Start = ParseDate(node.GetAttribute("start"));
                    string endText = node.GetAttribute("end");
                    // With no end the item has zero length and ends at its start.
                    appointment.End = string.IsNullOrEmpty(endText) ? appointment.Start : ParseDate(endText);
                    appointment.Location = GetValue(node, "location", string.Empty);
                    appointment.Body = GetValue(node, "body", string.Empty);

                    string type = node.GetAttribute("type");
                    SetUserProperty(appointment.UserProperties, NorroroIdProperty, GetValue(node, "norroroid", string.Empty));
                    // A node without a type is marked with the text of ItemType.Appointment, so
                    // every added item carries the type property and the next get over these days
                    // removes it.
                    SetUserProperty(appointment.UserProperties, NorroroTypeProperty, string.IsNullOrEmpty(type) ? ItemType.Appointment.ToString() : type);
                    appointment.Save();
                    added++;
                }
                catch (Exception ex)
                {
                    logger.ExtendLog("Import of calendar item " + node.GetAttribute("norroroid") + " failed.");
                    logger.ErrorLog(ex);
                }
            }

            logger.BasicLog(string.Format("Calendar items imported: {0} removed, {1} added.", removed, added));
        }

        #endregion

        #region Ids returned by Norroro

        /// <summary>
        /// Saves the ids in a completed Send Contacts page's reply on the contacts sent.
        /// </summary>
        public static void SaveContacts(string xml)
        {
            // SaveContacts, SaveToDos and SaveExportedAppointment all pass the reply on unchanged,
            // since SaveNorroroIds needs only the entryid and norroroid of each element.
            SaveNorroroIds(xml);
        }

        /// <summary>
        /// Saves the ids in a completed Send Calendar page's to-do reply on the appointments sent.
        /// </summary>
        public static void SaveToDos(string xml)
        {
            SaveNorroroIds(xml);
        }

        /// <summary>
        /// Saves the ids in a completed Send Calendar page's reply on the appointments sent.
        /// </summary>
        public static void SaveExportedAppointment(string xml)
        {
            SaveNorroroIds(xml);
        }

        /// <summary>
        /// Takes the Norroro properties off every contact (the Norroro address changed, so the
        /// ids no longer hold).
        /// </summary>
        public static void ClearOutUserProperties()
        {
            // Only the Contacts folder is cleared; calendar items keep their Norroro properties.
            Outlook.MAPIFolder folder = GetFolder(Outlook.OlDefaultFolders.olFolderContacts);
            foreach (object item in folder.Items)
            {
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                if (contact == null)
                {
                    continue;
                }

                bool changed = false;
                foreach (string name in new string[] { NorroroIdProperty, NorroroTypeProperty })
                {
                    Outlook.UserProperty property = contact.UserProperties.Find(name);
                    if (property != null)
                    {
                        property.Delete();
                        changed = true;
                    }
                }

                // Saves only contacts that actually lost a property, which leaves the others
                // untouched.
                if (changed)
                {
                    contact.Save();
                }
            }
            logger.BasicLog("Norroro ids cleared from the contacts.");
        }

        #endregion

        #region Private helpers

        private static Outlook.MAPIFolder GetFolder(Outlook.OlDefaultFolders folder)
        {
            return Globals.ThisAddIn.Application.Session.GetDefaultFolder(folder);
        }

        /// <summary>
        /// With no active explorer there is no selection, so an empty array lets callers' loops run
        /// zero times.
        /// </summary>
        private static IEnumerable GetSelection()
        {
            Outlook.Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
            if (explorer == null)
            {
                return new object[0];
            }
            return explorer.Selection;
        }

        /// <summary>
        /// Sets NorroroId on each Outlook item named by an entryid in the reply,
        /// e.g. &lt;contacts&gt;&lt;contact&gt;&lt;entryid&gt;E&lt;/entryid&gt;&lt;norroroid&gt;12&lt;/norroroid&gt;...
        /// </summary>
        private static void SaveNorroroIds(string xml)
        {
            XmlDomHelper helper = new XmlDomHelper(xml);
            // Selects every element, at any depth and with any name, that has an entryid child, so
            // contact and appointment replies go through the same code.
            List<DomNode> nodes = helper.ReadNodes<DomNode>("//*[entryid]");
            Outlook.NameSpace session = Globals.ThisAddIn.Application.Session;

            foreach (DomNode node in nodes)
            {
                string entryId = node.GetAttribute("entryid");
                string norroroId = node.GetAttribute("norroroid");
                // Pairs missing either value are skipped without a log.
                if (string.IsNullOrEmpty(entryId) || string.IsNullOrEmpty(norroroId))
                {
                    continue;
                }

                try
                {
                    // An entry id that does not resolve throws, and that failure is logged by the
                    // catch below.
                    object item = session.GetItemFromID(entryId);
                    Outlook.ContactItem contact = item as Outlook.ContactItem;
                    Outlook.AppointmentItem appointment = item as Outlook.AppointmentItem;
                    // Items found that are neither contacts nor appointments are left as they are,
                    // without a log.
                    if (contact != null)
                    {
                        SetUserProperty(contact.UserProperties, NorroroIdProperty, norroroId);
                        contact.Save();
                    }
                    else if (appointment != null)
                    {
                        SetUserProperty(appointment.UserProperties, NorroroIdProperty, norroroId);
                        appointment.Save();
                    }
                }
                catch (Exception ex)
                {
                    logger.ExtendLog("Could not save Norroro id " + norroroId + " on item " + entryId);
                    logger.ErrorLog(ex);
                }
            }
        }

        /// <summary>
        /// Builds one appointment element from the given times rather than the item's own, which
        /// lets occurrences of a series share the master's other fields.
        /// </summary>
        private static DomNode CreateAppointmentNode(Outlook.AppointmentItem appointment, DateTime start, DateTime end, string itemType, string actionTypeId)
        {
            DomNode node = new DomNode();
            node.SetAttribute("nodename", "appointment");
            node.SetAttribute("entryid", appointment.EntryID);
            node.SetAttribute("subject", appointment.Subject);
            node.SetAttribute("start", start.ToString(DateFormat, CultureInfo.InvariantCulture));
            node.SetAttribute("end", end.ToString(DateFormat, CultureInfo.InvariantCulture));
            node.SetAttribute("location", appointment.Location);
            node.SetAttribute("body", appointment.Body);
            node.SetAttribute("itemtype", itemType);
            node.SetAttribute("actiontypeid", actionTypeId);
            return node;
        }

        /// <summary>
        /// The starts of a recurring appointment's occurrences from its own start up to (not
        /// including) Utils.GetRecurringEndDate of that start, within the pattern's end date and
        /// number of occurrences.
        /// </summary>
        private static List<DateTime> GetOccurrences(Outlook.AppointmentItem appointment)
        {
            List<DateTime> starts = new List<DateTime>();
            // until is worked out from the master's Start before from may move forward to the
            // pattern's first date.
            Outlook.RecurrencePattern pattern = appointment.GetRecurrencePattern();
            DateTime from = appointment.Start;
            DateTime until = Utils.GetRecurringEndDate(from);
            // The pattern's start day combined with the master's time of day; every occurrence is
            // counted from this, not from the previous one.
            DateTime first = pattern.PatternStartDate.Date + appointment.Start.TimeOfDay;
            if (first > from)
            {
                from = first;
            }
            // An interval of at least 1 makes each step move forward, so until always ends the
            // loop.
            int interval = Math.Max(1, pattern.Interval);

            for (int n = 0; ; n++)
            {
                // Occurrences of zero means no count limit; n counts occurrences from first,
                // including those before from.
                if (pattern.Occurrences > 0 && n >= pattern.Occurrences)
                {
                    break;
                }

                DateTime occurrence;
                switch (pattern.RecurrenceType)
                {
                    case Outlook.OlRecurrenceType.olRecursDaily:
                        occurrence = first.AddDays(n * interval);
                        break;
                    case Outlook.OlRecurrenceType.olRecursWeekly:
                        // Weekly series fall on first's weekday every interval weeks; an interval
                        // of 2 gives first, first plus 14 days and first plus 28 days.
                        occurrence = first.AddDays(n * interval * 7);
                        break;
                    case Outlook.OlRecurrenceType.olRecursMonthly:
                    case Outlook.OlRecurrenceType.olRecursMonthNth:
                        // AddMonths from first keeps first's day of the month where it exists and
                        // otherwise uses the month's last day. A series starting on the 31st gives
                        // the 30th in a 30-day month and the 31st again in the month after.
                        occurrence = first.AddMonths(n * interval);
                        break;
                    default:
                        // Yearly series, and any other recurrence type, step by interval years.
                        occurrence = first.AddYears(n * interval);
                        break;
                }

                // The pattern end is compared by date only, so an occurrence on the end date
                // itself is kept.
                if (occurrence >= until || (!pattern.NoEndDate && occurrence.Date > pattern.PatternEndDate.Date))
                {
                    break;
                }
                // Occurrences before from end neither the loop nor the count; they are only left
                // out of the result.
                if (occurrence >= from)
                {
                    starts.Add(occurrence);
                }
            }

            return starts;
        }

        private static string GetUserProperty(Outlook.UserProperties properties, string name)
        {
            // A missing property or a null value both read as an empty string, which is what the
            // callers test for.
            Outlook.UserProperty property = properties.Find(name);
            if (property == null || property.Value == null)
            {
                return string.Empty;
            }
            return property.Value.ToString();
        }

        private static void SetUserProperty(Outlook.UserProperties properties, string name, string value)
        {
            // Adds the property as text on first use; the caller must Save the item for it to
            // persist.
            Outlook.UserProperty property = properties.Find(name);
            if (property == null)
            {
                property = properties.Add(name, Outlook.OlUserPropertyType.olText);
            }
            property.Value = value;
        }

        /// <summary>
        /// The node's value for key, or current when the reply does not carry that key.
        /// </summary>
        private static string GetValue(DomNode node, string key, string current)
        {
            // Only a null falls back to current; an empty string replaces the value.
            return node.GetAttribute(key) ?? current;
        }

        private static DateTime ParseDate(string value)
        {
            // Reads DateFormat text in any locale and gives an unspecified-kind time; null or
            // unreadable text throws.
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
