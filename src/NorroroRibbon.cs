/*
 * Office first calls GetCustomUI for the main window's ribbon id, which builds the tab's XML from
 * the menus already loaded or, if there are none, from the config section; every button in it
 * routes to the same four callbacks, which branch on the control id. Ribbon_Load then hands over
 * the IRibbonUI that Invalidate uses to make Office query each control again. LoadMenu replaces
 * the menu list and invalidates, so labels, images and enabled states follow the new list, but
 * buttons exist only for menus present when GetCustomUI ran. A clicked menu button is mapped back
 * to its Menu by tag or rebuilt id and run by name: the two gets on a background thread, the sends
 * and page menus through AIFOManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using Microsoft.Office.Core;

namespace EvnoVel
{
    /// <summary>
    /// The Norroro tab on Outlook's ribbon: one button per menu of the config, plus Send to
    /// Norroro, Options, About and Norroro Online. Office builds the tab from GetCustomUI and then
    /// calls the callbacks it names (Ribbon_Load, OnAction, GetEnabled, GetLabel, GetImage), so
    /// they must stay public and keep their names. A callback never throws: a failed action is
    /// logged and reported to the user, a failed query only logged (Office queries often).
    /// </summary>
    [ComVisible(true)]
    public class NorroroRibbon : IRibbonExtensibility, IToolbar
    {
        /// <summary>
        /// Only the main Outlook window's ribbon gets the tab; for any other ribbon id GetCustomUI
        /// returns null, which Office takes as no custom UI.
        /// </summary>
        private const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";
        private const string MenuIdPrefix = "mnu";
        private const string SendToNorroroId = "btnSendToNorroro";
        private const string OptionsId = "btnOptions";
        private const string AboutId = "btnAbout";
        private const string NorroroOnlineId = "btnNorroroOnline";

        private static Logger _logger = new Logger(typeof(NorroroRibbon));

        /// <summary>
        /// Null until Office calls Ribbon_Load, so Invalidate before then does nothing.
        /// </summary>
        private IRibbonUI _ribbonUI;

        /// <summary>
        /// Replaced whole, never changed in place, so callbacks on other threads read a
        /// consistent list.
        /// </summary>
        private List<Menu> _menuItems = new List<Menu>();

        /// <summary>
        /// Set by LoadMenu(x, true): the menus stay disabled until menus are loaded again without
        /// it, whatever the add-in's state.
        /// </summary>
        private bool _isDisabled;

        #region IRibbonExtensibility

        public string GetCustomUI(string ribbonID)
        {
            if (ribbonID != ExplorerRibbonId)
            {
                return null;
            }

            try
            {
                // Menus already set by LoadMenu are reused; the config section is read here only
                // when the list is empty.
                if (_menuItems.Count == 0)
                {
                    _menuItems = ReadMenus();
                }

                StringBuilder xml = new StringBuilder();
                // onLoad names Ribbon_Load, the callback that hands over the IRibbonUI.
                xml.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"Ribbon_Load\">");
                xml.Append("<ribbon><tabs>");
                xml.Append("<tab id=\"tabNorroro\" label=\"Norroro\">");

                xml.Append("<group id=\"grpNorroro\" label=\"Norroro\">");
                foreach (Menu menu in _menuItems)
                {
                    // The id is the cleaned name and the tag the raw one, e.g. Name "Get Contact"
                    // gives id "mnuGet_Contact" and tag "Get Contact"; MenuOf looks up the tag
                    // first.
                    AppendButton(xml, MenuId(menu.GetAttribute("Name")), menu.GetAttribute("Name"));
                }
                // Send to Norroro carries no tag; the callbacks recognise it by its fixed id
                // before any menu lookup.
                AppendButton(xml, SendToNorroroId, null);
                xml.Append("</group>");

                xml.Append("<group id=\"grpSettings\" label=\"Settings\">");
                AppendButton(xml, OptionsId, null);
                AppendButton(xml, AboutId, null);
                AppendButton(xml, NorroroOnlineId, null);
                xml.Append("</group>");

                xml.Append("</tab>");
                xml.Append("</tabs></ribbon>");
                xml.Append("</customUI>");

                return xml.ToString();
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("GetCustomUI Exception.");
                _logger.ExceptionLog(ex);
                // A null answer leaves the Norroro tab off the ribbon rather than showing a
                // half-built one.
                return null;
            }
        }

        #endregion

        #region Ribbon callbacks

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            _ribbonUI = ribbonUI;
        }

        public void OnAction(IRibbonControl control)
        {
            try
            {
                // The rule GetEnabled reports is checked again at click time, since the add-in
                // state or the menu list can change after Office last asked.
                if (!IsEnabled(control))
                {
                    return;
                }

                switch (control.Id)
                {
                    case OptionsId:
                        new AIFOManager().DisplayOptionForm(false);
                        break;
                    case AboutId:
                        new AIFOManager().DisplayAboutForm();
                        break;
                    case NorroroOnlineId:
                        new NorroRoHelper().GetNorroroOnline();
                        break;
                    case SendToNorroroId:
                        SendToNorroro();
                        break;
                    default:
                        // Any other id is a menu button; one whose menu is no longer in the list
                        // does nothing.
                        Menu menu = MenuOf(control);
                        if (menu != null)
                        {
                            RunMenu(menu);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs the control id, or an empty one for a null control, ahead of the exception.
                _logger.ExtendLog("OnAction Exception: " + (control == null ? string.Empty : control.Id));
                _logger.ExceptionLog(ex);
            }
        }

        public bool GetEnabled(IRibbonControl control)
        {
            try
            {
                return IsEnabled(control);
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
                // False on error leaves the button disabled until the next query.
                return false;
            }
        }

        public string GetLabel(IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    case OptionsId:
                        return "Options";
                    case AboutId:
                        return "About";
                    case NorroroOnlineId:
                        return "Norroro Online";
                    case SendToNorroroId:
                        return "Send to Norroro";
                }

                Menu menu = MenuOf(control);
                if (menu == null)
                {
                    // A button whose menu is gone after a reload shows its control id as label,
                    // e.g. "mnuGet_Contact".
                    return control.Id;
                }

                string label = menu.GetAttribute("Label");
                // The Label attribute wins unless it is null or empty; then the menu's Name is
                // shown.
                return string.IsNullOrEmpty(label) ? menu.GetAttribute("Name") : label;
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
                return string.Empty;
            }
        }

        public Bitmap GetImage(IRibbonControl control)
        {
            try
            {
                string imageName;
                switch (control.Id)
                {
                    case OptionsId:
                        imageName = "ICO_MSOutlook_Options_32";
                        break;
                    case AboutId:
                        imageName = "ICO_MSOutlook_About_32";
                        break;
                    case NorroroOnlineId:
                        imageName = "aifoat";
                        break;
                    case SendToNorroroId:
                        imageName = "ICO_MSOutlook_MoreEmail_32";
                        break;
                    default:
                        Menu menu = MenuOf(control);
                        // A menu's Image attribute names a resource; no menu or no Image gives no
                        // picture.
                        imageName = menu == null ? null : menu.GetAttribute("Image");
                        break;
                }

                if (string.IsNullOrEmpty(imageName))
                {
                    return null;
                }

                // GetObject gives null for an unknown name and the as cast gives null for a
                // resource that is not a Bitmap; either way Office shows the button without an
                // image.
                return Properties.Resources.ResourceManager.GetObject(imageName) as Bitmap;
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
                return null;
            }
        }

        #endregion

        #region IToolbar

        public bool LoadMenu()
        {
            // Always rereads the config and clears the disabled state.
            return LoadMenu(true, false);
        }

        public bool LoadMenu(bool reloadConfiguration, bool disable)
        {
            try
            {
                // Set before the reload so the GetEnabled queries that the invalidation triggers
                // already see it.
                _isDisabled = disable;

                if (reloadConfiguration || _menuItems.Count == 0)
                {
                    LoadMenu(ReadMenus());
                }
                else
                {
                    // Menus are kept; only the labels, images and enabled states are queried
                    // again.
                    Invalidate();
                }

                // Reports whether at least one menu is loaded; an exception reports false and
                // keeps the earlier list.
                return _menuItems.Count > 0;
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("LoadMenu Exception.");
                _logger.ExceptionLog(ex);
                return false;
            }
        }

        public void LoadMenu(IList<Menu> menuItems)
        {
            // The caller's list is copied, so changes the caller makes to it later do not reach
            // the ribbon; null becomes an empty list.
            _menuItems = menuItems == null ? new List<Menu>() : new List<Menu>(menuItems);
            _logger.ExtendLog("Menus loaded: " + _menuItems.Count);
            Invalidate();
        }

        /// <summary>
        /// The menus that take the selected mail, and Send to Norroro, act on what is selected, so
        /// they are the ones that change when the selection does.
        /// </summary>
        public bool CanMenuItemChangeOnContextSwitch(string key)
        {
            if (key == SendToNorroroId)
            {
                return true;
            }

            Menu menu = MenuItem(key);
            // DataSource must be exactly "Mail", case included.
            return menu != null && menu.GetAttribute("DataSource") == "Mail";
        }

        public Menu MenuItem(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (Menu menu in _menuItems)
            {
                // Names match ignoring case; with duplicate names the first in list order wins.
                if (name.Equals(menu.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase))
                {
                    return menu;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Has Office query every control again.
        /// </summary>
        internal void Invalidate()
        {
            // Read once into a local so the null check and the call use the same object.
            IRibbonUI ribbonUI = _ribbonUI;
            if (ribbonUI != null)
            {
                ribbonUI.Invalidate();
            }
        }

        private static List<Menu> ReadMenus()
        {
            XmlDomHelper helper = new XmlDomHelper(Utils.GetConfigSection("MS_Outlook_Extension"));
            List<Menu> menus = new List<Menu>();
            foreach (Menu menu in helper.ReadNodes<Menu>("//Menu"))
            {
                // DisplayInMenu must be exactly "1"; "0", "true" or a missing value leave the menu
                // out, as does an empty Name.
                if (menu.GetAttribute("DisplayInMenu") == "1" && !string.IsNullOrEmpty(menu.GetAttribute("Name")))
                {
                    menus.Add(menu);
                }
            }
            return menus;
        }

        private static void AppendButton(StringBuilder xml, string id, string tag)
        {
            // SecurityElement.Escape turns ampersands, angle brackets and both kinds of quote into
            // entities, so a name containing them cannot break the attribute.
            xml.Append("<button id=\"").Append(SecurityElement.Escape(id)).Append("\"");
            if (!string.IsNullOrEmpty(tag))
            {
                xml.Append(" tag=\"").Append(SecurityElement.Escape(tag)).Append("\"");
            }
            // Every button names the same four callbacks, which is why each one branches on
            // control.Id.
            xml.Append(" size=\"large\" onAction=\"OnAction\" getEnabled=\"GetEnabled\" getLabel=\"GetLabel\" getImage=\"GetImage\" />");
        }

        /// <summary>
        /// A control id is letters, digits and underscores; the menu's own name goes in the tag.
        /// </summary>
        private static string MenuId(string name)
        {
            StringBuilder id = new StringBuilder(MenuIdPrefix);
            foreach (char c in name ?? string.Empty)
            {
                // Each character that is not a letter or digit becomes an underscore, e.g. "Add
                // Note" gives "mnuAdd_Note".
                id.Append(char.IsLetterOrDigit(c) ? c : '_');
            }
            return id.ToString();
        }

        private Menu MenuOf(IRibbonControl control)
        {
            // Menu buttons carry their raw name as tag; for an untagged control the id is compared
            // with the cleaned name of each menu.
            if (!string.IsNullOrEmpty(control.Tag))
            {
                return MenuItem(control.Tag);
            }

            foreach (Menu menu in _menuItems)
            {
                if (MenuId(menu.GetAttribute("Name")) == control.Id)
                {
                    return menu;
                }
            }

            return null;
        }

        private bool IsEnabled(IRibbonControl control)
        {
            switch (control.Id)
            {
                case OptionsId:
                case AboutId:
                case NorroroOnlineId:
                    return true;
                case SendToNorroroId:
                    // Send to Norroro obeys the same disabled rules as the menus but needs no menu
                    // entry.
                    return !_isDisabled && !AIFOManager.IsAddInDisabled;
            }

            return MenuOf(control) != null && !_isDisabled && !AIFOManager.IsAddInDisabled;
        }

        private void RunMenu(Menu menu)
        {
            string name = menu.GetAttribute("Name");
            string connectUrl = menu.GetAttribute("ConnectUrl");

            // The four data menus are picked by name ignoring case, e.g. "getcontact" runs
            // GetContacts; every other name opens a page.
            if (name.Equals("GetContact", StringComparison.OrdinalIgnoreCase))
            {
                GetContacts();
            }
            else if (name.Equals("GetCalendar", StringComparison.OrdinalIgnoreCase))
            {
                GetCalendar();
            }
            else if (name.Equals("SendContact", StringComparison.OrdinalIgnoreCase))
            {
                new AIFOManager().SendContacts(connectUrl);
            }
            else if (name.Equals("SendCalendar", StringComparison.OrdinalIgnoreCase))
            {
                // A missing RequestType is passed as an empty string.
                new AIFOManager().SendCalendarItems(connectUrl, menu.GetAttribute("RequestType") ?? string.Empty);
            }
            else
            {
                // Home and every page menu.
                new AIFOManager().Navigate(menu, null);
            }
        }

        /// <summary>
        /// Gets the contacts changed since the last get, by hand: with the progress bar and the
        /// warnings a manual get shows.
        /// </summary>
        private void GetContacts()
        {
            if (!AIFOManager.VerifyContactRefresh())
            {
                return;
            }

            // Read on the calling thread and captured, so the background get uses the setting as
            // it was at the click.
            bool isOwner = AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn);
            RunManualGet(() => AIFOManager.ImportContacts(AIFOManager.ContactUrl, false, isOwner));
        }

        /// <summary>
        /// Gets the calendar items of the window set in Options, by hand.
        /// </summary>
        private void GetCalendar()
        {
            if (!AIFOManager.VerifyCalendarRefresh())
            {
                return;
            }

            // Both bounds come from one reading of the clock.
            DateTime now = DateTime.Now;
            DateTime startDate = Utils.GetCalendarImportStartDate(now);
            DateTime endDate = Utils.GetCalendarImportEndDate(now);
            RunManualGet(() => AIFOManager.ImportCalendarItems(AIFOManager.CalendarItemUrl, startDate, endDate));
        }

        /// <summary>
        /// The get runs on a background thread so the progress bar keeps moving; ManualGetItem is
        /// cleared on every path once it ends.
        /// </summary>
        private static void RunManualGet(ThreadStart get)
        {
            // Both flags are set before the thread starts, so the get sees a manual request from
            // its first step.
            ThisAddIn.ManualGetItem = true;
            ThisAddIn.GetDataRequestType = Constant.RequestManual;

            // The progress bar is started only when no other item process is already running it.
            if (!AIFOManager.IsItemProcess)
            {
                AIFOManager.ProgressRun.Initialize("Connecting to Network…");
                AIFOManager.ProgressRun.Run(20);
            }

            // The catch keeps an exception in the get from ending the process, as an unhandled
            // exception on a thread would.
            Thread thread = new Thread(() =>
            {
                try
                {
                    get();
                }
                catch (Exception ex)
                {
                    _logger.ErrorLog(ex);
                    // Only this failure path stops the progress bar here.
                    AIFOManager.StopProgressRun();
                }
                finally
                {
                    ThisAddIn.ManualGetItem = false;
                }
            });
            // A background thread does not keep the process alive when Outlook exits.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Posts the selected mail to Norroro for its addresses: the sender's and every
        /// recipient's.
        /// </summary>
        private void SendToNorroro()
        {
            OlMail mail = OutlookHelper.GetSelectedMail();
            if (mail == null)
            {
                // With no mail selected the user is warned and nothing is posted.
                Utils.ShowMessage(MessageResource.SelectMail, IconType.Icon_Warning);
                return;
            }

            // As for the menu pages: leading non-breaking spaces go, and an empty body is sent as
            // one space.
            string body = mail.GetAttribute("Body").Replace("\r\n\u00A0", "\r\n").Trim();
            if (body.Length == 0)
            {
                // E.g. a body holding only line breaks and spaces is sent as a single space.
                body = " ";
            }

            Hashtable sendToNorroroPostData = new Hashtable();
            sendToNorroroPostData.Add("Subject", mail.GetAttribute("Subject"));
            sendToNorroroPostData.Add("Body", body);
            sendToNorroroPostData.Add("Sender", mail.GetAttribute("SenderName"));
            sendToNorroroPostData.Add("Received", mail.GetAttribute("ReceivedTime"));
            // The sender's and every recipient's address, joined by "|".
            sendToNorroroPostData.Add("Emadd", mail.GetAttribute("EmailAddresses"));

            // The contact-note page gets its Emadd from the send's answer.
            Hashtable addContactNotePostData = new Hashtable();
            // Same Subject, Body, Sender and Received values as the send, without Emadd.
            addContactNotePostData.Add("Subject", sendToNorroroPostData["Subject"]);
            addContactNotePostData.Add("Body", body);
            addContactNotePostData.Add("Sender", sendToNorroroPostData["Sender"]);
            addContactNotePostData.Add("Received", sendToNorroroPostData["Received"]);

            _logger.ExtendLog("Send to Norroro: " + sendToNorroroPostData["Subject"]);
            // Both tables go with the two URLs to NorroRoHelper, which does the posting.
            new NorroRoHelper().SendToNorroro(Constant.SendToNorroroUrlStr, AIFOManager.AddContactNoteFromEmailUrl, sendToNorroroPostData, addContactNotePostData);
        }
    }
}
