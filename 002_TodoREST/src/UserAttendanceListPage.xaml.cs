using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// The attendance records of one day (the BindingContext); a tap opens the record.
    /// </summary>
    public partial class UserAttendanceListPage : ContentPage
    {
        public UserAttendanceListPage()
        {
            InitializeComponent();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var page = new UserAttendanceItemPage(false) { BindingContext = e.SelectedItem as UserAttendanceItem };
            await Navigation.PushAsync(page);
        }
    }
}
