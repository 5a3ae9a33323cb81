/*
 * Xamarin.Forms page that lets the current user act on one follow-up: assign it to a supervisor
 * with up to two copied users, cancel it, or approve or decline a reserve/extension. The
 * constructor keeps the parent form and follow-up, binds the assignment item and reads its action
 * code. Init then shapes the controls for that code. The action button validates the input and
 * fills the assignment. It then saves the assignment, the follow-up and the form in that order,
 * each only after the previous save succeeds, and finally syncs to the server.
 */
using System;
using Torrarix.DataModelDto;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TodoREST
{
	/// <summary>
	/// Assign a new followup to a supervisor, cancel a followup,
	/// or approve or decline a follow-up reserve/extension
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FollowupAssignmentPage : ContentPage
	{
		// 1-assign new follow-up, 2-cancel, 3-approve reserve/extension, 5-decline reserve/extension
		byte assignmentAction = 0;
		/// <summary>
		/// Parent records that this page changes directly: the form is marked for child sync and
		/// the follow-up gets a new status, read flag and reserve values.
		/// </summary>
		FormItem parentFormItem;
		FollowupItem parentFollowupItem;

        /// <summary>
        /// BindingContext must be set before Init runs, because Init reads the bound item. Init is
        /// async void and is not awaited, so the constructor returns before the picker lists load.
        /// </summary>
        public FollowupAssignmentPage(FormItem FormParent, FollowupItem FollowupParent, FollowupAssignmentItem CurrentItem)
		{
			InitializeComponent();
            parentFormItem = FormParent;
            parentFollowupItem = FollowupParent;
            BindingContext = CurrentItem;
            // Only codes 1, 2, 3 and 5 have branches in Init. Any other code leaves the controls
            // as laid out, and a tap goes straight to saving.
            assignmentAction = CurrentItem.ActionType;
            Init();
        }

        private async void Init()
        {
            FollowupAssignmentItem currentModel = (FollowupAssignmentItem)BindingContext;
            assignmentDateLabel.Text = currentModel.AssignmentDate.ToString("dd-MMM-yyyy");

            // Each branch hides the controls its action does not use and sets the button text,
            // colour and a title suffix. The suffix is appended to whatever Title the page already
            // has.
            if (assignmentAction == 1) //assign followup
            {
                toUserLabel2.IsVisible = false;
                toUserLabel.IsVisible = false;

                //to user
                pickerToUser.ItemsSource = await App.AppDataRepository.GetAdminUserItemsAsync("SPV-MKT");
                pickerToUser.ItemDisplayBinding = new Binding("UserName");
                // Preselecting the first entry means a selection exists unless the fetched list is
                // empty. An empty supervisor list later stops the tap at the supervisor check,
                // while empty copy lists just mean no copy entry.
                if (pickerToUser.ItemsSource.Count > 0)
                {
                    pickerToUser.SelectedIndex = 0;
                }

                //cc user 1
                pickerToUserCC1.ItemsSource = await App.AppDataRepository.GetAdminUserItemsAsync("MGR-MKT");
                pickerToUserCC1.ItemDisplayBinding = new Binding("UserName");
                if (pickerToUserCC1.ItemsSource.Count > 0)
                {
                    pickerToUserCC1.SelectedIndex = 0;
                }

                //cc user 2
                pickerToUserCC2.ItemsSource = await App.AppDataRepository.GetAdminUserItemsAsync("DIRECTOR");
                pickerToUserCC2.ItemDisplayBinding = new Binding("UserName");
                if (pickerToUserCC2.ItemsSource.Count > 0)
                {
                    pickerToUserCC2.SelectedIndex = 0;
                }

                reserveDateLabel2.IsVisible = false;
                reserveDateLabel.IsVisible = false;
                reserveDateStepper.IsVisible = false;

                buttonAction.Text = "Assign";
                buttonAction.BackgroundColor = (Color)(Application.Current.Resources["SaveButtonColor"]);

                //title
                this.Title = this.Title + "Assignment";
            }
            else if (assignmentAction == 2) //cancel followup
            {
                toUserLabel2.IsVisible = false;
                toUserLabel.IsVisible = false;

                pickerToUser.IsVisible= false;
                pickerToUserCC1.IsVisible = false;
                pickerToUserCC2.IsVisible = false;
                priorityLabel.IsVisible = false;
                switchPriority.IsVisible = false;
                
                reserveDateLabel2.IsVisible = false;
                reserveDateLabel.IsVisible = false;
                reserveDateStepper.IsVisible = false;

                buttonAction.Text = "Cancel";
                buttonAction.BackgroundColor = (Color)(Application.Current.Resources["CancelButtonColor"]);

                //title
                this.Title = this.Title + "Cancellation";
            }
            else if (assignmentAction == 3 || assignmentAction == 5) //approve or decline reserve/extension followup
            {
                //to user
                UserItem user = await App.AppDataRepository.GetUserAsync(parentFormItem.MarketingUserId.ToString());
                // When the user lookup returns null, the name stored on the form is shown instead.
                if (user != null)
                {
                    toUserLabel.Text = user.UserName;
                }
                else
                {
                    toUserLabel.Text = parentFormItem.MarketingUserName;
                }

                pickerToUser.IsVisible = false;
                pickerToUserCC1.IsVisible = false;
                pickerToUserCC2.IsVisible = false;
                priorityLabel.IsVisible = false;
                switchPriority.IsVisible = false;

                // A stored zero falls back to App.PSReserveMaxDay, and the result is then clamped
                // to the stepper's range. For example, with a range of 1 to 30, a stored 0 with a
                // default of 45 becomes 45 and then 30.
                if (parentFollowupItem.ReserveMaxDay == 0)
                    parentFollowupItem.ReserveMaxDay = (short)App.PSReserveMaxDay;
                if (parentFollowupItem.ReserveMaxDay < reserveDateStepper.Minimum)
                    parentFollowupItem.ReserveMaxDay = (short)reserveDateStepper.Minimum;
                if (parentFollowupItem.ReserveMaxDay > reserveDateStepper.Maximum)
                    parentFollowupItem.ReserveMaxDay = (short)reserveDateStepper.Maximum;

                // The explicit call that follows fills the reserve label even if the stepper
                // already held this value.
                reserveDateStepper.Value = parentFollowupItem.ReserveMaxDay;
                GetReserveDate();

                buttonAction.Text = assignmentAction == 3 ? "Approve" : "Decline";
                buttonAction.BackgroundColor = assignmentAction == 3 ? (Color)(Application.Current.Resources["SaveButtonColor"]) : (Color)(Application.Current.Resources["CancelButtonColor"]);
                
                this.Title = this.Title + "Approval/Decline";
            }
        }

		private async void ButtonAction_Clicked(object sender, EventArgs e)
        {
            // Without a connection nothing is saved or changed, and the page stays open.
            if (!App.IsInternetConnected())
            {
                await DisplayAlert("", "Tidak dapat mengirim karena tidak ada internet", "OK");
                return;
            }

            FollowupAssignmentItem model = (FollowupAssignmentItem)BindingContext;

            if (assignmentAction == 1)
            {
                UserItem spvUser = GetSelectedUser(pickerToUser);
                if (spvUser == null)
                {
                    await DisplayAlert("", "Pilih supervisor yang akan dituju", "OK");
                    return;
                }

                UserItem mgrUser = GetSelectedUser(pickerToUserCC1);
                // Duplicates are dropped so each user appears once. For example, supervisor 10,
                // manager 10 and director 12 give ToUserId 10 and a single copy entry for 12.
                if (mgrUser != null && spvUser.UserID == mgrUser.UserID)
                    mgrUser = null;

                UserItem directorUser = GetSelectedUser(pickerToUserCC2);
                if (directorUser != null)
                {
                    if (spvUser.UserID == directorUser.UserID || (mgrUser != null && mgrUser.UserID == directorUser.UserID))
                        directorUser = null;
                }

                model.ToUserId = spvUser.UserID;

                // The copies start afresh, as a tap again after a failed save or upload would
                // otherwise add them a second time.
                model.CCUsers.Clear();
                if (mgrUser != null)
                    model.CCUsers.Add(new FollowupAssignmentCCItem() { CCUserId=mgrUser.UserID, CCUserName=mgrUser.UserName });
                if(directorUser != null)
                    model.CCUsers.Add(new FollowupAssignmentCCItem() { CCUserId = directorUser.UserID, CCUserName = directorUser.UserName });
            }
            else if (assignmentAction == 3) //approve reserve
            {
                //1) check if stock has been reserved
                StockItem stock = await App.AppDataRepository.GetActualStockAsync(parentFormItem.ProjectId.ToString(), parentFollowupItem.KodeUnit);
                // The unit must exist and must be neither Reserved nor Unavailable before a
                // reserve is approved. Any of these cases shows an alert and returns without
                // saving.
                if (stock == null)
                {
                    await DisplayAlert("Kode stock " + parentFollowupItem.KodeUnit + " tidak dapat ditemukan", "", "OK");
                    return;
                }
                if (stock.Status == DataConstants.Status.Stock.Reserved)
                {
                    await DisplayAlert("Unit " + parentFollowupItem.KodeUnit + " sudah di-reserve", "", "OK");
                    return;
                }
                if (stock.Status == DataConstants.Status.Stock.Unavailable)
                {
                    await DisplayAlert("Unit " + parentFollowupItem.KodeUnit + " sudah tidak tersedia", "", "OK");
                    return;
                }

                //2) calculate reserve date
                parentFollowupItem.ReserveMaxDay = (short)(reserveDateStepper.Value);
                // The date is recomputed from today at the time of the tap, not from when the page
                // opened, and the label is refreshed as well.
                parentFollowupItem.ReserveDate = GetReserveDate();
            }

            model.FromUserId = App.CurrentUser.UserID;
            model.FromUserName = App.CurrentUser.UserName;
            // The button is disabled while the saves and the sync are awaited, so a second tap
            // cannot submit twice.
            buttonAction.IsEnabled = false;

            // Each later step runs only if the previous one returned true. A false result at any
            // step skips the rest, leaves the page open and falls through to the error check.
            bool assignOk = await App.AppDataRepository.SaveFollowupAssignmentItemAsync(model);
            if (assignOk)
            {
                parentFollowupItem.IsRead = true;

                //prepare to sync to server
                if (assignmentAction==3)
                    parentFollowupItem.IsSync = (byte)EntitySyncStatusEnum.SyncToServer;
                else
                    parentFollowupItem.IsSync = (byte)EntitySyncStatusEnum.PendingSyncChild;

                // The follow-up status takes the raw action code, so a decline stores 5.
                parentFollowupItem.Status = assignmentAction;

                bool saveOk = await App.AppDataRepository.SaveFollowupAsync(parentFollowupItem);

                if (saveOk)
                {
                    // The form is marked as having a pending child after its follow-up is saved,
                    // so the following sync picks up the change.
                    parentFormItem.IsSync = (byte)EntitySyncStatusEnum.PendingSyncChild;
                    bool saveParentOk = await App.AppDataRepository.SaveFormAsync(parentFormItem);
                    if (saveParentOk)
                    {
                        bool syncOk = await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer);
                        if (syncOk)
                        {
                            await DisplayAlert("Data is saved", "", "OK");
                            // Only a full success shows the saved alert and closes the page.
                            buttonAction.IsEnabled = true;
                            await Navigation.PopAsync();
                        }
                    }
                }
            }

            // The repository's last error is shown for any failed step that set it. A false result
            // with no recorded error shows nothing.
            if (App.AppDataRepository.HasError())
            {
                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
            }

            // Re-enabled after a failure so the user can retry. The copy list is rebuilt on the
            // next tap.
            buttonAction.IsEnabled = true;
        }

        private UserItem GetSelectedUser(Picker picker)
        {
            // Returns null both when nothing is selected and when the selected item is not a
            // UserItem.
            if (picker.SelectedItem == null)
                return null;

            return picker.SelectedItem as UserItem; 
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Closes the page without calling any save. The call is not awaited.
            Navigation.PopAsync();
        }

        private void ReserveDateStepper_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Keeps the day count and date label in step with the stepper.
            GetReserveDate();
        }

        private DateTime GetReserveDate()
        {
            // The day count shown is the stepper value cast to int, and the date is today plus
            // that value. For example, 3 gives the date three days after today.
            int noOfDay = (int)reserveDateStepper.Value;
            DateTime reserveDate = DateTime.Today.AddDays(reserveDateStepper.Value);

            reserveDateLabel.Text = $"{noOfDay} hari ({reserveDate.ToString("dd-MMM-yyyy")})";

            return reserveDate;
        }
    }
}
