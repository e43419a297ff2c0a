using System;
using EvnoVel.Browsers;

namespace EvnoVel
{
    /// <summary>
    /// The add-in itself, as Outlook loads it. Startup loads the settings and menus, signs in,
    /// loads the ribbon and runs the imports and the calendar timer the settings ask for; Shutdown
    /// runs the on-exit imports and ends the timer and the browsers.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        private static Logger _logger = new Logger(typeof(ThisAddIn));
        private static string _getDataRequestType = string.Empty;

        private NorroroRibbon _ribbon;

        public ThisAddIn()
        {
            // Globals.ThisAddIn is what every other class reaches the add-in through; the last
            // one created wins.
            Globals.ThisAddIn = this;
            InternalStartup();
        }

        /// <summary>
        /// True while the user runs a get by hand: only then the progress bar shows and the
        /// warnings of a get are shown.
        /// </summary>
        public static bool ManualGetItem { get; set; }

        /// <summary>
        /// Sent as RequestType with every get (System or Manual); empty sends none.
        /// </summary>
        public static string GetDataRequestType
        {
            get { return _getDataRequestType; }
            set { _getDataRequestType = value ?? string.Empty; }
        }

        /// <summary>
        /// True once Startup signed in and enabled the add-in; cleared when Options resets it.
        /// </summary>
        public static bool AIFOEnable { get; set; }

        public string OutlookVersion
        {
            get { return Application == null ? string.Empty : Application.Version; }
        }

        private NorroroRibbon Ribbon
        {
            get
            {
                if (_ribbon == null)
                {
                    _ribbon = new NorroroRibbon();
                }
                return _ribbon;
            }
        }

        /// <summary>
        /// Has every ribbon control queried again, so it shows the add-in's current state.
        /// </summary>
        public void ReloadRibbon()
        {
            try
            {
                Ribbon.Invalidate();
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
            }
        }

        public bool LoadMenu()
        {
            return Ribbon.LoadMenu();
        }

        public bool LoadMenu(bool reloadConfiguration, bool disable)
        {
            return Ribbon.LoadMenu(reloadConfiguration, disable);
        }

        /// <summary>
        /// The imports the settings ask for when Outlook starts. Run by Startup, and on a
        /// background thread after single sign-on, so it catches everything itself.
        /// </summary>
        public void LoadContactsCalendarItemsInBackground()
        {
            try
            {
                if (AIFOManager.IsAddInDisabled)
                {
                    return;
                }

                RunImports(ConfigKey.CalRefreshLoad, ConfigKey.ConRefreshLoad);
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("LoadContactsCalendarItemsInBackground Exception.");
                _logger.ErrorLog(ex);
            }
        }

        /// <summary>
        /// The calendar and contact gets that the given settings ask for, as system requests.
        /// </summary>
        private static void RunImports(ConfigKey calendarWhen, ConfigKey contactsWhen)
        {
            if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) && AIFOManager.GetBoolAttribute(calendarWhen))
            {
                _logger.ExtendLog("Get calendar items: " + calendarWhen);
                DateTime now = DateTime.Now;
                GetDataRequestType = Constant.RequestSystem;
                AIFOManager.ImportCalendarItems(AIFOManager.CalendarItemUrl, Utils.GetCalendarImportStartDate(now), Utils.GetCalendarImportEndDate(now));
            }

            if (AIFOManager.GetBoolAttribute(ConfigKey.ConRefresh) && AIFOManager.GetBoolAttribute(contactsWhen))
            {
                _logger.ExtendLog("Get contacts: " + contactsWhen);
                GetDataRequestType = Constant.RequestSystem;
                AIFOManager.ImportContacts(AIFOManager.ContactUrl, false, AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn));
            }
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return Ribbon;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            try
            {
                _logger.BasicLog("MS Outlook Extension " + AIFOManager.GetVersion() + " starting in Outlook " + OutlookVersion + ".");

                AIFOManager.CheckForRegistry();
                AIFOManager manager = new AIFOManager();
                manager.GetUrlOfGetItemFromNorroro();

                // With no saved login this opens Options and waits for it; otherwise it signs in
                // and enables the add-in when the service agrees.
                manager.Init_AIFO();
                AIFOEnable = !AIFOManager.IsAddInDisabled;

                LoadMenu();

                LoadContactsCalendarItemsInBackground();

                // The timer runs only for a saved login that signed in; a login made later in
                // Options starts it when Options is saved.
                if (AIFOManager.IsRegistry && !AIFOManager.IsAddInDisabled &&
                    AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) &&
                    AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval))
                {
                    Utils.SetNextApptImportDate();
                    AIFOManager.EnableCalendarAutoImportTimer(true);
                }
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("ThisAddIn_Startup Exception.");
                _logger.ExceptionLog(ex);
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            try
            {
                if (AIFOManager.IsConfigurationInformationLoaded && !AIFOManager.IsAddInDisabled)
                {
                    ManualGetItem = false;

                    RunImports(ConfigKey.CalRefreshExit, ConfigKey.ConRefreshExit);
                }
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("ThisAddIn_Shutdown Exception.");
                _logger.ExceptionLog(ex);
            }

            AIFOManager.EnableCalendarAutoImportTimer(false);

            try
            {
                // Needs the address, so only once settings are loaded.
                if (AIFOManager.IsConfigurationInformationLoaded)
                {
                    Browser.RemoveAll();
                }
            }
            catch (Exception ex)
            {
                _logger.ExceptionLog(ex);
            }

            _logger.BasicLog("MS Outlook Extension has shut down.");
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }

    /// <summary>
    /// What VSTO generates for an add-in: the running add-in, set when it is created.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
