using System.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EvnoVel.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartWithoutSavedLoginOpensOptions()
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            using (var addIn = new AddIn())
            {
                addIn.Start();

                Assert.Contains("FrmOption", dialogs.Shown);
                Assert.False(addIn.IsEnabled("mnuHome"));
                Assert.True(addIn.IsEnabled("btnOptions"));
            }
        }

        [Fact]
        public void StartWithSavedLoginSignsInAndRunsTheOnLoadImports()
        {
            AddIn.ResetMachine();
            using (var service = new Service())
            using (var dialogs = new Dialogs())
            {
                AddIn.SaveLogin("tester@norroro.example", "Secret1!", "ConRefreshLoad", "1", "CalRefreshLoad", "1");
                using (var addIn = new AddIn())
                {
                    addIn.Start();

                    Assert.True(addIn.IsEnabled("mnuHome"));
                    Assert.Contains(addIn.Items<Outlook.ContactItem>(Outlook.OlDefaultFolders.olFolderContacts), c => AddIn.NorroroId(c) == "101");
                    Assert.Contains(addIn.Items<Outlook.AppointmentItem>(Outlook.OlDefaultFolders.olFolderCalendar), a => AddIn.NorroroId(a) == "201");
                }
            }
        }
    }
}
