/*
 * Options dialog for the add-in. The Login tab runs a two-step sign-in: username and address
 * first, then password, or a reset panel when single sign-on is stored. The Calendar, Contacts and
 * Advanced tabs edit sync, logging and timeout settings. On load, SetInitFormDisplay copies stored
 * AIFOManager attributes into the controls, and the checkbox and combo handlers then enable or
 * grey out the dependent controls. A successful login goes through ValidLogin, which saves the
 * user fields and unlocks the OK button; until then TabControl1_Selecting keeps the user on the
 * Login tab. CmdOK_Click validates, compares against storage with CheckOptionChanged, re-checks
 * changed credentials, saves through SaveFormValues, and then either reloads the menu and calendar
 * timer or disables the add-in and asks for a restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using EvnoVel.Browsers;


namespace EvnoVel
{
    /// <SUMMARY>
    /// This window lets the user set up their Norroro username and password, set preferences for how
    /// the contact list is refreshed, and view the log file.
    /// </SUMMARY>
    public class FrmOption : Form
    {
        /// <summary>
        /// Static, so every instance of the form logs under this one type.
        /// </summary>
        private static Logger _logger = new Logger(typeof(FrmOption));
        /// <summary>
        /// Only ButtonLogin_Click and CmdOK_Click assign this. It is true when the entered
        /// credentials differ from the stored ones, or, after a 2FA login, when the username
        /// changed. CmdOK_Click reads it to choose between reloading the menu and
        /// ResetAndRequestRestart, even when no other option changed.
        /// </summary>
        bool _isChangeLoginInfo;
        /// <summary>
        /// Empty means no user was stored when the form opened, and in that case
        /// ClearOutUserProperties does nothing.
        /// </summary>
        private string _oldUserName = string.Empty;
        /// <summary>
        /// Set only in ValidLogin. SetInitFormDisplay reads it, together with
        /// AIFOManager.IsRegistry, to decide whether to fetch the action type list.
        /// </summary>
        private bool _hasValidConnection; //Must have a valid connection to enable the rest of the controls.

        /// <summary>
        /// EnableLoginPanel moves every login panel to this spot when it shows it. The designer
        /// lays the three panels out at different heights, so this makes them share one place on
        /// the tab.
        /// </summary>
        private Point _panelLocationOnLoginTab = new Point(0, 12);

        /// <summary>
        /// The values follow the order the designer adds pages to tabControl1: Calendar (tabPage2)
        /// is 0, Contacts 1, Advanced 2, Login (tabPage1) 3. Casting a member therefore gives that
        /// page's SelectedIndex, and reordering the pages in InitializeComponent breaks the
        /// mapping.
        /// </summary>
        private enum TabIndexes
        {
            Calendar,
            Contacts,
            Advance,
            Login
        }

        /// <SUMMARY>
        /// Stored the index currently being deselected. This object is used to
        /// prevent the selection of other tabs until login is validated.
        /// </SUMMARY>
        private int _deselectingTabIndex = -1;
        /// <summary>
        /// True once the second-factor dialog succeeded in ButtonLogin_Click, and reset at the
        /// start of each login attempt. It makes CheckOptionChanged report a change on its own, and
        /// lets CmdOK_Click skip its own credential check.
        /// </summary>
        private bool _is2FAEntered;
        /// <summary>
        /// True when a 2FA login used a username different from a non-blank stored one. CmdOK_Click
        /// copies it into _isChangeLoginInfo.
        /// </summary>
        private bool _is2FAUsernameChanged;
        /// <summary>
        /// Loaded from the stored UsesSSO flag. While it is true, CmdOK_Click accepts a blank
        /// password and the load shows the reset panel; ButtonResetLogin_Click clears it.
        /// </summary>
        private bool _usesSSO;

        /// <summary>
        /// Only builds the controls; stored values are read later, in FrmOption_Load.
        /// </summary>
        public FrmOption()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finishes a successful login; it is public, so it can be called outside the login
        /// buttons. needToRemoveAllIE is true only when the user agreed to close open browser
        /// sessions, and usesSSO locks the login panel. SaveFormValues(true) must run before
        /// SetInitFormDisplay, because the reload puts stored values back into every control and
        /// would otherwise overwrite what the user typed. IsRegistry and _hasValidConnection are
        /// set after that reload, so the reload inside this call still sees their earlier values
        /// when it decides whether to fill the action type list.
        /// </summary>
        public void ValidLogin(bool needToRemoveAllIE, bool usesSSO)
        {
            AIFOManager.IsAddInDisabled = false;

            _usesSSO = usesSSO;

            if (usesSSO)
            {
                // Once logged in, cannot go back to make changes. Log in again if need to change anything.
                panelLogin.Enabled = false;
            }

            // A new address reported by the manager replaces the typed one before it is saved. The
            // flag is cleared so the replacement applies only once.
            if (AIFOManager.HaveNewAddress)
            {
                txtAddress.Text = AIFOManager.GetAttribute(UserKey.Address);
                AIFOManager.HaveNewAddress = false;
            }

            SaveFormValues(true);
            Utils.ShowMessage(MessageResource.ValidLogin, IconType.Icon_Info);

            if (needToRemoveAllIE)
            {
                Browser.RemoveAll();
            }

            ThisAddIn.GetDataRequestType = Constant.RequestSystem;

            SetInitFormDisplay();
            // Re-enabled here so the two refresh checkboxes are usable after a login, whatever
            // state they were in before.
            chkCalRefresh.Enabled = true;
            chkConRefresh.Enabled = true;

            //Show the menu commands but don't reload.
            AIFOManager.IsRegistry = true;

            _hasValidConnection = true;

            //Now that login is validated and config info sent to Norroro, enable the rest of the controls.
            cmdOK.Enabled = true;

            Globals.ThisAddIn.ReloadRibbon();
        }

        /// <summary>
        /// Fills the controls from storage, then picks which login panel to show. With no stored
        /// registration, it sets the default address, leaves the calendar combos unselected,
        /// disables OK and jumps to the Login tab; otherwise it re-reads the login fields. Every
        /// failure is logged and swallowed, so the form still opens.
        /// </summary>
        private void FrmOption_Load(object sender, EventArgs e)
        {
            try
            {
                _logger.ExtendLog("FrmOption_Load.");
                SetInitFormDisplay();
                // The login name at form open is kept so ClearOutUserProperties can tell whether
                // the domain changed after a save.
                _oldUserName = AIFOManager.GetAttribute(UserKey.Username);

                if (!AIFOManager.IsRegistry)
                {
                    // Constant.ConAutRoot is the address offered to a user with no stored
                    // registration.
                    txtAddress.Text = Constant.ConAutRoot;
                    
                    //Leave cmdOK button disabled until connection to Norroro is validated.
                    cmdOK.Enabled = false;
                    
                    txtUserName.Focus();
                    
                    //Default calendar settings
                    cboCalendarItemType.SelectedIndex = -1;
                    // With -1 the combos have no selection, so the user must choose; CmdOK_Click
                    // rejects a missing unit while the interval checkbox is ticked.
                    cboCalendarUpdateUnit.SelectedIndex = -1;
                    txtCalendarUpdateInterval.Text = "0";

                    //Switch to the login screen.  There's no other reason for them to be here.
                    tabControl1.SelectedIndex = (int)TabIndexes.Login; 
                }
                else
                {
                    txtUserName.Text = AIFOManager.GetAttribute(UserKey.Username);
                    txtPassword.Text = AIFOManager.GetAttribute(UserKey.Password);
                    txtAddress.Text = AIFOManager.GetAttribute(UserKey.Address);
                    // This flag decides below whether the reset panel or the username panel is
                    // shown.
                    _usesSSO = AIFOManager.GetBoolAttribute(UserKey.UsesSSO);
                }

                // Brings the Continue and Login buttons in line with the text boxes as they now
                // stand.
                CheckContinueButton();
                CheckLoginButton();
                
                //If login is invalid (e.g. user deemed wholly inactive in Norroro), go back to login screen.
                if (AIFOManager.IsAddInDisabled)
                {
                    cmdOK.Enabled = false;
                    tabControl1.SelectedIndex = (int)TabIndexes.Login;
                }

                if (_usesSSO)
                {
                    EnableLoginPanel(panelReset);
                    buttonResetLogin.Focus();
                }
                else
                {
                    EnableLoginPanel(panelLogin);
                    txtUserName.Focus();
                }
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("FrmOption_Load Exception.");
                _logger.ExceptionLog(ex);
            }
        }

        #region ' Calendar Tab '
        /// <summary>
        /// The interval count and its unit are editable only while the interval checkbox is ticked.
        /// </summary>
        private void ChkCalRefInterval_CheckedChanged(object sender, EventArgs e)
        {
            txtCalendarUpdateInterval.Enabled = chkCalRefInterval.Checked;
            cboCalendarUpdateUnit.Enabled = chkCalRefInterval.Checked;
        }

        /// <summary>
        /// Index 1 is To-Do in the item type list. Only that type uses an action type, so any other
        /// choice clears and greys the action type combo.
        /// </summary>
        private void CboCalendarItemType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cboCalendarItemType.SelectedIndex)
            {
                case 1:
                    lblActionType.ForeColor = SystemColors.ControlText;
                    cboCalendarItemActionType.Enabled = true;
                    break;
                default:
                    lblActionType.ForeColor = SystemColors.ControlDarkDark;
                    cboCalendarItemActionType.SelectedIndex = -1;
                    cboCalendarItemActionType.Enabled = false;
                    break;
            }
        }
        #endregion

        #region ' Contacts Tab '
        /// <summary>
        /// The contact refresh settings are editable only while contact integration is checked. The
        /// account owner option is editable only when the stored blnAcctOwnPolicy attribute is
        /// exactly N; an empty value or any other value keeps it disabled.
        /// </summary>
        private void ChkConRefresh_CheckedChanged(object sender, EventArgs e)
        {
            if (chkConRefresh.Checked)
            {
                chkConRefLoad.Enabled = true;
                chkConRefExit.Enabled = true;
                
                lblConRefresh.ForeColor = SystemColors.ControlText;
                lblConClose.ForeColor = SystemColors.ControlText;
                lblConOpen.ForeColor = SystemColors.ControlText;

                if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(UserKey.blnAcctOwnPolicy)) && AIFOManager.GetAttribute(UserKey.blnAcctOwnPolicy).Equals("N"))
                {
                    chkConAcctOwner.Enabled = true;
                    lblConOwner.ForeColor = SystemColors.ControlText;
                }
                else
                {
                    chkConAcctOwner.Enabled = false;
                    lblConOwner.ForeColor = SystemColors.ControlDarkDark;
                }
            }
            else
            {
                lblConRefresh.ForeColor = SystemColors.ControlDarkDark;
                lblConClose.ForeColor = SystemColors.ControlDarkDark;
                lblConOpen.ForeColor = SystemColors.ControlDarkDark;
                lblConOwner.ForeColor = SystemColors.ControlDarkDark;

                chkConRefLoad.Enabled = false;
                chkConRefExit.Enabled = false;                
                chkConAcctOwner.Enabled = false;
            }
        }


        /// <summary>
        /// Enables or greys every calendar control with the master checkbox. On re-check, the
        /// action type combo stays tied to item type index 1 and the interval box to
        /// chkCalRefInterval, so fields their own switches turned off stay off.
        /// </summary>
        private void ChkCalRefresh_CheckedChanged(object sender, EventArgs e)
        {
            if (chkCalRefresh.Checked)
            {
                cboCalendarItemType.Enabled = true;
                cboCalendarItemActionType.Enabled = cboCalendarItemType.SelectedIndex == 1;
                if (cboCalendarItemType.SelectedIndex == 1)
                {
                    lblActionType.ForeColor = SystemColors.ControlText;
                }else{
                    lblActionType.ForeColor = SystemColors.ControlDarkDark;
                }

                chkCalRefLoad.Enabled = true;
                chkCalRefExit.Enabled = true;
                chkCalRefInterval.Enabled = true;
                txtCalendarUpdateInterval.Enabled = chkCalRefInterval.Checked;
                cboCalendarUpdateUnit.Enabled = chkCalRefInterval.Checked;
                cboCalRefBack.Enabled = true;
                cboCalRefForw.Enabled = true;
                txtRecurringItemUploadInterval.Enabled = true;
                cboRecurringItemUploadUnit.Enabled = true;
                chkSendFreeTimeAppointments.Enabled = true;

                lblDefaultCalendarSettings.ForeColor = SystemColors.ControlText;
                lblItemType.ForeColor = SystemColors.ControlText;
                lblCalRefresh.ForeColor = SystemColors.ControlText;
                lblCalRefBack.ForeColor = SystemColors.ControlText;
                lblCalRefForw.ForeColor = SystemColors.ControlText;
                lblFuture.ForeColor = SystemColors.ControlText;
                lblSendRecurring.ForeColor = SystemColors.ControlText;
                lblCalClose.ForeColor = SystemColors.ControlText;
                lblCalOpen.ForeColor = SystemColors.ControlText;
                lblEvery.ForeColor = SystemColors.ControlText;
                lblSendFreeTimeAppointments.ForeColor = SystemColors.ControlText;
            }
            else
            {
                cboCalendarItemType.Enabled = false;
                cboCalendarItemActionType.Enabled = false;
                chkCalRefLoad.Enabled = false;
                chkCalRefExit.Enabled = false;
                chkCalRefInterval.Enabled = false;
                txtCalendarUpdateInterval.Enabled = false;
                cboCalendarUpdateUnit.Enabled = false;
                cboCalRefBack.Enabled = false;
                cboCalRefForw.Enabled = false;
                txtRecurringItemUploadInterval.Enabled = false;
                cboRecurringItemUploadUnit.Enabled = false;
                chkSendFreeTimeAppointments.Enabled = false;

                lblDefaultCalendarSettings.ForeColor = SystemColors.ControlDarkDark;
                lblItemType.ForeColor = SystemColors.ControlDarkDark;
                lblActionType.ForeColor = SystemColors.ControlDarkDark;
                lblCalRefresh.ForeColor = SystemColors.ControlDarkDark;
                lblCalRefBack.ForeColor = SystemColors.ControlDarkDark;
                lblCalRefForw.ForeColor = SystemColors.ControlDarkDark;
                lblFuture.ForeColor = SystemColors.ControlDarkDark;
                lblSendRecurring.ForeColor = SystemColors.ControlDarkDark;
                lblCalClose.ForeColor = SystemColors.ControlDarkDark;
                lblCalOpen.ForeColor = SystemColors.ControlDarkDark;
                lblEvery.ForeColor = SystemColors.ControlDarkDark;
                lblSendFreeTimeAppointments.ForeColor = SystemColors.ControlDarkDark;
            }
        }
        #endregion

        #region ' Advanced Tab '
        /// <summary>
        /// Index 1 is Extended. The notice appears only when the user picks Extended and the stored
        /// level is not already 1. The stored value goes through int.Parse, so it must hold a
        /// number.
        /// </summary>
        private void CboLogLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Verify using extended logging.
            if (cboLogLevel.SelectedIndex == 1 && cboLogLevel.SelectedIndex != int.Parse(AIFOManager.GetAttribute(ConfigKey.LogLevel)))
            {
                Utils.ShowMessage(MessageResource.ExtendLog, IconType.Icon_Info);
            }
        }
        #endregion
        #region ' Control Events '
        /// <SUMMARY>
        /// A user can move to another tab only after successfully completing the Login tab.
        /// </SUMMARY>
        private void TabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Deselecting fires before Selecting, so _deselectingTabIndex holds the page being
            // left. While the add-in is unregistered or disabled, a move from the Login tab to any
            // other tab is cancelled; moves between the other tabs are not blocked.
            if (!AIFOManager.IsRegistry || AIFOManager.IsAddInDisabled)
            {
                if (e.TabPageIndex != (int)TabIndexes.Login)
                {
                    if (_deselectingTabIndex == (int)TabIndexes.Login)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        private void TabControl1_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            // Recorded for TabControl1_Selecting, which runs right after this event for the same
            // tab change.
            _deselectingTabIndex = e.TabPageIndex;
        }

        /// <summary>
        /// Clears the box and beeps when Utils.IsNumeric rejects the text or the text is exactly
        /// "0". A value like "00" is not equal to "0" and is left to IsNumeric.
        /// </summary>
        private void TxtRecurringItemUploadInterval_TextChanged(object sender, EventArgs e)
        {
            if (!Utils.IsNumeric(txtRecurringItemUploadInterval.Text) || txtRecurringItemUploadInterval.Text == "0")
            {
                txtRecurringItemUploadInterval.Text = string.Empty;
                Microsoft.VisualBasic.Interaction.Beep();
            }
        }

        /// <summary>
        /// Setting Handled drops the key before it reaches the box, so only digits and Backspace
        /// (character 8) are typed. Pasted text skips KeyPress and is caught by the TextChanged
        /// handler instead.
        /// </summary>
        private void TxtRecurringItemUploadInterval_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != 8)                 // Allow Backspace
            {
                if (!char.IsDigit(e.KeyChar))   // Force Numeric key
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same digit-and-Backspace filter as the recurring upload interval box.
        /// </summary>
        private void TxtCalendarUpdateInterval_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != 8)                 // Allow Backspace
            {
                if (!char.IsDigit(e.KeyChar))   // Force Numeric key
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same rule as the recurring interval box: non-numeric text or a lone "0" is cleared with
        /// a beep.
        /// </summary>
        private void TxtCalendarUpdateInterval_TextChanged(object sender, EventArgs e)
        {
            if (!Utils.IsNumeric(txtCalendarUpdateInterval.Text) || txtCalendarUpdateInterval.Text == "0")
            {
                txtCalendarUpdateInterval.Text = string.Empty;
                Microsoft.VisualBasic.Interaction.Beep();
            }
        }

        /// <summary>
        /// The timeout box follows the same rule; SaveFormValues stores the default timeout when
        /// the box is left empty.
        /// </summary>
        private void TxtTimeout_TextChanged(object sender, EventArgs e)
        {
            if (!Utils.IsNumeric(txtTimeout.Text) || txtTimeout.Text == "0")
            {
                txtTimeout.Text = string.Empty;
                Microsoft.VisualBasic.Interaction.Beep();
            }
        }

        /// <summary>
        /// Same digit-and-Backspace filter as the other numeric boxes.
        /// </summary>
        private void TxtTimeout_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != 8)                 // Allow Backspace
            {
                if (!char.IsDigit(e.KeyChar))   // Force Numeric key
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// First login step. It checks that the username and address are present and that the
        /// username contains both @ and a dot, in any order. It then reduces an absolute URI to its
        /// host and asks AIFOManager.CheckUserName for the account status. Only Ok or
        /// UserNameIsValid moves on to the password panel, and SingleSignOnRequired hands off to
        /// the sign-on page. A status not listed throws InvalidOperationException, which this
        /// handler does not catch.
        /// </summary>
        private void ButtonContinue_Click(object sender, EventArgs e)
        {
            if ((txtUserName.Text == string.Empty) || (txtAddress.Text == string.Empty))
            {
                if (txtUserName.Text == string.Empty)
                {
                    txtUserName.Focus();
                }
                else
                {
                    txtAddress.Focus();
                }

                Utils.ShowMessage(MessageResource.LoginParamBlank, IconType.Icon_Error);
                return;
            }

            if ((txtUserName.Text.IndexOf("@") < 0) || (txtUserName.Text.IndexOf(".") < 0))
            {
                Utils.ShowMessage(MessageResource.UserNameFormat, IconType.Icon_Warning);       //Username is not correct format
                return;
            }

            // if address is url convert to host/domain
            Uri localUri = null;
            // An absolute URI is replaced by its host, so a scheme, port or path the user typed is
            // dropped. Text that does not parse as an absolute URI is kept as typed.
            if (Uri.TryCreate(txtAddress.Text, UriKind.Absolute, out localUri))
            {
                txtAddress.Text = localUri.Host;
            }

            // The status check runs on the UI thread, and the wait cursor is shown only for its
            // duration.
            Cursor.Current = Cursors.WaitCursor;
            LoginInfo.LoginStatus userNameStatus = AIFOManager.CheckUserName(txtAddress.Text, txtUserName.Text);
            Cursor.Current = Cursors.Default;

            bool valid = false;
            _logger.ExtendLog("Testing if Username is valid: [" + txtUserName.Text + "] for [" + txtAddress.Text + "]");
            switch (userNameStatus)
            {
                case LoginInfo.LoginStatus.LoginNotValid:
                    _logger.BasicLog("Username is not valid: [" + txtUserName.Text + "]");
                    Utils.ShowMessage(MessageResource.InvalidLogin, IconType.Icon_Info);
                    txtUserName.Focus();
                    break;

                case LoginInfo.LoginStatus.AccountLocked:
                    _logger.BasicLog("MS Outlook Extension can't be loaded as the account is locked.");
                    Utils.ShowMessage(MessageResource.AccountLocked, IconType.Icon_Warning);
                    //Reload all ribbon buttons to the default (offline) state.
                    Globals.ThisAddIn.ReloadRibbon();
                    break;

                case LoginInfo.LoginStatus.SingleSignOnRequired:
                    _logger.BasicLog("Single Sign-on Required.");
                    string address;
                    // A new address reported by the manager takes precedence over the typed one
                    // for the sign-on page.
                    if (AIFOManager.HaveNewAddress)
                    {
                        address = AIFOManager.GetAttribute(UserKey.Address);
                    }
                    else
                    {
                        address = txtAddress.Text;
                    }
                    // A fresh helper replaces any earlier one stored on AIFOManager before
                    // navigation starts.
                    AIFOManager._norroroHelper = new NorroRoHelper();
                    AIFOManager._norroroHelper.NavigateToSingleSignon(address, txtUserName.Text);
                    Globals.ThisAddIn.ReloadRibbon();
                    break;

                case LoginInfo.LoginStatus.DoesNotMeetMinVersion:
                    Globals.ThisAddIn.ReloadRibbon();
                    break;

                case LoginInfo.LoginStatus.ZoneAndMoeOutOfSync:
                    _logger.BasicLog("Extension version and zone are incompatible.");
                    Utils.ShowMessage(MessageResource.UsingMoeWithOlderZone, IconType.Icon_Warning);
                    //Reload all ribbon buttons to the default (offline) state.
                    Globals.ThisAddIn.ReloadRibbon();
                    break;

                case LoginInfo.LoginStatus.Error:
                    _logger.BasicLog("Username check got an error.");
                    Utils.ShowMessage(MessageResource.ErrorConnect, IconType.Icon_Info);
                    break;

                case LoginInfo.LoginStatus.Ok:
                case LoginInfo.LoginStatus.UserNameIsValid:
                    _logger.ExtendLog("Username is valid.  next step...");
                    valid = true;
                    break;

                default:
                    throw new InvalidOperationException("The returned value was not handled: " + userNameStatus);
            }

            if (valid)
            {
                EnableLoginPanel(panelPassword);
            }
        }

        /// <summary>
        /// Returns to the first step; the typed password stays in its box.
        /// </summary>
        private void ButtonBack_Click(object sender, EventArgs e)
        {
            EnableLoginPanel(panelLogin);
            buttonContinue.Focus();
        }

        /// <summary>
        /// Shows the username and address step and drops the SSO flag, so the next CmdOK_Click
        /// requires a password again.
        /// </summary>
        private void ButtonResetLogin_Click(object sender, EventArgs e)
        {
            EnableLoginPanel(panelLogin);
            txtUserName.Focus();
            _usesSSO = false;
        }

        /// <summary>
        /// Hides all three panels, then moves, shows and enables the chosen one. Enabling matters
        /// because ValidLogin and the login handlers disable panels after a success.
        /// </summary>
        private void EnableLoginPanel(Panel panel)
        {
            panelLogin.Visible = false;
            panelPassword.Visible = false;
            panelReset.Visible = false;

            panel.Location = _panelLocationOnLoginTab;
            panel.Visible = true;
            panel.Enabled = true;
        }

        /// <summary>
        /// Second login step. OK is disabled for the attempt, and only ValidLogin turns it back on.
        /// When stored credentials exist and differ from the typed ones, and browser sessions are
        /// open, the user must agree to close them; newSessionAvailable then tells ValidLogin to
        /// remove them. The status from AIFOManager.Checklogin picks the outcome, and both 2FA
        /// statuses need ShowSecondFactorDialog to succeed before the login counts.
        /// </summary>
        private void ButtonLogin_Click(object sender, EventArgs e)
        {
            try
            {
                cmdOK.Enabled = false;

                // Reset on each attempt so that a cancelled or failed attempt does not carry these
                // flags over from an earlier one.
                _is2FAEntered = false;
                _is2FAUsernameChanged = false;
                if (txtPassword.Text == string.Empty)
                {
                    txtPassword.Focus();
                    Utils.ShowMessage(MessageResource.LoginParamBlank, IconType.Icon_Error);
                    return;
                }

                //Have login info changed and if so, verify that the IE Pool is empty.  If it isn't empty it would prevent the "close" tasks from completing.
                bool newSessionAvailable = false;
                // A first login has no stored username, so nothing counts as changed and no
                // browser prompt appears.
                if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(UserKey.Username)))
                {
                    if (txtAddress.Text != AIFOManager.GetAttribute(UserKey.Address) ||
                        txtUserName.Text.Trim() != AIFOManager.GetAttribute(UserKey.Username) ||
                        txtPassword.Text != AIFOManager.GetAttribute(UserKey.Password))
                    {
                        _isChangeLoginInfo = true;

                        //Indicate the SessionState needs to be opened with a new user's credentials.
                        if (Browser.GetPoolCount() > 0)
                        {
                            if (Utils.ShowQuestion(MessageResource.CloseIE, ButtonType.Button_Ok_Cancel) == DialogResult.Cancel)
                            {
                                //User chose to cancel switching login info.
                                return;
                            }
                            newSessionAvailable = true;
                        }
                    }
                }

                Cursor.Current = Cursors.WaitCursor;
                LoginInfo.LoginStatus loginStatus = AIFOManager.Checklogin(txtAddress.Text, txtUserName.Text, txtPassword.Text);
                Cursor.Current = Cursors.Default;

                switch (loginStatus)
                {
                    case LoginInfo.LoginStatus.SecondFactorAuthentication:
                    case LoginInfo.LoginStatus.OnetimePasswordWasEmailed:
                        _logger.BasicLog("Requesting a 2FA token.");
                        // The dialog gets the manager's new address when one was reported. The
                        // last argument says whether the one-time code was emailed rather than
                        // requested.
                        if (!AIFOManager.ShowSecondFactorDialog(
                            AIFOManager.HaveNewAddress ? AIFOManager.GetAttribute(UserKey.Address) : txtAddress.Text,
                            txtUserName.Text,
                            txtPassword.Text,
                            loginStatus == LoginInfo.LoginStatus.OnetimePasswordWasEmailed))
                        {
                            txtPassword.Focus();
                            return;   // They hit cancel or an error instead of providing the passwords
                        }
                        _is2FAEntered = true;

                        // Read before ValidLogin saves the typed name, so this still holds the
                        // previous username.
                        string oldUserName = AIFOManager.GetAttribute(UserKey.Username);
                        _is2FAUsernameChanged = !string.IsNullOrWhiteSpace(oldUserName) && txtUserName.Text != oldUserName;

                        // Get out without showing any other login boxes.
                        panelPassword.Enabled = false;
                        ValidLogin(newSessionAvailable, false);
                        break;

                    case LoginInfo.LoginStatus.LoginNotValid:
                        Utils.ShowMessage(MessageResource.InvalidLogin, IconType.Icon_Info);
                        _logger.BasicLog("Login information change is not valid.");
                        txtPassword.Focus();
                        break;

                    case LoginInfo.LoginStatus.PasswordChangeRequired:
                        _logger.BasicLog("MS Outlook Extension can't be loaded because the user's password expired.");
                        Utils.ShowMessage(MessageResource.PasswordChangeRequired, IconType.Icon_Info);
                        txtPassword.Focus();
                        break;

                    case LoginInfo.LoginStatus.DoesNotMeetMinVersion:
                        Globals.ThisAddIn.ReloadRibbon();
                        break;

                    case LoginInfo.LoginStatus.AccountLocked:
                        _logger.BasicLog("MS Outlook Extension can't be loaded as the account is locked.");
                        Utils.ShowMessage(MessageResource.AccountLocked, IconType.Icon_Warning);
                        //Reload all ribbon buttons to the default (offline) state.
                        Globals.ThisAddIn.ReloadRibbon();
                        break;

                    case LoginInfo.LoginStatus.SingleSignOnRequired:
                        _logger.BasicLog("Single Sign-on Required.");
                        string address;
                        if (AIFOManager.HaveNewAddress)
                        {
                            address = AIFOManager.GetAttribute(UserKey.Address);
                        }
                        else
                        {
                            address = txtAddress.Text;
                        }
                        AIFOManager._norroroHelper = new NorroRoHelper();
                        AIFOManager._norroroHelper.NavigateToSingleSignon(address, txtUserName.Text);
                        Globals.ThisAddIn.ReloadRibbon();
                        break;

                    case LoginInfo.LoginStatus.Error:
                        Utils.ShowMessage(MessageResource.ErrorConnect, IconType.Icon_Info);
                        break;

                    case LoginInfo.LoginStatus.Ok:
                        // Don't allow changing any of this when already logged in.
                        panelPassword.Enabled = false;
                        ValidLogin(newSessionAvailable, usesSSO: false);
                        break;

                    default:
                        throw new InvalidOperationException("The returned value was not handled: " + loginStatus);
                }
            }
            catch (Exception ex)
            {
                //Caught error
                Cursor.Current = Cursors.Default;
                _logger.ExtendLog("btnTestConnect_Click Exception.");
                _logger.ExceptionLog(ex);
            }
        }

        /// <SUMMARY>
        /// Save form values if the required fields are entered correctly and the connection values are successful.
        /// </SUMMARY>
        private void CmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The blank checks run in the order username, password (skipped with SSO),
                // address. Each shows the panel holding the first missing field.
                if ((txtUserName.Text == string.Empty) ||
                    (!_usesSSO && txtPassword.Text == string.Empty) ||
                    (txtAddress.Text == string.Empty))
                {
                    if (txtUserName.Text == string.Empty)
                    {
                        EnableLoginPanel(panelLogin);
                        txtUserName.Focus();
                    }
                    else if (!_usesSSO && txtPassword.Text == string.Empty)
                    {
                        EnableLoginPanel(panelPassword);
                        txtPassword.Focus();
                    }
                    else
                    {
                        EnableLoginPanel(panelLogin);
                        txtAddress.Focus();
                    }

                    Utils.ShowMessage(MessageResource.LoginParamBlank, IconType.Icon_Error);
                    return;
                }

                // Same @ and dot test as ButtonContinue_Click, for values typed after a login or
                // loaded from storage.
                if ((txtUserName.Text.IndexOf("@") < 0) || (txtUserName.Text.IndexOf(".") < 0))
                {
                    EnableLoginPanel(panelLogin);
                    txtUserName.Focus();
                    Utils.ShowMessage(MessageResource.UserNameFormat, IconType.Icon_Warning);       //Username is not correct format
                    return;
                }

                #region ' Calendar Checking '
                // The calendar fields are validated only while calendar integration is on.
                if (chkCalRefresh.Checked)
                {
                    if ((txtRecurringItemUploadInterval.Text == string.Empty) || (cboRecurringItemUploadUnit.SelectedIndex == -1))
                    {
                        Utils.ShowMessage(MessageResource.SelectRecurApptValue, IconType.Icon_Warning);
                        tabControl1.SelectedIndex = (int)TabIndexes.Calendar;
                        return;
                    }

                    // Verify Calendar AutoGet TextBox and Cobobox
                    if (chkCalRefInterval.Checked)
                    {
                        // The boxes can be empty because their TextChanged handlers clear invalid
                        // text.
                        if ((txtCalendarUpdateInterval.Text == string.Empty) || (cboCalendarUpdateUnit.SelectedIndex == -1))
                        {
                            Utils.ShowMessage(MessageResource.SetAutoGetCalRangeValue, IconType.Icon_Warning);
                            tabControl1.SelectedIndex = (int)TabIndexes.Calendar;
                            return;
                        }

                        //Cannot set a AutoGet minimum interval of less than configured amount
                        if ((int.Parse(txtCalendarUpdateInterval.Text) < Constant.SyncCalendarMinMinute) && (cboCalendarUpdateUnit.SelectedIndex == 0))
                        {
                            // Reached only when the unit is Minute(s) (index 0) and the count is
                            // below Constant.SyncCalendarMinMinute. Hour, day and week units skip
                            // this check whatever the number.
                            Utils.ShowMessage(MessageResource.SyncCalendarLimitMinute1 + Constant.SyncCalendarMinMinute + MessageResource.SyncCalendarLimitMinute2, IconType.Icon_Warning);
                            txtCalendarUpdateInterval.Focus();
                            txtCalendarUpdateInterval.SelectAll();
                            return;
                        }
                    }
                } //Cal refresh checked
                #endregion


                //Check to see if any Outlook or Norroro settings have changed.  If they have, save the new settings to the Registry and
                //restart the ribbon from a disabled state.
                if (CheckOptionChanged())
                {
                    // Tells the save path to remove the browser pool, but only after the new login
                    // has been verified.
                    bool newSessionAvailable = false;

                    //Have login info changed and if so, verify that the IE Pool is empty.  If it isn't empty it would prevent the "close" tasks from completing.
                    if (txtAddress.Text != AIFOManager.GetAttribute(UserKey.Address) ||
                        txtUserName.Text != AIFOManager.GetAttribute(UserKey.Username) ||
                        txtPassword.Text != AIFOManager.GetAttribute(UserKey.Password) ||
                        _is2FAEntered)
                    {
                        if (Browser.GetPoolCount() > 0)
                        {
                            if (Utils.ShowQuestion(MessageResource.CloseIE, ButtonType.Button_Ok_Cancel) == DialogResult.Cancel)
                            {
                                //User chose to cancel switching login info.
                                return;
                            }
                            else
                            {
                                newSessionAvailable = true;
                            }
                        }

                        // After a 2FA login in this form, ButtonLogin_Click has already checked
                        // and saved the credentials through ValidLogin, so only a username change
                        // counts as a login change here.
                        if (_is2FAEntered)
                        {
                            _isChangeLoginInfo = _is2FAUsernameChanged;
                        }
                        else
                        {
                            _isChangeLoginInfo = true;
                            _logger.BasicLog("Login information has changed. Testing: Username: " + txtUserName.Text + " Password: ******* Address: " + txtAddress.Text);
                            // Re-verifies the typed credentials before saving them. Every branch
                            // that returns below leaves the stored login and the browser pool as
                            // they were.
                            LoginInfo.LoginStatus loginStatus = AIFOManager.Checklogin(txtAddress.Text, txtUserName.Text, txtPassword.Text);
                            if (loginStatus == LoginInfo.LoginStatus.LoginNotValid)
                            {
                                // On LoginNotValid, a username in the same domain as the stored
                                // one stops here. A different domain gets a second Checklogin call
                                // with the same values before the change is refused.
                                string domain = GetDomain(txtUserName.Text.Trim());
                                string oldDomain = GetDomain(AIFOManager.GetAttribute(UserKey.Username));

                                if (domain == oldDomain)
                                {
                                    Utils.ShowMessage(MessageResource.InvalidLogin, IconType.Icon_Info);
                                    _logger.BasicLog("Login information change is not valid.");
                                    txtUserName.Focus();
                                    return;
                                }

                                loginStatus = AIFOManager.Checklogin(txtAddress.Text, txtUserName.Text, txtPassword.Text);
                                if (loginStatus == LoginInfo.LoginStatus.LoginNotValid)
                                {
                                    Utils.ShowMessage(MessageResource.InvalidLogin, IconType.Icon_Info);
                                    _logger.BasicLog("Login information change is not valid.");
                                    txtUserName.Focus();
                                    return;
                                }
                            }
                            // A 2FA status needs the second-factor dialog to succeed; after that,
                            // the check below treats it like Ok.
                            if (loginStatus == LoginInfo.LoginStatus.SecondFactorAuthentication ||
                                loginStatus == LoginInfo.LoginStatus.OnetimePasswordWasEmailed)
                            {
                                _logger.BasicLog("Requesting a 2FA token.");
                                if (!AIFOManager.ShowSecondFactorDialog(txtAddress.Text, txtUserName.Text, txtPassword.Text,
                                    loginStatus == LoginInfo.LoginStatus.OnetimePasswordWasEmailed))
                                {
                                    txtUserName.Focus();
                                    return;   // They hit cancel or an error instead of providing the passwords
                                }
                            }

                            if (loginStatus == LoginInfo.LoginStatus.Error)
                            {
                                Utils.ShowMessage(MessageResource.ErrorConnect, IconType.Icon_Info);
                                _logger.BasicLog("There was an error connecting to Norroro. The original login information has been retained.");
                                return;
                            }

                            // Any other refusal keeps the stored login too. CheckVersion has
                            // already shown its message for a version that is too old.
                            if (loginStatus != LoginInfo.LoginStatus.Ok &&
                                loginStatus != LoginInfo.LoginStatus.SecondFactorAuthentication &&
                                loginStatus != LoginInfo.LoginStatus.OnetimePasswordWasEmailed)
                            {
                                // Shows a message that matches the status. DoesNotMeetMinVersion
                                // gets none here.
                                if (loginStatus == LoginInfo.LoginStatus.AccountLocked)
                                {
                                    Utils.ShowMessage(MessageResource.AccountLocked, IconType.Icon_Warning);
                                }
                                else if (loginStatus == LoginInfo.LoginStatus.PasswordChangeRequired)
                                {
                                    Utils.ShowMessage(MessageResource.PasswordChangeRequired, IconType.Icon_Info);
                                }
                                else if (loginStatus != LoginInfo.LoginStatus.DoesNotMeetMinVersion)
                                {
                                    Utils.ShowMessage(MessageResource.InvalidLogin, IconType.Icon_Info);
                                }
                                _logger.BasicLog("Login information change is not valid: " + loginStatus);
                                txtUserName.Focus();
                                return;
                            }

                            _logger.BasicLog("Login information change has been validated.");
                            
                            //Indicate the SessionState needs to be opened with a new user's credentials.
                            if (newSessionAvailable)
                            {
                                // Removed only now, after verification, and only when the user
                                // agreed to the prompt above.
                                Browser.RemoveAll();
                            }

                            // Re-enabled before SaveFormValues(true) stores the new username,
                            // which ResetAndRequestRestart later compares with the name read at
                            // load.
                            AIFOManager.IsAddInDisabled = false;
                            SaveFormValues(true); //Valid connection, save the username and password.
                        }
                    }

                    // Also runs when the login block was skipped, so option-only changes are
                    // saved. Without user info it leaves the stored credentials untouched.
                    SaveFormValues(false);     //Save them even if they're the same, so that the registry values get re-saved.
                    AIFOManager.CheckForRegistry();

                    // A login change disables the add-in and asks for a restart. Otherwise the
                    // menu is loaded and the calendar import timer follows the saved settings.
                    if (_isChangeLoginInfo)
                    {
                        ResetAndRequestRestart();
                    }
                    else
                    {
                        // If the registry status was false, we skipped this in checkForRegistry, so load again
                        Globals.ThisAddIn.LoadMenu();

                        //Stop and Start Calendar sync import timer
                        if (AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) &&
                            AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval))
                        {
                            // The timer is enabled only when both the stored calendar refresh flag
                            // and the interval flag are on; otherwise it is switched off.
                            Utils.SetNextApptImportDate();
                            AIFOManager.EnableCalendarAutoImportTimer(AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval));
                        }
                        else
                        {
                            AIFOManager.EnableCalendarAutoImportTimer(false);
                        }


                    }
                }
                else
                {
                    // No option differs from storage, but an earlier ButtonLogin_Click may have
                    // flagged a login change, which still needs the restart path.
                    if (_isChangeLoginInfo)
                    {
                        ResetAndRequestRestart();
                    }
                }

                // Disposing closes the dialog. Every validation return above skips this line, so
                // the form stays open for correction.
                Dispose();
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("cmdOK_Click Exception.");
                _logger.ExceptionLog(ex);
            }
        }

        /// <summary>
        /// This must run after the new username is saved, because ClearOutUserProperties compares it
        /// with the name read at load. It leaves the add-in disabled and flagged as needing a
        /// restart.
        /// </summary>
        private void ResetAndRequestRestart()
        {
            //Clear out all Contact Extended Properties so the new User's Role can be
            //used to filter them fresh in the Outlook Contact List.
            ClearOutUserProperties();

            //Prompt user to restart Outlook
            Utils.ShowMessage(MessageResource.RestartOutlook, IconType.Icon_Info);

            //Reset UI to a disable state and kill the calendar sync timer
            ResetUIAndSyncTimer();

            // Set after ResetUIAndSyncTimer, so the ribbon reload sees both the disabled state and
            // the pending restart.
            AIFOManager.IsAddInDisabled = true;
            AIFOManager.IsRestartRequired = true;
            Globals.ThisAddIn.ReloadRibbon();
        }

        /// <summary>
        /// Discards unsaved edits. A login already completed through ValidLogin has been stored and
        /// stays stored.
        /// </summary>
        private void CmdCancel_Click(object sender, EventArgs e)
        {
            Dispose();
        }

        #region ' Button Events - BtnViewLog, BtnRebuild '
        /// <summary>
        /// Process.Start opens the log file with its associated program; failures are only logged.
        /// </summary>
        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(Utils.GetLogFile());
            }
            catch (Exception ex)
            {
                _logger.ExceptionLog(ex);
            }
        }

        /// <summary>
        /// Manual contact refresh. It stops early when CheckVersion fails or VerifyContactRefresh
        /// returns false. A second question is asked only when the stored ConAcctOwn is non-empty
        /// and false and the owner checkbox is enabled, and a No to either question ends the
        /// refresh. The form then hides with the Login tab selected, progress starts unless an item
        /// process is running, and the import runs on a background thread.
        /// </summary>
        private void BtnRebuild_Click(object sender, EventArgs e)
        {
            try
            {
                if (!AIFOManager.CheckVersion()) return;

                if (AIFOManager.VerifyContactRefresh())
                {
                    DialogResult answer = Utils.ShowQuestion(MessageResource.RebuildContactList, ButtonType.Button_Yes_No);
                    if (answer == DialogResult.Yes)
                    {
                        //Check for lazy user config that could cause the CRM system to time out and freeze the contact list.
                        //Catch and warn any lazy users!
                        if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.ConAcctOwn)) &&
                            !AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn) &&
                            chkConAcctOwner.Enabled)
                        {
                            answer = Utils.ShowQuestion(MessageResource.GetAllContact, ButtonType.Button_Yes_No);
                        }

                        if (answer == DialogResult.Yes)
                        {
                            tabControl1.SelectedIndex = (int)TabIndexes.Login;
                            Hide();
                            if (!AIFOManager.IsItemProcess)
                            {
                                AIFOManager.ProgressRun.Initialize("Connecting to Network…");
                                AIFOManager.ProgressRun.Run(20);
                            }

                            // IsBackground lets the process exit without waiting for the import to
                            // finish.
                            new Thread(new ThreadStart(ImportContactsBackGround)) { IsBackground = true }.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ExtendLog("btnRebuild_Click Exception.");
                _logger.ExceptionLog(ex);
                AIFOManager.StopProgressRun();
            }
        }

        /// <summary>
        /// Runs off the UI thread. ManualGetItem is set for the duration and cleared on both the
        /// success path and the exception path. The owner filter comes from the stored ConAcctOwn,
        /// not the checkbox, so unsaved Contacts tab changes do not apply.
        /// </summary>
        private void ImportContactsBackGround()
        {
            try
            {
                ThisAddIn.ManualGetItem = true;
                ThisAddIn.GetDataRequestType = Constant.RequestManual;

                //Check user personal settings for getting all contacts
                bool isOwner = AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn);
                
                AIFOManager.ImportContacts(AIFOManager.ContactUrl, true, isOwner);
                ThisAddIn.ManualGetItem = false;
            }
            catch (Exception ex)
            {
                ThisAddIn.ManualGetItem = false;
                _logger.ErrorLog(ex);
            }
        }

        #endregion

        #region ' Helper Methods - SetInitForm, SaveFormValues '

        /// <summary>
        /// Copies every stored attribute into its control, then applies the same enable and grey
        /// rules as the CheckedChanged handlers. Assigning Checked, Text or SelectedIndex raises
        /// the change handlers when the value differs, so both those handlers and the explicit
        /// blocks below take effect.
        /// </summary>
        private void SetInitFormDisplay()
        {
            #region ' Login Tab '
            //Display login record values as identified in the registry
            txtUserName.Text = AIFOManager.GetAttribute(UserKey.Username);
            txtPassword.Text = AIFOManager.GetAttribute(UserKey.Password);
            txtAddress.Text = AIFOManager.GetAttribute(UserKey.Address);
            _usesSSO = AIFOManager.GetBoolAttribute(UserKey.UsesSSO);
            #endregion

            #region ' Calendar & Contacts Tabs '

            //Default Value of Calendar Refresh when importing.
            chkCalRefresh.Checked = AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh);
            chkCalRefLoad.Checked = AIFOManager.GetBoolAttribute(ConfigKey.CalRefreshLoad);
            chkCalRefExit.Checked = AIFOManager.GetBoolAttribute(ConfigKey.CalRefreshExit);
            chkCalRefInterval.Checked = AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval);
            txtCalendarUpdateInterval.Text = AIFOManager.GetAttribute(ConfigKey.CalUpdateInterval);
            txtRecurringItemUploadInterval.Text = AIFOManager.GetAttribute(ConfigKey.CalRecurringItemUploadInterval);
            // Stored indexes go straight into SelectedIndex, so GetIntegerAttribute must return -1
            // or a valid index for each combo.
            cboCalendarItemType.SelectedIndex = AIFOManager.GetIntegerAttribute(ConfigKey.CalItemType);
            cboCalendarUpdateUnit.SelectedIndex = AIFOManager.GetIntegerAttribute(ConfigKey.CalUpdateUnit);
            cboCalRefBack.SelectedIndex = AIFOManager.GetIntegerAttribute(ConfigKey.CalRefreshBack);
            cboCalRefForw.SelectedIndex = AIFOManager.GetIntegerAttribute(ConfigKey.CalRefreshForw);
            cboRecurringItemUploadUnit.SelectedIndex = AIFOManager.GetIntegerAttribute(ConfigKey.CalRecurringItemUploadUnit);
            chkSendFreeTimeAppointments.Checked = AIFOManager.GetBoolAttribute(ConfigKey.CalSendFreeTimeAppointments);
            chkConRefresh.Checked = AIFOManager.GetBoolAttribute(ConfigKey.ConRefresh);
            chkConRefLoad.Checked = AIFOManager.GetBoolAttribute(ConfigKey.ConRefreshLoad);
            chkConRefExit.Checked = AIFOManager.GetBoolAttribute(ConfigKey.ConRefreshExit);
            chkConAcctOwner.Checked = AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn);
            #endregion

            #region ' Advanced Tab '
            //Advanced
            txtTimeout.Text = AIFOManager.GetAttribute(ConfigKey.QueryTimeOut);
            cboLogLevel.SelectedIndex = AIFOManager.GetIntegerAttribute(ConfigKey.LogLevel);

            //Display values for "other" Section.
            chkShowSendToNorroroConfirmationMsg.Checked = AIFOManager.GetBoolAttribute(ConfigKey.ShowSendToNorroroConfirmation);
            #endregion

            #region ' Enable/Disable the Contacts Tab '

            #region ' Contacts Refresh '
            // Only the off state is applied here; when contact refresh is on, the checkboxes keep
            // whatever state they already had.
            if (!chkConRefresh.Checked)
            {
                lblConRefresh.ForeColor = SystemColors.ControlDarkDark;
                lblConClose.ForeColor = SystemColors.ControlDarkDark;
                lblConOpen.ForeColor = SystemColors.ControlDarkDark;
                lblConOwner.ForeColor = SystemColors.ControlDarkDark;

                chkConRefLoad.Enabled = false;
                chkConRefExit.Enabled = false;
            }
            #endregion

            #region ' Account Owner '
            // The account owner option is editable only with contact refresh on and the policy set
            // to N. With the policy set to Y it is disabled and forced to checked, whatever was
            // stored.
            if (chkConRefresh.Checked && AIFOManager.GetAttribute(UserKey.blnAcctOwnPolicy).Equals("N"))
            {
                chkConAcctOwner.Enabled = true;
                lblConOwner.ForeColor = SystemColors.ControlText;
            }
            else
            {
                chkConAcctOwner.Enabled = false;
                lblConOwner.ForeColor = SystemColors.ControlDarkDark;
                if (AIFOManager.GetAttribute(UserKey.blnAcctOwnPolicy).Equals("Y"))
                {
                    chkConAcctOwner.Checked = true;
                }
            }
            #endregion

            #endregion


            #region ' Enable/Disabled the Calendar Tab '

            #region ' Calendar Refresh '

            // Only the off state is applied here. SetActionToDoTypeCombo below decides the action
            // type combo.
            if (!chkCalRefresh.Checked)
            {
                cboCalendarItemType.Enabled = false;
                cboCalendarItemActionType.Enabled = false;
                chkCalRefLoad.Enabled = false;
                chkCalRefExit.Enabled = false;
                chkCalRefInterval.Enabled = false;
                txtCalendarUpdateInterval.Enabled = false;
                cboCalendarUpdateUnit.Enabled = false;
                cboCalRefBack.Enabled = false;
                cboCalRefForw.Enabled = false;
                txtRecurringItemUploadInterval.Enabled = false;
                cboRecurringItemUploadUnit.Enabled = false;
                chkSendFreeTimeAppointments.Enabled = false;

                lblDefaultCalendarSettings.ForeColor = SystemColors.ControlDarkDark;
                lblItemType.ForeColor = SystemColors.ControlDarkDark;
                lblActionType.ForeColor = SystemColors.ControlDarkDark;
                lblCalRefresh.ForeColor = SystemColors.ControlDarkDark;
                lblCalRefBack.ForeColor = SystemColors.ControlDarkDark;
                lblCalRefForw.ForeColor = SystemColors.ControlDarkDark;
                lblFuture.ForeColor = SystemColors.ControlDarkDark;
                lblSendRecurring.ForeColor = SystemColors.ControlDarkDark;
                lblCalClose.ForeColor = SystemColors.ControlDarkDark;
                lblCalOpen.ForeColor = SystemColors.ControlDarkDark;
                lblEvery.ForeColor = SystemColors.ControlDarkDark;
                lblSendFreeTimeAppointments.ForeColor = SystemColors.ControlDarkDark;
            }
            #endregion

            #region ' Calendar To-Do Action Type '
            // The action type list needs a server import, so it is fetched only once a connection
            // is proven or a registration is stored.
            if (_hasValidConnection || AIFOManager.IsRegistry)
            {
                GetActionToDoType();
                SetActionToDoTypeCombo();
            }
            #endregion

            #endregion
        }

        /// <SUMMARY>
        /// Save current configurations to the registry.
        /// </SUMMARY>
        private void SaveFormValues(bool saveUserInfo)
        {
            //Verify if we need to refresh the View ribbon button options.
            bool reloadRibbon =
                chkCalRefresh.Checked != AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) ||
                chkConRefresh.Checked != AIFOManager.GetBoolAttribute(ConfigKey.ConRefresh);

            // reloadRibbon is computed before any SetAttribute call, because after saving, the
            // stored and checkbox values would always match. saveUserInfo is true only after a
            // login has been verified; otherwise the stored credentials stay as they are.
            if(saveUserInfo)
            {
                //Save all of the UserKeys (also called "CRM properties") to app registry.
                AIFOManager.SetAttribute(UserKey.Username, txtUserName.Text.Trim());
                AIFOManager.SetAttribute(UserKey.Password, txtPassword.Text);
                AIFOManager.SetAttribute(UserKey.Address, txtAddress.Text);
                // We don't have a valid password to save, because using SSO login
                AIFOManager.SetAttribute(UserKey.UsesSSO, _usesSSO);
            }

            #region ' Calendar & Contacts Tabs '

            //Norroro Calendar Options
            AIFOManager.SetAttribute(ConfigKey.CalRefresh, chkCalRefresh.Checked);
            AIFOManager.SetAttribute(ConfigKey.CalRefreshLoad, chkCalRefLoad.Checked);
            AIFOManager.SetAttribute(ConfigKey.CalRefreshExit, chkCalRefExit.Checked);

            AIFOManager.SetAttribute(ConfigKey.ConRefresh, chkConRefresh.Checked);
            AIFOManager.SetAttribute(ConfigKey.ConRefreshLoad, chkConRefLoad.Checked);
            AIFOManager.SetAttribute(ConfigKey.ConRefreshExit, chkConRefExit.Checked);
            AIFOManager.SetAttribute(ConfigKey.ConAcctOwn, chkConAcctOwner.Checked);

            AIFOManager.SetAttribute(ConfigKey.CalRefInterval, chkCalRefInterval.Checked);
            AIFOManager.SetAttribute(ConfigKey.CalUpdateInterval, txtCalendarUpdateInterval.Text);
            // The unit is stored as empty while interval refresh is off.
            AIFOManager.SetAttribute(ConfigKey.CalUpdateUnit, chkCalRefInterval.Checked ? cboCalendarUpdateUnit.SelectedIndex.ToString() : string.Empty);
            AIFOManager.SetAttribute(ConfigKey.CalRecurringItemUploadInterval, txtRecurringItemUploadInterval.Text);

            #region ' Outlook Calendar Item Properties '
            AIFOManager.SetAttribute(ConfigKey.CalItemType, cboCalendarItemType.SelectedIndex.ToString());
            AIFOManager.SetAttribute(ConfigKey.CalToDoActionType, cboCalendarItemActionType.Text);
            // The id is looked up by the selected item's text in ActionTypeTable, the table
            // GetActionToDoType filled the combo from. With no selection, -1 is stored.
            if (cboCalendarItemActionType.SelectedIndex != -1 &&
                cboCalendarItemActionType.SelectedItem.ToString() != string.Empty)
            {
                AIFOManager.SetAttribute(ConfigKey.CalToDoActionTypeID, AIFOManager.ActionTypeTable[cboCalendarItemActionType.SelectedItem.ToString()].ToString());
            }
            else
            {
                AIFOManager.SetAttribute(ConfigKey.CalToDoActionTypeID, "-1");
            }
            #endregion

            AIFOManager.SetAttribute(ConfigKey.CalRefreshBack, cboCalRefBack.SelectedIndex.ToString());
            AIFOManager.SetAttribute(ConfigKey.CalRefreshForw, cboCalRefForw.SelectedIndex.ToString());
            AIFOManager.SetAttribute(ConfigKey.CalSendFreeTimeAppointments, chkSendFreeTimeAppointments.Checked);
            AIFOManager.SetAttribute(ConfigKey.CalRecurringItemUploadUnit, cboRecurringItemUploadUnit.SelectedIndex.ToString());
            #endregion

            #region ' Advanced Tab '
            // An empty or "0" timeout stores Constant.DefaultTimeOutInterval instead.
            if (txtTimeout.Text == string.Empty || txtTimeout.Text == "0")
            {
                AIFOManager.SetAttribute(ConfigKey.QueryTimeOut, Constant.DefaultTimeOutInterval);
            }
            else
            {
                AIFOManager.SetAttribute(ConfigKey.QueryTimeOut, txtTimeout.Text);
            }

            AIFOManager.SetAttribute(ConfigKey.LogLevel, cboLogLevel.SelectedIndex.ToString());
            AIFOManager.SetAttribute(ConfigKey.ShowSendToNorroroConfirmation, chkShowSendToNorroroConfirmationMsg.Checked);
            #endregion

            //'Save values to the registry
            AIFOManager.SaveRegister(true, true);

            //Refresh Ribbon UI
            if (reloadRibbon)
            {
                Globals.ThisAddIn.ReloadRibbon();
            }

            _logger.BasicLog("User settings have been saved.");
        }

        /// <SUMMARY>
        /// Compare text fields with registry and return true if anything is different.
        /// </SUMMARY>
        private bool CheckOptionChanged()
        {
            //Check to see if the currently selected ComboBox item is the same as newest version in the CRM.
            string currentActionType;
            // The combo's text is compared with the stored action type name; no selection compares
            // as empty.
            if (cboCalendarItemActionType.SelectedIndex >= 0)
            {
                //There is a valid selected item in the combobox.
                currentActionType = cboCalendarItemActionType.SelectedItem.ToString();
            }
            else
            {
                currentActionType = string.Empty;
            }

            // The username is trimmed before comparing, matching how SaveFormValues stores it, and
            // _is2FAEntered counts as a change on its own. Any single differing field makes the
            // result true.
            return 
                txtAddress.Text != AIFOManager.GetAttribute(UserKey.Address) ||
                txtUserName.Text.Trim() != AIFOManager.GetAttribute(UserKey.Username) ||
                txtPassword.Text != AIFOManager.GetAttribute(UserKey.Password) ||
                _is2FAEntered ||
                chkConRefresh.Checked != AIFOManager.GetBoolAttribute(ConfigKey.ConRefresh) ||
                chkConRefLoad.Checked != AIFOManager.GetBoolAttribute(ConfigKey.ConRefreshLoad) ||
                chkConRefExit.Checked != AIFOManager.GetBoolAttribute(ConfigKey.ConRefreshExit) ||
                chkCalRefresh.Checked != AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) ||
                chkCalRefLoad.Checked != AIFOManager.GetBoolAttribute(ConfigKey.CalRefreshLoad) ||
                chkCalRefExit.Checked != AIFOManager.GetBoolAttribute(ConfigKey.CalRefreshExit) ||
                chkCalRefInterval.Checked != AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval) ||
                chkSendFreeTimeAppointments.Checked != AIFOManager.GetBoolAttribute(ConfigKey.CalSendFreeTimeAppointments) ||
                chkShowSendToNorroroConfirmationMsg.Checked != AIFOManager.GetBoolAttribute(ConfigKey.ShowSendToNorroroConfirmation) ||
                cboCalRefBack.SelectedIndex != AIFOManager.GetIntegerAttribute(ConfigKey.CalRefreshBack) ||
                cboCalRefForw.SelectedIndex != AIFOManager.GetIntegerAttribute(ConfigKey.CalRefreshForw) ||
                txtTimeout.Text != AIFOManager.GetAttribute(ConfigKey.QueryTimeOut) ||
                cboLogLevel.SelectedIndex != AIFOManager.GetIntegerAttribute(ConfigKey.LogLevel) ||
                chkConAcctOwner.Checked != AIFOManager.GetBoolAttribute(ConfigKey.ConAcctOwn) ||
                cboCalendarItemType.SelectedIndex != AIFOManager.GetIntegerAttribute(ConfigKey.CalItemType) ||
                currentActionType != AIFOManager.GetAttribute(ConfigKey.CalToDoActionType) ||
                txtCalendarUpdateInterval.Text != AIFOManager.GetAttribute(ConfigKey.CalUpdateInterval) ||
                cboCalendarUpdateUnit.SelectedIndex != AIFOManager.GetIntegerAttribute(ConfigKey.CalUpdateUnit) ||
                txtRecurringItemUploadInterval.Text != AIFOManager.GetAttribute(ConfigKey.CalRecurringItemUploadInterval) ||
                cboRecurringItemUploadUnit.SelectedIndex != AIFOManager.GetIntegerAttribute(ConfigKey.CalRecurringItemUploadUnit);
        }
        #endregion

        #region ' Misc Methods '
        /// <summary>
        /// Fills the action type combo only while it is empty. ResetActionTypeTable clears the
        /// shared table, then ImportActionTypes refills it, and the combo lists its keys.
        /// SaveFormValues later maps those names back to ids.
        /// </summary>
        private void GetActionToDoType()
        {
            if (cboCalendarItemActionType.Items.Count == 0)
            {
                AIFOManager.ResetActionTypeTable();
                AIFOManager.ImportActionTypes(AIFOManager.CalendarItemUrl);

                foreach (DictionaryEntry li in AIFOManager.ActionTypeTable)
                {
                    cboCalendarItemActionType.Items.Add(li.Key);
                }
            }
        }

        /// <summary>
        /// The combo is enabled only for item type index 1 (To-Do) while the item type combo is
        /// itself enabled. The stored name is matched exactly against the items; no match, or an
        /// empty stored name, leaves the selection unchanged. Any other item type clears the
        /// selection.
        /// </summary>
        private void SetActionToDoTypeCombo()
        {
            if (cboCalendarItemType.Enabled && cboCalendarItemType.SelectedIndex == 1)
            {
                //Cal type is Task so display Cal Action Type options...
                cboCalendarItemActionType.Enabled = true;
                string actionTypeValue = AIFOManager.GetAttribute(ConfigKey.CalToDoActionType);

                if (actionTypeValue != string.Empty)
                {
                    //User has previously setup the Action Type options, so show the current setting again now.
                    for (int i = 0; i <= cboCalendarItemActionType.Items.Count - 1; i++)
                    {
                        if (cboCalendarItemActionType.Items[i].ToString().Equals(actionTypeValue))
                        {
                            cboCalendarItemActionType.SelectedIndex = i;
                            return;
                        }
                    }
                }
            }
            else
            {
                //Cal type is NOT a Task so Cal Action Type options will not be used.
                cboCalendarItemActionType.Enabled = false;
                cboCalendarItemActionType.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Returns the text from the first @ to the end, with the @ included, so two names in one
        /// domain give equal strings. No @, or an @ in first position, gives empty. Callers compare
        /// the results case-sensitively.
        /// </summary>
        private string GetDomain(string username)
        {
            //Identify the index of the "@" symbol in a username.
            int pos = username.IndexOf("@");

            if (pos <= 0)
            {
                return string.Empty;
            }
            else
            {
                //Return the domain part, starting at the "@" symbol.
                return username.Substring(pos);
            }
        }

        /// <SUMMARY>
        /// Kill the timer for Calendar Synchronization, set these UI object to a default state.
        /// </SUMMARY>
        private void ResetUIAndSyncTimer()
        {
            // The timer is turned off only when both stored flags are present and true; an empty
            // value skips the call.
            if (!string.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.CalRefresh)) && AIFOManager.GetBoolAttribute(ConfigKey.CalRefresh) &&
                !string.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.CalRefInterval)) && AIFOManager.GetBoolAttribute(ConfigKey.CalRefInterval))
            {
                AIFOManager.EnableCalendarAutoImportTimer(false);
            }

            // Both flags are cleared before LoadMenu, so the reload sees the add-in as off.
            ThisAddIn.AIFOEnable = false;
            AIFOManager.IsAddInDisabled = true;

            //Reload all ribbon controls from a disabled state
            Globals.ThisAddIn.LoadMenu(true, true);
        }

        /// <summary>
        /// Does nothing when no username was stored at form load. Otherwise, if the domain of the
        /// now-stored name differs from the domain at load, the user is told and contact extended
        /// properties are cleared. A different user in the same domain does not trigger this.
        /// </summary>
        private void ClearOutUserProperties()
        {
            if (string.IsNullOrEmpty(_oldUserName))
            {
                return;
            }

            string oldDomain = GetDomain(_oldUserName);

            if (oldDomain != GetDomain(AIFOManager.GetAttribute(UserKey.Username)))
            {
                Utils.ShowMessage(MessageResource.DomainIsChanged, IconType.Icon_Info);
                OutlookHelper.ClearOutUserProperties();
            }
        }
        #endregion

        #region Control Event Handlers

        /// <summary>
        /// Remember to add new controls that interact with the UserKeys to this event.
        /// </summary>
        private void TxtUserName_TextChanged(object sender, EventArgs e)
        {
            CheckContinueButton();
        }

        private void TxtAddress_TextChanged(object sender, EventArgs e)
        {
            CheckContinueButton();
        }

        /// <summary>
        /// Remember to add new controls that interact with the UserKeys to this event.
        /// </summary>
        private void TxtPassword_TextChanged(object sender, EventArgs e)
        {
            CheckLoginButton();
        }

        private void CheckContinueButton()
        {
            // IsNotWhiteSpace() check prevents the spaces that designer fills by default from enabling the button
            buttonContinue.Enabled = !string.IsNullOrWhiteSpace(txtAddress.Text) && !string.IsNullOrWhiteSpace(txtUserName.Text);
        }
        /// <summary>
        /// The password only needs to be non-empty, so spaces count, unlike the whitespace test for
        /// the Continue button.
        /// </summary>
        private void CheckLoginButton()
        {
            buttonLogin.Enabled = !string.IsNullOrEmpty(txtPassword.Text);
        }
        #endregion Control Event Handlers

        #region Windows Form Designer generated code

        /// <summary>
        /// Never assigned in InitializeComponent, so it stays null here.
        /// </summary>
        private IContainer components;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private Button buttonLogin;
        private TabPage tabPage2;
        private CheckBox chkCalRefresh;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private ComboBox cboLogLevel;
        private Button cmdOK;
        private Button cmdCancel;
        private Label label4;
        private Label label3;
        private Label label2;
        private Label labelLoginInformational;
        private TextBox txtPassword;
        private TextBox txtUserName;
        private ComboBox cboCalRefForw;
        private ComboBox cboCalRefBack;
        private ComboBox cboCalendarItemActionType;
        private ComboBox cboCalendarItemType;
        private TextBox txtCalendarUpdateInterval;
        private ComboBox cboCalendarUpdateUnit;
        private CheckBox chkConRefresh;
        private TextBox txtTimeout;
        private Label label21;
        private Label label20;
        private Label label19;
        private Label label18;
        private Label label17;
        private Label label16;
        private Label label15;
        private Button btnRebuild;
        private Button btnViewLog;
        private TextBox txtAddress;
        private TextBox txtRecurringItemUploadInterval;
        private ComboBox cboRecurringItemUploadUnit;
        private CheckBox chkConRefExit;
        private CheckBox chkConAcctOwner;
        private CheckBox chkConRefLoad;
        private Label lblSendRecurring;
        private Label lblCalRefForw;
        private Label lblFuture;
        private Label lblCalRefBack;
        private CheckBox chkCalRefLoad;
        private CheckBox chkCalRefInterval;
        private CheckBox chkCalRefExit;
        private Label lblCalRefresh;
        private Label lblActionType;
        private Label lblItemType;
        private Label lblDefaultCalendarSettings;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private PictureBox pictureBox4;
        private PictureBox pictureBox3;
        private PictureBox pictureBox6;
        private Label label6;
        private CheckBox chkShowSendToNorroroConfirmationMsg;
        private Label label7;
        private Label lblCalOpen;
        private Label lblEvery;
        private Label lblCalClose;
        private Label lblConOwner;
        private Label lblConClose;
        private Label lblConOpen;
        private Label lblConRefresh;
        private Label lblSendFreeTimeAppointments;
        private CheckBox chkSendFreeTimeAppointments;
        private Panel panelPassword;
        private Button buttonContinue;
        private Button buttonBack;
        private Panel panelReset;
        private Button buttonResetLogin;
        private Panel panelLogin;
        private Label label1;
        private Label label5;

        /// <summary>
        /// Reached through Dispose() from CmdOK_Click and CmdCancel_Click. Since components stays
        /// null, only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four tab pages in the order Calendar, Contacts, Advanced, Login, which fixes
        /// the TabIndexes values, and wires every handler in this form. The password and reset
        /// panels start hidden, so the username step shows until code picks another panel. Enter
        /// triggers OK through AcceptButton and Escape triggers Cancel through CancelButton. The
        /// combo item orders fix the indexes the handlers test: To-Do is 1, Minute(s) is 0 and
        /// Extended is 1.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmOption));
            this.tabControl1 = new TabControl();
            this.tabPage2 = new TabPage();
            this.lblSendFreeTimeAppointments = new Label();
            this.chkSendFreeTimeAppointments = new CheckBox();
            this.lblEvery = new Label();
            this.lblCalClose = new Label();
            this.lblCalOpen = new Label();
            this.pictureBox1 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.lblDefaultCalendarSettings = new Label();
            this.chkCalRefLoad = new CheckBox();
            this.chkCalRefInterval = new CheckBox();
            this.chkCalRefExit = new CheckBox();
            this.lblCalRefresh = new Label();
            this.lblFuture = new Label();
            this.cboRecurringItemUploadUnit = new ComboBox();
            this.txtRecurringItemUploadInterval = new TextBox();
            this.cboCalendarItemActionType = new ComboBox();
            this.cboCalendarItemType = new ComboBox();
            this.txtCalendarUpdateInterval = new TextBox();
            this.cboCalendarUpdateUnit = new ComboBox();
            this.cboCalRefForw = new ComboBox();
            this.cboCalRefBack = new ComboBox();
            this.chkCalRefresh = new CheckBox();
            this.lblItemType = new Label();
            this.lblActionType = new Label();
            this.lblCalRefBack = new Label();
            this.lblSendRecurring = new Label();
            this.lblCalRefForw = new Label();
            this.tabPage3 = new TabPage();
            this.lblConRefresh = new Label();
            this.lblConOwner = new Label();
            this.lblConClose = new Label();
            this.lblConOpen = new Label();
            this.chkConRefExit = new CheckBox();
            this.chkConAcctOwner = new CheckBox();
            this.chkConRefLoad = new CheckBox();
            this.chkConRefresh = new CheckBox();
            this.tabPage4 = new TabPage();
            this.chkShowSendToNorroroConfirmationMsg = new CheckBox();
            this.label6 = new Label();
            this.pictureBox6 = new PictureBox();
            this.pictureBox4 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.btnRebuild = new Button();
            this.btnViewLog = new Button();
            this.txtTimeout = new TextBox();
            this.label21 = new Label();
            this.label20 = new Label();
            this.label18 = new Label();
            this.label17 = new Label();
            this.label15 = new Label();
            this.cboLogLevel = new ComboBox();
            this.label19 = new Label();
            this.label16 = new Label();
            this.tabPage1 = new TabPage();
            this.panelReset = new Panel();
            this.buttonResetLogin = new Button();
            this.labelLoginInformational = new Label();
            this.panelLogin = new Panel();
            this.label1 = new Label();
            this.buttonContinue = new Button();
            this.label2 = new Label();
            this.label4 = new Label();
            this.txtAddress = new TextBox();
            this.txtUserName = new TextBox();
            this.panelPassword = new Panel();
            this.label5 = new Label();
            this.buttonBack = new Button();
            this.txtPassword = new TextBox();
            this.label3 = new Label();
            this.buttonLogin = new Button();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.label7 = new Label();
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox6)).BeginInit();
            ((ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.tabPage1.SuspendLayout();
            this.panelReset.SuspendLayout();
            this.panelLogin.SuspendLayout();
            this.panelPassword.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new Point(12, 41);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(463, 508);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.Selecting += new TabControlCancelEventHandler(this.TabControl1_Selecting);
            this.tabControl1.Deselecting += new TabControlCancelEventHandler(this.TabControl1_Deselecting);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = SystemColors.ControlLightLight;
            this.tabPage2.Controls.Add(this.lblSendFreeTimeAppointments);
            this.tabPage2.Controls.Add(this.chkSendFreeTimeAppointments);
            this.tabPage2.Controls.Add(this.lblEvery);
            this.tabPage2.Controls.Add(this.lblCalClose);
            this.tabPage2.Controls.Add(this.lblCalOpen);
            this.tabPage2.Controls.Add(this.pictureBox1);
            this.tabPage2.Controls.Add(this.pictureBox2);
            this.tabPage2.Controls.Add(this.lblDefaultCalendarSettings);
            this.tabPage2.Controls.Add(this.chkCalRefLoad);
            this.tabPage2.Controls.Add(this.chkCalRefInterval);
            this.tabPage2.Controls.Add(this.chkCalRefExit);
            this.tabPage2.Controls.Add(this.lblCalRefresh);
            this.tabPage2.Controls.Add(this.lblFuture);
            this.tabPage2.Controls.Add(this.cboRecurringItemUploadUnit);
            this.tabPage2.Controls.Add(this.txtRecurringItemUploadInterval);
            this.tabPage2.Controls.Add(this.cboCalendarItemActionType);
            this.tabPage2.Controls.Add(this.cboCalendarItemType);
            this.tabPage2.Controls.Add(this.txtCalendarUpdateInterval);
            this.tabPage2.Controls.Add(this.cboCalendarUpdateUnit);
            this.tabPage2.Controls.Add(this.cboCalRefForw);
            this.tabPage2.Controls.Add(this.cboCalRefBack);
            this.tabPage2.Controls.Add(this.chkCalRefresh);
            this.tabPage2.Controls.Add(this.lblItemType);
            this.tabPage2.Controls.Add(this.lblActionType);
            this.tabPage2.Controls.Add(this.lblCalRefBack);
            this.tabPage2.Controls.Add(this.lblSendRecurring);
            this.tabPage2.Controls.Add(this.lblCalRefForw);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(455, 482);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Calendar";
            // 
            // lblSendFreeTimeAppointments
            // 
            this.lblSendFreeTimeAppointments.Location = new Point(61, 361);
            this.lblSendFreeTimeAppointments.Name = "lblSendFreeTimeAppointments";
            this.lblSendFreeTimeAppointments.Size = new Size(303, 26);
            this.lblSendFreeTimeAppointments.TabIndex = 49;
            this.lblSendFreeTimeAppointments.Text = "Send \"free time\" appointments to Norroro (if unchecked, \"free time\" appointments will not be sent)";
            // 
            // chkSendFreeTimeAppointments
            // 
            this.chkSendFreeTimeAppointments.AutoSize = true;
            this.chkSendFreeTimeAppointments.ForeColor = SystemColors.ControlText;
            this.chkSendFreeTimeAppointments.Location = new Point(43, 360);
            this.chkSendFreeTimeAppointments.Name = "chkSendFreeTimeAppointments";
            this.chkSendFreeTimeAppointments.Size = new Size(15, 14);
            this.chkSendFreeTimeAppointments.TabIndex = 48;
            this.chkSendFreeTimeAppointments.UseVisualStyleBackColor = true;
            // 
            // lblEvery
            // 
            this.lblEvery.AutoSize = true;
            this.lblEvery.Location = new Point(61, 234);
            this.lblEvery.Name = "lblEvery";
            this.lblEvery.Size = new Size(34, 13);
            this.lblEvery.TabIndex = 47;
            this.lblEvery.Text = "Every";
            // 
            // lblCalClose
            // 
            this.lblCalClose.AutoSize = true;
            this.lblCalClose.Location = new Point(61, 211);
            this.lblCalClose.Name = "lblCalClose";
            this.lblCalClose.Size = new Size(113, 13);
            this.lblCalClose.TabIndex = 46;
            this.lblCalClose.Text = "When Closing Outlook";
            // 
            // lblCalOpen
            // 
            this.lblCalOpen.AutoSize = true;
            this.lblCalOpen.Location = new Point(61, 188);
            this.lblCalOpen.Name = "lblCalOpen";
            this.lblCalOpen.Size = new Size(119, 13);
            this.lblCalOpen.TabIndex = 45;
            this.lblCalOpen.Text = "When Opening Outlook";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.line1;
            this.pictureBox1.Location = new Point(26, 268);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(400, 1);
            this.pictureBox1.TabIndex = 44;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = Properties.Resources.line1;
            this.pictureBox2.Location = new Point(26, 145);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(400, 1);
            this.pictureBox2.TabIndex = 43;
            this.pictureBox2.TabStop = false;
            // 
            // lblDefaultCalendarSettings
            // 
            this.lblDefaultCalendarSettings.AutoSize = true;
            this.lblDefaultCalendarSettings.Location = new Point(26, 282);
            this.lblDefaultCalendarSettings.Name = "lblDefaultCalendarSettings";
            this.lblDefaultCalendarSettings.Size = new Size(150, 13);
            this.lblDefaultCalendarSettings.TabIndex = 40;
            this.lblDefaultCalendarSettings.Text = "Default Calendar Item Settings";
            // 
            // chkCalRefLoad
            // 
            this.chkCalRefLoad.AutoSize = true;
            this.chkCalRefLoad.ForeColor = SystemColors.ControlText;
            this.chkCalRefLoad.Location = new Point(43, 188);
            this.chkCalRefLoad.Name = "chkCalRefLoad";
            this.chkCalRefLoad.Size = new Size(15, 14);
            this.chkCalRefLoad.TabIndex = 5;
            this.chkCalRefLoad.UseVisualStyleBackColor = true;
            // 
            // chkCalRefInterval
            // 
            this.chkCalRefInterval.AutoSize = true;
            this.chkCalRefInterval.ForeColor = SystemColors.ControlText;
            this.chkCalRefInterval.Location = new Point(43, 234);
            this.chkCalRefInterval.Name = "chkCalRefInterval";
            this.chkCalRefInterval.Size = new Size(15, 14);
            this.chkCalRefInterval.TabIndex = 7;
            this.chkCalRefInterval.UseVisualStyleBackColor = true;
            this.chkCalRefInterval.CheckedChanged += new EventHandler(this.ChkCalRefInterval_CheckedChanged);
            // 
            // chkCalRefExit
            // 
            this.chkCalRefExit.AutoSize = true;
            this.chkCalRefExit.ForeColor = SystemColors.ControlText;
            this.chkCalRefExit.Location = new Point(43, 211);
            this.chkCalRefExit.Name = "chkCalRefExit";
            this.chkCalRefExit.Size = new Size(15, 14);
            this.chkCalRefExit.TabIndex = 6;
            this.chkCalRefExit.UseVisualStyleBackColor = true;
            // 
            // lblCalRefresh
            // 
            this.lblCalRefresh.AutoSize = true;
            this.lblCalRefresh.Location = new Point(26, 162);
            this.lblCalRefresh.Name = "lblCalRefresh";
            this.lblCalRefresh.Size = new Size(207, 13);
            this.lblCalRefresh.TabIndex = 36;
            this.lblCalRefresh.Text = "Automatically Get Norroro Calendar Items";
            // 
            // lblFuture
            // 
            this.lblFuture.AutoSize = true;
            this.lblFuture.Location = new Point(344, 110);
            this.lblFuture.Name = "lblFuture";
            this.lblFuture.Size = new Size(72, 13);
            this.lblFuture.TabIndex = 30;
            this.lblFuture.Text = "into the future";
            // 
            // cboRecurringItemUploadUnit
            // 
            this.cboRecurringItemUploadUnit.AutoCompleteCustomSource.AddRange(new string[] {
            "Week(s)",
            "Month(s)"});
            this.cboRecurringItemUploadUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboRecurringItemUploadUnit.FormattingEnabled = true;
            this.cboRecurringItemUploadUnit.Items.AddRange(new object[] {
            "Day(s)",
            "Week(s)",
            "Month(s)"});
            this.cboRecurringItemUploadUnit.Location = new Point(238, 106);
            this.cboRecurringItemUploadUnit.Name = "cboRecurringItemUploadUnit";
            this.cboRecurringItemUploadUnit.Size = new Size(100, 21);
            this.cboRecurringItemUploadUnit.TabIndex = 4;
            // 
            // txtRecurringItemUploadInterval
            // 
            this.txtRecurringItemUploadInterval.Location = new Point(197, 107);
            this.txtRecurringItemUploadInterval.Name = "txtRecurringItemUploadInterval";
            this.txtRecurringItemUploadInterval.Size = new Size(35, 20);
            this.txtRecurringItemUploadInterval.TabIndex = 3;
            this.txtRecurringItemUploadInterval.TextAlign = HorizontalAlignment.Right;
            this.txtRecurringItemUploadInterval.TextChanged += new EventHandler(this.TxtRecurringItemUploadInterval_TextChanged);
            this.txtRecurringItemUploadInterval.KeyPress += new KeyPressEventHandler(this.TxtRecurringItemUploadInterval_KeyPress);
            // 
            // cboCalendarItemActionType
            // 
            this.cboCalendarItemActionType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCalendarItemActionType.FormattingEnabled = true;
            this.cboCalendarItemActionType.Location = new Point(150, 324);
            this.cboCalendarItemActionType.Name = "cboCalendarItemActionType";
            this.cboCalendarItemActionType.Size = new Size(107, 21);
            this.cboCalendarItemActionType.TabIndex = 11;
            // 
            // cboCalendarItemType
            // 
            this.cboCalendarItemType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCalendarItemType.FormattingEnabled = true;
            this.cboCalendarItemType.Items.AddRange(new object[] {
            "Appointment",
            "To-Do"});
            this.cboCalendarItemType.Location = new Point(44, 324);
            this.cboCalendarItemType.Name = "cboCalendarItemType";
            this.cboCalendarItemType.Size = new Size(100, 21);
            this.cboCalendarItemType.TabIndex = 10;
            this.cboCalendarItemType.SelectedIndexChanged += new EventHandler(this.CboCalendarItemType_SelectedIndexChanged);
            // 
            // txtCalendarUpdateInterval
            // 
            this.txtCalendarUpdateInterval.Location = new Point(101, 232);
            this.txtCalendarUpdateInterval.Name = "txtCalendarUpdateInterval";
            this.txtCalendarUpdateInterval.Size = new Size(35, 20);
            this.txtCalendarUpdateInterval.TabIndex = 8;
            this.txtCalendarUpdateInterval.TextAlign = HorizontalAlignment.Right;
            this.txtCalendarUpdateInterval.TextChanged += new EventHandler(this.TxtCalendarUpdateInterval_TextChanged);
            this.txtCalendarUpdateInterval.KeyPress += new KeyPressEventHandler(this.TxtCalendarUpdateInterval_KeyPress);
            // 
            // cboCalendarUpdateUnit
            // 
            this.cboCalendarUpdateUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCalendarUpdateUnit.FormattingEnabled = true;
            this.cboCalendarUpdateUnit.Items.AddRange(new object[] {
            "Minute(s)",
            "Hour(s)",
            "Day(s)",
            "Week(s)"});
            this.cboCalendarUpdateUnit.Location = new Point(142, 231);
            this.cboCalendarUpdateUnit.Name = "cboCalendarUpdateUnit";
            this.cboCalendarUpdateUnit.Size = new Size(100, 21);
            this.cboCalendarUpdateUnit.TabIndex = 9;
            // 
            // cboCalRefForw
            // 
            this.cboCalRefForw.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCalRefForw.FormattingEnabled = true;
            this.cboCalRefForw.Items.AddRange(new object[] {
            "1 week from today",
            "2 weeks from today",
            "3 weeks from today",
            "4 weeks from today",
            "2 months from today",
            "6 months from today",
            "1 year from today"});
            this.cboCalRefForw.Location = new Point(197, 79);
            this.cboCalRefForw.Name = "cboCalRefForw";
            this.cboCalRefForw.Size = new Size(141, 21);
            this.cboCalRefForw.TabIndex = 2;
            // 
            // cboCalRefBack
            // 
            this.cboCalRefBack.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCalRefBack.FormattingEnabled = true;
            this.cboCalRefBack.Items.AddRange(new object[] {
            "Not before today",
            "1 week before today",
            "2 weeks before today",
            "3 weeks before today"});
            this.cboCalRefBack.Location = new Point(197, 51);
            this.cboCalRefBack.Name = "cboCalRefBack";
            this.cboCalRefBack.Size = new Size(141, 21);
            this.cboCalRefBack.TabIndex = 1;
            // 
            // chkCalRefresh
            // 
            this.chkCalRefresh.AutoSize = true;
            this.chkCalRefresh.ForeColor = SystemColors.ControlText;
            this.chkCalRefresh.Location = new Point(26, 26);
            this.chkCalRefresh.Name = "chkCalRefresh";
            this.chkCalRefresh.Size = new Size(157, 17);
            this.chkCalRefresh.TabIndex = 0;
            this.chkCalRefresh.Text = "Enable Calendar Integration";
            this.chkCalRefresh.UseVisualStyleBackColor = true;
            this.chkCalRefresh.CheckedChanged += new EventHandler(this.ChkCalRefresh_CheckedChanged);
            // 
            // lblItemType
            // 
            this.lblItemType.AutoSize = true;
            this.lblItemType.Location = new Point(43, 308);
            this.lblItemType.Name = "lblItemType";
            this.lblItemType.Size = new Size(54, 13);
            this.lblItemType.TabIndex = 41;
            this.lblItemType.Text = "Item Type";
            // 
            // lblActionType
            // 
            this.lblActionType.AutoSize = true;
            this.lblActionType.Location = new Point(150, 308);
            this.lblActionType.Name = "lblActionType";
            this.lblActionType.Size = new Size(64, 13);
            this.lblActionType.TabIndex = 42;
            this.lblActionType.Text = "Action Type";
            // 
            // lblCalRefBack
            // 
            this.lblCalRefBack.Location = new Point(46, 51);
            this.lblCalRefBack.Name = "lblCalRefBack";
            this.lblCalRefBack.Size = new Size(148, 16);
            this.lblCalRefBack.TabIndex = 29;
            this.lblCalRefBack.Text = "Get Past Calendar Items:";
            this.lblCalRefBack.TextAlign = ContentAlignment.TopRight;
            // 
            // lblSendRecurring
            // 
            this.lblSendRecurring.AutoSize = true;
            this.lblSendRecurring.Location = new Point(43, 110);
            this.lblSendRecurring.Name = "lblSendRecurring";
            this.lblSendRecurring.Size = new Size(151, 13);
            this.lblSendRecurring.TabIndex = 32;
            this.lblSendRecurring.Text = "Send Recurring Appointments:";
            // 
            // lblCalRefForw
            // 
            this.lblCalRefForw.AutoSize = true;
            this.lblCalRefForw.Location = new Point(61, 82);
            this.lblCalRefForw.Name = "lblCalRefForw";
            this.lblCalRefForw.Size = new Size(133, 13);
            this.lblCalRefForw.TabIndex = 31;
            this.lblCalRefForw.Text = "Get Future Calendar Items:";
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = SystemColors.ControlLightLight;
            this.tabPage3.Controls.Add(this.lblConRefresh);
            this.tabPage3.Controls.Add(this.lblConOwner);
            this.tabPage3.Controls.Add(this.lblConClose);
            this.tabPage3.Controls.Add(this.lblConOpen);
            this.tabPage3.Controls.Add(this.chkConRefExit);
            this.tabPage3.Controls.Add(this.chkConAcctOwner);
            this.tabPage3.Controls.Add(this.chkConRefLoad);
            this.tabPage3.Controls.Add(this.chkConRefresh);
            this.tabPage3.Location = new Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new Size(455, 482);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Contacts";
            // 
            // lblConRefresh
            // 
            this.lblConRefresh.AutoSize = true;
            this.lblConRefresh.Location = new Point(23, 55);
            this.lblConRefresh.Name = "lblConRefresh";
            this.lblConRefresh.Size = new Size(188, 13);
            this.lblConRefresh.TabIndex = 44;
            this.lblConRefresh.Text = "Automatically Get Norroro Contacts...";
            // 
            // lblConOwner
            // 
            this.lblConOwner.AutoSize = true;
            this.lblConOwner.Location = new Point(61, 107);
            this.lblConOwner.Name = "lblConOwner";
            this.lblConOwner.Size = new Size(364, 26);
            this.lblConOwner.TabIndex = 43;
            this.lblConOwner.Text = "Get Contacts Only Where I am Account Owner or an Opportunity Owner for \r\nthe Account";
            // 
            // lblConClose
            // 
            this.lblConClose.AutoSize = true;
            this.lblConClose.Location = new Point(209, 85);
            this.lblConClose.Name = "lblConClose";
            this.lblConClose.Size = new Size(113, 13);
            this.lblConClose.TabIndex = 42;
            this.lblConClose.Text = "When Closing Outlook";
            // 
            // lblConOpen
            // 
            this.lblConOpen.AutoSize = true;
            this.lblConOpen.Location = new Point(61, 85);
            this.lblConOpen.Name = "lblConOpen";
            this.lblConOpen.Size = new Size(119, 13);
            this.lblConOpen.TabIndex = 41;
            this.lblConOpen.Text = "When Opening Outlook";
            // 
            // chkConRefExit
            // 
            this.chkConRefExit.AutoSize = true;
            this.chkConRefExit.ForeColor = SystemColors.ControlText;
            this.chkConRefExit.Location = new Point(188, 84);
            this.chkConRefExit.Name = "chkConRefExit";
            this.chkConRefExit.Size = new Size(15, 14);
            this.chkConRefExit.TabIndex = 2;
            this.chkConRefExit.UseVisualStyleBackColor = true;
            // 
            // chkConAcctOwner
            // 
            this.chkConAcctOwner.CheckAlign = ContentAlignment.TopLeft;
            this.chkConAcctOwner.ForeColor = SystemColors.ControlText;
            this.chkConAcctOwner.Location = new Point(43, 107);
            this.chkConAcctOwner.Name = "chkConAcctOwner";
            this.chkConAcctOwner.Size = new Size(365, 39);
            this.chkConAcctOwner.TabIndex = 3;
            this.chkConAcctOwner.TextAlign = ContentAlignment.TopLeft;
            this.chkConAcctOwner.UseVisualStyleBackColor = true;
            // 
            // chkConRefLoad
            // 
            this.chkConRefLoad.AutoSize = true;
            this.chkConRefLoad.ForeColor = SystemColors.ControlText;
            this.chkConRefLoad.Location = new Point(43, 84);
            this.chkConRefLoad.Name = "chkConRefLoad";
            this.chkConRefLoad.Size = new Size(15, 14);
            this.chkConRefLoad.TabIndex = 1;
            this.chkConRefLoad.UseVisualStyleBackColor = true;
            // 
            // chkConRefresh
            // 
            this.chkConRefresh.AutoSize = true;
            this.chkConRefresh.ForeColor = SystemColors.ControlText;
            this.chkConRefresh.Location = new Point(26, 26);
            this.chkConRefresh.Name = "chkConRefresh";
            this.chkConRefresh.Size = new Size(152, 17);
            this.chkConRefresh.TabIndex = 0;
            this.chkConRefresh.Text = "Enable Contact Integration";
            this.chkConRefresh.UseVisualStyleBackColor = true;
            this.chkConRefresh.CheckedChanged += new EventHandler(this.ChkConRefresh_CheckedChanged);
            // 
            // tabPage4
            // 
            this.tabPage4.BackColor = SystemColors.ControlLightLight;
            this.tabPage4.Controls.Add(this.chkShowSendToNorroroConfirmationMsg);
            this.tabPage4.Controls.Add(this.label6);
            this.tabPage4.Controls.Add(this.pictureBox6);
            this.tabPage4.Controls.Add(this.pictureBox4);
            this.tabPage4.Controls.Add(this.pictureBox3);
            this.tabPage4.Controls.Add(this.btnRebuild);
            this.tabPage4.Controls.Add(this.btnViewLog);
            this.tabPage4.Controls.Add(this.txtTimeout);
            this.tabPage4.Controls.Add(this.label21);
            this.tabPage4.Controls.Add(this.label20);
            this.tabPage4.Controls.Add(this.label18);
            this.tabPage4.Controls.Add(this.label17);
            this.tabPage4.Controls.Add(this.label15);
            this.tabPage4.Controls.Add(this.cboLogLevel);
            this.tabPage4.Controls.Add(this.label19);
            this.tabPage4.Controls.Add(this.label16);
            this.tabPage4.Location = new Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new Padding(3);
            this.tabPage4.Size = new Size(455, 482);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Advanced";
            // 
            // chkShowSendToNorroroConfirmationMsg
            // 
            this.chkShowSendToNorroroConfirmationMsg.CheckAlign = ContentAlignment.TopLeft;
            this.chkShowSendToNorroroConfirmationMsg.ForeColor = SystemColors.ControlText;
            this.chkShowSendToNorroroConfirmationMsg.Location = new Point(43, 387);
            this.chkShowSendToNorroroConfirmationMsg.Name = "chkShowSendToNorroroConfirmationMsg";
            this.chkShowSendToNorroroConfirmationMsg.Size = new Size(378, 30);
            this.chkShowSendToNorroroConfirmationMsg.TabIndex = 49;
            this.chkShowSendToNorroroConfirmationMsg.Text = "Display \"Success\" message when a note is successfully created using the Send to Norroro button.";
            this.chkShowSendToNorroroConfirmationMsg.TextAlign = ContentAlignment.TopLeft;
            this.chkShowSendToNorroroConfirmationMsg.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(26, 368);
            this.label6.Name = "label6";
            this.label6.Size = new Size(33, 13);
            this.label6.TabIndex = 48;
            this.label6.Text = "Other";
            // 
            // pictureBox6
            // 
            this.pictureBox6.Image = Properties.Resources.line1;
            this.pictureBox6.Location = new Point(26, 358);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new Size(400, 1);
            this.pictureBox6.TabIndex = 47;
            this.pictureBox6.TabStop = false;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = Properties.Resources.line1;
            this.pictureBox4.Location = new Point(26, 83);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new Size(400, 1);
            this.pictureBox4.TabIndex = 45;
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = Properties.Resources.line1;
            this.pictureBox3.Location = new Point(26, 227);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(400, 1);
            this.pictureBox3.TabIndex = 44;
            this.pictureBox3.TabStop = false;
            // 
            // btnRebuild
            // 
            this.btnRebuild.BackColor = SystemColors.ButtonFace;
            this.btnRebuild.Location = new Point(262, 322);
            this.btnRebuild.Name = "btnRebuild";
            this.btnRebuild.Size = new Size(154, 25);
            this.btnRebuild.TabIndex = 3;
            this.btnRebuild.Text = "Refresh Norroro Contacts";
            this.btnRebuild.UseVisualStyleBackColor = true;
            this.btnRebuild.Click += new EventHandler(this.BtnRebuild_Click);
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = SystemColors.ButtonFace;
            this.btnViewLog.Location = new Point(331, 193);
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.Size = new Size(85, 25);
            this.btnViewLog.TabIndex = 2;
            this.btnViewLog.Text = "View Log";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
            // 
            // txtTimeout
            // 
            this.txtTimeout.Location = new Point(181, 46);
            this.txtTimeout.Name = "txtTimeout";
            this.txtTimeout.Size = new Size(52, 20);
            this.txtTimeout.TabIndex = 0;
            this.txtTimeout.TextAlign = HorizontalAlignment.Right;
            this.txtTimeout.TextChanged += new EventHandler(this.TxtTimeout_TextChanged);
            this.txtTimeout.KeyPress += new KeyPressEventHandler(this.TxtTimeout_KeyPress);
            // 
            // label21
            // 
            this.label21.Location = new Point(43, 258);
            this.label21.Name = "label21";
            this.label21.Size = new Size(378, 58);
            this.label21.TabIndex = 7;
            this.label21.Text = resources.GetString("label21.Text");
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new Point(26, 237);
            this.label20.Name = "label20";
            this.label20.Size = new Size(49, 13);
            this.label20.TabIndex = 6;
            this.label20.Text = "Contacts";
            // 
            // label18
            // 
            this.label18.Location = new Point(43, 111);
            this.label18.Name = "label18";
            this.label18.Size = new Size(378, 52);
            this.label18.TabIndex = 4;
            this.label18.Text = resources.GetString("label18.Text");
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new Point(26, 92);
            this.label17.Name = "label17";
            this.label17.Size = new Size(45, 13);
            this.label17.TabIndex = 3;
            this.label17.Text = "Logging";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new Point(26, 26);
            this.label15.Name = "label15";
            this.label15.Size = new Size(61, 13);
            this.label15.TabIndex = 1;
            this.label15.Text = "Connection";
            // 
            // cboLogLevel
            // 
            this.cboLogLevel.AutoCompleteCustomSource.AddRange(new string[] {
            "Basic",
            "Extended"});
            this.cboLogLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboLogLevel.FormattingEnabled = true;
            this.cboLogLevel.ImeMode = ImeMode.NoControl;
            this.cboLogLevel.Items.AddRange(new object[] {
            "Basic",
            "Extended"});
            this.cboLogLevel.Location = new Point(177, 172);
            this.cboLogLevel.Name = "cboLogLevel";
            this.cboLogLevel.Size = new Size(81, 21);
            this.cboLogLevel.TabIndex = 1;
            this.cboLogLevel.SelectedIndexChanged += new EventHandler(this.CboLogLevel_SelectedIndexChanged);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new Point(97, 175);
            this.label19.Name = "label19";
            this.label19.Size = new Size(74, 13);
            this.label19.TabIndex = 5;
            this.label19.Text = "Logging Level";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new Point(43, 49);
            this.label16.Name = "label16";
            this.label16.Size = new Size(132, 13);
            this.label16.TabIndex = 2;
            this.label16.Text = "Timeout Interval (seconds)";
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = SystemColors.ControlLightLight;
            this.tabPage1.Controls.Add(this.panelReset);
            this.tabPage1.Controls.Add(this.panelLogin);
            this.tabPage1.Controls.Add(this.panelPassword);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(455, 482);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Login";
            // 
            // panelReset
            // 
            this.panelReset.Controls.Add(this.buttonResetLogin);
            this.panelReset.Controls.Add(this.labelLoginInformational);
            this.panelReset.Location = new Point(0, 312);
            this.panelReset.Name = "panelReset";
            this.panelReset.Size = new Size(364, 100);
            this.panelReset.TabIndex = 7;
            this.panelReset.Visible = false;
            // 
            // buttonResetLogin
            // 
            this.buttonResetLogin.Location = new Point(23, 40);
            this.buttonResetLogin.Name = "buttonResetLogin";
            this.buttonResetLogin.Size = new Size(129, 23);
            this.buttonResetLogin.TabIndex = 0;
            this.buttonResetLogin.Text = "Reset Login Details";
            this.buttonResetLogin.UseVisualStyleBackColor = true;
            this.buttonResetLogin.Click += new EventHandler(this.ButtonResetLogin_Click);
            // 
            // labelLoginInformational
            // 
            this.labelLoginInformational.AutoSize = true;
            this.labelLoginInformational.Location = new Point(20, 10);
            this.labelLoginInformational.Name = "labelLoginInformational";
            this.labelLoginInformational.Size = new Size(184, 13);
            this.labelLoginInformational.TabIndex = 1;
            this.labelLoginInformational.Text = "You are set up to use Single Sign-On.";
            // 
            // panelLogin
            // 
            this.panelLogin.Controls.Add(this.label1);
            this.panelLogin.Controls.Add(this.buttonContinue);
            this.panelLogin.Controls.Add(this.label2);
            this.panelLogin.Controls.Add(this.label4);
            this.panelLogin.Controls.Add(this.txtAddress);
            this.panelLogin.Controls.Add(this.txtUserName);
            this.panelLogin.Location = new Point(0, 12);
            this.panelLogin.Name = "panelLogin";
            this.panelLogin.Size = new Size(364, 143);
            this.panelLogin.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(20, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(260, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Please Provide Your Norroro Connection Information";
            // 
            // buttonContinue
            // 
            this.buttonContinue.Location = new Point(23, 99);
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Size = new Size(75, 23);
            this.buttonContinue.TabIndex = 3;
            this.buttonContinue.Text = "Continue";
            this.buttonContinue.UseVisualStyleBackColor = true;
            this.buttonContinue.Click += new EventHandler(this.ButtonContinue_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(20, 47);
            this.label2.Name = "label2";
            this.label2.Size = new Size(60, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "&UserName:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(32, 73);
            this.label4.Name = "label4";
            this.label4.Size = new Size(48, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "&Address:";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new Point(86, 73);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new Size(168, 20);
            this.txtAddress.TabIndex = 1;
            this.txtAddress.TextChanged += new EventHandler(this.TxtAddress_TextChanged);
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new Point(86, 44);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(168, 20);
            this.txtUserName.TabIndex = 0;
            this.txtUserName.TextChanged += new EventHandler(this.TxtUserName_TextChanged);
            // 
            // panelPassword
            // 
            this.panelPassword.Controls.Add(this.label5);
            this.panelPassword.Controls.Add(this.buttonBack);
            this.panelPassword.Controls.Add(this.txtPassword);
            this.panelPassword.Controls.Add(this.label3);
            this.panelPassword.Controls.Add(this.buttonLogin);
            this.panelPassword.Location = new Point(0, 161);
            this.panelPassword.Name = "panelPassword";
            this.panelPassword.Size = new Size(364, 145);
            this.panelPassword.TabIndex = 5;
            this.panelPassword.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(20, 10);
            this.label5.Name = "label5";
            this.label5.Size = new Size(260, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Please Provide Your Norroro Connection Information";
            // 
            // buttonBack
            // 
            this.buttonBack.Location = new Point(23, 99);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new Size(75, 23);
            this.buttonBack.TabIndex = 1;
            this.buttonBack.Text = "Back";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new EventHandler(this.ButtonBack_Click);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(86, 44);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(168, 20);
            this.txtPassword.TabIndex = 0;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.TextChanged += new EventHandler(this.TxtPassword_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(22, 47);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "&Password:";
            // 
            // buttonLogin
            // 
            this.buttonLogin.BackColor = SystemColors.ButtonFace;
            this.buttonLogin.Location = new Point(104, 99);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new Size(75, 23);
            this.buttonLogin.TabIndex = 2;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new EventHandler(this.ButtonLogin_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = SystemColors.ButtonFace;
            this.cmdOK.Location = new Point(304, 555);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(76, 25);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.CmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = SystemColors.ButtonFace;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new Point(395, 555);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(76, 25);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.CmdCancel_Click);
            // 
            // label7
            // 
            this.label7.BackColor = SystemColors.ActiveCaption;
            this.label7.Dock = DockStyle.Top;
            this.label7.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label7.ForeColor = SystemColors.ActiveCaptionText;
            this.label7.Location = new Point(0, 0);
            this.label7.Name = "label7";
            this.label7.Size = new Size(486, 32);
            this.label7.TabIndex = 10;
            this.label7.Text = "   MS Outlook Extension - Options";
            this.label7.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // FrmOption
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(486, 595);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmOption";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "MS Outlook Extension - Options";
            this.Load += new EventHandler(this.FrmOption_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            ((ISupportInitialize)(this.pictureBox6)).EndInit();
            ((ISupportInitialize)(this.pictureBox4)).EndInit();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            this.tabPage1.ResumeLayout(false);
            this.panelReset.ResumeLayout(false);
            this.panelReset.PerformLayout();
            this.panelLogin.ResumeLayout(false);
            this.panelLogin.PerformLayout();
            this.panelPassword.ResumeLayout(false);
            this.panelPassword.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
