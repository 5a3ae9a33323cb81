/*
 * Tests the attendance tab, the second tab of the main page: checking in and out, the month
 * calendar of day labels and the rules for saving a record. Records are read back from the server
 * with s.Get. Pages that need a prepared record are pushed straight onto the navigation stack with
 * that record as their binding context.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static TodoREST.Tests.Session;

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    public class AttendanceTests
    {
        static UserAttendanceCalPage OpenCalendar(Session s)
        {
            s.Login("mkt", "mkt123");
            var main = (TabbedPage)Application.Current.MainPage;
            Phone.Run(() => main.CurrentPage = main.Children[1]);
            return Assert.IsType<UserAttendanceCalPage>(Shown);
        }

        /// <summary>
        /// The 42 day cells of the calendar, in order.
        /// </summary>
        static Label[] Cells()
        {
            // The grid's first seven Label children are not day cells, so they are skipped; the 42
            // that remain are six rows of seven.
            return Find<Grid>("gridCal").Children.OfType<Label>().Skip(7).ToArray();
        }

        static void TapCell(Label cell)
        {
            // Fires the cell's first gesture recognizer as a user tap would.
            Phone.Run(() => ((TapGestureRecognizer)cell.GestureRecognizers[0]).SendTapped(cell));
        }

        [Fact]
        public void CheckInTakesTheServerTimeSavesAndMarksTheDay()
        {
            using var s = new Session();
            OpenCalendar(s);
            Assert.Equal(DateTime.Today.ToString("MMM, yyyy"), Find<Label>("labelMonth").Text);

            Tap("buttonCheckIn");
            Assert.IsType<UserAttendanceItemPage>(Shown);
            Assert.Equal("CHECK IN", Find<Label>("labelCheck").Text);
            var record = (UserAttendanceItem)Shown.BindingContext;
            Assert.Equal(DateTime.Today, record.Tanggal);
            // The time must be set above zero, except in the first two minutes after midnight,
            // when a true time of day can still be zero.
            Assert.True(record.JamAbsen > TimeSpan.Zero || DateTime.Now.TimeOfDay < TimeSpan.FromMinutes(2));
            Assert.Equal(new[] { "Kantor", "Pameran", "Kunjungan Customer" }, Items("pickerKegiatan"));
            Choose("pickerKegiatan", "Pameran");
            Assert.Equal("Pameran", Find<Entry>("entryKegiatan").Text);
            Type("entryJamTempat", "Serpong");
            Tap("buttonSave");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<UserAttendanceCalPage>(Shown);
            var saved = s.Get("mkt", "mkt123", "userattendances").Single();
            Assert.Equal("Pameran", (string)saved["Kegiatan"]);
            Assert.Equal("Serpong", (string)saved["JamTempat"]);

            // Day numbers are unique among the cells, since cells outside the month are empty, and
            // the day with a saved record turns LightGreen.
            Label today = Cells().Single(x => x.Text == DateTime.Today.Day.ToString());
            Assert.Equal(Color.LightGreen, today.BackgroundColor);
            TapCell(today);
            Assert.IsType<UserAttendanceListPage>(Shown);
            Select("listView", x => true);
            Assert.Equal("Serpong", ((UserAttendanceItem)Shown.BindingContext).JamTempat);
            Assert.Equal("CHECK IN", Find<Label>("labelCheck").Text);
            Phone.Run(() => Shown.Navigation.PopAsync());
            Select("listView", x => true);
            Assert.IsType<UserAttendanceItemPage>(Shown);

            Phone.Run(() => Shown.Navigation.PopToRootAsync());
            Tap("buttonCheckOut");
            Assert.Equal("CHECK OUT", Find<Label>("labelCheck").Text);
            // Check-out prefills the activity with Pulang.
            Assert.Equal("Pulang", Find<Entry>("entryKegiatan").Text);
        }

        [Fact]
        public void CalendarLaysOutTheMonthAndMovesBetweenMonths()
        {
            using var s = new Session();
            OpenCalendar(s);

            // back to the latest month of 31 days that starts on a Saturday
            DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Prev is tapped in step with month, so the grid and month stay on the same month
            // until a month of 31 days that starts on a Saturday is reached.
            while (month.DayOfWeek != DayOfWeek.Saturday || DateTime.DaysInMonth(month.Year, month.Month) != 31)
            {
                month = month.AddMonths(-1);
                Tap("buttonPrev");
            }
            Assert.Equal(month.ToString("MMM, yyyy"), Find<Label>("labelMonth").Text);
            Label[] cells = Cells();
            // That layout fixes the numbers: Saturday is column 6, so day 1 sits in cell 6, day 31
            // in cell 6 + 30 = 36, and cell 37 is empty, which means the week starts on Sunday.
            Assert.Equal("", cells[5].Text);
            Assert.Equal("1", cells[6].Text);
            Assert.Equal("31", cells[36].Text);
            Assert.Equal("", cells[37].Text);
            // Tapping an empty cell leaves the calendar in place, while a day cell opens that
            // day's list, which is empty here.
            TapCell(cells[37]);
            Assert.IsType<UserAttendanceCalPage>(Shown);
            TapCell(cells[36]);
            Assert.IsType<UserAttendanceListPage>(Shown);
            Assert.Empty((System.Collections.IEnumerable)Shown.BindingContext);

            Phone.Run(() => Shown.Navigation.PopAsync());
            Tap("buttonNext");
            Assert.Equal(month.AddMonths(1).ToString("MMM, yyyy"), Find<Label>("labelMonth").Text);
        }

        [Fact]
        public void SaveNeedsATimeAndARecentDay()
        {
            using var s = new Session();
            OpenCalendar(s);
            var record = new UserAttendanceItem { UserId = App.CurrentUser.UserID, UserAttendanceId = Guid.NewGuid(), Tanggal = DateTime.Today, IsCheckedIn = true };
            Phone.Run(() => Shown.Navigation.PushAsync(new UserAttendanceItemPage(false) { BindingContext = record }));
            // A record with no time set is refused with an alert, and the server holds no
            // attendance.
            Tap("buttonSave");
            Assert.Equal("|Jam harus diisi", LastAlert);
            Assert.Empty(s.Get("mkt", "mkt123", "userattendances"));

            Phone.Run(() => Shown.Navigation.PopAsync());
            // Save is disabled for a day 8 days back and enabled for 7, so a record may be saved
            // at most a week late.
            record.Tanggal = DateTime.Today.AddDays(-8);
            Phone.Run(() => Shown.Navigation.PushAsync(new UserAttendanceItemPage(false) { BindingContext = record }));
            Assert.False(Find<Button>("buttonSave").IsEnabled);
            Phone.Run(() => Shown.Navigation.PopAsync());
            record.Tanggal = DateTime.Today.AddDays(-7);
            Phone.Run(() => Shown.Navigation.PushAsync(new UserAttendanceItemPage(false) { BindingContext = record }));
            Assert.True(Find<Button>("buttonSave").IsEnabled);
        }
    }
}
