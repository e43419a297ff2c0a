/*
 * Tests the add-in's startup with different saved logins. Each run clears the registry, may save a
 * login and settings through AddIn.SaveLogin, then calls Start. It then inspects the recorded
 * dialogs, the ribbon's enabled state, the imported Outlook items and the calendar refresh timer
 * held in a private static field of AIFOManager.
 */
using System.Linq;
using System.Reflection;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    /// <summary>Job 1: the add-in's start.</summary>
    public class StartTests
    {
        /// <summary>
        /// The tests both write this field, clearing it before a start, and read it, to see whether
        /// the start made a timer.
        /// </summary>
        private static readonly FieldInfo CalendarTimer = typeof(AIFOManager).GetField("_calRefreshTimer", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void FirstStartWithoutSavedLoginOpensOptions()
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                addIn.Start();

                // Without a saved login, Options opens modally and Dialogs records and cancels it,
                // while the home menu stays disabled.
                Assert.Equal(new[] { "FrmOption" }, dialogs.Shown);
                Assert.False(addIn.IsEnabled("mnuHome"));
            }
        }

        [Fact]
        public void StartWithSavedLoginSignsInAndRunsTheOnLoadImports()
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            {
                // With ConRefreshLoad and CalRefreshLoad set to 1 the start imports contacts and
                // calendar items, so the ids 101 and 201 checked below are present.
                AddIn.SaveLogin("tester@norroro.example", "Secret1!", "ConRefreshLoad", "1", "CalRefreshLoad", "1");
                using (var addIn = new AddIn())
                {
                    addIn.Start();

                    Assert.Empty(dialogs.Shown);
                    Assert.True(addIn.IsEnabled("mnuHome"));
                    Assert.Contains(addIn.Items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts), c => AddIn.NorroroId(c) == "101");
                    Assert.Contains(addIn.Items<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar), a => AddIn.NorroroId(a) == "201");
                }
            }
        }

        [Theory]
        [InlineData("locked@norroro.example", "Secret1!", nameof(MessageResource.AccountLocked))]
        [InlineData("expired@norroro.example", "Secret1!", nameof(MessageResource.PasswordChangeRequired))]
        [InlineData("nomodule@norroro.example", "Secret1!", nameof(MessageResource.NoLicensed))]
        [InlineData("busy@norroro.example", "Secret1!", nameof(MessageResource.HasTooManySessions))]
        [InlineData("tester@norroro.example", "Changed1!", nameof(MessageResource.LoginInforNotBeVerified))]
        public void StartWithARefusedSavedLoginSaysWhyAndStaysDisabled(string user, string password, string message)
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            {
                AddIn.SaveLogin(user, password, "ConRefreshLoad", "1", "CalRefInterval", "1");
                // The field is cleared first so that a timer left by an earlier test cannot spoil
                // the null check. CalRefInterval is set so that a successful start would make one.
                CalendarTimer.SetValue(null, null);
                using (var addIn = new AddIn())
                {
                    addIn.Start();

                    // Only the first box is checked, since other boxes may follow a refused login.
                    Assert.Equal(Ui.Text(message), dialogs.Shown.First());
                    Assert.False(addIn.IsEnabled("mnuHome"));
                    Assert.Null(CalendarTimer.GetValue(null));
                    // Even with ConRefreshLoad set to 1, no contact may carry an id after a
                    // refused start.
                    Assert.DoesNotContain(addIn.Items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts), c => AddIn.NorroroId(c) != null);
                }
            }
        }

        [Fact]
        public void StartWithIntervalRefreshRunsTheCalendarTimer()
        {
            const string lastImport = "2000-01-01T00:00:00";
            using (var signedIn = new SignedIn(settings: new[] { "CalRefInterval", "1", "CalUpdateInterval", "2", "CalUpdateUnit", "1", "CalLastImportDate", lastImport }))
            {
                // An interval of 2 with unit index 1 gives 2 × 3600 × 1000 = 7200000 milliseconds,
                // that is two hours.
                Assert.Equal(2 * 3600 * 1000, AIFOManager.TimerInterval);

                // The next import is long due; let the timer Startup made tick now rather than in two hours.
                object timer = CalendarTimer.GetValue(null);
                var clock = (System.Timers.Timer)timer.GetType().GetField("myTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer);
                // Setting Interval on a running System.Timers.Timer restarts its count, so the
                // next elapse comes about 100 ms later.
                clock.Interval = 100;
                // The import has run once the last import date moves off its old value and
                // IsItemProcess clears.
                Wait.Until(() => AIFOManager.GetAttribute(ConfigKey.CalLastImportDate) != lastImport && !AIFOManager.IsItemProcess);

                Assert.Contains(signedIn.AddIn.Items<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar), a => AddIn.NorroroId(a) == "201");
            }
        }
    }
}
