/*
 * Exercises the form and follow-up screens and the repository under them against the session's
 * server. Tests mix UI steps with direct calls on App.AppDataRepository through Session.Do. They
 * use Session.Send and Session.Get to act as another device of the same user. Rows saved on the
 * phone carry IsSync 1 until SyncDB with SyncToServer uploads them, after which they read 0. The
 * tests cover counting and filtering the form list, the filter arguments of GetFormsAsync, which
 * rows an upload sends, the form and follow-up edit pages, and copying a follow-up.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xunit;
using static TodoREST.Tests.Session;

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    public class FormTests
    {
        [Fact]
        public void FormListCountsFiltersAndRefreshes()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            // A fresh data folder has no forms, and "mkt" may add forms.
            Assert.Equal("No record", Find<Label>("labelStatus").Text);
            Assert.True(Find<ToolbarItem>("toolbarAddItem").IsEnabled);

            // Budi gets a follow-up at weight 75, uploaded with its form. The name filter "Bu"
            // then counts that single form.
            FormItem budi = NewForm("Budi", "0811");
            NewFollowup(budi, 75);
            Type("entryFilterCustName", "Bu");
            Tap("buttonRefresh");
            Assert.Equal("Number of records: 1", Find<Label>("labelStatus").Text);

            // another device of the user adds a follow-up and reserves a unit
            FormItem ani = NewForm("Ani", "0812");
            // Ani is uploaded first, so the server already holds the form that the follow-up
            // points to by FormId.
            Do(() => App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer));
            var other = new FollowupItem { FollowupId = Guid.NewGuid(), FormId = ani.FormId, CreatedDate = DateTime.Today, KodeUnit = "A-02" };
            // The follow-up is posted, then reserved through its own path, with the date and
            // amount set on the same object before the second post.
            s.Send(HttpMethod.Post, "mkt", "mkt123", "followups", other.ToDB());
            other.ReserveDate = DateTime.Today.AddDays(3);
            other.ReserveAmount = 1000000;
            s.Send(HttpMethod.Post, "mkt", "mkt123", $"followups/{other.FollowupId}/reserve", other.ToDB());
            // Clearing the filter and refreshing pulls the server's changes. The user must get the
            // new-follow-up alert, both forms must be counted, and A-02 must show status 1 in both
            // the actual-stock lookup and the stock list.
            Type("entryFilterCustName", "");
            Tap("buttonRefresh");
            Assert.Contains("|Ada followup/assignment baru", Phone.Alerts);
            Assert.Equal("Number of records: 2", Find<Label>("labelStatus").Text);
            Do(async () => Assert.Equal(1, (await App.AppDataRepository.GetActualStockAsync(P1.ToString(), "A-02")).Status));
            Do(async () => Assert.Equal(1, (await App.AppDataRepository.GetStockListAsync(P1.ToString())).Single(x => x.kode == "A-02").Status));

            // after a restart the follow-ups read here stay read, one new to the phone is unread
            s.Send(HttpMethod.Post, "mkt", "mkt123", "followups", new FollowupItem { FollowupId = Guid.NewGuid(), FormId = budi.FormId, CreatedDate = DateTime.Today }.ToDB());
            // OpenFormList restarts the app on the same data folder. Ani counts her reserved
            // follow-up as unread. Budi counts only the new one, because his own follow-up was
            // saved with IsRead true.
            s.OpenFormList("mkt", "mkt123");
            Assert.Equal(new[] { 1, 1 }, Items("listView").Cast<FormItem>().OrderBy(x => x.CustName).Select(x => x.UnreadTaskCount));

            // Logging in as "spv" on the same phone disables adding forms.
            s.OpenFormList("spv", "spv123");
            Assert.False(Find<ToolbarItem>("toolbarAddItem").IsEnabled);
        }

        [Fact]
        public void FormFiltersMatchNamePhonePrefixesInterestAndDates()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            FormItem budi = NewForm("Budi", "0811");
            NewFollowup(budi, 75);
            FormItem abud = NewForm("Abud", "0911");
            // The form is saved again after its date is moved a year back, because NewForm already
            // stored it with today's date.
            var old = NewForm("Lama", "0811");
            old.Tanggal = DateTime.Today.AddYears(-1);
            Do(() => App.AppDataRepository.SaveFormAsync(old));

            // Runs GetFormsAsync with a date range, a bobot, a name and a phone filter. It joins
            // the matching names in order, so one string comparison checks the whole result.
            string Names(DateTime from, DateTime to, decimal bobot, string name, string telp)
            {
                string names = null;
                Do(async () => names = string.Join(",", (await App.AppDataRepository.GetFormsAsync(P1.ToString(), from, to, bobot, name, telp))
                    .Select(x => x.CustName).OrderBy(x => x)));
                return names;
            }

            DateTime today = DateTime.Today;
            // Six months back leaves out Lama. "Bud" matches as a prefix, since Abud contains it
            // but is not returned. "081" matches Budi's 0811 but not Abud's 0911.
            Assert.Equal("Abud,Budi", Names(today.AddMonths(-6), today, 0, "", ""));
            Assert.Equal("Budi", Names(today.AddMonths(-6), today, 0, "Bud", ""));
            Assert.Equal("Budi", Names(today.AddMonths(-6), today, 0, "", "081"));
            // Budi's follow-up weight of 75 passes 50 but not 100. Abud, with no follow-up, is
            // left out at 50.
            Assert.Equal("Budi", Names(today.AddMonths(-6), today, 50, "", ""));
            Assert.Equal("", Names(today.AddMonths(-6), today, 100, "", ""));
            // a comma decimal separator
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under id-ID, 12.5 is written with a comma; Budi must still pass with this fractional
            // weight.
            CultureInfo.CurrentCulture = new CultureInfo("id-ID");
            Assert.Equal("Budi", Names(today.AddMonths(-6), today, 12.5m, "", ""));
            CultureInfo.CurrentCulture = culture;
            // Two years back brings in Lama, and a range ending six months ago leaves only Lama.
            Assert.Equal("Abud,Budi,Lama", Names(today.AddYears(-2), today, 0, "", ""));
            Assert.Equal("Lama", Names(today.AddYears(-2), today.AddMonths(-6), 0, "", ""));
        }

        [Fact]
        public void UploadSendsFlaggedRowsAndOnlyTheChildrenOfPendingParents()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            // NewForm saves with IsSync 1, so this sync uploads the form under its first name.
            FormItem form = NewForm("Budi");
            Do(() => App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer));
            Assert.Equal("Budi", (string)s.Get("mkt", "mkt123", "forms").Single()["CustName"]);

            // 2: the form itself is unchanged, its new follow-up goes up
            form.CustName = "Budi Santoso";
            form.IsSync = 2;
            var item = new FollowupItem { FollowupId = Guid.NewGuid(), FormId = form.FormId, CreatedDate = DateTime.Today, IsSync = 1 };
            Do(async () =>
            {
                await App.AppDataRepository.SaveFormAsync(form);
                await App.AppDataRepository.SaveFollowupAsync(item);
                Assert.True(await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer));
            });
            // The server keeps the first name while receiving the follow-up.
            Assert.Equal("Budi", (string)s.Get("mkt", "mkt123", "forms").Single()["CustName"]);
            Assert.Equal(item.FollowupId.ToString(), (string)s.Get("mkt", "mkt123", "followups").Single()["FollowupId"]);
            Do(async () =>
            {
                // After the upload, both rows must read IsSync 0 on the phone. A today-to-today
                // range finds the form because it is dated today.
                Assert.Equal(0, (await App.AppDataRepository.GetFollowupAsync(item.FollowupId.ToString())).IsSync);
                Assert.Equal(0, (await App.AppDataRepository.GetFormsAsync(P1.ToString(), DateTime.Today, DateTime.Today, 0, "", "")).Single().IsSync);
            });
        }

        [Fact]
        public void FormAddFillsPickersClearsOtherRegionSavesUploadsAndCloses()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            Activate(Find<ToolbarItem>("toolbarAddItem"));
            Assert.IsType<FormItemPage>(Shown);
            // The pickers are filled from the project's data, and the follow-up button is hidden
            // on a new form.
            Assert.Equal(new[] { "Jakarta", "Tangerang", "Bogor" }, Items("pickerCustRegion"));
            Assert.Equal(new[] { "Pameran", "Brosur", "Website" }, Items("pickerSumber"));
            Assert.False(Find<Button>("buttonFollowup").IsVisible);

            Type("entryCustName", "Budi");
            Type("entryCustLuarKota", "Depok");
            // Choosing Tangerang must clear the text typed into entryCustLuarKota.
            Choose("pickerCustRegion", "Tangerang");
            Assert.Equal("", Find<Entry>("entryCustLuarKota").Text);
            Choose("pickerSumber", "Brosur");
            // Saving a new form alerts, uploads the form and returns to the list. The server row
            // must carry the logged-in user's id, MktId.
            Tap("buttonSave");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<FormListPage>(Shown);

            var form = s.Get("mkt", "mkt123", "forms").Single();
            Assert.Equal("Budi", (string)form["CustName"]);
            Assert.Equal("Tangerang", (string)form["CustRegion"]);
            Assert.Equal("Brosur", (string)form["Sumber"]);
            Assert.Equal(Session.MktId, (string)form["MarketingUserId"]);

            // an edited form stays open
            Tap("buttonRefresh");
            // Reopening the uploaded form fills both pickers from the stored values. Saving a
            // change re-uploads the row with the earlier choices intact.
            Select("listView", x => ((FormItem)x).CustName == "Budi");
            Assert.Equal("Tangerang", Find<Picker>("pickerCustRegion").SelectedItem);
            Assert.Equal("Brosur", Find<Picker>("pickerSumber").SelectedItem);
            Type("entryCustTelp", "0811");
            Tap("buttonSave");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<FormItemPage>(Shown);
            form = s.Get("mkt", "mkt123", "forms").Single();
            Assert.Equal("0811", (string)form["CustTelp"]);
            Assert.Equal("Tangerang", (string)form["CustRegion"]);
            Assert.Equal("Brosur", (string)form["Sumber"]);
        }

        [Fact]
        public void FollowupListAddsAndCopiesWithTheNextSequenceNumber()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            FormItem form = NewForm("Budi");
            NewFollowup(form);
            // The list page is pushed directly with the project and the form.
            Phone.Run(() => Shown.Navigation.PushAsync(new FollowupListPage(P1, form)));
            Assert.Single(Items("listView"));
            // The only row is opened and closed. The selection is then cleared, so the list is
            // left as it was before the tap.
            Select("listView", x => true);
            Phone.Run(() => Shown.Navigation.PopAsync());
            Phone.Run(() => Find<ListView>("listView").SelectedItem = null);
            Assert.IsType<FollowupListPage>(Shown);

            // A new follow-up gets the next Priority, 1 + 1 = 2, and the form's customer name.
            Activate(Find<ToolbarItem>("toolbarAddItem"));
            var added = (FollowupItem)Shown.BindingContext;
            Assert.Equal(2, added.Priority);
            Assert.Equal("Budi", added.CustomerName);
            Tap("buttonSave");
            Assert.IsType<FollowupListPage>(Shown);
            Assert.Equal(2, Items("listView").Count);

            // the copy button of the first row
            var cell = (ViewCell)Find<ListView>("listView").ItemTemplate.CreateContent();
            var first = Items("listView").Cast<FollowupItem>().Single(x => x.Priority == 1);
            cell.BindingContext = first;
            Phone.AlertAnswers.Enqueue(true);
            Phone.Run(() => ((IButtonController)FindImageButton(cell.View)).SendClicked());
            Assert.StartsWith("Copy Followup|", LastAlert);
            // The copy opens with Priority 3, after the two rows, a new FollowupId, and the unit
            // and price of the first row.
            var copy = (FollowupItem)Shown.BindingContext;
            Assert.Equal(3, copy.Priority);
            Assert.NotEqual(first.FollowupId, copy.FollowupId);
            Assert.Equal("A-01", copy.KodeUnit);
            Assert.Equal(450000000, copy.HargaJual);
        }

        /// <summary>
        /// Depth-first search of a view tree. It returns the view itself if it is an ImageButton,
        /// otherwise the first one found among a layout's children in order, otherwise null. Views
        /// that are neither end their branch.
        /// </summary>
        static ImageButton FindImageButton(View view)
        {
            return view is ImageButton button ? button
                : view is Layout<View> layout ? layout.Children.Select(FindImageButton).FirstOrDefault(x => x != null) : null;
        }

        [Fact]
        public void FollowupEditFindsPricesSavesAndShowsTheOwnersButtons()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            FormItem form = NewForm("Budi");
            Do(() => App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer));
            // Only the form is uploaded here. The follow-up exists only in memory and is handed to
            // the page, so the page's changes show on this same object.
            var item = new FollowupItem { FollowupId = Guid.NewGuid(), FormId = form.FormId, CreatedDate = DateTime.Today, Priority = 1, IsSync = 1, CustomerName = "Budi" };
            // With true as the last argument the assign button is hidden. With false below, save,
            // assign, cancel and reserve show, while approve and decline stay hidden for "mkt".
            Phone.Run(() => Shown.Navigation.PushAsync(new FollowupItemPage(P1, form, item, true)));
            Assert.Equal(new[] { "A-01", "A-02", "A-03" }, Items("pickerKodeUnit"));
            Assert.False(Find<Button>("buttonAssign").IsVisible);

            // Unit, price date and payment are picked in turn. After KPR, the type and every
            // amount on the item are filled, and HargaJual appears in its entry with N0 grouping.
            Choose("pickerKodeUnit", "A-03");
            Choose("pickerTanggalHarga", "01-Dec-2026");
            Assert.Equal(new[] { "CASH", "KPR" }, Items("pickerCaraBayar"));
            Choose("pickerCaraBayar", "KPR");
            Assert.Equal("T45", item.TypeUnit);
            Assert.True(item.HargaJual > 0 && item.BiayaAdm > 0 && item.BookingFee > 0 && item.CicilanPerBulan > 0 && item.NilaiKPR > 0);
            Assert.Equal(item.HargaJual.ToString("N0"), Find<Entry>("entryHargaJual").Text);
            Choose("pickerBobotMinat", 75);
            // Saving uploads the follow-up, and the form on the server keeps its FormId.
            Tap("buttonSave");
            Assert.Equal("|Data is saved", LastAlert);

            var saved = s.Get("mkt", "mkt123", "followups").Single();
            Assert.Equal("A-03", (string)saved["KodeUnit"]);
            Assert.Equal(75m, (decimal)saved["BobotMinat"]);
            Assert.Equal(form.FormId.ToString(), (string)s.Get("mkt", "mkt123", "forms").Single()["FormId"]);

            Phone.Run(() => Shown.Navigation.PushAsync(new FollowupItemPage(P1, form, item, false)));
            Assert.True(Find<Button>("buttonSave").IsVisible && Find<Button>("buttonAssign").IsVisible
                && Find<Button>("buttonCancel").IsVisible && Find<Button>("buttonReserve").IsVisible);
            Assert.False(Find<Button>("buttonApprove").IsVisible || Find<Button>("buttonDecline").IsVisible);

            // An unsaved change blocks assign with an alert. Clearing the unit then blocks it for
            // the missing unit and resets HargaJual to 0.
            Type("entryKeterangan", "belum disimpan");
            Tap("buttonAssign");
            Assert.Equal("|Perubahan data harus disimpan terlebih dulu", LastAlert);
            Choose("pickerKodeUnit", null);
            Tap("buttonAssign");
            Assert.Equal("|Unit rumah belum dipilih", LastAlert);
            Assert.Equal(0, item.HargaJual);
        }
    }
}
