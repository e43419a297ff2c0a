/*
 * Drives the Options form through reflection and checks what it shows and what it saves. Ui
 * reaches the form's private fields and handlers, so a test types into boxes and calls click
 * handlers directly on the test thread. Meanwhile Dialogs adds each modal message-box text or form
 * type name to Shown. Each test either resets the registry and starts a fresh add-in, or uses
 * SignedIn. Expected Shown lists are built from MessageResource texts, and saved values are read
 * back through RegistryHelper.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>
    /// Drives the add-in's forms as the user would: types into their boxes and presses their
    /// buttons through the forms' own handlers.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// The form's controls and handlers are non-public instance members, so every Get and Press
        /// looks them up with these flags.
        /// </summary>
        private const BindingFlags Member = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>Clicks Options on the ribbon and returns the (non-modal) form it opened.</summary>
        public static FrmOption OpenOptions(AddIn addIn)
        {
            // Disposing a form left from an earlier open makes the Options button build a new one,
            // which the click leaves in AIFOManager._formOption. A form opened this way is not
            // modal, so Dialogs never records it, as the tests' Shown lists reflect.
            if (AIFOManager._formOption != null)
            {
                AIFOManager._formOption.Dispose();
            }
            addIn.Click("btnOptions");
            return AIFOManager._formOption;
        }

        public static T Get<T>(Form form, string field)
        {
            // The field is found by its exact name; an unknown name makes GetField return null,
            // and the call then throws.
            return (T)form.GetType().GetField(field, Member).GetValue(form);
        }

        public static void Type(Form form, string box, string text)
        {
            // Setting Text raises the control's TextChanged as typing would, but sends no key
            // events.
            Get<Control>(form, box).Text = text;
        }

        public static void Press(Form form, string handler)
        {
            // Runs the handler synchronously with the form as sender and EventArgs.Empty. Any
            // modal box it opens is answered by Dialogs while that box's modal loop pumps
            // messages. Exceptions from the handler arrive wrapped in TargetInvocationException.
            form.GetType().GetMethod(handler, Member).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>A MessageResource text by its name (attributes take only constants).</summary>
        public static string Text(string name)
        {
            // Test data passes the field's name through nameof, and its text is read here at run
            // time.
            return (string)typeof(MessageResource).GetField(name).GetValue(null);
        }

        public static string Saved(string node, string key)
        {
            // UserInfo is read with ReadUserInfo and any other node name with ReadConfigInfo; a
            // null node gives null instead of throwing.
            BaseNode saved = node == "UserInfo" ? (BaseNode)new RegistryHelper().ReadUserInfo() : new RegistryHelper().ReadConfigInfo();
            return saved == null ? null : saved.GetAttribute(key);
        }
    }

    /// <summary>Jobs 2 and 3: the Options form.</summary>
    public class OptionsTests
    {
        private const string Tester = "tester@norroro.example";

        [Fact]
        public void ContinueChecksTheUsername()
        {
            // With no saved login, Start opens Options modally. Dialogs records it as FrmOption
            // and cancels it, which is why FrmOption is the first expected entry.
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                addIn.Start();
                FrmOption form = Ui.OpenOptions(addIn);

                // A blank name shows LoginParamBlank and the bare name shows UserNameFormat. The
                // full address shows no box but opens the password panel, giving the three-entry
                // list below.
                foreach (string name in new[] { "", "tester", Tester })
                {
                    Ui.Type(form, "txtUserName", name);
                    Ui.Press(form, "ButtonContinue_Click");
                }

                Assert.Equal(new[] { "FrmOption", MessageResource.LoginParamBlank, MessageResource.UserNameFormat }, dialogs.Shown);
                Assert.True(Ui.Get<Panel>(form, "panelPassword").Visible);
            }
        }

        [Fact]
        public void LoginWithTheRightPasswordSavesItAndEnablesTheTab()
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                addIn.Start();
                Login(addIn, Tester, "Secret1!");

                // Only the start's FrmOption and the success box are expected, so a valid login
                // opens no other form.
                Assert.Equal(new[] { "FrmOption", MessageResource.ValidLogin }, dialogs.Shown);
                // The name is read back from the registry, which shows that the login was saved
                // and not only accepted.
                Assert.Equal(Tester, Ui.Saved("UserInfo", "Username"));
                Assert.True(addIn.IsEnabled("mnuHome"));
            }
        }

        [Fact]
        public void LoginAsksForTheSecondFactorCode()
        {
            const string user = "twofa@norroro.example";
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                // Every modal form other than the code form is cancelled. The code form gets the
                // code that the service wrote to its outbox for this user.
                dialogs.OnForm = form =>
                {
                    var code = form as FrmSecondFactor;
                    if (code == null)
                    {
                        form.DialogResult = DialogResult.Cancel;
                        return;
                    }
                    // Run after the timer tick, so the boxes the code check may show are answered.
                    form.BeginInvoke(new Action(() =>
                    {
                        Ui.Type(form, "txtCode", service.CodeFor(user));
                        Ui.Press(form, "CmdOK_Click");
                        // A refused code leaves the form open, so cancelling it lets the modal
                        // loop return and the test fail on its asserts instead of hanging.
                        if (!code.IsSecondFactorAuthorized)
                        {
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }));
                };
                addIn.Start();
                Login(addIn, user, "Secret1!");

                // The code form comes between Options and the success box, so the second factor is
                // asked for during the login click.
                Assert.Equal(new[] { "FrmOption", "FrmSecondFactor", MessageResource.ValidLogin }, dialogs.Shown);
                Assert.Equal(user, Ui.Saved("UserInfo", "Username"));
                Assert.True(addIn.IsEnabled("mnuHome"));
            }
        }

        [Theory]
        [InlineData("locked@norroro.example", "Secret1!", nameof(MessageResource.AccountLocked))]
        [InlineData("expired@norroro.example", "Secret1!", nameof(MessageResource.PasswordChangeRequired))]
        [InlineData(Tester, "Wrong1!", nameof(MessageResource.InvalidLogin))]
        public void LoginShowsWhyItWasRefused(string user, string password, string message)
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                addIn.Start();
                // Each row is a login the service refuses, paired with the name of the
                // MessageResource field for the expected box.
                Login(addIn, user, password);

                Assert.Equal(new[] { "FrmOption", Ui.Text(message) }, dialogs.Shown);
                // The check holds whether nothing or another name is stored, so it proves only
                // that the refused name was not saved.
                Assert.NotEqual(user, Ui.Saved("UserInfo", "Username"));
                Assert.False(addIn.IsEnabled("mnuHome"));
            }
        }

        [Fact]
        public void OkKeepsTheSavedLoginWhenTheTypedOneIsRefused()
        {
            using (var signedIn = new SignedIn())
            {
                FrmOption form = Ui.OpenOptions(signedIn.AddIn);
                Ui.Type(form, "txtUserName", "locked@norroro.example");
                // OK with a refused name must leave the earlier sign-in in the registry, and the
                // only box shown is the refusal.
                Ui.Press(form, "CmdOK_Click");

                Assert.Equal(new[] { MessageResource.AccountLocked }, signedIn.Dialogs.Shown);
                Assert.Equal(Tester, Ui.Saved("UserInfo", "Username"));
            }
        }

        [Fact]
        public void ResetLoginLeavesSingleSignOnForThePasswordSteps()
        {
            using (var signedIn = new SignedIn())
            {
                var addIn = signedIn.AddIn;
                var dialogs = signedIn.Dialogs;
                // Single sign-on is set before the form opens, so the form is built with it, which
                // is why the reset panel is visible on tab index 3.
                AIFOManager.SetAttribute(UserKey.UsesSSO, true);
                FrmOption form = Ui.OpenOptions(addIn);
                Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 3;
                Assert.True(Ui.Get<Panel>(form, "panelReset").Visible);

                // Reset followed by OK with an empty password must go back to the password panel
                // and refuse with LoginParamBlank instead of signing in.
                Ui.Press(form, "ButtonResetLogin_Click");
                Ui.Type(form, "txtPassword", "");
                Ui.Press(form, "CmdOK_Click");

                Assert.True(Ui.Get<Panel>(form, "panelPassword").Visible);
                Assert.Equal(new[] { MessageResource.LoginParamBlank }, dialogs.Shown);
            }
        }

        [Fact]
        public void OkChecksAndSavesTheCalendarContactAndAdvancedSettings()
        {
            using (var signedIn = new SignedIn())
            {
                var addIn = signedIn.AddIn;
                var dialogs = signedIn.Dialogs;
                FrmOption form = Ui.OpenOptions(addIn);

                // Three OK presses follow in turn. The empty recurring interval gives
                // SelectRecurApptValue. An interval of 2 with unit index 0 is refused with the
                // minute-limit text built around Constant.SyncCalendarMinMinute. The third press,
                // with unit index 1, passes and closes the form.
                Ui.Type(form, "txtRecurringItemUploadInterval", "");
                Ui.Press(form, "CmdOK_Click");
                Ui.Type(form, "txtRecurringItemUploadInterval", "3");
                Ui.Get<CheckBox>(form, "chkCalRefInterval").Checked = true;
                Ui.Type(form, "txtCalendarUpdateInterval", "2");
                Ui.Get<ComboBox>(form, "cboCalendarUpdateUnit").SelectedIndex = 0;
                Ui.Press(form, "CmdOK_Click");
                Ui.Get<ComboBox>(form, "cboCalendarUpdateUnit").SelectedIndex = 1;
                Ui.Get<CheckBox>(form, "chkConRefLoad").Checked = true;
                Ui.Type(form, "txtTimeout", "60");
                Ui.Press(form, "CmdOK_Click");

                Assert.Equal(new[]
                {
                    MessageResource.SelectRecurApptValue,
                    MessageResource.SyncCalendarLimitMinute1 + Constant.SyncCalendarMinMinute + MessageResource.SyncCalendarLimitMinute2
                }, dialogs.Shown);
                // A passing OK disposes the form. Each value is saved as text: a checked box as 1
                // and the unit as its combo index.
                Assert.True(form.IsDisposed);
                Assert.Equal("3", Ui.Saved("ConfigInfo", "CalRecurringItemUploadInterval"));
                Assert.Equal("1", Ui.Saved("ConfigInfo", "CalRefInterval"));
                Assert.Equal("2", Ui.Saved("ConfigInfo", "CalUpdateInterval"));
                Assert.Equal("1", Ui.Saved("ConfigInfo", "CalUpdateUnit"));
                Assert.Equal("1", Ui.Saved("ConfigInfo", "ConRefreshLoad"));
                Assert.Equal("60", Ui.Saved("ConfigInfo", "QueryTimeOut"));
                // The timeout typed as 60 is also applied at once as 60 × 1000 = 60000.
                Assert.Equal(60000, AIFOManager.TimeOutInterval);
            }
        }

        [Fact]
        public void ActionTypesComeFromTheServiceAndTheChosenOnesIdIsSaved()
        {
            using (var signedIn = new SignedIn())
            {
                var addIn = signedIn.AddIn;
                FrmOption form = Ui.OpenOptions(addIn);
                var actionTypes = Ui.Get<ComboBox>(form, "cboCalendarItemActionType");

                // Items are sorted before comparing, since the combo's order is not what is under
                // test.
                Assert.Equal(new[] { "Call", "Email", "Meeting", "Onsite visit" }, actionTypes.Items.Cast<object>().Select(i => i.ToString()).OrderBy(i => i));

                Ui.Get<ComboBox>(form, "cboCalendarItemType").SelectedIndex = 1;
                actionTypes.SelectedItem = "Meeting";
                Ui.Press(form, "CmdOK_Click");

                // The chosen action type is saved both by name and by the id the service gave it,
                // 4 for Meeting in the sample data.
                Assert.Equal("1", Ui.Saved("ConfigInfo", "CalItemType"));
                Assert.Equal("Meeting", Ui.Saved("ConfigInfo", "CalToDoActionType"));
                Assert.Equal("4", Ui.Saved("ConfigInfo", "CalToDoActionTypeID"));
            }
        }

        [Fact]
        public void RebuildContactListImportsEveryContactAgain()
        {
            // With ConRefreshLoad set to 1 the start imports contacts, so the contact with id 101
            // exists to be deleted.
            using (var signedIn = new SignedIn(settings: new[] { "ConRefreshLoad", "1" }))
            {
                var addIn = signedIn.AddIn;
                // Yes answers the rebuild question and the box that follows it.
                signedIn.Dialogs.Answer = DialogResult.Yes;
                // The folder is re-read on each call, because the delete and the rebuild both
                // change it.
                Func<Outlook.ContactItem> alice = () => addIn.Items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts).SingleOrDefault(c => AddIn.NorroroId(c) == "101");
                alice().Delete();

                Ui.Press(Ui.OpenOptions(addIn), "BtnRebuild_Click");
                // Waits up to 20 seconds for the contact to be made again and for IsItemProcess to
                // clear, so the asserts see a finished import.
                Wait.Until(() => alice() != null && !AIFOManager.IsItemProcess, 20);

                Assert.Equal(new[] { MessageResource.RebuildContactList, MessageResource.GetAllContact }, signedIn.Dialogs.Shown);
                Assert.Equal("Adams", alice().LastName);
            }
        }

        // View Log opens the log with Process.Start, which does not work under Mono: not tested.

        private static void Login(AddIn addIn, string user, string password)
        {
            // Fills both boxes on a new Options form and presses Login. Any boxes this raises are
            // left to Dialogs and the caller's asserts.
            FrmOption form = Ui.OpenOptions(addIn);
            Ui.Type(form, "txtUserName", user);
            Ui.Type(form, "txtPassword", password);
            Ui.Press(form, "ButtonLogin_Click");
        }
    }
}
