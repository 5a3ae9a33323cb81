/*
 * Joins the local SQLite copy and the server for the screens. Public calls go through Run, which
 * catches every exception and leaves its message in LastErrorMsg, so callers get a default result
 * instead of an exception and must check HasError after each call. Private helpers throw, so one
 * failing step aborts the whole public call it belongs to. Server calls go through SendAsync on
 * one shared HttpClient that carries the Basic credentials from AddCredential. Sync posts pending
 * rows parent first, marks them in step children first, and replaces or merges the local tables
 * with the server's lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrarix.DataModelDto;

namespace TodoREST.Services
{
    /// <summary>
    /// What the screens read and save: the local copy through AppDatabase, the server through
    /// {RestUrl}api/{controller}. HasError() and LastErrorMsg tell how the last call ended.
    /// </summary>
    public class AppDataRepository
    {
        // ListContentDB.GroupID of each pick list
        const int RegionGroup = 1;
        const int FormSourceGroup = 2;
        const int AttendanceActivityGroup = 3;

        // Follow-up assignment action codes that answer an assignment
        const byte ApproveAction = 3;
        const byte DeclineAction = 5;

        /// <summary>
        /// Opened once in the constructor from dbPath; every local read and write of this class
        /// goes through it.
        /// </summary>
        readonly AppDatabase database;
        /// <summary>
        /// One client for the life of the repository, so the authorization header set by
        /// AddCredential is sent with every later request.
        /// </summary>
        readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Set by Run: null after a call that succeeded, and the exception's message after one that
        /// failed.
        /// </summary>
        public string LastErrorMsg { get; private set; }
        /// <summary>
        /// Set by FetchFormsAsync to the number of server rows that had no local copy; after a full
        /// sync, which clears the local copy first, that is every row the server sent.
        /// </summary>
        public int NumberOfNewAssignments { get; private set; }
        /// <summary>
        /// Counted the same way as NumberOfNewAssignments, for follow-ups.
        /// </summary>
        public int NumberOfNewFollowups { get; private set; }

        public AppDataRepository(string dbPath)
        {
            database = new AppDatabase(dbPath);
        }

        public bool HasError()
        {
            return !string.IsNullOrEmpty(LastErrorMsg);
        }

        /// <summary>
        /// Replaces any earlier credentials, and has to come before LoginUserAsync and the other
        /// server calls that need them.
        /// </summary>
        public void AddCredential(string userName, string password)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}")));
        }

        #region Calls
        /// <summary>
        /// Runs one call of the screens: clears the last error, and keeps the message of any
        /// failure, giving the default result then.
        /// </summary>
        async Task<T> Run<T>(Func<Task<T>> call)
        {
            // Cleared before the call, so a success after a failure reports no error.
            LastErrorMsg = null;
            try
            {
                return await call();
            }
            catch (Exception ex)
            {
                LastErrorMsg = ex.Message;
                // The default of the result type: null for lists and items, false for the bool
                // calls, and DateTime.MinValue for GetServerTime.
                return default(T);
            }
        }

        Task Run(Func<Task> call)
        {
            // Wraps a call without a result so that it shares the same error handling; the bool it
            // makes is thrown away.
            return Run(async () => { await call(); return true; });
        }

        /// <summary>
        /// A failed request throws with the server's message, or with the status name (such as
        /// "Unauthorized") when it sent none; with missingIsDefault a GET of a missing row gives
        /// the default. The path goes under the server URL as it was typed.
        /// </summary>
        async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null, bool missingIsDefault = false)
        {
            // TrimEnd removes every trailing slash of RestUrl, so exactly one slash comes before
            // api.
            var request = new HttpRequestMessage(method, App.RestUrl.TrimEnd('/') + "/api/" + path);
            if (body != null)
            {
                // A JSON body is sent only when one is given; the GETs and the appsync PUT go
                // without.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response = await client.SendAsync(request);
            // The body is read before the status is checked, so a failure can carry the server's
            // text.
            string content = await response.Content.ReadAsStringAsync();
            // Only a GET that asked for it treats 404 as a missing row; a 404 on any other call,
            // or without missingIsDefault, throws like any other failure.
            if (response.StatusCode == HttpStatusCode.NotFound && method == HttpMethod.Get && missingIsDefault)
            {
                return default(T);
            }
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(string.IsNullOrEmpty(content) ? response.StatusCode.ToString() : content);
            }
            // A success body is always parsed as JSON of T; callers that expect nothing use object
            // and ignore the result.
            return JsonConvert.DeserializeObject<T>(content);
        }
        #endregion Calls

        #region Server
        public Task<UserItem> LoginUserAsync()
        {
            // The user behind the credentials set with AddCredential; on failure the result is
            // null and LastErrorMsg holds the reason.
            return Run(async () => UserItem.FromDB(await SendAsync<UserDB>(HttpMethod.Get, $"{RestUrlControllerType.userlogin}")));
        }

        public Task<bool> ChangePasswordAsync(string userName, string password)
        {
            return Run(() => SendAsync<bool>(HttpMethod.Put, $"{RestUrlControllerType.users}/password", new { UserName = userName, Password = password }));
        }

        /// <summary>
        /// Project id to the bits of what changed since the user's last sync: 1 stock, 2 price,
        /// 4 users, 8 project list and list content, 32 settings.
        /// </summary>
        public async Task<Dictionary<string, int>> CheckLastAppSyncUpdateAsync(string userId)
        {
            // On failure an empty dictionary is returned, so callers can always loop over the
            // result; LastErrorMsg still holds the error.
            return await Run(() => SendAsync<Dictionary<string, int>>(HttpMethod.Get, $"{RestUrlControllerType.users}/{userId}/appsync"))
                ?? new Dictionary<string, int>();
        }

        public Task UpdateLastAppSyncAsync(string userId)
        {
            // Public form of PutLastAppSyncAsync, which FetchUpdatesAsync calls directly so that a
            // failure there aborts the update instead of being caught.
            return Run(() => PutLastAppSyncAsync(userId));
        }

        Task PutLastAppSyncAsync(string userId)
        {
            return SendAsync<object>(HttpMethod.Put, $"{RestUrlControllerType.users}/{userId}/appsync");
        }

        public Task<DateTime> GetServerTime()
        {
            // A failure gives DateTime.MinValue, so check HasError before trusting the time.
            return Run(() => SendAsync<DateTime>(HttpMethod.Get, $"{RestUrlControllerType.userattendances}/servertime"));
        }

        /// <summary>
        /// The unit as the server has it now, or null when it has none.
        /// </summary>
        public Task<StockItem> GetActualStockAsync(string projectId, string kode)
        {
            return Run(async () =>
            {
                // Escaping keeps a code with slashes or spaces in one path segment, and a null
                // code sends an empty segment; a 404 gives null rather than an error.
                StockDB row = await SendAsync<StockDB>(HttpMethod.Get, $"{RestUrlControllerType.stocks}/{projectId}/{Uri.EscapeDataString(kode ?? "")}", missingIsDefault: true);
                return row == null ? null : StockItem.FromDB(row);
            });
        }

        /// <summary>
        /// Takes the server's status of the follow-up into the local copy, unless a change of it
        /// waits for upload; gives the follow-up only when that status was taken, else null.
        /// </summary>
        public Task<FollowupItem> RefreshFollowupStatusAsync(string followupId)
        {
            return Run(async () =>
            {
                FollowupDB server = await SendAsync<FollowupDB>(HttpMethod.Get, $"{RestUrlControllerType.followups}/{followupId}", missingIsDefault: true);
                FollowupItem local = await database.GetFollowupAsync(followupId);
                // Nothing changes when either side lacks the follow-up, when the local row waits
                // for upload (so the user's change is not overwritten), or when the status is
                // already the same. Example: server status 3 and local status 1 with IsSync 0 give
                // local status 3, which is saved and returned.
                if (server == null || local == null || local.IsSync != 0 || server.Status == local.Status)
                {
                    return null;
                }
                local.Status = server.Status;
                // Only Status is taken from the server row; the other local fields stay as they
                // are, and IsSync stays 0.
                await database.SaveFollowupAsync(local.ToDB());
                return local;
            });
        }

        /// <summary>
        /// The server reserves the follow-up's unit (or gives it back), and the follow-up takes
        /// the server's status and is saved in step with it (IsSync 0).
        /// </summary>
        public Task<bool> ReserveUnitAsync(FollowupItem item, bool reserve)
        {
            return Run(async () =>
            {
                // The whole local row is sent, and the server replies with the follow-up as it now
                // stands.
                FollowupDB row = await SendAsync<FollowupDB>(HttpMethod.Post,
                    $"{RestUrlControllerType.followups}/{item.FollowupId}/{(reserve ? "reserve" : "unreserve")}", item.ToDB());
                // Status, ReserveDate and ReserveAmount are taken from the reply, while
                // ReserveMaxDay and the rest keep their local values. If the request fails none of
                // this runs, the item is unchanged and the result is false.
                item.Status = row.Status;
                item.ReserveDate = row.ReserveDate;
                item.ReserveAmount = row.ReserveAmount;
                item.IsSync = 0;
                await SaveFollowupRowAsync(item);
                return true;
            });
        }
        #endregion Server

        #region Sync
        /// <summary>
        /// SyncFromServer uploads what is pending, then replaces the local copy with all that the
        /// user sees; SyncToServer uploads the rows with IsSync 1 or 2; SyncQuickCheck fetches new
        /// forms, follow-ups and assignments and counts the new ones.
        /// </summary>
        public async Task<bool> SyncDB(SyncDBMode mode)
        {
            // Run catches any failure of the steps below, so the result is read from HasError
            // rather than from Run.
            await Run(async () =>
            {
                switch (mode)
                {
                    case SyncDBMode.SyncFromServer:
                        // Upload comes first so that pending rows reach the server before
                        // ClearLocalData deletes them; if it throws, the sync stops before
                        // anything is deleted.
                        await UploadAsync();
                        // FetchFormsAsync does not take the server's read flag for follow-ups, so
                        // the local flags are collected before the tables are cleared and handed
                        // on to it.
                        HashSet<Guid> read = await GetReadFollowupIdsAsync();
                        ClearLocalData();
                        // All update bits at once (1|2|4|8|32, that is 47): every list is fetched
                        // and the server is then told the user is in step.
                        await FetchUpdatesAsync(1 | 2 | 4 | 8 | 32);
                        await FetchAllAsync<UserAttendanceDB>($"{RestUrlControllerType.userattendances}", database.DeleteAllUserAttendanceAsync, database.SaveUserAttendanceAsync);
                        await FetchFormsAsync(read);
                        break;
                    case SyncDBMode.SyncToServer:
                        await UploadAsync();
                        break;
                    case SyncDBMode.SyncQuickCheck:
                        // No upload and no clearing: rows waiting for upload are kept as they are,
                        // and only new or in-step rows are taken from the server.
                        await FetchFormsAsync();
                        break;
                }
            });
            return !HasError();
        }

        public Task SyncProjectList(string userId)
        {
            return Run(() => FetchProjectsAsync(userId));
        }

        public Task SyncListContentList()
        {
            return Run(FetchListContentsAsync);
        }

        public Task SyncSupervisorUserList()
        {
            return Run(FetchUsersAsync);
        }

        public Task SyncPriceList()
        {
            return Run(FetchPriceListAsync);
        }

        public Task SyncStockList()
        {
            return Run(FetchStocksAsync);
        }

        public Task SyncSettingsList()
        {
            return Run(FetchSettingsAsync);
        }

        /// <summary>
        /// The steps of SyncDBPage for the bits of all projects, without a screen; it returns
        /// when they are done.
        /// </summary>
        public void UpdateAllData(Dictionary<string, int> updateList)
        {
            // ORs the bits of every project into one code; for example {A: 1, B: 6} gives 7, which
            // fetches stock, price and users. An empty dictionary gives 0, which only tells the
            // server the user is in step.
            int updateCode = updateList.Values.Aggregate(0, (all, code) => all | code);
            // Blocks the caller until the fetches end; the work runs on the thread pool so its
            // continuations do not wait for the blocked caller's thread. Failures land in
            // LastErrorMsg, not in an exception.
            Task.Run(() => Run(() => FetchUpdatesAsync(updateCode))).Wait();
        }

        /// <summary>
        /// Fetches the data of the update-code bits (1 stock, 2 price, 4 users, 8 project list and
        /// list content, 32 settings), then tells the server that the user is in step.
        /// </summary>
        async Task FetchUpdatesAsync(int updateCode)
        {
            string userId = App.GetCurrentUserId();
            // Projects and list content come first; bits other than 1, 2, 4, 8 and 32 are not
            // read.
            if ((updateCode & 8) > 0)
            {
                await FetchProjectsAsync(userId);
                await FetchListContentsAsync();
            }
            if ((updateCode & 2) > 0)
            {
                await FetchPriceListAsync();
            }
            if ((updateCode & 4) > 0)
            {
                await FetchUsersAsync();
            }
            if ((updateCode & 1) > 0)
            {
                await FetchStocksAsync();
            }
            if ((updateCode & 32) > 0)
            {
                await FetchSettingsAsync();
            }
            // Reached only when every fetch above succeeded, since a failure throws past it; until
            // an update completes, the server keeps reporting the changes.
            await PutLastAppSyncAsync(userId);
        }

        /// <summary>
        /// Deletes every local table.
        /// </summary>
        public void ClearLocalData()
        {
            // All nine deletes start together and the caller blocks until they end; rows waiting
            // for upload go too, which is why SyncDB uploads before calling this.
            Task.WaitAll(database.DeleteAllProjectAsync(), database.DeleteAllListContentAsync(), database.DeleteAllUserAsync(),
                database.DeleteAllPriceListAsync(), database.DeleteAllStockAsync(), database.DeleteAllUserAttendanceAsync(),
                database.DeleteAllFormAsync(), database.DeleteAllFollowupAsync(), database.DeleteAllFollowupAssignmentAsync());
        }

        async Task FetchAllAsync<T>(string path, Func<Task<int>> deleteAll, Func<T, Task<int>> save)
        {
            // The table is emptied only after the server's list has arrived, so a failed GET
            // leaves the old rows; the new rows are then saved one at a time.
            List<T> rows = await SendAsync<List<T>>(HttpMethod.Get, path);
            await deleteAll();
            foreach (T row in rows)
            {
                await save(row);
            }
        }

        Task FetchProjectsAsync(string userId)
        {
            return FetchAllAsync<ProjectDB>($"{RestUrlControllerType.users}/{userId}/projects", database.DeleteAllProjectAsync, database.SaveProjectAsync);
        }

        Task FetchListContentsAsync()
        {
            return FetchAllAsync<ListContentDB>($"{RestUrlControllerType.listcontents}", database.DeleteAllListContentAsync, database.SaveListContentAsync);
        }

        Task FetchUsersAsync()
        {
            return FetchAllAsync<UserDB>($"{RestUrlControllerType.users}", database.DeleteAllUserAsync, database.SaveUserAsync);
        }

        Task FetchPriceListAsync()
        {
            return FetchAllAsync<PriceListDB>($"{RestUrlControllerType.pricelist}", database.DeleteAllPriceListAsync, database.SavePriceListAsync);
        }

        Task FetchStocksAsync()
        {
            return FetchAllAsync<StockDB>($"{RestUrlControllerType.stocks}", database.DeleteAllStockAsync, database.SaveStockAsync);
        }

        async Task FetchSettingsAsync()
        {
            // Only PSReserveMaxDay is read from the settings; when the server omits it,
            // App.PSReserveMaxDay keeps its value.
            var settings = await SendAsync<Dictionary<string, int>>(HttpMethod.Get, $"{RestUrlControllerType.listcontents}/settings");
            if (settings.TryGetValue("PSReserveMaxDay", out int days))
            {
                App.PSReserveMaxDay = days;
            }
        }

        /// <summary>
        /// The follow-ups on this phone that the user has read.
        /// </summary>
        async Task<HashSet<Guid>> GetReadFollowupIdsAsync()
        {
            var read = new HashSet<Guid>();
            // Every form of every project: no project filter, not only pending rows, dates from
            // DateTime.MinValue to a day before MaxValue, and no custName, custTelp or bobotMin
            // limit.
            foreach (FormItem form in await database.GetFormsAsync(null, false, DateTime.MinValue, DateTime.MaxValue.AddDays(-1), null, null, 0))
            {
                read.UnionWith((await database.GetFollowupsAsync(form.FormId.ToString(), false)).Where(x => x.IsRead).Select(x => x.FollowupId));
            }
            return read;
        }

        /// <summary>
        /// Takes the server's forms, follow-ups and assignments into the local copy, except rows
        /// still waiting for upload; follow-ups new here are unread, but for those read before
        /// the local copy was cleared.
        /// </summary>
        async Task FetchFormsAsync(HashSet<Guid> readBefore = null)
        {
            int newFollowups = 0;
            int newAssignments = 0;

            foreach (FormDB x in await SendAsync<List<FormDB>>(HttpMethod.Get, $"{RestUrlControllerType.forms}"))
            {
                FormItem local = await database.GetFormAsync(x.FormId);
                // A local form waiting for upload keeps the user's changes; otherwise the server's
                // row is saved, reusing the local ID so that it updates the same row.
                if (local == null || local.IsSync == 0)
                {
                    x.ID = local?.ID ?? 0;
                    x.IsSync = 0;
                    await database.SaveFormAsync(x);
                }
            }

            foreach (FollowupDB x in await SendAsync<List<FollowupDB>>(HttpMethod.Get, $"{RestUrlControllerType.followups}"))
            {
                FollowupItem local = await database.GetFollowupAsync(x.FollowupId);
                if (local == null)
                {
                    newFollowups++;
                }
                if (local == null || local.IsSync == 0)
                {
                    x.ID = local?.ID ?? 0;
                    x.IsSync = 0;
                    // An existing row keeps its local read flag; a new one is read only when its
                    // id is in readBefore, and with readBefore null, as in the quick check, it is
                    // unread.
                    x.IsRead = local != null ? local.IsRead : readBefore?.Contains(Guid.Parse(x.FollowupId)) == true;
                    await database.SaveFollowupAsync(x);
                }
            }

            foreach (FollowupAssignmentDB x in await SendAsync<List<FollowupAssignmentDB>>(HttpMethod.Get, $"{RestUrlControllerType.assignments}"))
            {
                FollowupAssignmentItem local = await database.GetFollowupAssignmentAsync(x.FollowupAssignmentId);
                if (local == null)
                {
                    newAssignments++;
                }
                // Same rule as for forms and follow-ups: pending local assignments are not
                // overwritten.
                if (local == null || local.IsSync == 0)
                {
                    x.ID = local?.ID ?? 0;
                    x.IsSync = 0;
                    await database.SaveFollowupAssignmentAsync(x);
                }
            }

            // Set only after all three lists were taken, so a failed fetch leaves the previous
            // counts.
            NumberOfNewFollowups = newFollowups;
            NumberOfNewAssignments = newAssignments;
        }

        /// <summary>
        /// Sends each row with IsSync 1, and the pending children of rows with IsSync 2, then
        /// marks them in step (0).
        /// </summary>
        async Task UploadAsync()
        {
            // Each attendance is posted and then saved with IsSync 0, one at a time, so a failure
            // leaves the rest pending for the next upload.
            foreach (UserAttendanceItem x in await database.GetUserAttendancesAsync(App.GetCurrentUserId(), true))
            {
                await SendAsync<object>(HttpMethod.Post, $"{RestUrlControllerType.userattendances}", x.ToDB());
                x.IsSync = 0;
                await database.SaveUserAttendanceAsync(x.ToDB());
            }

            foreach (FormItem form in await database.GetFormsAsync(null, true, DateTime.MinValue, DateTime.MinValue, null, null, 0))
            {
                // Only a form marked SyncToServer is posted itself; any other form returned here
                // still has its follow-ups walked.
                if (form.IsSync == (int)EntitySyncStatusEnum.SyncToServer)
                {
                    await SendAsync<object>(HttpMethod.Post, $"{RestUrlControllerType.forms}", form.ToDB());
                }
                // Parents are posted before their follow-ups and follow-ups before their
                // assignments, so the server knows each parent first.
                foreach (FollowupItem followup in await database.GetFollowupsAsync(form.FormId.ToString(), true))
                {
                    if (followup.IsSync == (int)EntitySyncStatusEnum.SyncToServer)
                    {
                        await SendAsync<object>(HttpMethod.Post, $"{RestUrlControllerType.followups}", followup.ToDB());
                    }
                    foreach (FollowupAssignmentItem assignment in await database.GetFollowupAssignmentsAsync(followup.FollowupId.ToString(), true))
                    {
                        // Every assignment returned here is posted, with no check of its mark.
                        await SendAsync<object>(HttpMethod.Post, $"{RestUrlControllerType.assignments}", assignment.ToDB());
                        assignment.IsSync = 0;
                        await database.SaveFollowupAssignmentAsync(assignment.ToDB());
                    }
                    // Children are marked in step before their parent, so when a post fails the
                    // parent keeps its mark and the next upload walks it again, posting it again
                    // if it is marked SyncToServer.
                    followup.IsSync = 0;
                    await database.SaveFollowupAsync(followup.ToDB());
                }
                form.IsSync = 0;
                await database.SaveFormAsync(form.ToDB());
            }
        }
        #endregion Sync

        #region Local
        public Task<List<ProjectItem>> GetProjectsAsync()
        {
            return Run(database.GetProjectsAsync);
        }

        public Task<ProjectItem> GetProjectAsync(string projectId)
        {
            return Run(() => database.GetProjectAsync(projectId));
        }

        public Task<List<string>> GetRegionsAsync(string projectId)
        {
            return Run(() => database.GetListContentsAsync(projectId, RegionGroup));
        }

        public Task<List<string>> GetFormSourcesAsync(string projectId)
        {
            return Run(() => database.GetListContentsAsync(projectId, FormSourceGroup));
        }

        public Task<List<string>> GetAttendanceActivitiesAsync()
        {
            // Attendance activities belong to no project, hence the null project id.
            return Run(() => database.GetListContentsAsync(null, AttendanceActivityGroup));
        }

        public Task<UserItem> GetUserAsync(string userId)
        {
            return Run(() => database.GetUserAsync(userId));
        }

        public Task<List<UserItem>> GetAdminUserItemsAsync(string userGroup)
        {
            return Run(() => database.GetAdminUserItemsAsync(userGroup));
        }

        public Task<ObservableCollection<FormItem>> GetFormsAsync(string projectId, DateTime followupDateFrom, DateTime followupDateTo,
            decimal bobotMin, string custName, string custTelp)
        {
            // Passes false to read all forms rather than only pending ones; bobotMin moves to the
            // last argument.
            return Run(() => database.GetFormsAsync(projectId, false, followupDateFrom, followupDateTo, custName, custTelp, bobotMin));
        }

        public Task<bool> SaveFormAsync(FormItem item)
        {
            return Run(async () =>
            {
                FormDB row = item.ToDB();
                await database.SaveFormAsync(row);
                // Copies back the key the save gave the row, so a new item learns its local ID and
                // a later save of it targets the same row.
                item.ID = row.ID;
                return true;
            });
        }

        public Task<ObservableCollection<FollowupItem>> GetFollowupsAsync(string formId)
        {
            return Run(() => database.GetFollowupsAsync(formId, false));
        }

        public Task<FollowupItem> GetFollowupAsync(string followupId)
        {
            return Run(() => database.GetFollowupAsync(followupId));
        }

        public Task<byte> GetLastFollowupPriorityAsync(string formId)
        {
            return Run(() => database.GetLastFollowupPriorityAsync(formId));
        }

        public Task<bool> SaveFollowupAsync(FollowupItem item)
        {
            return Run(async () =>
            {
                await SaveFollowupRowAsync(item);
                return true;
            });
        }

        /// <summary>
        /// Has no Run of its own, so a failure reaches the caller's Run; ReserveUnitAsync relies on
        /// that.
        /// </summary>
        async Task SaveFollowupRowAsync(FollowupItem item)
        {
            FollowupDB row = item.ToDB();
            await database.SaveFollowupAsync(row);
            item.ID = row.ID;
        }

        public Task<FollowupAssignmentItem> GetLastFollowupAssignmentAsync(string followupId, byte specificStatus)
        {
            return Run(() => database.GetLastFollowupAssignmentAsync(followupId, specificStatus));
        }

        public Task<bool> SaveFollowupAssignmentItemAsync(FollowupAssignmentItem item)
        {
            return Run(async () =>
            {
                FollowupAssignmentDB row = item.ToDB();
                await database.SaveFollowupAssignmentAsync(row);
                item.ID = row.ID;
                return true;
            });
        }

        /// <summary>
        /// True when the assignment goes to the user or copies the user.
        /// </summary>
        public bool AssignmentIsForUser(Guid userId, FollowupAssignmentItem assignment)
        {
            // Either as the receiver or among the copied users.
            return assignment.ToUserId == userId || assignment.CCUsers.Any(x => x.CCUserId == userId);
        }

        public Task<List<Guid>> GetAssignmentsApprovalUserListAsync(string followupAssignmentId)
        {
            return Run(() => GetAnsweringUsersAsync(followupAssignmentId, ApproveAction));
        }

        public Task<List<Guid>> GetAssignmentsDeclineUserListAsync(string followupAssignmentId)
        {
            return Run(() => GetAnsweringUsersAsync(followupAssignmentId, DeclineAction));
        }

        /// <summary>
        /// The users who answered the assignment with this action.
        /// </summary>
        async Task<List<Guid>> GetAnsweringUsersAsync(string followupAssignmentId, byte action)
        {
            FollowupAssignmentItem assignment = await database.GetFollowupAssignmentAsync(followupAssignmentId);
            var answers = await database.GetFollowupAssignmentsAsync(assignment.FollowupId.ToString(), false);
            // Answers are the follow-up's other assignments whose LastFollowupAssignmentId points
            // at this one and whose action matches; their senders are the answering users.
            // Example: user B sends an assignment with action 3 pointing at A and user C one with
            // action 5, so the approval list of A is [B] and its decline list is [C]. An unknown
            // id ends in an error and a null list.
            return answers.Where(x => x.LastFollowupAssignmentId == assignment.FollowupAssignmentId && x.ActionType == action)
                .Select(x => x.FromUserId).ToList();
        }

        public Task<ObservableCollection<UserAttendanceItem>> GetUserAttendancesAsync(string userId, int year, int month)
        {
            return Run(() => database.GetUserAttendancesAsync(userId, false, year, month));
        }

        public Task<bool> SaveUserAttendanceAsync(UserAttendanceItem item)
        {
            return Run(async () =>
            {
                UserAttendanceDB row = item.ToDB();
                await database.SaveUserAttendanceAsync(row);
                item.ID = row.ID;
                return true;
            });
        }

        /// <summary>
        /// The dates of the project's price list, newest first, as dd-MMM-yyyy; a current value
        /// missing from them is put first.
        /// </summary>
        public Task<List<string>> GetPriceListUniqueDatesAsync(string projectId, string currentDate)
        {
            return Run(async () => WithFirst(await database.GetPriceListUniqueDatesAsync(projectId), currentDate));
        }

        /// <summary>
        /// The payment methods of the price list of that date; firstItem, when given and not one
        /// of them, is put first (the current value, or "(All)").
        /// </summary>
        public Task<List<string>> GetPriceListUniqueCaraBayarAsync(string projectId, DateTime tanggal, string firstItem)
        {
            return Run(async () => WithFirst(await database.GetPriceListUniqueCaraBayarAsync(projectId, tanggal), firstItem));
        }

        /// <summary>
        /// The codes of the units with that status; the current code is kept in the list.
        /// </summary>
        public Task<List<string>> GetStockUnitCodeListAsync(string projectId, int status, string currentKode)
        {
            return Run(async () => WithFirst((await database.GetStockListAsync(projectId, status)).Select(x => x.kode).ToList(), currentKode));
        }

        static List<string> WithFirst(List<string> list, string first)
        {
            // Changes the list in place, and a null or empty first is ignored. Example: [A, B]
            // with C gives [C, A, B], and [A, B] with B stays as it is.
            if (!string.IsNullOrEmpty(first) && !list.Contains(first))
            {
                list.Insert(0, first);
            }
            return list;
        }

        public Task<Tuple<decimal, decimal, decimal, decimal, decimal>> GetPriceAsync(string projectId, DateTime tanggal, string caraBayar, string typeUnit)
        {
            return Run(() => database.GetPriceAsync(projectId, tanggal, caraBayar, typeUnit));
        }

        public Task<ObservableCollection<PriceListItem>> GetPriceListAsync(string projectId, DateTime tanggal, string caraBayar)
        {
            return Run(() => database.GetPriceListAsync(projectId, tanggal, caraBayar));
        }

        public Task<ObservableCollection<StockItem>> GetStockListAsync(string projectId)
        {
            // A null status reads the units of every status.
            return Run(() => database.GetStockListAsync(projectId, null));
        }

        public Task<string> GetTypeUnitFromStockListAsync(string projectId, string kode)
        {
            return Run(() => database.GetTypeUnitFromStockListAsync(projectId, kode));
        }

        public Task<StockCompleteItem> GetStockCompleteAsync(string projectId, string kode)
        {
            return Run(() => database.GetStockCompleteAsync(projectId, kode));
        }
        #endregion Local
    }
}
