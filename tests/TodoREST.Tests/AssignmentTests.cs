/*
 * Walks follow-ups through assignment, approval, decline, cancellation and reservation between the
 * marketing user mkt and the supervisor spv. Session helpers log in, build forms and follow-ups,
 * and read the server's records back. The follow-up Status that the server returns is 1 after
 * assigning, 3 after approval, 5 after a decline, 2 after cancelling and 6 after reserving, and
 * unreserving goes back to 3. Each assign, approve, decline or cancel also adds one assignment
 * record.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static TodoREST.Tests.Session;

namespace TodoREST.Tests
{
    using Phone = TodoREST.Phone.Phone;

    public class AssignmentTests
    {
        static void OpenFollowup(FormItem form, FollowupItem item)
        {
            // Opens the follow-up page straight on the current navigation stack for project P1,
            // without going through the form list.
            Phone.Run(() => Shown.Navigation.PushAsync(new FollowupItemPage(P1, form, item, false)));
        }

        /// <summary>
        /// Logs in as the marketing user and opens a new uploaded follow-up on unit A-01.
        /// </summary>
        static FollowupItem OpenNewFollowup(Session s)
        {
            s.OpenFormList("mkt", "mkt123");
            FormItem form = NewForm("Budi");
            FollowupItem item = NewFollowup(form);
            OpenFollowup(form, item);
            return item;
        }

        /// <summary>
        /// Logs in as the supervisor and opens the follow-up of the form.
        /// </summary>
        static void OpenAsSupervisor(Session s)
        {
            s.OpenFormList("spv", "spv123");
            // The predicates accept any item, so the supervisor lands on whichever form and
            // follow-up Select takes first; the tests expect these to be the ones mkt just
            // assigned.
            Select("listView", x => true);
            Tap("buttonFollowup");
            Select("listView", x => true);
            Assert.IsType<FollowupItemPage>(Shown);
        }

        [Fact]
        public void AssignGoesToSupervisorWithCopiesAndSupervisorApproves()
        {
            using var s = new Session();
            FollowupItem item = OpenNewFollowup(s);
            Tap("buttonAssign");
            Assert.Equal("Followup - Assignment", Shown.Title);
            // The assignee picker must already hold spv without the test choosing it.
            Assert.Equal("spv", ((UserItem)Find<Picker>("pickerToUser").SelectedItem).UserName);
            Type("entryMessage", "Mohon approve");
            // the server can't be reached, then the user taps again
            App.RestUrl = s.Url + "nothere/";
            Tap("buttonAction");
            // The failed send must leave the page open for the retry, and the Single below shows
            // that it stored nothing on the server.
            Assert.StartsWith("Error|", LastAlert);
            App.RestUrl = s.Url;
            Tap("buttonAction");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<FollowupItemPage>(Shown);

            var assignment = s.Get("mkt", "mkt123", "assignments").Single();
            Assert.Equal(SpvId, (string)assignment["ToUserId"]);
            // CCUsers is stored as a JSON string inside the record, so it is parsed before the
            // copy list, mgr then dir, is read.
            Assert.Equal(new[] { MgrId, DirId }, JArray.Parse((string)assignment["CCUsers"]).Select(x => (string)x["CCUserId"]));
            Assert.Equal(1, (int)s.Get("mkt", "mkt123", $"followups/{item.FollowupId}")["Status"]);

            OpenAsSupervisor(s);
            // For the supervisor the request frame names the assignee first, then the copies, and
            // only Approve is offered, not Save or Assign.
            Assert.StartsWith("spv, mgr, dir", ((FollowupAssignmentItem)Find<Frame>("frameRequestAction").BindingContext).ToUserName);
            Assert.False(Find<Button>("buttonSave").IsVisible || Find<Button>("buttonAssign").IsVisible);
            Assert.True(Find<Button>("buttonApprove").IsVisible && Find<Button>("buttonApprove").IsEnabled);
            Tap("buttonApprove");
            Assert.Equal("Followup - Approval/Decline", Shown.Title);
            DateTime reserveDate = DateTime.Today.AddDays(14);
            // The reserve date is today plus the 14 days that PSReserveMaxDay held after login,
            // shown as the day count and the date in dd-MMM-yyyy.
            Assert.Equal($"14 hari ({reserveDate:dd-MMM-yyyy})", Find<Label>("reserveDateLabel").Text);
            Tap("buttonAction");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<FollowupItemPage>(Shown);

            var followup = s.Get("spv", "spv123", $"followups/{item.FollowupId}");
            Assert.Equal(3, (int)followup["Status"]);
            Assert.Equal(reserveDate, (DateTime)followup["ReserveDate"]);
            // Approval adds the second assignment record and stores status 3 with that reserve
            // date.
            Assert.Equal(2, s.Get("spv", "spv123", "assignments").Count());
        }

        [Fact]
        public void SupervisorDeclinesAndOwnerCancels()
        {
            using var s = new Session();
            FollowupItem item = OpenNewFollowup(s);
            Tap("buttonAssign");
            Tap("buttonAction");

            OpenAsSupervisor(s);
            Tap("buttonDecline");
            Assert.Equal("Decline", Find<Button>("buttonAction").Text);
            Tap("buttonAction");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.Equal(5, (int)s.Get("spv", "spv123", $"followups/{item.FollowupId}")["Status"]);

            // The owner reopens the follow-up through the form list, sees it as Declined, then
            // cancels it.
            s.OpenFormList("mkt", "mkt123");
            Select("listView", x => true);
            Tap("buttonFollowup");
            Select("listView", x => true);
            Assert.Equal("Declined", ((FollowupItem)Shown.BindingContext).StatusText);
            Tap("buttonCancel");
            Assert.Equal("Followup - Cancellation", Shown.Title);
            Tap("buttonAction");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.Equal(2, (int)s.Get("mkt", "mkt123", $"followups/{item.FollowupId}")["Status"]);
            // Three records now: the assignment, the decline and the cancellation.
            Assert.Equal(3, s.Get("mkt", "mkt123", "assignments").Count());
        }

        [Fact]
        public void ApproveNeedsAFreeUnit()
        {
            using var s = new Session();
            s.OpenFormList("spv", "spv123");
            // The approval page is built straight from objects with ActionType 3, for three units
            // that the server must refuse for a different reason each, as the alerts say.
            var form = new FormItem { FormId = Guid.NewGuid(), ProjectId = P1, MarketingUserId = Guid.Parse(MktId), MarketingUserName = "mkt" };
            foreach (var (unit, alert) in new[] { ("B-01", "Unit B-01 sudah di-reserve|"), ("C-02", "Unit C-02 sudah tidak tersedia|"), ("Z-99", "Kode stock Z-99 tidak dapat ditemukan|") })
            {
                var item = new FollowupItem { FollowupId = Guid.NewGuid(), FormId = form.FormId, KodeUnit = unit };
                var approval = new FollowupAssignmentItem { FollowupAssignmentId = Guid.NewGuid(), FollowupId = item.FollowupId, ActionType = 3 };
                Phone.Run(() => Shown.Navigation.PushAsync(new FollowupAssignmentPage(form, item, approval)));
                Tap("buttonAction");
                Assert.Equal(alert, LastAlert);
                Assert.IsType<FollowupAssignmentPage>(Shown);
                // Each refusal keeps the approval page open and leaves the local Status at 0, and
                // no assignment reaches the server.
                Assert.Equal(0, item.Status);
            }
            Assert.Empty(s.Get("spv", "spv123", "assignments"));
        }

        [Fact]
        public void ReserveAndUnreserveTheApprovedUnit()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            FormItem form = NewForm("Budi");
            // The follow-up is made approved locally, with a reserve date 14 days ahead, and
            // uploaded by SyncToServer before the page opens.
            FollowupItem item = NewFollowup(form);
            item.Status = 3;
            item.ReserveDate = DateTime.Today.AddDays(14);
            item.IsSync = 1;
            form.IsSync = 2;
            Do(async () =>
            {
                await App.AppDataRepository.SaveFollowupAsync(item);
                await App.AppDataRepository.SaveFormAsync(form);
                await App.AppDataRepository.SyncDB(SyncDBMode.SyncToServer);
            });
            OpenFollowup(form, item);
            Assert.Equal("RESERVE", Find<Button>("buttonReserve").Text);
            Tap("buttonReserve");
            Assert.IsType<FollowupReservePage>(Shown);
            Tap("buttonAction");
            // Reserving with no amount is refused with an alert.
            Assert.Equal("Invalid Amount|Masukkan jumlah uang yang akan di-reserve", LastAlert);
            Type("entryNilai", "5000000");
            Tap("buttonAction");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<FollowupItemPage>(Shown);
            Assert.Equal("UNRESERVE", Find<Button>("buttonReserve").Text);
            // After the reserve the local copy has IsSync 0, and on the server the follow-up reads
            // 6 and stock A-01 reads 1.
            Do(async () => Assert.Equal(0, (await App.AppDataRepository.GetFollowupAsync(item.FollowupId.ToString())).IsSync));
            Assert.Equal(6, (int)s.Get("mkt", "mkt123", $"followups/{item.FollowupId}")["Status"]);
            Assert.Equal(1, (int)s.Get("mkt", "mkt123", $"stocks/{P1}/A-01")["Status"]);

            // With the confirmation answered yes, unreserving returns to the form list and puts
            // the follow-up back to 3 and the stock to 0.
            Phone.AlertAnswers.Enqueue(true);
            Tap("buttonReserve");
            Assert.Equal("Data is saved|", LastAlert);
            Assert.IsType<FormListPage>(Shown);
            Do(async () => Assert.Equal(0, (await App.AppDataRepository.GetFollowupAsync(item.FollowupId.ToString())).IsSync));
            Assert.Equal(3, (int)s.Get("mkt", "mkt123", $"followups/{item.FollowupId}")["Status"]);
            Assert.Equal(0, (int)s.Get("mkt", "mkt123", $"stocks/{P1}/A-01")["Status"]);
        }

        [Fact]
        public void OpeningKeepsAStatusThatWaitsForUpload()
        {
            using var s = new Session();
            s.OpenFormList("mkt", "mkt123");
            FormItem form = NewForm("Budi");
            FollowupItem item = NewFollowup(form);
            item.Status = 2;
            item.IsSync = 1;
            Do(() => App.AppDataRepository.SaveFollowupAsync(item));
            OpenFollowup(form, item);
            Do(async () => Assert.Equal(2, (await App.AppDataRepository.GetFollowupAsync(item.FollowupId.ToString())).Status));
        }

        [Fact]
        public void ReserveNeedsApprovalADeadlineNotPassedAndAFreeUnit()
        {
            using var s = new Session();
            FollowupItem item = OpenNewFollowup(s);
            Tap("buttonReserve");
            Assert.Equal("Reserve|Tidak bisa di-reserve karena belum di-Approve", LastAlert);

            // The test edits the same FollowupItem that the open page holds, so each tap sees the
            // new values without reopening the page.
            item.Status = 3;
            item.ReserveDate = DateTime.Today.AddDays(-1);
            Tap("buttonReserve");
            Assert.StartsWith("Reserve|Tidak dapat di-reserve karena batas akhir tanggal reserve", LastAlert);

            // A reserve date of yesterday is past the deadline, while today still passes.
            item.ReserveDate = DateTime.Today;
            item.KodeUnit = "B-01";
            item.ReserveAmount = 5000000;
            Tap("buttonReserve");
            Tap("buttonAction");
            // With unit B-01 the request reaches the server, which refuses it because that unit is
            // already reserved; the reserve page stays open.
            Assert.Equal("Error|Unit B-01 sudah di-reserve", LastAlert);
            Assert.IsType<FollowupReservePage>(Shown);

            item.KodeUnit = "";
            Tap("buttonAction");
            // An empty unit code gets its own alert without the Error title.
            Assert.Equal("|Unit rumah belum dipilih", LastAlert);
        }
    }
}
