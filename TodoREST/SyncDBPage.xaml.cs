/*
 * Runs a device sync for each entry of a key-to-flags map and shows progress through five label
 * and check-image rows. For each entry, every row is bolded while its step runs, then unbolded
 * with its check image shown. A row whose data was synced gets an " (updated)" suffix. The project
 * list and settings sync at most once per appearance, tracked by two local flags. A repository
 * error shows an alert and ends the run early; the close button appears only after every entry and
 * the last-sync update succeed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TodoREST
{
    public partial class SyncDBPage : ContentPage
    {
        /// <summary>
        /// Keys are passed to GetProjectAsync; values are bit flags: 1 stock, 2 price, 4 supervisor
        /// users, 8 project list plus list content, 32 settings.
        /// </summary>
        Dictionary<string, int> updatelist = new Dictionary<string, int>();

        public SyncDBPage(Dictionary<string, int> UpdateList)
        {
            InitializeComponent();

            // The caller's dictionary replaces the field's initial empty one, so later changes by
            // the caller are seen here.
            updatelist = UpdateList;

            // Stays hidden until the whole sync has finished, so the user cannot leave mid-run.
            closeButton.IsVisible = false;
        }

        //run sync operation on appearing
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // These persist across loop iterations, so the project list and settings are fetched
            // once even if several entries carry their bits.
            bool projectIsSync = false;
            bool settingsIsSync = false;

            //get the project names and sync items to device
            foreach (KeyValuePair<string, int> projectUpdate in updatelist)
            {
                ProjectItem projectItem = await App.AppDataRepository.GetProjectAsync(projectUpdate.Key);
                if (projectItem != null)
                {
                    projectNameLabel.Text = projectItem.ProjectName;
                }
                else
                {
                    // A key with no stored project still gets synced; only its name is blanked.
                    projectNameLabel.Text = "";
                }

                // Clears the previous entry's bold text and check marks so each entry's progress
                // starts fresh.
                messageLabel1.FontAttributes = FontAttributes.None;
                checkImage1.IsVisible = false;
                messageLabel2.FontAttributes = FontAttributes.None;
                checkImage2.IsVisible = false;
                messageLabel3.FontAttributes = FontAttributes.None;
                checkImage3.IsVisible = false;
                messageLabel4.FontAttributes = FontAttributes.None;
                checkImage4.IsVisible = false;
                messageLabel5.FontAttributes = FontAttributes.None;
                checkImage5.IsVisible = false;

                // Example: value 10 is 8|2, so the project list (first time only), price and list
                // content sync, while stock, users and settings are skipped but still get check
                // images.
                int updateCode = projectUpdate.Value;

                //project
                messageLabel1.FontAttributes = FontAttributes.Bold;
                // Only the first entry with bit 8 syncs the project list, so this row's suffix is
                // appended at most once.
                if ((!projectIsSync) && ((updateCode & 8) > 0))
                {
                    await App.AppDataRepository.SyncProjectList(App.GetCurrentUserId());
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        // Returning here skips the remaining entries and the last-sync update and
                        // leaves the close button hidden.
                        return;
                    }

                    messageLabel1.Text += " (updated)";

                    projectIsSync = true;
                }
                messageLabel1.FontAttributes = FontAttributes.None;
                checkImage1.IsVisible = true;

                //price
                messageLabel2.FontAttributes = FontAttributes.Bold;
                if ((updateCode & 2) > 0)
                {
                    await App.AppDataRepository.SyncPriceList();
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        return;
                    }

                    // A row is marked once, however many projects update it.
                    if (!messageLabel2.Text.EndsWith(" (updated)"))
                    {
                        messageLabel2.Text += " (updated)";
                    }
                }
                messageLabel2.FontAttributes = FontAttributes.None;
                checkImage2.IsVisible = true;

                //user/supervisor user
                messageLabel3.FontAttributes = FontAttributes.Bold;
                if ((updateCode & 4) > 0)
                {
                    await App.AppDataRepository.SyncSupervisorUserList();
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        return;
                    }

                    if (!messageLabel3.Text.EndsWith(" (updated)"))
                    {
                        messageLabel3.Text += " (updated)";
                    }
                }
                messageLabel3.FontAttributes = FontAttributes.None;
                checkImage3.IsVisible = true;

                //stock
                messageLabel4.FontAttributes = FontAttributes.Bold;
                if ((updateCode & 1) > 0)
                {
                    await App.AppDataRepository.SyncStockList();
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        return;
                    }

                    if (!messageLabel4.Text.EndsWith(" (updated)"))
                    {
                        messageLabel4.Text += " (updated)";
                    }
                }
                messageLabel4.FontAttributes = FontAttributes.None;
                checkImage4.IsVisible = true;

                messageLabel5.FontAttributes = FontAttributes.Bold;

                //list content (projectitemlines)
                if ((updateCode & 8) > 0)
                {
                    // Unlike the project list, list content is synced again for every entry
                    // carrying bit 8.
                    await App.AppDataRepository.SyncListContentList();
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        return;
                    }
                }

                //settings
                if ((!settingsIsSync) && ((updateCode & 32) > 0))
                {
                    // Settings are fetched only for the first entry with bit 32.
                    await App.AppDataRepository.SyncSettingsList();
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        return;
                    }

                    settingsIsSync = true;
                }

                // Marked once, and only when list content or settings were synced.
                if (((updateCode & 8) > 0 || settingsIsSync) && !messageLabel5.Text.EndsWith(" (updated)"))
                {
                    // Once settings have synced, settingsIsSync stays true for later entries, so
                    // this condition holds even without their own bits; the EndsWith check
                    // prevents a second suffix.
                    messageLabel5.Text += " (updated)";
                }
                messageLabel5.FontAttributes = FontAttributes.None;
                checkImage5.IsVisible = true;
            }

            //update sync
            await App.AppDataRepository.UpdateLastAppSyncAsync(App.GetCurrentUserId());
            // Runs only after the loop completes; with an empty dictionary it runs at once and the
            // close button appears right away.
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                return;
            }

            //update complete, show done
            closeButton.IsVisible = true;
        }

        //close button clicked
        async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack, returning to the page that pushed it.
            await Navigation.PopAsync();
        }
    }
}
