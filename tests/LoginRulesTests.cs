/*
 * Checks how AIFOManager.Checklogin reads the service's login answers: following a zone switch and
 * saving the new address, following a switch only once, warning about versions, and the
 * username-check messages FrmOption shows. One test checks that PreLogin sends a password with
 * URL-special characters as typed.
 */
using System;
using System.Linq;
using Xunit;

namespace EvnoVel.Tests
{
    /// <summary>How the add-in reads the service's login answers (jobs 1 and 2 rest on these).</summary>
    public class LoginRulesTests
    {
        [Fact]
        public void ZoneSwitchIsFollowedToTheZoneAndSaved()
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                AIFOManager.CheckForRegistry();
                try
                {
                    Assert.Equal(LoginInfo.LoginStatus.Ok, AIFOManager.Checklogin("localhost", "zone@norroro.example", "Secret1!"));
                    Assert.Equal("127.0.0.1", AIFOManager.GetAttribute(UserKey.Address));
                    Assert.Equal("127.0.0.1", Ui.Saved("UserInfo", "Address"));
                    Assert.True(AIFOManager.HaveNewAddress);
                }
                finally
                {
                    // HaveNewAddress is static, so it is cleared even when an assert fails, and
                    // later tests do not see it set.
                    AIFOManager.HaveNewAddress = false;
                }
            }
        }

        [Fact]
        public void PreLoginSendsThePasswordAsTyped()
        {
            // +, =, & and % change meaning in a form body unless encoded.
            const string password = "Se+cret=1&%";
            AddIn.ResetMachine();
            // The service's data is edited so that it expects this password; PreLogin returns true
            // only if the password arrives exactly as typed.
            using (var service = new Service(data => data.Replace("\"Secret1!\"", "\"" + password + "\"")))
            {
                AddIn.SaveLogin("tester@norroro.example", password);

                Assert.True(new HttpRequest().PreLogin(AIFOManager.GetURL(Constant.PreLoginUrlStr)));
            }
        }

        [Fact]
        public void ZoneSwitchIsRetriedOnlyOnce()
        {
            AddIn.ResetMachine();
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            using (var canned = new CannedService(url => "<LoginInfo><status>ZoneSwitchRequest</status><addresstouse>https://127.0.0.1:" + new Uri(url).Port + "/</addresstouse></LoginInfo>"))
            {
                canned.UseFor("zone@norroro.example");

                // After one switch the second switch request is not followed: two requests are
                // made, the login fails, and the saved address stays the same.
                Assert.Equal(LoginInfo.LoginStatus.LoginNotValid, AIFOManager.Checklogin("localhost:" + canned.Port, "zone@norroro.example", "Secret1!"));
                Assert.Equal(new[] { "localhost", "127.0.0.1" }, canned.Urls.Select(u => new Uri(u).Host));
                Assert.Equal("localhost:" + canned.Port, AIFOManager.GetAttribute(UserKey.Address));
            }
        }

        [Theory]
        [InlineData("outdated@norroro.example", LoginInfo.LoginStatus.DoesNotMeetMinVersion, nameof(MessageResource.NotMeetMinVersion))]
        [InlineData("newer@norroro.example", LoginInfo.LoginStatus.Ok, nameof(MessageResource.NotCurVersion))]
        public void VersionsAreCheckedAfterALogin(string user, LoginInfo.LoginStatus status, string message)
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                AIFOManager.CheckForRegistry();

                Assert.Equal(status, AIFOManager.Checklogin("localhost", user, "Secret1!"));
                Assert.StartsWith(Ui.Text(message) + Environment.NewLine, dialogs.Shown.Single());
                Assert.Contains("99.0.0.0", dialogs.Shown.Single());
            }
        }

        [Theory]
        [InlineData("locked@norroro.example", nameof(MessageResource.AccountLocked))]
        [InlineData("nobody@norroro.example", nameof(MessageResource.InvalidLogin))]
        [InlineData("unsynced@norroro.example", nameof(MessageResource.UsingMoeWithOlderZone))]
        public void ContinueShowsTheUsernameCheckAnswer(string user, string message)
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                addIn.Start();
                FrmOption form = Ui.OpenOptions(addIn);
                Ui.Type(form, "txtUserName", user);
                // The click handler is called by its name, as if the button had been pressed.
                Ui.Press(form, "ButtonContinue_Click");

                Assert.Equal(new[] { "FrmOption", Ui.Text(message) }, dialogs.Shown);
                // After a refused username the login panel stays visible, so the user can try
                // again.
                Assert.True(Ui.Get<System.Windows.Forms.Panel>(form, "panelLogin").Visible);
            }
        }
    }
}
