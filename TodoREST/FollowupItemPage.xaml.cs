/*
 * Code-behind for a page that edits one follow-up entry, bound as the page's BindingContext, under
 * a parent form and project. The constructor wires two collapsible sections, and OnAppearing fills
 * the pickers from the repository and shows the last assignment. It then sets button visibility by
 * role: the parent form's marketing user can edit, an admin can only approve or decline, and
 * anyone else gets a read-only view. While onInit is true, the picker change handlers ignore
 * programmatic selection; once it is false, user picks update the item and recompute prices
 * through FindPrice. The action buttons save, open the assignment page or open the reserve page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Torrarix.DataModelDto;

namespace TodoREST
{
	public partial class FollowupItemPage : ContentPage
	{
		/// <summary>
		/// Project key, passed as a string to every repository lookup for stock units and price
		/// lists.
		/// </summary>
		Guid projectID;
        /// <summary>
        /// The form that owns this follow-up; its MarketingUserId decides the role branch in
        /// OnAppearing, and it is re-saved with a pending-child sync status after a successful
        /// follow-up save.
        /// </summary>
        FormItem parentFormItem;
		bool isNewItem;
        bool isDataUnitExpanded;
        bool isRequestActionExpanded;
        /// <summary>
        /// True while OnAppearing assigns picker sources and selections, so the
        /// SelectedIndexChanged handlers that check it skip their side effects, such as clearing
        /// TypeUnit or zeroing prices.
        /// </summary>
        bool onInit;

        ObservableCollection<decimal> bobotMinatList;
        public ObservableCollection<decimal> BobotMinatList
        {
            get => bobotMinatList;
            set
            {
                if (object.Equals(bobotMinatList, value))
                    return;
                bobotMinatList = value;
                OnPropertyChanged();
            }
        }

        public FollowupItemPage (Guid ProjectID, FormItem ParentFormItem, FollowupItem currentItem, bool isNew = false)
		{
			InitializeComponent ();
			projectID = ProjectID;
            parentFormItem = ParentFormItem;
			isNewItem = isNew;
            BindingContext = currentItem;
            // Runs after InitializeComponent because it attaches gestures to named XAML controls
            // that must already exist.
            Init();
		}

        void Init()
        {
            // The label and its arrow image both toggle the same section, so a tap on either one
            // expands or collapses it.
            labelDataUnit.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnLabelDataUnitClicked();
                })
            });

            imageDataUnit.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnLabelDataUnitClicked();
                })
            });

            labelRequestAction.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnLabelRequestActionClicked();
                })
            });

            imageRequestAction.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnLabelRequestActionClicked();
                })
            });

            // Both sections start collapsed; the ShowHide calls set visibility and the arrow image
            // to match the flag.
            isDataUnitExpanded = false;
            ShowHideDataUnit();

            isRequestActionExpanded = false;
            ShowHideRequestAction();
        }


		protected override async void OnAppearing()
		{
			base.OnAppearing();
            // Stays true across the awaits below, so selections set here do not trigger re-pricing
            // or clearing of the bound item.
            onInit = true;

            var item = (FollowupItem)BindingContext;

            // The item's current KodeUnit is passed in with the available-status filter, which
            // lets the existing unit be selected below.
            pickerKodeUnit.ItemsSource = await App.AppDataRepository.GetStockUnitCodeListAsync(projectID.ToString(), DataConstants.Status.Stock.Available, item.KodeUnit);
            if (!string.IsNullOrEmpty(item.KodeUnit))
            {
                pickerKodeUnit.SelectedItem = item.KodeUnit;
            }

            pickerJumlahCicilan.ItemsSource = GetJumlahCicilanList();
            // Only values in the 1..24 range built by GetJumlahCicilanList are selected; 0 or
            // anything larger leaves the picker empty.
            if (item.JumlahCicilan > 0 && item.JumlahCicilan <= 24)
            {
                pickerJumlahCicilan.SelectedItem = item.JumlahCicilan;
            }

            // The date list uses the same dd-MMM-yyyy text format as the selection below, so the
            // selected string can match a list entry; an unset date passes an empty string.
            pickerTanggalHarga.ItemsSource = await App.AppDataRepository.GetPriceListUniqueDatesAsync(projectID.ToString(), (item.TanggalHarga > Constants.EmptyDate ? item.TanggalHarga.ToString("dd-MMM-yyyy") : ""));
            if (item.TanggalHarga > Constants.EmptyDate)
            {
                pickerTanggalHarga.SelectedItem = item.TanggalHarga.ToString("dd-MMM-yyyy");
            }

            // Payment methods depend on the chosen price date, so this list is built from the
            // item's TanggalHarga after the date picker is set.
            pickerCaraBayar.ItemsSource = await App.AppDataRepository.GetPriceListUniqueCaraBayarAsync(projectID.ToString(), item.TanggalHarga, item.CaraBayar);
            if (!string.IsNullOrEmpty(item.CaraBayar))
            {
                pickerCaraBayar.SelectedItem = item.CaraBayar;
            }

            pickerBobotMinat.ItemsSource = new List<int> { 0, 25, 50, 75, 100 };
            // Stored weights are rounded down to the nearest option, for example 60 selects index
            // 2 (50) and 99 selects index 3 (75); anything under 25, including negatives, selects
            // 0.
            if (item.BobotMinat >= 100M)
            {
                pickerBobotMinat.SelectedIndex = 4;
            }
            else if (item.BobotMinat >= 75M)
            {
                pickerBobotMinat.SelectedIndex = 3;
            }
            else if (item.BobotMinat >= 50M)
            {
                pickerBobotMinat.SelectedIndex = 2;
            }
            else if (item.BobotMinat >= 25M)
            {
                pickerBobotMinat.SelectedIndex = 1;
            }
            else
            {
                pickerBobotMinat.SelectedIndex = 0;
            }

            // Constants.EmptyDate marks an unset reserve date, which is shown as blank.
            if (item.ReserveDate > Constants.EmptyDate)
            {
                reserveDateLabel.Text = item.ReserveDate.ToString("dd-MMM-yyyy");
            }
            else
            {
                reserveDateLabel.Text = "";
            }

			// A new item has no assignment history, so all workflow buttons are hidden and only
			// editing and saving remain.
			if (isNewItem)
			{
				buttonCancel.IsVisible = false;
				buttonAssign.IsVisible = false;
                buttonApprove.IsVisible = false;
                buttonDecline.IsVisible = false;
                buttonReserve.IsVisible = false;
                onInit = false;
				return;
			}

            // The latest assignment becomes the binding source of the request-action frame; its
            // user name fields are filled here for display.
            FollowupAssignmentItem lastAssignment = await App.AppDataRepository.GetLastFollowupAssignmentAsync(item.FollowupId.ToString(), 0);
			if (lastAssignment != null)
			{
                List<Guid> approvalUserIDs = await App.AppDataRepository.GetAssignmentsApprovalUserListAsync(lastAssignment.FollowupAssignmentId.ToString());
                List<Guid> declineUserIDs = await App.AppDataRepository.GetAssignmentsDeclineUserListAsync(lastAssignment.FollowupAssignmentId.ToString());

                var user = await App.AppDataRepository.GetUserAsync(lastAssignment.ToUserId.ToString());
				if (user != null)
				{
					lastAssignment.ToUserName = user.UserName;
                    // The recipient's name gets a suffix when the user appears in the assignment's
                    // approval list, or else in its decline list, for example "A(approve)".
                    if (approvalUserIDs.Contains(user.UserID))
					{
						lastAssignment.ToUserName += "(approve)";
					}
                    else if (declineUserIDs.Contains(user.UserID))
                    {
                        lastAssignment.ToUserName += "(decline)";
                    }
				}

				user = await App.AppDataRepository.GetUserAsync(lastAssignment.FromUserId.ToString());
				if (user != null)
				{
					lastAssignment.FromUserName = user.UserName;
				}
                else if (parentFormItem != null && App.CurrentUser.UserID != parentFormItem.MarketingUserId && !string.IsNullOrEmpty(parentFormItem.MarketingUserName))
                {
                    lastAssignment.FromUserName = parentFormItem.MarketingUserName;
                }

				// Each CC user is appended to ToUserName with a comma and the same approve or
				// decline suffix, giving text such as "A(approve), B, C(decline)"; a CC user who
				// cannot be looked up falls back to the stored CCUserName and is skipped if that
				// is empty.
				foreach (var ccuser in lastAssignment.CCUsers)
				{
                    user = await App.AppDataRepository.GetUserAsync(ccuser.CCUserId.ToString());
					if (user != null)
                    { 
						lastAssignment.ToUserName += ", " + user.UserName;
                        if (approvalUserIDs.Contains(user.UserID))
                        {
                            lastAssignment.ToUserName += "(approve)";
                        }
                        else if (declineUserIDs.Contains(user.UserID))
                        {
                            lastAssignment.ToUserName += "(decline)";
                        }
					}
					else if (!string.IsNullOrEmpty(ccuser.CCUserName))
					{
						lastAssignment.ToUserName += ", " + ccuser.CCUserName;
                        if (approvalUserIDs.Contains(ccuser.CCUserId))
                        {
                            lastAssignment.ToUserName += "(approve)";
                        }
                        else if (declineUserIDs.Contains(ccuser.CCUserId))
                        {
                            lastAssignment.ToUserName += "(decline)";
                        }
					}
				}
			}
			frameRequestAction.BindingContext = lastAssignment;

            // The marketing user who owns the parent form gets the editing and workflow buttons
            // except approve and decline.
            if (App.CurrentUser.UserID == parentFormItem.MarketingUserId)
			{
                buttonCancel.IsVisible = true;
				buttonAssign.IsVisible = true;
                buttonApprove.IsVisible = false;
                buttonDecline.IsVisible = false;
                buttonReserve.IsVisible = true;

                // The status is refreshed from the repository before the reserve button is set,
                // since the button text depends on it.
                var refreshedItem = await App.AppDataRepository.RefreshFollowupStatusAsync(item.FollowupId.ToString());
                if (refreshedItem != null)
                {
                    item.Status = refreshedItem.Status;
                }

                // Status 6 switches the reserve button into unreserve mode, which
                // ButtonReserve_Clicked detects through this exact text.
                if (item.Status == 6)
                {
                    buttonReserve.Text = "UNRESERVE";
                }

                // Opening the page marks the item read and saves that at once; an error message is
                // shown only when the save fails and the repository reports an error.
                if (!item.IsRead)
                {
                    item.IsRead = true;
                    if (!isNewItem)
                    {
                        if (!await App.AppDataRepository.SaveFollowupAsync(item))
                        {
                            if (App.AppDataRepository.HasError())
                            {
                                await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                            }
                        }
                    }
                }
			}
			else if (App.CurrentUser.IsAdmin)
			{
                buttonSave.IsVisible = false;
				buttonCancel.IsVisible = false;
				buttonAssign.IsVisible = false;
				// Approve and decline appear only when a last assignment exists and the repository
				// says it is addressed to the current user.
				buttonApprove.IsVisible = (lastAssignment != null && App.AppDataRepository.AssignmentIsForUser(App.CurrentUser.UserID, lastAssignment));
				buttonDecline.IsVisible = buttonApprove.IsVisible;
                buttonReserve.IsVisible = false;
                DisableEntries();

                // Without a connection the approve and decline buttons are shown but disabled, and
                // the method returns here.
                if (!App.IsInternetConnected())
                {
                    await DisplayAlert("", "Tidak dapat melakukan Approve/Decline karena tidak ada internet", "OK");
                    buttonApprove.IsEnabled = false;
                    buttonDecline.IsEnabled = false;
                    return;
                }

                var refreshedItem = await App.AppDataRepository.RefreshFollowupStatusAsync(item.FollowupId.ToString());
                // Any non-null result from the status refresh copies the status and disables
                // approve and decline after showing an alert.
                if (refreshedItem != null)
                {
                    item.Status = refreshedItem.Status;
                    await DisplayAlert("", "Tidak dapat melakukan Approve/Decline karena Followup sudah ada perubahan status", "OK");
                    buttonApprove.IsEnabled = false;
                    buttonDecline.IsEnabled = false;
                }
			}
            else
            {
                buttonSave.IsVisible = false;
                buttonCancel.IsVisible = false;
                buttonAssign.IsVisible = false;
                buttonApprove.IsVisible = false;
                buttonDecline.IsVisible = false;
                buttonReserve.IsVisible = false;
                DisableEntries();
            }

            onInit = false;
        }

        /// <summary>
        /// Disables every editable entry and picker on the page; the two read-only role branches
        /// call it.
        /// </summary>
        void DisableEntries()
        {
            entryCaraKontak.IsEnabled = false;
            entryResponseCust.IsEnabled = false;
            entryKeterangan.IsEnabled = false;
            pickerKodeUnit.IsEnabled = false;
            pickerTanggalHarga.IsEnabled = false;
            pickerCaraBayar.IsEnabled = false;
            entryHargaJual.IsEnabled = false;
            entryBiayaAdm.IsEnabled = false;
            entryBookingFee.IsEnabled = false;
            entryCicilanPerBulan.IsEnabled = false;
            pickerJumlahCicilan.IsEnabled = false;
            entryNilaiKPR.IsEnabled = false;
            entryDownPaymentPct.IsEnabled = false;
            entryDiscount.IsEnabled = false;
            entryBonus.IsEnabled = false;
            pickerBobotMinat.IsEnabled = false;
            entryKunjunganCust.IsEnabled = false;
        }

        /// <summary>
        /// Stores the selected weight, such as "75", as a decimal on the item; no selection stores
        /// 0.
        /// </summary>
        void pickerBobotMinat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (onInit)
                return;

            var item = (FollowupItem)base.BindingContext;
            if (pickerBobotMinat.SelectedItem != null)
            {
                var bobotMinatText = pickerBobotMinat.SelectedItem.ToString();
                item.BobotMinat = Decimal.Parse(bobotMinatText);
            }
            else item.BobotMinat = 0;
        }

        /// <summary>
        /// Builds the installment count choices 1 through 24, the same range OnAppearing accepts
        /// when preselecting.
        /// </summary>
        List<int> GetJumlahCicilanList()
        {
            var coll = new List<int>();
            for (int i = 1; i <= 24; i++)
            {
                coll.Add(i);
            }
            return coll;
        }

        /// <summary>
        /// Picking a unit clears TypeUnit first, then looks up the unit's type from the stock list,
        /// because FindPrice needs TypeUnit to find a price.
        /// </summary>
        async void PickerKodeUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (onInit)
                return;

            var item = (FollowupItem)BindingContext;
            item.TypeUnit = string.Empty;
            if (pickerKodeUnit.SelectedItem != null)
            {
                var kodeUnit = pickerKodeUnit.SelectedItem.ToString();
                item.KodeUnit = kodeUnit;
                item.TypeUnit = await App.AppDataRepository.GetTypeUnitFromStockListAsync(projectID.ToString(), kodeUnit);
            }
            else
            {
                item.KodeUnit = string.Empty;
                item.TypeUnit = string.Empty;
            }

            await FindPrice(item);
        }

        /// <summary>
        /// Changing the price date clears the payment method selection and the item's date and
        /// method first, so an unparsable or empty selection leaves both unset and FindPrice zeroes
        /// the prices.
        /// </summary>
        async void PickerTanggalHarga_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (onInit)
                return;

            var item = (FollowupItem)BindingContext;
            pickerCaraBayar.SelectedIndex = -1;
            item.TanggalHarga = Constants.EmptyDate;
            item.CaraBayar = string.Empty;

            // The picker holds dd-MMM-yyyy strings, parsed back with DateTime.TryParse under the
            // current culture.
            if (pickerTanggalHarga.SelectedItem != null &&
                DateTime.TryParse(pickerTanggalHarga.SelectedItem.ToString(), out DateTime date))
            {
                // The payment method list is reloaded for the new date with no preselected method.
                pickerCaraBayar.ItemsSource = await App.AppDataRepository.GetPriceListUniqueCaraBayarAsync(projectID.ToString(), date, "");
                item.TanggalHarga = date;
            }

            await FindPrice(item);
        }

        async void PickerCaraBayar_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (onInit)
                return;

            var item = (FollowupItem)BindingContext;
            if (pickerCaraBayar.SelectedItem != null)
            {
                item.CaraBayar = pickerCaraBayar.SelectedItem.ToString();
            }
            else
            {
                item.CaraBayar = string.Empty;
            }

            await FindPrice(item);
        }

        /// <summary>
        /// Looks up prices only when date, payment method and unit type are all set, and copies the
        /// five tuple values into the item; if any of the three is missing, all five amounts are
        /// set to 0.
        /// </summary>
        async Task FindPrice(FollowupItem item)
        {
            if (item.TanggalHarga != Constants.EmptyDate && !string.IsNullOrEmpty(item.CaraBayar) && !string.IsNullOrEmpty(item.TypeUnit))
            {
                var priceInfo = await App.AppDataRepository.GetPriceAsync(projectID.ToString(), item.TanggalHarga, item.CaraBayar, item.TypeUnit);
                item.HargaJual = priceInfo.Item1;
                item.BiayaAdm = priceInfo.Item2;
                item.BookingFee = priceInfo.Item3;
                item.CicilanPerBulan = priceInfo.Item4;
                item.NilaiKPR = priceInfo.Item5;
            }
            else
            {
                item.HargaJual = 0;
                item.BiayaAdm = 0;
                item.BookingFee = 0;
                item.CicilanPerBulan = 0;
                item.NilaiKPR = 0;
            }
        }

        /// <summary>
        /// Unlike the other picker handlers this one does not check onInit; during OnAppearing it
        /// only writes back the value just selected.
        /// </summary>
        void PickerJumlahCicilan_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = (FollowupItem)BindingContext;
            if (pickerJumlahCicilan.SelectedItem != null &&
                int.TryParse(pickerJumlahCicilan.SelectedItem.ToString(), out int jumlahCicilan))
            {
                item.JumlahCicilan = jumlahCicilan;
            }
            else item.JumlahCicilan = 0;
        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
			var item = (FollowupItem)BindingContext;
			// The item is flagged for upload before saving, so the SyncDB call below sends it to
			// the server.
			item.IsSync = (int)EntitySyncStatusEnum.SyncToServer;
            // The button stays disabled during the awaited chain, so a second tap cannot start
            // another save.
            buttonSave.IsEnabled = false;

            if (isNewItem)
                item.IsRead = true;

            // Save runs as a chain of follow-up save, parent form save and server sync; the
            // success alert appears only if all three succeed.
            if (await App.AppDataRepository.SaveFollowupAsync(item))
			{
                parentFormItem.IsSync = (int)EntitySyncStatusEnum.PendingSyncChild;
                if (await App.AppDataRepository.SaveFormAsync(parentFormItem))
                {
					if (await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer))
					{
						await DisplayAlert("", "Data is saved", "OK");
					}
				}
			}

			// Errors are checked after the chain whatever step failed; a new item closes the page
			// only when no error is reported.
			if (App.AppDataRepository.HasError())
			{
				await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
			}
			else if (isNewItem)
			{
				await Navigation.PopAsync();
			}
			buttonSave.IsEnabled = true;
		}

		void ButtonCancel_Clicked(object sender, EventArgs e)
		{
            // Cancel, assign, approve and decline all go through ButtonAction, each with its own
            // action code; cancel uses 2.
            ButtonAction(2);
        }

		async void ButtonAssign_Clicked(object sender, EventArgs e)
		{
            var item = (FollowupItem)BindingContext;
            // Assignment needs a chosen unit, and the item must match its stored copy, so unsaved
            // edits block it until Save is used.
            if (string.IsNullOrEmpty(item.KodeUnit))
            {
                await DisplayAlert("", "Unit rumah belum dipilih", "OK");
                return;
            }

            var savedItem = await App.AppDataRepository.GetFollowupAsync(item.FollowupId.ToString());
            if(!item.IsEqual(savedItem))
            {
                await DisplayAlert("", "Perubahan data harus disimpan terlebih dulu", "OK");
                return;
            }

            ButtonAction(1);
		}

        void ButtonApprove_Clicked(object sender, EventArgs e)
        {
            ButtonAction(3);
        }

        void ButtonDecline_Clicked(object sender, EventArgs e)
        {
            ButtonAction(5);
        }

        /// <summary>
        /// The button text sets the mode: "UNRESERVE" confirms and then calls ReserveUnitAsync with
        /// false, and any other text checks status and deadline before opening the reserve page.
        /// </summary>
        async void ButtonReserve_Clicked(object sender, EventArgs e)
        {
            var followupItem = (FollowupItem)BindingContext;
            if (buttonReserve.Text == "UNRESERVE")
            {
                bool unreserve = await DisplayAlert("Unreserve", "Apakah yakin untuk membatalkan reserve ini?", "Yes", "No");
                if (unreserve)
                {
                    buttonReserve.IsEnabled = false;
                    bool success = await App.AppDataRepository.ReserveUnitAsync(followupItem, false);
                    // After a successful unreserve the page is closed; any error the repository
                    // reports is still shown afterwards.
                    if (success)
                    {
                        await DisplayAlert("Data is saved", "", "OK");
                        buttonReserve.IsEnabled = true;
                        await Navigation.PopAsync();
                    }
                    if (App.AppDataRepository.HasError())
                    {
                        await DisplayAlert(App.ErrorTitle, App.AppDataRepository.LastErrorMsg, "OK");
                    }
                    buttonReserve.IsEnabled = true;
                }
                return;
            }

            // Reserving requires Status 3; any other status shows an alert and stops.
            if (followupItem.Status != 3)
            {
                await DisplayAlert("Reserve", "Tidak bisa di-reserve karena belum di-Approve", "OK");
                return;
            }

            // An unset reserve date places no deadline; a set date earlier than today blocks the
            // reserve.
            if (followupItem.ReserveDate > Constants.EmptyDate && followupItem.ReserveDate < DateTime.Today)
            {
                await DisplayAlert("Reserve", "Tidak dapat di-reserve karena batas akhir tanggal reserve (" + followupItem.ReserveDate.ToString("dd-MMM-yyyy") + ") telah lewat", "OK");
                return;
            }

            var detailPage = new FollowupReservePage(parentFormItem, followupItem);
            await Navigation.PushAsync(detailPage);
        }

        /// <summary>
        /// Builds a new assignment request with a fresh id, the current UTC time and the given
        /// action code, addressed by default to the parent form's marketing user, and opens the
        /// assignment page with it.
        /// </summary>
        async void ButtonAction(byte action)
        {
            var item = (FollowupItem)BindingContext;
            // The last assignment bound in OnAppearing links the new request through
            // LastFollowupAssignmentId; when none was found, Guid.Empty is used.
            var lastAssignment = frameRequestAction.BindingContext as FollowupAssignmentItem;
            var currentRequest = new FollowupAssignmentItem
            {
                FollowupAssignmentId = Guid.NewGuid(),
                FollowupId = item.FollowupId,
                AssignmentDate = DateTime.UtcNow,
                ActionType = action,
                IsSync = (int)EntitySyncStatusEnum.SyncToServer,
                Priority = 0,
                ToUserId = parentFormItem.MarketingUserId,
                ToUserName = parentFormItem.MarketingUserName,
                LastFollowupAssignmentId = lastAssignment != null ? lastAssignment.FollowupAssignmentId : Guid.Empty
            };

            var assignmentPage = new FollowupAssignmentPage(parentFormItem, item, currentRequest);
            await Navigation.PushAsync(assignmentPage);
        }

        /// <summary>
        /// Flips the data unit section state and updates the view; both the label tap and the image
        /// tap call it.
        /// </summary>
        void OnLabelDataUnitClicked()
        {
            isDataUnitExpanded = !isDataUnitExpanded;
            ShowHideDataUnit();
        }

        /// <summary>
        /// The arrow points down when the section is expanded and right when it is collapsed.
        /// </summary>
        void ShowHideDataUnit()
        {
            if (isDataUnitExpanded)
            {
                frameDataUnit.IsVisible = true;
                imageDataUnit.Source = ImageSource.FromFile("arrow_down.png");
            }
            else
            {
                frameDataUnit.IsVisible = false;
                imageDataUnit.Source = ImageSource.FromFile("arrow_right.png");
            }
        }

        /// <summary>
        /// Same toggle as OnLabelDataUnitClicked, but for the request action section.
        /// </summary>
        void OnLabelRequestActionClicked()
        {
            isRequestActionExpanded = !isRequestActionExpanded;
            ShowHideRequestAction();
        }
    }
}
