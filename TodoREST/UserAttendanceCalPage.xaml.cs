/*
 * Shows one month of the current user's attendance as a calendar. The grid is built once: 7 header
 * labels and 42 day labels, each bound to one item in a shared list. OnAppearing and the prev/next
 * buttons call FillCal, which writes day numbers and that month's records into the items and
 * stores the shown year and month. Tapping a numbered cell uses that stored month to find the
 * cell's records and opens a list page for them. The check-in/out buttons build a new attendance
 * item stamped with the current time and open an edit page for it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAttendanceCalPage : ContentPage
    {
        /// <summary>
        /// The 42 items, in row-major order starting on Sunday; the labels are bound to them, so
        /// FillCal updates the items and never touches the labels.
        /// </summary>
        CalDataModel caldata;
        /// <summary>
        /// Zero means no month has been shown yet; OnAppearing then sets it from today's date.
        /// </summary>
        int currentYear;
        int currentMonth;

        public UserAttendanceCalPage()
        {
            InitializeComponent();
            CreateGrid();
        }

        protected override async void OnAppearing()
        {
            //Note: This code is called every time this page is about to be displayed on the screen
            base.OnAppearing();

            // This only runs on the first appearance, so returning to the page reloads the month
            // the user moved to rather than today.
            if (currentYear == 0)
            {
                currentYear = DateTime.Today.Year;
            }

            if (currentMonth == 0)
            {
                currentMonth = DateTime.Today.Month;
            }

            await FillCal(currentYear, currentMonth);
        }

        private void CreateGrid()
        {
            //Create an object that hold the data that tied to Labels
            caldata = new CalDataModel();
            // Six weeks of seven days covers any month; for example, a 31-day month that starts on
            // Saturday uses indexes 6 to 36, which reach the sixth row.
            for (int i = 0; i < 42; i++)
            {
                UserAttendanceCalItem item = new UserAttendanceCalItem();
                caldata.data.Add(item);
            }

            //Create column header Labels
            string[] days = new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            for (int i = 0; i <= 6; i++)
            {
                Label label = new Label();
                label.Text = days[i];
                //Set style depending on the column
                if (i == 0 || i == 6)
                {
                    label.Style = (Style)Resources["LabelHeaderWeekendStyle"];
                }
                else
                {
                    label.Style = (Style)Resources["LabelHeaderWeekdayStyle"];
                }
                // Row 0 holds the headers, so the day cells start at row 1.
                gridCal.Children.Add(label, i, 0);
            }

            // All 42 labels share one recognizer, and the sender tells which label was tapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                //Get the label tab clicked
                Label label = (Label)sender;
                OnLabelCalClicked(label);
            };

            int row = 1;
            int col = 0;
            for (int i = 0; i < 42; i++)
            {
                Label label = new Label();

                // i % 7 is the column, where 0 is Sunday and 6 is Saturday.
                if (i % 7 == 0 || i % 7 == 6)
                {
                    label.Style = (Style)Resources["LabelWeekendStyle"];
                }
                else
                {
                    label.Style = (Style)Resources["LabelWeekdayStyle"];
                }

                label.BindingContext = caldata.data[i];
                label.SetBinding(Label.TextProperty, "LabelDate");
                label.SetBinding(Label.BackgroundColorProperty, "StatusColor");
                label.GestureRecognizers.Add(tapGestureRecognizer);
                gridCal.Children.Add(label, col, row);

                col++;
                // For example, after i = 6 col becomes 7, so it wraps to 0 and the next label goes
                // on the next row.
                if (col % 7 == 0)
                {
                    col = 0;
                    row++;
                }
            }
        }

        private async Task FillCal (int year, int month)
        {
            DateTime firstdate = new DateTime(year, month, 1);
            // These are set before the await, so a later month change overwrites them, and the
            // check after the fetch can tell that this call is stale.
            currentYear = year;
            currentMonth = month;
            labelMonth.Text = firstdate.ToString("MMM, yyyy");

            var absensiList = await App.AppDataRepository.GetUserAttendancesAsync(App.GetCurrentUserId(), year, month);
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }
            // A move to another month began meanwhile; its own call fills the cells.
            if (year != currentYear || month != currentMonth)
            {
                return;
            }

            //position of the day for the first date
            int firstindex = (int)firstdate.DayOfWeek;
            // For example, a 30-day month starting on Wednesday has firstindex 3, so cells 3 to 32
            // get days 1 to 30.
            int lastindex = firstindex + DateTime.DaysInMonth(year, month) - 1;

            for (int i = 0; i < 42; i++)
            {
                UserAttendanceCalItem caldataItem = caldata.data[i];
                if (i >= firstindex && i <= lastindex)
                {
                    //Date ranges, Fill the day
                    int actualDay = i - firstindex + 1;
                    caldataItem.LabelDate = actualDay.ToString();
                    // Only the day is compared, because the fetched list is for this year and
                    // month.
                    caldataItem.UserAttendances = absensiList.Where(x => x.Tanggal.Day == actualDay).ToList();
                }
                else
                {
                    caldataItem.LabelDate = string.Empty;
                    // A null list marks a blank cell, and OnLabelCalClicked opens nothing for it.
                    caldataItem.UserAttendances = null;
                }
            }
        }

        //Button icon was clicked
        async void OnButtonPrev_Clicked(object sender, EventArgs e)
        {
            //Fill calendar with the PREVIOUS month
            currentMonth--;
            // For example, going back from January gives 0, which becomes December of the previous
            // year.
            if (currentMonth <= 0)
            {
                //Move to the PREVIOUS year
                currentYear--;
                currentMonth = 12;
            }

            await FillCal(currentYear, currentMonth);
        }

        //Button icon was clicked
        async void OnButtonNext_Clicked(object sender, EventArgs e)
        {
            //Fill calendar with the NEXT month
            currentMonth++;
            // Going forward from December gives 13, which becomes January of the next year.
            if (currentMonth > 12)
            {
                //Move to the NEXT year
                currentYear++;
                currentMonth = 1;
            }

            await FillCal(currentYear, currentMonth);
        }

        //Label Cal was clicked
        void OnLabelCalClicked(Label label)
        {
            if (label != null && !String.IsNullOrEmpty(label.Text))
            {
                // The text was written by FillCal, so it is a day number; the index below reverses
                // FillCal's mapping, where day d sits at d + firstIndex - 1.
                int currentDate = int.Parse(label.Text);
                UserAttendanceCalItem dataCal = null;
                if (currentDate >= 1 && currentDate <= 31)
                {
                    DateTime firstDate = new DateTime(currentYear, currentMonth, 1);
                    int firstIndex = (int)firstDate.DayOfWeek;
                    dataCal = caldata.data[currentDate + firstIndex - 1];
                }
                
                if (dataCal != null)
                {
                    //A specific day was clicked in the Label Cal, show a page containing info for the specific day
                    var absensiList = dataCal.UserAttendances;
                    // A day that has no records still has an empty list, so it opens an empty
                    // page.
                    if (absensiList != null)
                    {
                        UserAttendanceListPage page = new UserAttendanceListPage();
                        page.BindingContext = absensiList;
                        Navigation.PushAsync(page);
                    }
                }
            }
        }

        private void ButtonCheckIn_Clicked(object sender, EventArgs e)
        {
            AddItem(true);
        }

        private void ButtonCheckOut_Clicked(object sender, EventArgs e)
        {
            AddItem(false);
        }

        async void AddItem(bool IsCheckedin)
        {
            if (!App.IsInternetConnected())
            {
                await DisplayAlert("", "Tidak dapat check in/out karena tidak ada internet", "OK");
                return;
            }

            // Server time is preferred; the local clock is used when the result is not later than
            // Constants.EmptyDate.
            DateTime date = await App.AppDataRepository.GetServerTime();
            if (date <= Constants.EmptyDate)
                date = DateTime.Now;

            UserAttendanceItem absensiItem = new UserAttendanceItem()
            {
                UserId = Guid.Parse(App.GetCurrentUserId()),
                UserAttendanceId = Guid.NewGuid()
            };

            absensiItem.IsCheckedIn = IsCheckedin;
            absensiItem.Tanggal = date.Date;
            // Seconds are dropped, and only hours and minutes are kept.
            absensiItem.JamAbsen = new TimeSpan(date.Hour, date.Minute, 0);
            if (!IsCheckedin)
            {
                absensiItem.Kegiatan = "Pulang";
            }

            // Nothing is saved here; the new item is only passed to the edit page.
            var page = new UserAttendanceItemPage(false) { BindingContext = absensiItem };
            await Navigation.PushAsync(page);
        }
    }
}
