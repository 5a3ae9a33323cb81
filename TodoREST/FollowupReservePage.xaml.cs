/*
 * Validates a followup before reserving a unit and sends the reservation through the app's data
 * repository. The constructor binds the page to the followup, and the action handler checks
 * connectivity, the reserve date, the amount and the unit code in that order, stopping at the
 * first failure with an alert. When the repository call succeeds the page closes, and any
 * repository error is shown afterwards.
 */
using System;
using Xamarin.Forms;
using Torrarix.DataModelDto;

namespace TodoREST
{
    public partial class FollowupReservePage : ContentPage
    {
        FormItem parentFormItem;
        FollowupItem followupItem;

        public FollowupReservePage(FormItem FormParent, FollowupItem followup)
        {
            InitializeComponent();

            parentFormItem = FormParent;
            followupItem = followup;
            datePickerTanggal.IsEnabled = false;
            // The action handler reads this same object back through BindingContext, so edits made
            // through the bindings reach the item that gets sent.
            BindingContext = followupItem;

            Init();
        }

        void Init()
        {

        }

        async void ButtonAction_Clicked(object sender, EventArgs e)
        {
            if (!App.IsInternetConnected())
            {
                await DisplayAlert("", "Tidak dapat mengirim karena tidak ada internet", "OK");
                return;
            }

            // A reserve date of today still passes; only earlier dates are rejected.
            if (followupItem.ReserveDate < DateTime.Today)
            {
                await DisplayAlert("", "Followup tidak dapat di-reserve lagi karena batas akhir tanggal reserve telah lewat", "OK");
                return;
            }

            if (followupItem.ReserveAmount <= 0)
            {
                await DisplayAlert("Invalid Amount", "Masukkan jumlah uang yang akan di-reserve", "OK");
                return;
            }
            if ((String.IsNullOrEmpty(followupItem.KodeUnit)))
            {
                await DisplayAlert("", "Unit rumah belum dipilih", "OK");
                return;
            }

            var item = (FollowupItem)BindingContext;
            // The sync status is set before the repository call, so it stays set even if the call
            // fails.
            item.IsSync = (int)EntitySyncStatusEnum.SyncToServer;
            // Disabling the button while the call runs keeps a second tap from sending the
            // reservation twice.
            buttonAction.IsEnabled = false;

            if (await App.AppDataRepository.ReserveUnitAsync(item, true))
            {
                await DisplayAlert("Data is saved", "", "OK");
                buttonAction.IsEnabled = true;
                await Navigation.PopAsync();
            }
            // This runs after a success as well, so an error recorded by the repository is shown
            // even after the page has been popped.
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }
            buttonAction.IsEnabled = true;
        }

        void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

	}
}
