/*
 * Keeps the add-in's shared state in static members and runs its login, version check and data
 * sync against the Norroro server. CheckForRegistry loads UserInfo and ConfigInfo from the
 * MS_Outlook_Extension config section and, when both registry copies exist, lays the registry
 * values over them; every GetAttribute and SetAttribute helper then works on those two objects,
 * and SaveRegister writes them back. Login goes through GetLoginStatus, which runs a password or
 * username check delegate, follows at most one zone switch and then checks the installed version;
 * SetUserInfo copies the server's feature flags into UserInfo. Contact, calendar and action type
 * imports build query URLs from the stored address and username, fetch XML and pass it to
 * OutlookHelper. IsItemProcess lets only one contact or calendar import run at a time, KillProcess
 * ends a timed-out request, and a timer-driven background thread starts scheduled calendar syncs
 * and queued contact syncs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;

namespace EvnoVel
{
    /// <summary>
    /// Almost every member is static, so all instances share one state. Init_AIFO, the form
    /// methods, Navigate, the menu reader and the send methods are instance methods, but they also
    /// work only on that static state.
    /// </summary>
    public class AIFOManager
    {
        private static Logger _logger = new Logger(typeof(AIFOManager));
        /// <summary>
        /// Reused by DisplayOptionForm until the form is disposed, so repeated calls show the same
        /// window.
        /// </summary>
        public static FrmOption _formOption;
        /// <summary>
        /// Assigned only when a login answer asks for single sign-on, and then used to open the
        /// sign-on page.
        /// </summary>
        public static NorroRoHelper _norroroHelper;
        /// <summary>
        /// Set by KillProcess after a timeout. The next import that gets an empty response uses it
        /// to skip the network warning, then clears it.
        /// </summary>
        private static bool _isTimeOut = false;
        /// <summary>
        /// Starts as true, so the add-in stays disabled until Init_AIFO gets an Ok login and no
        /// too-many-sessions flag.
        /// </summary>
        private static bool _isAddInDisabled = true;

        private static FrmAbout _formAbout;
        private static FrmConfirm _formConfirm;
        /// <summary>
        /// A new timer is created each time EnableCalendarAutoImportTimer is called with true. A
        /// call with false stops the latest one.
        /// </summary>
        private static ATTimer _calRefreshTimer;

        /// <summary>
        /// The one progress bar shared by all operations. StopProgressRun stops it only when it is
        /// running.
        /// </summary>
        private static ATProgressBar _progressRun = new ATProgressBar();
        /// <summary>
        /// Maps an action type name to its objectid. ImportActionTypes rebuilds it on every call.
        /// </summary>
        private static Hashtable _actionTypeTable = new Hashtable();
        /// <summary>
        /// Cache for GetVersion, filled on its first call.
        /// </summary>
        private static string _currentVersion = null;

        public static ATProgressBar ProgressRun
        {
            get { return _progressRun; }
        }

        public static Hashtable ActionTypeTable
        {
            get { return _actionTypeTable; }
            private set { _actionTypeTable = value; }
        }

        public static bool IsAddInDisabled
        {
            get { return _isAddInDisabled; }
            set { _isAddInDisabled = value; }
        }

        public static bool IsRestartRequired { get; set; }
        /// <summary>
        /// In milliseconds. Set only by SetTimerInterval from the QueryTimeOut setting, after it is
        /// clamped to the allowed range.
        /// </summary>
        public static double TimeOutInterval { get; private set; }
        /// <summary>
        /// Period of the calendar auto-import timer. EnableCalendarAutoImportTimer raises any
        /// positive value below Constant.DetectInterval up to that value.
        /// </summary>
        public static double TimerInterval { get; set; }
        /// <summary>
        /// StartCalendarItemTimer runs a scheduled calendar import only after the current time has
        /// passed this value.
        /// </summary>
        public static DateTime DateNextApptImportDate { get; set; }

        /// <summary>
        /// Becomes true once CheckForRegistry finds a ConfigInfo node in the config section.
        /// </summary>
        public static bool IsConfigurationInformationLoaded
        {
            get { return ConfigInfo != null; }
        }

        /// <summary>
        /// Every ConfigKey accessor reads this object, so those calls need CheckForRegistry to have
        /// loaded it first.
        /// </summary>
        private static ConfigInfo ConfigInfo { get; set; }
        private static UserInfo UserInfo { get; set; }

        /// <summary>
        /// Set while a contact or calendar import is running. It is cleared in their finally blocks
        /// and by KillProcess, and the background sync checks it before starting work.
        /// </summary>
        public static bool IsItemProcess { get; private set; }
        /// <summary>
        /// Marks a queued contact sync. StartCalendarItemTimer runs it and clears the flag, and
        /// while it is set the "already in process" warning is not shown.
        /// </summary>
        public static bool IsSyncContact { get; set; }
        /// <summary>
        /// Marks a queued calendar sync. It is handled like IsSyncContact, but
        /// StartCalendarItemTimer only looks at it when no scheduled import is due.
        /// </summary>
        public static bool IsSyncCalendarItem { get; set; }
        /// <summary>
        /// Set to true when GetLoginStatus moves the user to the zone address sent by the server.
        /// </summary>
        public static bool HaveNewAddress { get; set; }

        /// <summary>
        /// This URL and the other URL properties below are filled by GetUrlOfGetItemFromNorroro
        /// from the menu entries in the config section.
        /// </summary>
        public static string ContactUrl { get; private set; }
        public static string CalendarItemUrl { get; private set; }
        public static string ActionTypeUrl { get; private set; }
        public static string AddTodoUrl { get; private set; }
        public static string AddSerUrl { get; private set; }
        public static string AddAppUrl { get; private set; }
        public static string AddContactNoteUrl { get; private set; }        
        public static string AddContactNoteFromEmailUrl { get; private set; } 
        public static string AddContactUrl { get; private set; } 
        /// <summary>
        /// This size and the other three below are parsed from the SendCalendar and SendContact
        /// menu entries.
        /// </summary>
        public static int SendCalendarDisplayWidth { get; private set; }
        public static int SendCalendarDisplayHeight { get; private set; }
        public static int SendContactDisplayWidth { get; private set; }
        public static int SendContactDisplayHeight { get; private set; }
        /// <summary>
        /// True only when the registry held both a user and a config copy on the last
        /// CheckForRegistry call.
        /// </summary>
        public static bool IsRegistry { get; set; }

        public static bool HasDisplayedUnsupportedBrowserMessage { get; set; }

        /// <summary>
        /// Builds a new table instead of clearing the old one, so code that still holds the old
        /// reference keeps its entries.
        /// </summary>
        public static void ResetActionTypeTable()
        {
            _actionTypeTable = new Hashtable();
        }

        public static void CheckForRegistry()
        {
            try
            {
                _logger.BasicLog("Get configuration from Registry.");
                // Reads the defaults from the application config section. When the section has
                // several UserInfo or ConfigInfo nodes, the loops below keep the last one.
                XmlDomHelper helper = new XmlDomHelper(Utils.GetConfigSection("MS_Outlook_Extension"));
                List<UserInfo> userInfoList = helper.ReadNodes<UserInfo>("/MS_Outlook_Extension/UserInfo");
                if (userInfoList != null && userInfoList.Count > 0)
                {
                    foreach (UserInfo user in userInfoList)
                    {
                        UserInfo = user;
                    }
                }

                List<ConfigInfo> configInfoList = helper.ReadNodes<ConfigInfo>("/MS_Outlook_Extension/ConfigInfo");
                if (configInfoList != null && configInfoList.Count > 0)
                {
                    foreach (ConfigInfo config in configInfoList)
                    {
                        ConfigInfo = config;
                    }
                }

                // Registry values are applied only when both the user and the config copy exist;
                // if either is missing, only the config-section values are used.
                RegistryHelper reg = new RegistryHelper();
                UserInfo userReg = reg.ReadUserInfo();
                ConfigInfo configReg = reg.ReadConfigInfo();

                if (userReg == null || configReg == null)
                {
                    IsRegistry = false;
                }
                else
                {
                    IsRegistry = true;

                    // Each registry key overwrites the matching section attribute. Attributes
                    // found only in the config section keep their section values.
                    IEnumerator configKeys = configReg.GetAttributeKeys();
                    while (configKeys.MoveNext())
                    {
                        string key = configKeys.Current.ToString();
                        ConfigInfo.SetAttribute(key, configReg.GetAttribute(key));
                    }

                    IEnumerator userKeys = userReg.GetAttributeKeys();
                    while (userKeys.MoveNext())
                    {
                        string key = userKeys.Current.ToString();
                        UserInfo.SetAttribute(key, userReg.GetAttribute(key));
                    }
                }

                // Must run after the merge, so the timeout comes from the final QueryTimeOut
                // value. A missing or non-numeric value throws here and lands in the catch below.
                SetTimerInterval();

                // The log level setting only decides which confirmation is logged here. A value
                // other than "1" or "0" logs nothing.
                if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.LogLevel)))
                {
                    if (AIFOManager.GetAttribute(ConfigKey.LogLevel).Equals("1"))
                    {
                        _logger.ExtendLog("Extended logging is enabled.");
                    }
                    else if (AIFOManager.GetAttribute(ConfigKey.LogLevel).Equals("0"))
                    {
                        _logger.BasicLog("Normal logging is enabled.");
                    }
                }
            }
            catch (Exception error)
            {
                // Any failure while loading disables the add-in and leaves UserInfo and ConfigInfo
                // as far as they got.
                _logger.ExtendLog("CheckForRegistry Exception.");
                IsAddInDisabled = true;
                _logger.ExceptionLog(error);
            }
        }

        /// <summary>
        /// Writes only the parts the caller asks for. The timeout is recalculated on every call, so
        /// a changed QueryTimeOut takes effect at once.
        /// </summary>
        public static void SaveRegister(bool userSave, bool configSave)
        {
            RegistryHelper reg = new RegistryHelper();
            if (userSave)
            {
                reg.SaveUserInfo(UserInfo);
                _logger.ExtendLog("User Info has been saved.");
            }

            if (configSave)
            {
                reg.SaveConfigInfo(ConfigInfo);
                _logger.ExtendLog("User configuration has been saved.");
            }
            
            SetTimerInterval();
        }

        //display a second factor dialog form 
        public static bool ShowSecondFactorDialog(string address, string userName, string password, bool otpEmailed)
        {
            bool authenticated = false;
            FrmSecondFactor secondFactorForm = new FrmSecondFactor(address, userName, password, otpEmailed);
            // Blocks until the dialog closes. The outcome depends only on the form's
            // IsSecondFactorAuthorized flag.
            secondFactorForm.ShowDialog();
            if (secondFactorForm.IsSecondFactorAuthorized == true)
            {
                authenticated = true;
            }
            else
            {
                authenticated = false;
            }
            return authenticated;
        }

        /// <summary>
        /// With old menu settings, url has norroro host inside, so there no need to add it again... 
        /// from version 3.4.2, the url is without norroro host, this need reconstructing norroro host here...
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsSessionActive(string url)
        {
            // Only the host part of the URL is used as the server address, whatever path the menu
            // URL carries.
            string address = new Uri(url).Host;
            // An active session ends the check early, so no login request and no message are sent.
            if (NorroRoHelper.IsSessionActive(address)) return true;
            bool stayLogin = false;
            string userName = AIFOManager.GetAttribute(UserKey.Username);
            string password = AIFOManager.GetAttribute(UserKey.Password);
            LoginInfo.LoginStatus status;
            // SSO users get only a username check through GetLoginStatus, which can switch zones
            // and check the version. Other users post their stored password straight to
            // AttemptLogin, with no zone switch and no version check.
            status = GetBoolAttribute(UserKey.UsesSSO) ? CheckUserName(address, userName) : AttemptLogin(address, userName, password, Constant.LoginUrlStr);
            switch (status)
            {
                case LoginInfo.LoginStatus.Ok:
                    stayLogin = true;
                    break;
                case LoginInfo.LoginStatus.SecondFactorAuthentication:
                case LoginInfo.LoginStatus.OnetimePasswordWasEmailed:
                    _logger.BasicLog("Requesting a 2FA token.");
                    // The second-factor dialog alone decides whether the session continues.
                    stayLogin = ShowSecondFactorDialog(address, userName, password, status == LoginInfo.LoginStatus.OnetimePasswordWasEmailed);
                    break;
                case LoginInfo.LoginStatus.LoginNotValid:
                    Utils.ShowMessage(MessageResource.InvalidLogin, IconType.Icon_Info);
                    _logger.BasicLog("Login information change is not valid.");
                    break;
                case LoginInfo.LoginStatus.PasswordChangeRequired:
                    _logger.BasicLog("MS Outlook Extension can't be loaded because the user's password expired.");
                    Utils.ShowMessage(MessageResource.PasswordChangeRequired, IconType.Icon_Info);
                    break;
                case LoginInfo.LoginStatus.AccountLocked:
                    _logger.BasicLog("MS Outlook Extension can't be loaded as the account is locked.");
                    Utils.ShowMessage(MessageResource.AccountLocked, IconType.Icon_Warning);
                    break;
                case LoginInfo.LoginStatus.SingleSignOnRequired:
                    _logger.BasicLog("Single Sign-on Required.");
                    _norroroHelper = new NorroRoHelper();
                    _norroroHelper.NavigateToSingleSignon();
                    break;
                // CheckVersion has already shown its warning, so nothing more is done here.
                case LoginInfo.LoginStatus.DoesNotMeetMinVersion:
                    break;
                default:
                    _logger.BasicLog("IsSessionActive Error Connecting. Status: " + status.ToString());
                    Utils.ShowMessage(MessageResource.ErrorConnect, IconType.Icon_Info);
                    break;
            }
            // An Error status leaves the add-in enabled. Every other failed status disables it and
            // reloads the ribbon so the disabled state shows.
            if (stayLogin == false && status != LoginInfo.LoginStatus.Error)
            {
                IsAddInDisabled = true;
                Globals.ThisAddIn.ReloadRibbon();
            }

            return stayLogin;
        }

        /// <summary>
        /// Posts the user's one-time code to the second-factor page. On success it stores the
        /// returned user info; every other answer, except locked and password-change ones, is
        /// reported as SecondFactorAuthentication.
        /// </summary>
        public static LoginInfo.LoginStatus CheckloginSecondFactor(string address, string userName, string password, string secondfactor)
        {
            string remoteUrl = Constant.Login2FAUrlStr;
            LoginInfo.LoginStatus responseLoginStatus = LoginInfo.LoginStatus.Error;

            #region Login.aspx: response html

            LoginInfo loginInfo = LoginInfo.Instance;

            // The UseSSL config value comes first, then the address and the page path, so that
            // value forms the start of the URL.
            string url = AIFOManager.GetAttribute(ConfigKey.UseSSL) + address + remoteUrl;

            Hashtable ht = new Hashtable(4);
            ht.Add("username", userName);
            ht.Add("password", password);
            ht.Add("secondFactor", secondfactor);
            // The code type comes from the LoginInfo singleton, which holds the result of the
            // first login step.
            ht.Add("secondFactorType", loginInfo.SecondFactorType.ToString());

            string responseHtml = NorroRoHelper.CheckLogin(url, ht).Body;

            _logger.ExtendLog("CheckloginSecondFactor response: " + responseHtml);

            // An empty body keeps Error, which the switch below turns into
            // SecondFactorAuthentication.
            if (!string.IsNullOrWhiteSpace(responseHtml))
            {
                responseLoginStatus = LoginInfo.GetStatus(responseHtml);
            }

            switch (responseLoginStatus)
            {
                case LoginInfo.LoginStatus.Ok:
                    // The body is parsed again into a full LoginInfo so that SetUserInfo can store
                    // the feature flags and save the user data.
                    loginInfo = LoginInfo.Create(responseHtml);
                    SetUserInfo(loginInfo);
                    break;
                case LoginInfo.LoginStatus.AccountLocked:
                    Utils.ShowMessage(MessageResource.AccountLocked, IconType.Icon_Warning);
                    break;
                case LoginInfo.LoginStatus.PasswordChangeRequired:
                    Utils.ShowMessage(MessageResource.PasswordChangeRequired, IconType.Icon_Warning);
                    break;
                case LoginInfo.LoginStatus.LoginNotValid:
                case LoginInfo.LoginStatus.ZoneSwitchRequest:
                case LoginInfo.LoginStatus.SecondFactorAuthentication:
                default:
                    _logger.ExtendLog("CheckloginSecondFactor error: " + responseLoginStatus);
                    Utils.ShowMessage(MessageResource.OtpTokenIsNotValid, IconType.Icon_Warning);
                    // Rejected codes, zone switch requests and unknown answers all come back as
                    // SecondFactorAuthentication, so callers treat them as a bad code.
                    responseLoginStatus = LoginInfo.LoginStatus.SecondFactorAuthentication;
                    break;
            }

            #endregion //Login.aspx: response html

            return responseLoginStatus;
        }

        public static LoginInfo.LoginStatus CheckUserName(string address, string userName)
        {
            // Wrapped in a delegate that takes the zone address, so GetLoginStatus can run the
            // same check again against another address.
            Func<string, LoginInfo.LoginStatus> delegateFunction = zone => AttemptUsernameCheck(zone, userName, Constant.CheckUserNameUrlStr);
            return GetLoginStatus(address, delegateFunction);
        }

        public static LoginInfo.LoginStatus Checklogin(string address, string userName, string password)
        {
            // Always posts the password, even for SSO users; Init_AIFO then passes a placeholder
            // text as the password.
            Func<string, LoginInfo.LoginStatus> delegateFunction = zone => AttemptLogin(zone, userName, password, Constant.LoginUrlStr);
            return GetLoginStatus(address, delegateFunction);
        }

        private static LoginInfo.LoginStatus GetLoginStatus(string address, Func<string, LoginInfo.LoginStatus> statusDelegate)
        {
            // The first attempt uses the address the caller passed in.
            LoginInfo.LoginStatus loginStatus = statusDelegate(address);

            //if log is OK, then there will not be any zone switching.
            if (loginStatus == LoginInfo.LoginStatus.ZoneSwitchRequest)
            {
                // addressToUse is written by SetUserInfo(LoginInfo) when the server answers with a
                // zone switch. CleanUpAddress removes the scheme and any trailing slash so it can
                // be compared with the bare address.
                string addressToUse = CleanUpAddress(AIFOManager.GetAttribute(UserKey.addressToUse));
                // Only one retry is made. If the suggested address is the same as the one just
                // tried, the result is LoginNotValid instead.
                if (!string.Equals(address, addressToUse, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.ExtendLog("1st attempt on the zone switch: " + addressToUse);
                    loginStatus = statusDelegate(addressToUse);

                    switch (loginStatus)
                    {
                        case LoginInfo.LoginStatus.Ok: //if log is OK, then there will not be any zone switching.
                        case LoginInfo.LoginStatus.SingleSignOnRequired:
                        case LoginInfo.LoginStatus.OnetimePasswordWasEmailed:
                            _logger.ExtendLog("Zone switch: " + addressToUse);
                            // The new address is stored and saved, and the config is read again so
                            // that later requests use it. HaveNewAddress reports the move.
                            AIFOManager.SetAttribute(UserKey.Address, addressToUse);
                            AIFOManager.SaveRegister(true, true);
                            AIFOManager.CheckForRegistry();
                            AIFOManager.HaveNewAddress = true;
                            break;
                        case LoginInfo.LoginStatus.ZoneSwitchRequest:
                            // A second zone switch answer is not followed, so there are at most
                            // two requests.
                            loginStatus = LoginInfo.LoginStatus.LoginNotValid;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    loginStatus = LoginInfo.LoginStatus.LoginNotValid;
                }
            }

            if (loginStatus == LoginInfo.LoginStatus.Ok && !CheckVersion())
            {
                loginStatus = LoginInfo.LoginStatus.DoesNotMeetMinVersion;
            }

            return loginStatus;
        }

        private static LoginInfo.LoginStatus AttemptLogin(string address, string userName, string password, string url)
        {
            // The URL is the UseSSL value, then the address, then the page path, with no separator
            // added between them.
            string backEndPage = GetAttribute(ConfigKey.UseSSL) + address + url;

            Hashtable ht = new Hashtable(2);
            ht.Add("username", userName);
            ht.Add("password", password);

            //Call login with the current address first. This will give us the required zoneToUse (if updated)
            Response response = NorroRoHelper.CheckLogin(backEndPage, ht);

            _logger.ExtendLog("AttemptLogin response: " + response.Body);

            // A non-200 status or an empty body counts as a connection error, not a login failure.
            if (string.IsNullOrWhiteSpace(response.Body) || response.StatusCode != HttpStatusCode.OK)
            {
                return LoginInfo.LoginStatus.Error;
            }

            // A body with a <head> tag is an HTML page rather than login data, so it is treated as
            // an error.
            if (response.Body.IndexOf("<head>", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                LoginInfo loginInfo = LoginInfo.Create(response.Body);
                // Stores the flags and any zone address, and saves the user data, before the
                // status is returned. This is what GetLoginStatus relies on when it reads
                // addressToUse.
                SetUserInfo(loginInfo);
                return loginInfo.Status;
            }
            return LoginInfo.LoginStatus.Error;
        }

        private static LoginInfo.LoginStatus AttemptUsernameCheck(string address, string userName, string url)
        {
            string backEndPage = GetAttribute(ConfigKey.UseSSL) + address + url;
            LoginInfo.LoginStatus loginStatus;

            Hashtable ht = new Hashtable(1);
            ht.Add("username", userName);

            //Call login with the current address first. This will give us the required zoneToUse (if updated)
            Response response = NorroRoHelper.CheckLogin(backEndPage, ht);

            _logger.ExtendLog("AttemptUsernameCheck response: " + response.Body + " status code: " + response.StatusCode.ToString());

            // A 404 from the username check is reported as ZoneAndMoeOutOfSync, before any error
            // code or body is looked at.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                loginStatus = LoginInfo.LoginStatus.ZoneAndMoeOutOfSync;
            }
            else if (!string.IsNullOrWhiteSpace(response.ErrorCode))
            {
                // A server error code is shown to the user with the code filled into the message.
                Utils.ShowMessage(string.Format(MessageResource.PsaServerError, response.ErrorCode), IconType.Icon_Error);
                loginStatus = LoginInfo.LoginStatus.Error;
            }
            else if (response.StatusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Body) && response.Body.IndexOf("<head>", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                // Unlike AttemptLogin, this path only reads the status and stores no user info.
                loginStatus = LoginInfo.Create(response.Body).Status;

                if (loginStatus == LoginInfo.LoginStatus.Ok && !CheckVersion())
                {
                    loginStatus = LoginInfo.LoginStatus.DoesNotMeetMinVersion;
                }
            }
            else
            {
                loginStatus = LoginInfo.LoginStatus.Error;
            }

            return loginStatus;
        }

        /// <summary>
        /// Each of the listed keys must be in the table, because a missing key gives null and the
        /// ToString call then throws. Only the user data is saved.
        /// </summary>
        public static void SetUserInfo(Hashtable loginInfo)
        {
            #region Web UserInfo.aspx

            //blnSDModuleEnabled
            AIFOManager.SetAttribute(UserKey.blnSDModuleEnabled, loginInfo["servicedeskenabled"].ToString());

            //blnTechSchedEnabled
            AIFOManager.SetAttribute(UserKey.blnTechSchedEnabled, loginInfo["techschedenabled"].ToString());

            //blnProjectEnabled
            AIFOManager.SetAttribute(UserKey.blnProjectEnabled, loginInfo["projectenabled"].ToString());

            //blnAcctOwnPolicy
            AIFOManager.SetAttribute(UserKey.blnAcctOwnPolicy, loginInfo["accountonly"].ToString());

            //blnToDoEnabled
            AIFOManager.SetAttribute(UserKey.blnToDoEnabled, loginInfo["todoenabled"].ToString());

            //blnNotesEnabled
            AIFOManager.SetAttribute(UserKey.blnNotesEnabled, loginInfo["notesenabled"].ToString());

            //minVersion
            AIFOManager.SetAttribute(UserKey.minVersion, loginInfo["minversion"].ToString());

            //curVersion
            AIFOManager.SetAttribute(UserKey.curVersion, loginInfo["curversion"].ToString());

            //version
            AIFOManager.SetAttribute(UserKey.Version, AIFOManager.GetVersion());

            //save registry
            AIFOManager.SaveRegister(true, false);

            #endregion
        }

        public static void SetUserInfo(LoginInfo loginInfo)
        {
            // Each feature flag is stored as "Y" or "N" through SetBoolUserInfo.
            SetBoolUserInfo(UserKey.blnSDModuleEnabled, loginInfo.ModuleEnabled);
            SetBoolUserInfo(UserKey.blnTechSchedEnabled, loginInfo.TechScheduleEnabled);
            SetBoolUserInfo(UserKey.blnProjectEnabled, loginInfo.ProjectEnabled);
            SetBoolUserInfo(UserKey.blnAcctOwnPolicy, loginInfo.AccountOnly);
            SetBoolUserInfo(UserKey.blnToDoEnabled, loginInfo.ToDoEnabled);
            SetBoolUserInfo(UserKey.blnNotesEnabled, loginInfo.NotesEnabled);
            SetAttribute(UserKey.minVersion, loginInfo.MinimumVersion);
            SetAttribute(UserKey.curVersion, loginInfo.CurrentVersion);
            // The running assembly version is stored too, and CheckVersion compares it with the
            // two server versions above.
            SetAttribute(UserKey.Version, AIFOManager.GetVersion());

            //save registry
            if (loginInfo.Status == LoginInfo.LoginStatus.ZoneSwitchRequest)
            {
                SetAttribute(UserKey.addressToUse, loginInfo.AddressToUse);
            }
            else
            {
                SetAttribute(UserKey.addressToUse, string.Empty);
            }

            // Saves only the user data, and with it recalculates the query timeout.
            SaveRegister(true, false);
        }

        private static void SetBoolUserInfo(UserKey key, bool value)
        {
            // Boolean user flags are kept as the strings "Y" and "N".
            SetAttribute(key, value ? "Y" : "N");
        }

        public static string GetVersion()
        {
            if (_currentVersion == null)
            {
                _currentVersion = Assembly.LoadFrom(Assembly.GetExecutingAssembly().Location).GetName().Version.ToString(4);
            }
            return _currentVersion;
        }

        /// <summary>
        /// Called when a request runs past its timeout. It stops the timer and the progress bar,
        /// shuts down any open browser or request, and marks the timeout for the next empty import
        /// result.
        /// </summary>
        public static void KillProcess(ATTimer timer)
        {
            try
            {
                timer.Stop();

                AIFOManager.StopProgressRun();

                // Read by the import methods: an empty result after a timeout skips the "check
                // network" warning and clears this flag.
                _isTimeOut = true;
                _logger.BasicLog("The requested action has timed out.");

                if (timer.Browser != null)
                {
                    timer.Browser.Quit();
                }

                if (timer.Request != null)
                {
                    timer.Request.Quit();
                }
            }
            catch (Exception err)
            {
                _logger.ExtendLog("KillProcess Exception.");
                _logger.ErrorLog(err);
            }
            finally
            {
                // The timer is stopped again and IsItemProcess is cleared even when the cleanup
                // above throws, so later imports are not blocked. The timed-out message is shown
                // only for a get that the user started.
                timer.Stop();
                IsItemProcess = false;
                if (ThisAddIn.ManualGetItem)
                {
                    Utils.ShowMessage(MessageResource.TimedOut, IconType.Icon_Warning);
                    ThisAddIn.ManualGetItem = false;
                }
            }
        }

        public static bool CheckVersion()
        {
            // 格式暂定为 xxx.xxx.xxx.xxxx
            string assemblyVersion = GetAttribute(UserKey.Version);
            string minVersion = GetAttribute(UserKey.minVersion);
            // Being below the minimum blocks the login with a false result. Being below the
            // current version, checked next, only shows a warning and still returns true.
            if (!IsAssemblyVersionEqualOrGreaterThan(assemblyVersion, minVersion))
            {
                Utils.ShowMessage(MessageResource.NotMeetMinVersion + Environment.NewLine + Environment.NewLine
                                    + "Minimum version: " + minVersion + Environment.NewLine + "Installed version: " + assemblyVersion,
                                    IconType.Icon_Warning);
                _logger.BasicLog("Installed version is less than the minimum version: Minimum version: " + minVersion + ". Installed version: " + assemblyVersion + ". ");
                return false;
            }

            string curVersion = GetAttribute(UserKey.curVersion);
            if (!IsAssemblyVersionEqualOrGreaterThan(assemblyVersion, curVersion))
            {
                Utils.ShowMessage(MessageResource.NotCurVersion + Environment.NewLine + Environment.NewLine
                                    + "Current version: " + curVersion + Environment.NewLine + "Installed version: " + assemblyVersion,
                                    IconType.Icon_Warning);
                _logger.BasicLog("Installed version is less than most current version: Current version: " + curVersion + ". Installed version: " + assemblyVersion + ". ");
            }

            return true;
        }

        private static bool IsAssemblyVersionEqualOrGreaterThan(string assemblyVersion, string checkVersion)
        {
            bool result = true;
            if (!string.IsNullOrEmpty(assemblyVersion) && !string.IsNullOrEmpty(checkVersion))
            {
                string[] arr1 = assemblyVersion.Split(new char[] { '.' });
                string[] arr2 = checkVersion.Split(new char[] { '.' });
                for (int i = 0; i < arr2.Length; i++)
                {
                    int v1 = int.Parse(arr1[i]);
                    int v2 = int.Parse(arr2[i]);
                    if (v1 > v2)
                    {
                        break;
                    }
                    else if (v1 < v2)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        public static string GetAllURL(string url)
        {
            // A "?" counts only after position 0. With no query yet, "?" is added; with one, "&"
            // is added, so the username parameter always follows the right separator.
            if (url.IndexOf("?") > 0)
            {
                url = url + "&";
            }
            else
            {
                url = url + "?";
            }
            // For "/Get.aspx" this yields the UseSSL value, the stored address,
            // "/Get.aspx?username=", and then the stored username.
            url = AIFOManager.GetAttribute(ConfigKey.UseSSL) + AIFOManager.GetAttribute(UserKey.Address) + url + "username=" + AIFOManager.GetAttribute(UserKey.Username);
            return url;
        }


        /// <summary>
        /// Works like GetAllURL but adds the configured Version parameter instead of the username.
        /// </summary>
        public static string GetURL(string url)
        {
            if (url.IndexOf("?") > 0)
            {
                url = url + "&";
            }
            else
            {
                url = url + "?";
            }
            url = AIFOManager.GetAttribute(ConfigKey.UseSSL) + AIFOManager.GetAttribute(UserKey.Address) + url + "version=" + AIFOManager.GetAttribute(ConfigKey.Version);
            return url;
        }


        public static string GetShortURL(string url)
        {
            // Adds no query part, only the UseSSL value and the address in front of the path.
            url = AIFOManager.GetAttribute(ConfigKey.UseSSL) + AIFOManager.GetAttribute(UserKey.Address) + url;
            return url;
        }

        /// <summary>
        /// Verify whether the Calendar refresh is checked
        /// </summary>
        /// <returns></returns>
        /// 
        public static bool VerifyCalendarRefresh()
        {
            // An empty setting counts as enabled; only a value that reads as false blocks the
            // call. The progress bar is stopped here, so callers only need to return.
            if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.CalRefresh)) && AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) == false)
            {
                Utils.ShowMessage(MessageResource.CalendarDisabled, IconType.Icon_Info);
                _logger.BasicLog("Did not get Appointments due to Calendar Integration being disabled.");
                AIFOManager.StopProgressRun();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Verify whether the Contact refresh is checked
        /// </summary>
        /// <returns></returns>
        public static bool VerifyContactRefresh()
        {
            // Uses the same rule as VerifyCalendarRefresh, applied to the contact setting.
            if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.ConRefresh)) && AIFOManager.GetBoolAttribute(ConfigKey.ConRefresh) == false)
            {
                Utils.ShowMessage(MessageResource.ContactDisabled, IconType.Icon_Info);
                _logger.BasicLog("Did not Get Contacts due to Contact Integration being disabled.");
                AIFOManager.StopProgressRun();
                return false;
            }
            return true;
        }

        public static string CleanUpAddress(string address)
        {
            if (!string.IsNullOrEmpty(address))
            {
                int index = address.IndexOf("://");
                if (index > 1)
                {
                    address = address.Substring(index + 3);
                }

                if (address.Substring(address.Length - 1) == "/")
                {
                    address = address.Substring(0, address.Length - 1);
                }
            }
            return address;
        }

        #region Methods

        //Stop the shared progress bar
        public static void StopProgressRun()
        {
            // Stops the bar only while it is running, so it is safe to call repeatedly from any
            // step.
            if (ProgressRun.IsRunning)
            {
                ProgressRun.Stop();
            }
        }

        public static void EnableCalendarAutoImportTimer(bool enable)
        {
            try
            {
                if (enable)
                {
                    // Only positive values below the floor are raised to it. Zero or negative
                    // values pass to the timer as they are.
                    if (TimerInterval > 0 && TimerInterval < Constant.DetectInterval)
                    {
                        TimerInterval = Constant.DetectInterval;
                    }
                    // Each tick of the timer calls BackGroundCalendarItemTimer.
                    _calRefreshTimer = new ATTimer(TimerInterval, BackGroundCalendarItemTimer);
                }
                else
                {
                    // Stopping before any timer exists throws, and the empty catch below swallows
                    // that, so disabling never reports an error.
                    _calRefreshTimer.Stop();
                }
            }
            catch
            {
            }
        }

        //Export norroro data into outlook contacts
        public static void ImportContacts(string url, bool isReset, bool isOwner)
        {
            // Returns at once when the contact setting is explicitly turned off.
            if (!VerifyContactRefresh())
                return;
            // Only one contact or calendar import may run at a time. The busy warning appears only
            // for a user-started get that is not a queued sync.
            if (IsItemProcess)
            {
                if (!IsSyncContact && ThisAddIn.ManualGetItem)
                {
                    Utils.ShowMessage(MessageResource.GetItemIsProcess, IconType.Icon_Warning);
                }
                return;
            }
            // Set before the network call and cleared in finally, also when the import throws. If
            // the request times out, KillProcess also clears it.
            IsItemProcess = true;
            try
            {
                // The query always carries the username. RequestType, Reset and AccountOwnerOnly
                // are added only when they apply.
                string urlGetContacts = GetAllURL(url);
                if (ThisAddIn.GetDataRequestType.Length > 0)
                {
                    urlGetContacts += "&RequestType=" + ThisAddIn.GetDataRequestType;
                }
                if (isReset)
                {
                    urlGetContacts += "&Reset=TRUE";
                }
                if (isOwner)
                {
                    urlGetContacts += "&AccountOwnerOnly=TRUE";
                }
                // Blocks until the server answers. The progress bar is then stopped whatever the
                // result.
                string xmlContacts = NorroRoHelper.ImportNorroroItems(urlGetContacts);
                AIFOManager.StopProgressRun();
                AIFOManager._logger.ExtendLog("import contacts:" + xmlContacts);
                if (string.IsNullOrWhiteSpace(xmlContacts))
                {
                    // The network warning is shown only for a user-started get that did not just
                    // time out. Otherwise the timeout flag is cleared so the next empty answer is
                    // judged fresh.
                    if (!_isTimeOut && ThisAddIn.ManualGetItem)
                    {
                        Utils.ShowMessage(MessageResource.CheckNetWork, IconType.Icon_Warning);
                    }
                    else
                    {
                        _isTimeOut = false;
                    }
                    AIFOManager._logger.BasicLog("Get nothing from connecting to Norroro.");
                }
                else if (xmlContacts.StartsWith("<?xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    OutlookHelper.ImportContacts(xmlContacts);
                }
                else if (xmlContacts.IndexOf("NOREC") > -1)
                {
                    AIFOManager._logger.BasicLog("There were no Contact changes detected since the last Get.");
                    AIFOManager._logger.ExtendLog("Return string from Norroro: " + xmlContacts);
                }
                else
                {
                    AIFOManager._logger.BasicLog("Get Contacts was unable to complete due to an error");
                    AIFOManager._logger.ExtendLog("Return string from Norroro: " + xmlContacts);
                }
            }
            finally
            {
                IsItemProcess = false;
            }
        }

        //Export norroro action types into AIFO
        public static void ImportActionTypes(string url)
        {
            // The table is rebuilt before the request, so a failed fetch leaves it empty rather
            // than stale. This import does not check or set IsItemProcess.
            ActionTypeTable = new Hashtable();
            string urlGetActionTypes = AIFOManager.GetAllURL(url) + "&GetActions=true";
            if (ThisAddIn.GetDataRequestType.Length > 0)
            {
                urlGetActionTypes += "&RequestType=" + ThisAddIn.GetDataRequestType;
            }
            string xmlActionTypes = NorroRoHelper.ImportNorroroItems(urlGetActionTypes);
            AIFOManager._logger.ExtendLog("ImportActionTypes:" + xmlActionTypes);
            // A null or empty answer is handled like the other imports: a warning for a
            // user-started get, otherwise the timeout flag is cleared.
            if (xmlActionTypes == null || xmlActionTypes.Length == 0)
            {
                if (!_isTimeOut && ThisAddIn.ManualGetItem)
                {
                    Utils.ShowMessage(MessageResource.CheckNetWork, IconType.Icon_Warning);
                }
                else
                {
                    _isTimeOut = false;
                }
                AIFOManager._logger.BasicLog("Get nothing from connecting to Norroro.");
                return;
            }

            //  No results handling
            if (xmlActionTypes.StartsWith("<AIFODATA />", StringComparison.InvariantCultureIgnoreCase))
            {
                AIFOManager._logger.BasicLog("Get Action Types was selected, but no results were returned form Norroro.");
                return;
            }

            XmlDomHelper helper = new XmlDomHelper(xmlActionTypes);
            // Each action type node adds a name-to-objectid entry. Hashtable.Add throws on a
            // repeated or null name; the catch logs that entry and continues, so the first
            // objectid for a name is kept.
            IEnumerator enumeratorActionType = (helper.ReadNodes<ActionType>("//actiontypes")).GetEnumerator();
            while (enumeratorActionType.MoveNext())
            {
                try
                {
                    ActionType current = (ActionType)enumeratorActionType.Current;
                    AIFOManager.ActionTypeTable.Add(current.GetAttribute("name"), current.GetAttribute("objectid"));
                }
                catch (Exception e)
                {
                    _logger.ErrorLog(e);
                }
            }
        }

        //Export norroro data into outlook calendar items
        public static void ImportCalendarItems(string url, DateTime startDate, DateTime endDate)
        {
            // Returns at once when the calendar setting is explicitly turned off.
            if (!VerifyCalendarRefresh())
            {
                return;
            }
            // Shares the IsItemProcess guard with ImportContacts, so a calendar import cannot
            // start while a contact import runs, and the other way round.
            if (IsItemProcess)
            {
                if (!IsSyncCalendarItem && ThisAddIn.ManualGetItem)
                {
                    Utils.ShowMessage(MessageResource.GetItemIsProcess, IconType.Icon_Warning);
                }
                return;
            }
            IsItemProcess = true;
            try
            {
                string urlGetCalendarItems = GetAllURL(url);
                // Requests appointments, service calls and to-dos for the range. Both dates are
                // sent as date only, in yyyy-MM-dd form.
                string url2 = string.Format("{0}&GetAppointments=true&GetServiceCalls=true&GetToDos=true&StartDate={1:yyyy-MM-dd}&EndDate={2:yyyy-MM-dd}", urlGetCalendarItems, startDate, endDate);
                if (ThisAddIn.GetDataRequestType.Length > 0)
                {
                    url2 += "&RequestType=" + ThisAddIn.GetDataRequestType;
                }
                // Blocks until the server answers. The progress bar is then stopped whatever the
                // result.
                string xmlCalendarItems = NorroRoHelper.ImportNorroroItems(url2);
                AIFOManager.StopProgressRun();

                _logger.ExtendLog("import calendaritems:" + xmlCalendarItems);

                if (string.IsNullOrWhiteSpace(xmlCalendarItems))
                {
                    // Follows the same timeout and manual-get rule as the other imports.
                    if (!_isTimeOut && ThisAddIn.ManualGetItem)
                    {
                        Utils.ShowMessage(MessageResource.CheckNetWork, IconType.Icon_Warning);
                    }
                    else
                    {
                        _isTimeOut = false;
                    }
                    _logger.BasicLog("Get nothing from connecting to Norroro.");
                }
                else if (xmlCalendarItems.StartsWith("<AIFODATA>", StringComparison.InvariantCultureIgnoreCase)) //  Handle results
                {
                    //Save checking time
                    AIFOManager.SetAttribute(ConfigKey.CalLastImportDate, DateTime.Now.ToString("s"));
                    // The last import time, in sortable "s" format, is saved with the config
                    // before the items are written to Outlook.
                    AIFOManager.SaveRegister(false, true);
                    // Sets when the next scheduled import is due; StartCalendarItemTimer compares
                    // that time with DateNextApptImportDate.
                    Utils.SetNextApptImportDate();
                    OutlookHelper.SaveCalendarItems(startDate, endDate, xmlCalendarItems);
                }
                else if (xmlCalendarItems.StartsWith("<AIFODATA />", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "<AIFODATA />" does not match the earlier "<AIFODATA>" test, since a space
                    // follows the name, so an empty result reaches this branch.
                    _logger.BasicLog("Get Calendar Items was selected, but no appointments were found in Norroro for the specified time period, " + startDate.ToString("s") + " through " + endDate.ToString("s"));
                }
                else if (xmlCalendarItems.StartsWith("<NEWDATASET />", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An empty NEWDATASET element is logged as a data provider error on the
                    // server.
                    _logger.BasicLog("ERROR at Norroro:  Requested DataProvider not found. Download failed.");
                }
                else
                {
                    _logger.BasicLog("Download from norroro failed.");
                }
            }
            finally
            {
                IsItemProcess = false;
            }
        }

        public static void DisplayConfirmForm()
        {
            // A new confirm form is created and shown modally on each call.
            _formConfirm = new FrmConfirm();
            _formConfirm.ShowDialog();
        }

        //Initialize task
        public void Init_AIFO()
        {
            try
            {
                // With no registry data the user must enter settings first, so the options dialog
                // opens modally and no login is tried.
                if (IsRegistry == false)
                {
                    AIFOManager.StopProgressRun();
                    DisplayOptionForm(true);
                }
                else
                {
                    // SSO users have no stored password, so a placeholder text is posted in its
                    // place.
                    string password = GetBoolAttribute(UserKey.UsesSSO) ? "[uses sso]" : AIFOManager.GetAttribute(UserKey.Password);
                    LoginInfo.LoginStatus status = Checklogin(AIFOManager.GetAttribute(UserKey.Address), AIFOManager.GetAttribute(UserKey.Username), password);
                    // Statuses with no case here, such as ZoneSwitchRequest or
                    // ZoneAndMoeOutOfSync, leave IsAddInDisabled as it was.
                    switch (status)
                    {
                        case LoginInfo.LoginStatus.Ok:
                            IsAddInDisabled = false;

                            LoginInfo loginInfo = LoginInfo.Instance;
                            // Even after a successful login, too many sessions disables the add-in
                            // again.
                            if (loginInfo != null && loginInfo.HasTooManySessions)
                            {
                                AIFOManager._logger.BasicLog("User has too many sessions running.");
                                Utils.ShowMessage(MessageResource.HasTooManySessions, IconType.Icon_Error);
                                IsAddInDisabled = true;
                            }
                            break;
                        case LoginInfo.LoginStatus.LoginNotValid:
                            IsAddInDisabled = true;
                            StopProgressRun();
                            Utils.ShowMessage(MessageResource.LoginInforNotBeVerified, IconType.Icon_Warning);
                            // Opens the options dialog modally so the user can correct the login
                            // details.
                            DisplayOptionForm(true);
                            break;
                        case LoginInfo.LoginStatus.ModuleNotLoaded:
                            _logger.BasicLog("MS Outlook Extension module is not enabled. ");
                            Utils.ShowMessage(MessageResource.NoLicensed, IconType.Icon_Warning);
                            IsAddInDisabled = true;
                            break;
                        case LoginInfo.LoginStatus.PasswordChangeRequired:
                            _logger.BasicLog("MS Outlook Extension can't be loaded because the user's password expired.");
                            Utils.ShowMessage(MessageResource.PasswordChangeRequired, IconType.Icon_Warning);
                            IsAddInDisabled = true;
                            break;
                        case LoginInfo.LoginStatus.SecondFactorAuthentication:
                        case LoginInfo.LoginStatus.OnetimePasswordWasEmailed:
                            _logger.BasicLog("Requiring a second factor authentication...");
                            // The add-in is enabled only when the second-factor dialog reports
                            // success.
                            IsAddInDisabled = !ShowSecondFactorDialog(AIFOManager.GetAttribute(UserKey.Address),
                                                                    GetAttribute(UserKey.Username),
                                                                    GetAttribute(UserKey.Password),
                                                                    status == LoginInfo.LoginStatus.OnetimePasswordWasEmailed);
                            break;
                        case LoginInfo.LoginStatus.AccountLocked:
                            _logger.BasicLog("MS Outlook Extension can't be loaded as the account is locked.");
                            Utils.ShowMessage(MessageResource.AccountLocked, IconType.Icon_Warning);
                            IsAddInDisabled = true;
                            break;
                        case LoginInfo.LoginStatus.SingleSignOnRequired:
                            _logger.BasicLog("Single Sign-on Required.");
                            _norroroHelper = new NorroRoHelper();
                            _norroroHelper.NavigateToSingleSignon();
                            IsAddInDisabled = true; // so this wouldn't be shown too many times
                            break;
                        case LoginInfo.LoginStatus.Error:
                            _logger.BasicLog("MS Outlook Extension can't be loaded because there was an error connecting to Norroro. ");
                            Utils.ShowMessage(MessageResource.NotLoadAIFO, IconType.Icon_Warning);
                            IsAddInDisabled = true;
                            break;
                        // CheckVersion has already shown the version warning, so the only step
                        // here is to disable the add-in.
                        case LoginInfo.LoginStatus.DoesNotMeetMinVersion:
                            IsAddInDisabled = true;
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception in the login flow is logged, and IsAddInDisabled keeps whatever
                // value it had.
                _logger.ExtendLog("Init_AIFO Exception.");
                _logger.ErrorLog(err);
            }
        }

        //Display Option form
        public void DisplayOptionForm(bool modal)
        {
            // A new form is made only when none exists or the last one was disposed.
            if (_formOption == null || _formOption.IsDisposed == true)
            {
                _formOption = new FrmOption();
            }

            if (modal == true)
            {
                // Modal display blocks the caller. Otherwise the form is shown modeless and
                // brought to the front.
                _formOption.ShowDialog();
            }
            else
            {
                _formOption.Show();
                _formOption.Activate();
            }
        }

        //Display About
        public void DisplayAboutForm()
        {
            // Reuses the About form until it is disposed and always shows it modally.
            if (_formAbout == null || _formAbout.IsDisposed == true)
            {
                _formAbout = new FrmAbout();
            }
            _formAbout.ShowDialog();
        }

        public void Navigate(Menu menu, OlMail mail)
        {
            // A new helper is created for each navigation.
            NorroRoHelper at = new NorroRoHelper();
            at.Navigate(menu, mail);
        }

        public void GetUrlOfGetItemFromNorroro()
        {
            // Reads the general settings and the menu entries from the same config section as
            // CheckForRegistry.
            XmlDomHelper helper = new XmlDomHelper(Utils.GetConfigSection("MS_Outlook_Extension"));
            DomNode generalAppSettings = helper.ReadNode<DomNode>("/MS_Outlook_Extension/GeneralAppSettings");
            if (generalAppSettings != null && generalAppSettings.GetAttributes().Count > 0)
            {
                // The constants are reset from the general settings before the menu loop reads
                // Constant.MenuLinkTable.
                Constant.ResetConstant(generalAppSettings);
            }

            List<Menu> menuList = helper.ReadNodes<Menu>("//Menu");

            // Without general settings no menu URL is set, so the URL properties keep their
            // earlier values.
            if (generalAppSettings == null || generalAppSettings.GetAttributes().Count == 0)
            {
                _logger.ExtendLog("Read menu list from local is wrong");
                return;
            }
            IEnumerator enumeratorMenu = menuList.GetEnumerator();
            while (enumeratorMenu.MoveNext())
            {
                Menu current = (Menu)enumeratorMenu.Current;
                // Menu names are matched without regard to case. ConnectUrl is used as a key into
                // Constant.MenuLinkTable, and a key missing from the table gives null, which makes
                // ToString throw.
                if (!string.IsNullOrEmpty(current.GetAttribute("Name")))
                {
                    if (current.GetAttribute("Name").Equals("GetContact", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        ContactUrl = Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString();
                    }

                    if (current.GetAttribute("Name").Equals("AddAppointmentToAT", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        // The Add menu URLs go through Utils.TrimUrl, while the Get URLs are
                        // stored as they are.
                        AddAppUrl = Utils.TrimUrl(Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString());
                    }

                    if (current.GetAttribute("Name").Equals("AddToDoToAT", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        AddTodoUrl = Utils.TrimUrl(Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString());
                    }

                    if (current.GetAttribute("Name").Equals("AddContactToAT", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        AddContactUrl = Utils.TrimUrl(Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString());
                    }

                    if (current.GetAttribute("Name").Equals("AddContactNoteToAT", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        AddContactNoteUrl = Utils.TrimUrl(Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString());
                    }

                    if (current.GetAttribute("Name").Equals("AddContactNoteFromEmail", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        AddContactNoteFromEmailUrl = Utils.TrimUrl(Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString());
                    }

                    if (current.GetAttribute("Name").Equals("AddServiceCallToAT", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        AddSerUrl = Utils.TrimUrl(Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString());
                    }

                    if (current.GetAttribute("Name").Equals("GetCalendar", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(current.GetAttribute("ConnectUrl")))
                    {
                        // The calendar URL is used for both calendar items and action types.
                        string calendarUrl = Constant.MenuLinkTable[current.GetAttribute("ConnectUrl")].ToString();

                        CalendarItemUrl = calendarUrl;
                        ActionTypeUrl = calendarUrl;
                    }

                    if (current.GetAttribute("Name").Equals("SendCalendar", StringComparison.OrdinalIgnoreCase))
                    {
                        // The width comes from DisplayWidth and the height from the attribute
                        // named DispalyHeight. int.Parse throws if either is missing or not a
                        // number.
                        SendCalendarDisplayWidth = int.Parse(current.GetAttribute("DisplayWidth"));
                        SendCalendarDisplayHeight = int.Parse(current.GetAttribute("DispalyHeight"));
                    }

                    if (current.GetAttribute("Name").Equals("SendContact", StringComparison.OrdinalIgnoreCase))
                    {
                        SendContactDisplayWidth = int.Parse(current.GetAttribute("DisplayWidth"));
                        SendContactDisplayHeight = int.Parse(current.GetAttribute("DispalyHeight"));
                    }
                }
            }
        }

        public void SendContacts(string url)
        {
            if (!VerifyContactRefresh())
            {
                return;
            }
            // The source marker fromPage=ExtOL is added to the URL after the version parameter.
            string urlSendContacts = AIFOManager.GetURL(url) + "&fromPage=ExtOL";
            string elementStr = OutlookHelper.GetSelectedContacts();

            // Nothing is sent when no contact is selected in Outlook.
            if (string.IsNullOrEmpty(elementStr))
            {
                Utils.ShowMessage(MessageResource.SelectContact, IconType.Icon_Warning);
                AIFOManager._logger.BasicLog("No contact data was detected for the attempted Send Contacts. Data: " + elementStr);
                return;
            }

            _logger.ExtendLog("send contacts:" + elementStr);
            // The stored username and password are posted along with the contact data.
            Hashtable hash = new Hashtable();
            hash.Add("username", AIFOManager.GetAttribute(UserKey.Username));
            hash.Add("password", AIFOManager.GetAttribute(UserKey.Password));

            NorroRoHelper ATHelper = new NorroRoHelper();
            ATHelper.NavigateSendContacts(urlSendContacts, hash, elementStr);
        }

        public void SendCalendarItems(string url, string requestType)
        {
            if (!VerifyCalendarRefresh())
            {
                return;
            }

            string xmlSendCalendarItems = OutlookHelper.GetSelectedCalendarItems();

            // Nothing is sent when no calendar item is selected.
            if (xmlSendCalendarItems.Length == 0)
            {
                Utils.ShowMessage(MessageResource.SelectAppt, IconType.Icon_Warning);
                return;
            }

            _logger.ExtendLog("send calendaritems:" + xmlSendCalendarItems);
            string urlSendCalendarItems = AIFOManager.GetURL(url);
            Hashtable hash = new Hashtable();
            // Here fromPage is sent as a form field, not in the URL as SendContacts does.
            hash.Add("fromPage", "ExtOL");

            NorroRoHelper ATHelper = new NorroRoHelper();
            ATHelper.NavigateSendCalendar(urlSendCalendarItems, hash, requestType, xmlSendCalendarItems);
        }

        #endregion

        #region Tools method

        /// <summary>
        /// Key names come from the enum member names, so renaming an enum member changes which
        /// stored attribute is read or written.
        /// </summary>
        public static string GetAttribute(UserKey key)
        {
            return UserInfo.GetAttribute(key.ToString());
        }

        public static bool GetBoolAttribute(UserKey key)
        {
            return UserInfo.GetBoolAttribute(key.ToString());
        }

        public static void SetAttribute(UserKey key, string value)
        {
            UserInfo.SetAttribute(key.ToString(), value);
        }


        public static void SetAttribute(UserKey key, bool value)
        {
            UserInfo.SetAttribute(key.ToString(), value);
        }

        /// <summary>
        /// The ConfigKey accessors work on ConfigInfo just as the UserKey ones work on UserInfo.
        /// </summary>
        public static string GetAttribute(ConfigKey key)
        {
            return ConfigInfo.GetAttribute(key.ToString());
        }

        public static bool GetBoolAttribute(ConfigKey key)
        {
            return ConfigInfo.GetBoolAttribute(key.ToString());
        }

        public static int GetIntegerAttribute(ConfigKey key)
        {
            // Falls back to 0 when the setting is missing or not a whole number.
            return GetIntegerAttribute(key, 0);
        }

        public static int GetIntegerAttribute(ConfigKey key, int defaultValue)
        {
            int value;
            // A missing, empty or non-numeric value gives the default. For example, "abc" with
            // default 5 returns 5.
            if (!int.TryParse(GetAttribute(key), out value))
            {
                value = defaultValue;
            }
            return value;
        }

        public static void SetAttribute(ConfigKey key, string value)
        {
            ConfigInfo.SetAttribute(key.ToString(), value);
        }

        public static void SetAttribute(ConfigKey key, bool value)
        {
            ConfigInfo.SetAttribute(key.ToString(), value);
        }

        private static void SetTimerInterval()
        {
            // QueryTimeOut must be numeric text, or double.Parse throws to the caller. A value of
            // 30 inside the allowed range gives 30000 milliseconds; a value at or below the
            // minimum uses the minimum.
            double queryTimeoutInSeconds = double.Parse(AIFOManager.GetAttribute(ConfigKey.QueryTimeOut));

            if (queryTimeoutInSeconds > Constant.MaxQueryTimeOut)
                TimeOutInterval = Constant.MaxQueryTimeOut * 1000; // milliseconds = seconds * 1000
            else if (queryTimeoutInSeconds <= Constant.MinQueryTimeOut)
                TimeOutInterval = Constant.MinQueryTimeOut * 1000; // milliseconds = seconds * 1000
            else
                TimeOutInterval = queryTimeoutInSeconds * 1000; // milliseconds = seconds * 1000
        }

        private static void BackGroundCalendarItemTimer(ATTimer timer)
        {
            // Runs the sync on its own background thread, so the timer callback returns at once
            // and the thread does not keep the process alive at exit.
            Thread th = new Thread(StartCalendarItemTimer);
            th.IsBackground = true;
            th.Start();
        }

        private static void StartCalendarItemTimer()
        {
            try
            {
                // Nothing is synced while Outlook works offline.
                if (Globals.ThisAddIn.Application.Session.Offline)
                {
                    _logger.ExtendLog("Outlook is work offline, the automatic sync don't work at the moment.");
                    return;
                }

                // A scheduled import needs the interval setting on, its due time passed and no
                // import running. The request type is set to the system value first.
                if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval) && DateTime.Now > DateNextApptImportDate && IsItemProcess == false)
                {
                    DateTime nowDate = DateTime.Now;
                    DateTime startDate = Utils.GetCalendarImportStartDate(nowDate);
                    DateTime endDate = Utils.GetCalendarImportEndDate(nowDate);

                    ThisAddIn.GetDataRequestType = Constant.RequestSystem;
                    ImportCalendarItems(CalendarItemUrl, startDate, endDate);
                }
                else if (!IsItemProcess && IsSyncCalendarItem)
                {
                    DateTime nowDate = DateTime.Now;
                    DateTime startDate = Utils.GetCalendarImportStartDate(nowDate);
                    DateTime endDate = Utils.GetCalendarImportEndDate(nowDate);

                    ThisAddIn.GetDataRequestType = Constant.RequestSystem;
                    ImportCalendarItems(CalendarItemUrl, startDate, endDate); // calendar import
                    IsSyncCalendarItem = false;
                }
                // Runs after the calendar step. The calendar import's finally block has cleared
                // IsItemProcess by then, so both can run in one tick.
                if (!IsItemProcess && IsSyncContact)
                {
                    var isOwner = AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn);
                    ThisAddIn.GetDataRequestType = Constant.RequestSystem;
                    // do not reset
                    ImportContacts(ContactUrl, false, isOwner);
                    IsSyncContact = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here, because the background thread has no caller to
                // receive them.
                _logger.ExtendLog("StartCalendarItemTimer Exception");
                _logger.ErrorLog(ex);
            }
        }

        #endregion
    }


}
