/*
 * Shows the settings screen with the current user name, a fixed version label and the editable
 * server URL, then asks the repository for pending update counts for the current user. That
 * dictionary is kept in updatelist and passed to the sync page, so the sync button uses whatever
 * the last OnAppearing fetched. Saving persists the URL, and logout clears the user after
 * confirmation.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
    public partial class SettingsPage : ContentPage
    {

        /// <summary>
        /// Starts empty and is replaced by OnAppearing, so a sync tapped before that await finishes
        /// receives the empty dictionary.
        /// </summary>
        Dictionary<string, int> updatelist = new Dictionary<string, int>();
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            userIDLabel.Text = (App.CurrentUser != null) ? App.CurrentUser.UserName : "(not login)";
            versionLabel.Text = "16.Nov.2019";
            serverUrlEntry.Text = App.RestUrl;
            syncdbMessageLabel.Text = "";
            syncdbButton.ImageSource = "syncdb.png";
            updatelist = await App.AppDataRepository.CheckLastAppSyncUpdateAsync(App.GetCurrentUserId());
            // One positive count is enough to flag an update; for example, counts {0, 3} show the
            // message on the second entry and stop.
            foreach (var d in updatelist)
            {
                if (d.Value > 0)
                {
                    syncdbMessageLabel.Text = "New update is available. Please click the SyncDB";
                    syncdbButton.ImageSource = "syncdbnew.png";
                    break;
                }
            }
        }

        void SaveButton_Clicked(object sender, EventArgs e)
        {
            // The trimmed text is kept both in memory and under "serverurl", so both copies agree.
            App.RestUrl = serverUrlEntry.Text.Trim();
            App.SetAppProperty("serverurl", App.RestUrl);
        }

        async void SyncdbButton_Clicked(object sender, EventArgs e)
        {
            // The check happens before navigating, so the sync page never opens offline.
            if(!App.IsInternetConnected())
            {
                await DisplayAlert("No Internet", "", "OK");
                return;
            }
            SyncDBPage sdbPage = new SyncDBPage(updatelist);
            await Navigation.PushAsync(sdbPage);
        }

        async void ChangePwdButton_Clicked(object sender, EventArgs e)
        {
            ChangePasswordPage cpPage = new ChangePasswordPage();
            await Navigation.PushAsync(cpPage);
        }

        async void LogoutButton_Clicked(object sender, EventArgs e)
        {
            if(await DisplayAlert("Logout", "Perhatian: data yang belum di-sync ke server akan hilang. Lanjut untuk Logout ?", "Yes", "No"))
            {
                App.LogoutUser();
                // Replacing MainPage instead of pushing a page drops the navigation stack, so Back
                // cannot return to this screen.
                Application.Current.MainPage = new LoginPage("");
            }
        }

    }
}
