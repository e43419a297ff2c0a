/*
 * Checks how AIFOManager and Utils build service URLs from the stored address and username. It
 * also checks how they turn the stored calendar settings into import windows, recurring-item
 * horizons and the next import time. Before each case the constructor calls AddIn.ResetMachine and
 * CheckForRegistry, so every test starts from the same settings and sets only the keys it needs.
 */
using System;
using System.Globalization;
using Xunit;

namespace EvnoVel.Tests
{
    /// <summary>The service URLs and the calendar windows and intervals the gets and sends use.</summary>
    public class UrlAndCalendarRulesTests
    {
        /// <summary>
        /// Fixed reference moment, so every expected date below can be worked out by hand; its
        /// 10:00 time of day carries into the next-import expectations.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 15, 10, 0, 0);

        /// <summary>
        /// xUnit builds a new instance for each case, so this setup runs before every one, and the
        /// address and username set here are the ones the URL expectations embed.
        /// </summary>
        public UrlAndCalendarRulesTests()
        {
            AddIn.ResetMachine();
            AIFOManager.CheckForRegistry();
            AIFOManager.SetAttribute(UserKey.Address, "localhost");
            AIFOManager.SetAttribute(UserKey.Username, "tester@norroro.example");
        }

        /// <summary>
        /// A path with no query gets '?' before the added parameter, and one that already has a
        /// query gets '&amp;'; TrimUrl is expected to drop everything from the first '?'.
        /// </summary>
        [Theory]
        [InlineData("/Outlook/GetContacts.aspx", "?")]
        [InlineData("/Outlook/LaunchConnector.aspx?rxid=7", "&")]
        public void ServiceUrlsJoinTheAddressThePathAndTheQuery(string path, string joint)
        {
            Assert.Equal("https://localhost" + path + joint + "version=1.0.0.0", AIFOManager.GetURL(path));
            Assert.Equal("https://localhost" + path + joint + "username=tester@norroro.example", AIFOManager.GetAllURL(path));
            Assert.Equal("https://localhost" + path, AIFOManager.GetShortURL(path));
            Assert.Equal(path + joint + "RequestType=Manual", Utils.AppendRequestTypeInURL("Manual", path));
            Assert.Equal(path.Split('?')[0], Utils.TrimUrl(path));
        }

        /// <summary>
        /// Worked from Day: back 2 moves the start 14 days earlier and forward 3 moves the end 28
        /// days later. Forward 4, 5 and 6 give two months, six months and one year, and the
        /// negative pair leaves the start on Day with the end 14 days later.
        /// </summary>
        [Theory]
        [InlineData("2", "3", "2026-03-01", "2026-04-12")]
        [InlineData("0", "4", "2026-03-15", "2026-05-15")]
        [InlineData("0", "5", "2026-03-15", "2026-09-15")]
        [InlineData("0", "6", "2026-03-15", "2027-03-15")]
        [InlineData("-3", "-1", "2026-03-15", "2026-03-29")]
        public void CalendarImportWindowFollowsBackAndForward(string back, string forward, string start, string end)
        {
            AIFOManager.SetAttribute(ConfigKey.CalRefreshBack, back);
            AIFOManager.SetAttribute(ConfigKey.CalRefreshForw, forward);

            Assert.Equal(start, Utils.GetCalendarImportStartDate(Day).ToString("yyyy-MM-dd"));
            Assert.Equal(end, Utils.GetCalendarImportEndDate(Day).ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// From Day, unit 0 with 3 gives 3 days, unit 1 with 2 gives 14 days and unit 2 with 2
        /// gives two months; an empty unit with 5 gives one month, and a zero interval still gives
        /// one day.
        /// </summary>
        [Theory]
        [InlineData("0", "3", "2026-03-18")]
        [InlineData("1", "2", "2026-03-29")]
        [InlineData("2", "2", "2026-05-15")]
        [InlineData("", "5", "2026-04-15")]
        [InlineData("0", "0", "2026-03-16")]
        public void RecurringItemsAreSentUpToTheSetHorizon(string unit, string interval, string end)
        {
            AIFOManager.SetAttribute(ConfigKey.CalRecurringItemUploadUnit, unit);
            AIFOManager.SetAttribute(ConfigKey.CalRecurringItemUploadInterval, interval);

            Assert.Equal(end, Utils.GetRecurringEndDate(Day).ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Expected timer values are milliseconds: 1800000 is 30 minutes, unit 1 with an empty
        /// interval gives one hour, 172800000 is two days and 604800000 one week; unit 9 gives the
        /// next day with a timer of 0.
        /// </summary>
        [Theory]
        [InlineData("0", "30", "2026-03-15T10:30:00", 1800000d)]
        [InlineData("1", "", "2026-03-15T11:00:00", 3600000d)]
        [InlineData("2", "2", "2026-03-17T10:00:00", 172800000d)]
        [InlineData("3", "1", "2026-03-22T10:00:00", 604800000d)]
        [InlineData("9", "5", "2026-03-16T10:00:00", 0d)]
        public void NextCalendarImportIsTheIntervalAfterTheLast(string unit, string interval, string next, double timerInterval)
        {
            // Written in the sortable 's' format, so the next date is counted from Day.
            AIFOManager.SetAttribute(ConfigKey.CalLastImportDate, Day.ToString("s"));
            AIFOManager.SetAttribute(ConfigKey.CalUpdateUnit, unit);
            AIFOManager.SetAttribute(ConfigKey.CalUpdateInterval, interval);
            // Resetting first means the expected value is checked against a known start rather
            // than one left over from an earlier case.
            AIFOManager.TimerInterval = 0;

            Utils.SetNextApptImportDate();

            Assert.Equal(DateTime.Parse(next, CultureInfo.InvariantCulture), AIFOManager.DateNextApptImportDate);
            Assert.Equal(timerInterval, AIFOManager.TimerInterval);
        }
    }
}
