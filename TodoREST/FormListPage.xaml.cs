/*
 * Shows a project's form records in a list, with a collapsible filter panel, and offers links to
 * stock, price list and item pages. Init fills the filter controls with defaults and copies them
 * into the currentFilter fields. On each appearance the page runs CheckingData when online, which
 * applies pending data updates and a quick sync check before deciding whether to reload. Offline
 * it goes straight to LoadData. The currentFilter fields hold the filters used by the last load,
 * and CheckingData compares them with the controls to tell whether the list is stale.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Torrarix.DataModelDto;

namespace TodoREST
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormListPage : ContentPage
    {
        /// <summary>
        /// Set once from the constructor; scopes the form query, new items and every page or URL
        /// opened from here.
        /// </summary>
        Guid ProjectID;
        /// <summary>
        /// Count from the last LoadData; CheckingData shows this stored value again when it skips
        /// reloading.
        /// </summary>
        int TotalRecord;
        /// <summary>
        /// MinValue only until Init copies the date pickers into these snapshot fields.
        /// </summary>
        DateTime currentFilterFollowupDateFrom = DateTime.MinValue;
        DateTime currentFilterFollowupDateTo = DateTime.MinValue;
        bool isFilterExpanded;
        string currentFilterCustName;
        string currentFilterCustTelp;
        decimal currentFilterBobotMin;

        public FormListPage(Guid projectID)
        {
            InitializeComponent();

            this.ProjectID  = projectID;
            // Must follow InitializeComponent because Init writes to the XAML controls.
            Init();
        }

        private void Init()
        {
            labelMoreFilter.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(
                    execute: () =>
                    {
                        OnLabelMoreFilterClicked();
                    })
            });
            // Default follow-up window runs from six months back up to today.
            datePickerFilterFollowupDateFrom.Date   = DateTime.Today.AddMonths(-6);
            datePickerFilterFollowupDateTo.Date     = DateTime.Today;
            // The items are decimals, and CheckingData and LoadData turn SelectedItem back into a
            // decimal through ToString and decimal.Parse; index 0 starts the minimum at 0.
            pickerFilterBobotMinat.ItemsSource      = new List<decimal> { 0, 25, 50, 75, 100 };
            pickerFilterBobotMinat.SelectedIndex    = 0;
            currentFilterCustName   = "";
            currentFilterCustTelp   = "";
            currentFilterBobotMin   = 0;
            
            // The snapshot starts equal to the pickers, so a later date mismatch means the user
            // changed a date.
            currentFilterFollowupDateFrom   = datePickerFilterFollowupDateFrom.Date;
            currentFilterFollowupDateTo     = datePickerFilterFollowupDateTo.Date;

            isFilterExpanded = false;
            // The panel starts collapsed with the right-arrow icon.
            ShowHideFilter();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Admin users cannot add items from this page.
            if (App.CurrentUser.IsAdmin)
                toolbarAddItem.IsEnabled = false;

            // Online, passing true makes CheckingData reload the list whatever its checks find;
            // offline the list comes straight from LoadData.
            if (App.IsInternetConnected())
                await CheckingData(true);
            else
                await LoadData();
        }
        void OnLabelMoreFilterClicked()
        {
            isFilterExpanded = !isFilterExpanded;
            ShowHideFilter();
        }
        void ShowHideFilter()
        {
            if (isFilterExpanded)
            {
                frameFilter.IsVisible = true;
                imageFilter.Source = ImageSource.FromFile("arrow_down.png");

            }
            else
            {
                frameFilter.IsVisible = false;
                imageFilter.Source = ImageSource.FromFile("arrow_right.png");

            }
        }

        void OnStockListClicked(object sender, EventArgs e)
        {
            var nextPage = new StockListPage(ProjectID.ToString());
            Navigation.PushAsync(nextPage);
        }

        async void OnStockImageClicked(object sender, EventArgs e)
        {
            // Opens the server's stock image page in the system browser, passing the project id as
            // a query parameter.
            await Browser.OpenAsync(String.Format("{0}/Home/StockImage?projectid={1}", App.RestUrl, ProjectID.ToString()), BrowserLaunchMode.SystemPreferred);
        }
        void OnPriceListClicked(object sender, EventArgs e)
        {
            var nextPage = new PriceListSearchPage(ProjectID.ToString());
            Navigation.PushAsync(nextPage);
        }


        void OnAddItemClicked(object sender, EventArgs e)
        {
            // A new record gets a fresh FormId, this project, the current user (Guid.Parse throws
            // if that id is not a GUID), today as Tanggal, and the SyncToServer status.
            var item = new FormItem();
            item.FormId = Guid.NewGuid();
            item.ProjectId = ProjectID;
            item.MarketingUserId = Guid.Parse(App.GetCurrentUserId());
            item.Tanggal = DateTime.Today;
            item.IsSync = (int)EntitySyncStatusEnum.SyncToServer;

            // The second argument is true here and false in OnItemSelected, where an existing item
            // is bound.
            var nextPage = new FormItemPage(ProjectID, true)
            {
                BindingContext = item
            };
            Navigation.PushAsync(nextPage);
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as FormItem;
            var nextPage = new FormItemPage(ProjectID, false)
            {
                BindingContext = item
            };
            Navigation.PushAsync(nextPage);
        }

        async void OnButtonRefreshClicked(object sender, EventArgs e)
        {
            // Passing false means the list reloads only if the sync check finds new work or the
            // filters changed.
            if (App.IsInternetConnected())
                await CheckingData(false);
            else
                await DisplayAlert("No Internet!", "", "OK");
        }

        async Task CheckingData(bool continueLoadData)
        {
            //check ada update apps
            // bandingkan apps_sync_update, jika ada update detail item
            var lastAppSyncUpdate = await App.AppDataRepository.CheckLastAppSyncUpdateAsync(App.GetCurrentUserId());
            // Stops at the first entry with Value of at least 1 and hands the whole dictionary to
            // UpdateAllData, so one call covers every entry; if all values are 0 nothing is
            // updated.
            foreach(var ut in lastAppSyncUpdate)
            {
                if (ut.Value >= 1)
                {
                    labelStatus.Text = "New update is available. Updating ....";
                    App.AppDataRepository.UpdateAllData(lastAppSyncUpdate);
                    
                    if (App.AppDataRepository.HasError())
                    {
                        await this.DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                        break;
                    }
                    break;
                }
            }

            //check new assignment, 
            labelStatus.Text = "Checking new assignment ....";

            // New counts are consulted only when the quick check returns true; any new assignment
            // or follow-up forces a reload.
            if (await App.AppDataRepository.SyncDB(SyncDBMode.SyncQuickCheck))
            {
                if (App.AppDataRepository.NumberOfNewAssignments > 0 || App.AppDataRepository.NumberOfNewFollowups > 0)
                {
                    await DisplayAlert("", "Ada followup/assignment baru", "OK");
                    continueLoadData = true;
                }
            }

            //check if data filter is changed
            var currentFilterBobotMin = decimal.Parse(pickerFilterBobotMinat.SelectedItem.ToString());
            // Any single difference forces a reload; for example, moving the picker from 0 to 50
            // reloads even when no new data arrived.
            if (currentFilterCustName != entryFilterCustName.Text ||
                currentFilterCustTelp != entryFilterCustTelp.Text ||
                this.currentFilterBobotMin != currentFilterBobotMin ||
                this.currentFilterFollowupDateFrom != datePickerFilterFollowupDateFrom.Date ||
                this.currentFilterFollowupDateTo != datePickerFilterFollowupDateTo.Date)
            {
                continueLoadData = true;
            }

            if (continueLoadData)
                await LoadData();
            else
                DisplayTotalRecord();
        }

        async Task LoadData()
        {
            // The filters are saved before querying so the next CheckingData compares against
            // exactly what this load used.
            currentFilterCustName = entryFilterCustName.Text;
            currentFilterCustTelp = entryFilterCustTelp.Text;
            currentFilterBobotMin = decimal.Parse(pickerFilterBobotMinat.SelectedItem.ToString());
            currentFilterFollowupDateFrom = datePickerFilterFollowupDateFrom.Date;
            currentFilterFollowupDateTo = datePickerFilterFollowupDateTo.Date;

            var data = await App.AppDataRepository.GetFormsAsync(ProjectID.ToString(),
                            currentFilterFollowupDateFrom, 
                            currentFilterFollowupDateTo,
                            currentFilterBobotMin,
                            currentFilterCustName,
                            currentFilterCustTelp);
            // The error is shown, but the list is still bound to whatever the call returned.
            if (App.AppDataRepository.HasError())
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");

            listView.ItemsSource = data;

            // A null or empty result counts as 0 records.
            if (data == null || data.Count == 0)
                this.TotalRecord = 0;
            else
                this.TotalRecord = data.Count;
            DisplayTotalRecord();
        }
        void DisplayTotalRecord()
        {
            // A count of 0 shows "No record" instead of a number.
            if (TotalRecord == 0)
                labelStatus.Text = "No record";
            else
                labelStatus.Text = String.Format("Number of records: {0}", TotalRecord);
        }
    }
}
