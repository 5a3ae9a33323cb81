/*
 * Edits a FormItem, which is bound as the page's BindingContext for one project. Init fills the
 * region and source pickers from the repository, makes a label and an image toggle a collapsible
 * customer-details section, and locks the date picker. Saving flags the item for server sync,
 * stores it, syncs it and shows the repository's last error. The follow-up button, hidden for new
 * items, opens a list page for the same item.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TodoREST.Services;
using Torrarix.DataModelDto;

namespace TodoREST
{
    public partial class FormItemPage : ContentPage
    {
        Guid projectID;
        bool isNewItem;
        bool isExpanded;

        /// <summary>
        /// The caller must set BindingContext to a FormItem, because the save, follow-up and region
        /// handlers cast it without checking for null.
        /// </summary>
        public FormItemPage(Guid ProjectID, bool isNew=false)
        {
            InitializeComponent();
            projectID = ProjectID;
            isNewItem = isNew;
            Init();
        }

        async void Init()
        {
            // Init is async void and started from the constructor, so the pickers get their lists
            // after the caller has bound the form, and any exception here is not caught by the
            // caller. A new list clears a picker's selection, so the form is unbound meanwhile
            // (keeping its region and source) and bound again to select them.
            var regions = await App.AppDataRepository.GetRegionsAsync(projectID.ToString());
            var sources = await App.AppDataRepository.GetFormSourcesAsync(projectID.ToString());
            object formItem = BindingContext;
            BindingContext = null;
            pickerCustRegion.ItemsSource = regions;
            pickerSumber.ItemsSource = sources;
            BindingContext = formItem;

            // Createing Click event to label and image
            labelBase.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnLabelClicked()) });
            imageBase.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnLabelClicked()) });

            // The date picker only displays the date and cannot be edited here.
            datePickerTanggal.IsEnabled = false;

            if (isNewItem)
            {
                buttonFollowup.IsVisible = false;
            }

            // The section starts collapsed, and ShowHideCustomer matches both the layout's
            // visibility and the arrow icon to isExpanded.
            isExpanded = false;
            ShowHideCustomer();

        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            FormItem formItem = (FormItem)this.BindingContext;
            formItem.IsSync = (int)EntitySyncStatusEnum.SyncToServer;

            // The button stays disabled while the awaits run, so repeated taps cannot start
            // overlapping saves; it is enabled again only if nothing throws.
            buttonSave.IsEnabled = false;
            if (await App.AppDataRepository.SaveFormAsync(formItem))
            {
                if (await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer))
                {
                    await DisplayAlert("Data is saved", "", "OK");
                }
                // A new item closes the page once it is saved, even if the sync fails; an existing
                // item stays open for further edits.
                if (isNewItem)
                {
                    await Navigation.PopAsync();
                }
            }
            // This runs whether or not the save succeeded, so a failed save or sync still shows
            // LastErrorMsg.
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }
            buttonSave.IsEnabled = true;
        }

        void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void ButtonFollowUp_Clicked(object sender, EventArgs e)
        {
            FormItem formItem = (FormItem)this.BindingContext;
            var listPage = new FollowupListPage(projectID, formItem);
            Navigation.PushAsync(listPage);
        }

        void PickerCustRegion_SelectedIndexChanged(object sender, EventArgs e)
        {
            FormItem formItem = (FormItem)this.BindingContext;
            // Picking a region clears CustLuarKota, while a null selection, such as after the list
            // is replaced, leaves it as it is.
            if (pickerCustRegion.SelectedItem != null)
            {
                formItem.CustLuarKota = "";
            }
        }

        void OnLabelClicked()
        {
            // Each tap on the label or image flips the state, so taps alternate between expanding
            // and collapsing.
            isExpanded = !isExpanded;
            ShowHideCustomer();
        }

        void ShowHideCustomer()
        {
            if (isExpanded)
            {
                detailsLayout.IsVisible = true;
                imageBase.Source = ImageSource.FromFile("arrow_down.png");
            }
            else
            {
                detailsLayout.IsVisible = false;
                imageBase.Source = ImageSource.FromFile("arrow_right.png");
            }
        }
    }
}
