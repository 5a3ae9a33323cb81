/*
 * Lists the followups of one parent form item and opens an editor page to add, edit or copy them.
 * Each time the page appears, it loads the list from the app data repository by the form id and
 * shows any repository error. It then shows a sync alert if any count is positive. Add and copy
 * both ask the repository for the last followup priority, give the new item that value plus one,
 * and open FollowupItemPage with its final flag true. Picking an existing item opens it with
 * false. The project id and parent item from the constructor are passed to every page opened.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Torrarix.DataModelDto;

namespace TodoREST
{
    public partial class FollowupListPage : ContentPage
    {

        Guid projectID;
        FormItem parentFormItem;


        public FollowupListPage(Guid ProjectID,FormItem ParentFormItem)
        {
            InitializeComponent();
            projectID = ProjectID;
            parentFormItem = ParentFormItem;
       }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (App.CurrentUser.IsAdmin)
            {
                // Admin users cannot add followups, and nothing in this page enables the button
                // again.
                toolbarAddItem.IsEnabled = false;
            }

            // The list reloads on every appearance, so coming back from the editor shows the
            // changes.
            listView.ItemsSource = await App.AppDataRepository.GetFollowupsAsync(parentFormItem.FormId.ToString());
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }
           

            var lastAppSyncUpdate = await App.AppDataRepository.CheckLastAppSyncUpdateAsync(App.GetCurrentUserId());
            foreach (KeyValuePair<String, int> item in lastAppSyncUpdate)
            {
                // Only the first positive count raises the alert, because the break stops any
                // more.
                if (item.Value > 0)
                {
                    await DisplayAlert("", "New update is available. Please go to Settings and click SyncDB", "OK");
                    break;
                }
            }
        }

        async void OnAddItemClicked(object sender, EventArgs e)
        {
            var nextPriority = await App.AppDataRepository.GetLastFollowupPriorityAsync(parentFormItem.FormId.ToString());
            // If the last priority is 4, the new item gets 5. It also starts with status 0,
            // today's date and a flag to sync it to the server.
            FollowupItem newItem = new FollowupItem { FollowupId = Guid.NewGuid(), FormId = parentFormItem.FormId, Status = 0, CreatedDate = DateTime.Today, IsSync = (int)EntitySyncStatusEnum.SyncToServer ,Priority = (byte)(nextPriority+1),
                CustomerName = parentFormItem.CustName};
            var followupPage = new FollowupItemPage(projectID, parentFormItem, newItem, true);
            await Navigation.PushAsync(followupPage);

        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as FollowupItem;
            if (item == null)
            {
                return;
            }
            // The customer name comes from the parent, so the editor shows it.
            item.CustomerName = parentFormItem.CustName;
            var followupPage = new FollowupItemPage(projectID, parentFormItem, item, false);
            Navigation.PushAsync(followupPage);
        }

        async void ButtonCopy_Clicked(object sender, EventArgs e)
        {
            FollowupItem item = null;
            // A tapped StackLayout carries the item on its first gesture recognizer, while an
            // ImageButton carries it directly.
            if (sender is StackLayout)
            {
                StackLayout layout = (StackLayout)sender;
                item = ((TapGestureRecognizer)layout.GestureRecognizers[0]).CommandParameter as FollowupItem;
            }
            else if (sender is ImageButton)
            {
                ImageButton button = (ImageButton)sender;
                item = button.CommandParameter as FollowupItem;
            }

            var confirmCopy = await DisplayAlert("Copy Followup", "Apakah anda ingin menggandakan followup ini ?", "Yes", "No");

            // The user is asked to confirm before this check, so the question appears even when no
            // item was found.
            if (item != null & confirmCopy)
            {
                var nextPriority = await App.AppDataRepository.GetLastFollowupPriorityAsync(parentFormItem.FormId.ToString());
                FollowupItem newitem = item.Clone();
                newitem.IsSync = (int)EntitySyncStatusEnum.SyncToServer;
                newitem.Priority = (byte)(nextPriority + 1);
                // A clone with no customer name takes the parent's name.
                if (String.IsNullOrEmpty(newitem.CustomerName) && parentFormItem != null)
                {
                    newitem.CustomerName = parentFormItem.CustName;
                }
                var followupPage = new FollowupItemPage(projectID, parentFormItem, newitem, true);
                await Navigation.PushAsync(followupPage);
            }
        }
    }
}
