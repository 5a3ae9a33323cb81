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
            var item = e.SelectedItem as UserAttendanceItem;
            // The event also fires when the selection is cleared, giving a null item.
            if (item == null)
            {
                return;
            }
            var page = new UserAttendanceItemPage(false) { BindingContext = item };
            await Navigation.PushAsync(page);
            // Cleared, so that the same record can be tapped again after Back.
            listView.SelectedItem = null;
        }
    }
}
