/*
 * Lets the user edit one attendance record, which the caller supplies as the page's
 * BindingContext. The constructor starts loading the activity choices into the picker. OnAppearing
 * then sets the save button and check label from the bound record. Saving checks the time, stamps
 * the device's last known location, stores the record locally and pushes it to the server, closing
 * the page only when both steps succeed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Torrarix.DataModelDto;

namespace TodoREST
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAttendanceItemPage : ContentPage
    {
        bool isNewItem;

        public UserAttendanceItemPage(bool isNew = false)
        {
            InitializeComponent();
            isNewItem = isNew;
            // Init is async void and not awaited, so the picker's items may arrive after the
            // constructor has returned.
            Init();
        }

        async void Init()
        {
            pickerKegiatan.ItemsSource = await App.AppDataRepository.GetAttendanceActivitiesAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The caller must set BindingContext to a UserAttendanceItem before the page appears,
            // because data is used without a null check.
            UserAttendanceItem data = BindingContext as UserAttendanceItem;
            // With today as day 10, the cutoff is day 3, so a Tanggal on day 2 disables saving but
            // one on day 3 does not.
            if (data.Tanggal < DateTime.Today.AddDays(-7))
            {
                buttonSave.IsEnabled = false;
            }
            if (data.IsCheckedIn)
            {
                labelCheck.Text = "CHECK IN";
            }
            else 
            {
                labelCheck.Text = "CHECK OUT";
            }
        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            var attendanceItem = (UserAttendanceItem)BindingContext;
            // A zero TimeSpan counts as an unset JamAbsen, so a midnight entry is rejected too.
            if (attendanceItem.JamAbsen == new TimeSpan(0, 0, 0))
            {
                await DisplayAlert("", "Jam harus diisi", "OK");
                return;
            }
            (decimal PosLat, decimal PosLong, string PosRemark) = await GetLocation();
            attendanceItem.PosLat = PosLat;
            attendanceItem.PosLong = PosLong;
            attendanceItem.PosRemark = PosRemark;
            // The record is flagged for upload before the local save, so the SyncDB call that
            // follows picks it up.
            attendanceItem.IsSync = (int)EntitySyncStatusEnum.SyncToServer;
            // Disabling the button blocks repeated taps while the save and sync are awaited.
            buttonSave.IsEnabled = false;
            if (await App.AppDataRepository.SaveUserAttendanceAsync(attendanceItem))
            {
                // The page closes only when both the local save and the server sync report
                // success; otherwise it stays open.
                if (await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer))
                {
                    await DisplayAlert("Data is saved", "", "OK");
                    buttonSave.IsEnabled = true;
                    await Navigation.PopAsync();
                }
            }
            // The error check also runs after a successful save, showing any message the
            // repository has recorded.
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }
            buttonSave.IsEnabled = true;
        }

        void ButtonBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void PickerKegiatan_SelectedIndexChanged(object sender, EventArgs e)
        {
            ((UserAttendanceItem)BindingContext).Kegiatan = pickerKegiatan.SelectedItem != null ? pickerKegiatan.SelectedItem.ToString() : "";
        }

        /// <summary>
        /// Uses only the cached last known fix and never throws. On failure it returns 0,0 with the
        /// reason in the remark; a null location also gives 0,0, but with a null remark.
        /// </summary>
        private async Task<Tuple<decimal, decimal, string>> GetLocation()
        {
            decimal PosLat = 0;
            decimal PosLong = 0;
            string PosRemark = null;
            try
            {
                Location location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    PosLat = (decimal)location.Latitude;
                    PosLong = (decimal)location.Longitude;
                    if (location.IsFromMockProvider)
                        PosRemark = "mock";
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                PosRemark = "not supported. " + fnsEx.Message;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                PosRemark = "not enabled. " + fneEx.Message;
            }
            catch (PermissionException pEx)
            {
                PosRemark = "not permitted. " + pEx.Message;
            }
            catch (Exception ex)
            {
                PosRemark = ex.Message;
            }
            return new Tuple<decimal, decimal, string>(PosLat, PosLong, PosRemark);
        }
    }
}
