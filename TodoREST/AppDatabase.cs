/*
 * Wraps one SQLite async connection as the app's local store for projects, users, attendance, list
 * contents, forms, follow-ups, follow-up assignments, price lists and stock units. The constructor
 * opens the file and blocks until each table exists, so any query method may run as soon as an
 * instance is built. Read methods run SQL against the shared connection and turn rows into item
 * objects through each item type's FromDB. Save methods choose update or insert by whether the
 * row's ID is zero, and delete methods remove one row or a whole table. Several finders return
 * null, an empty list or zeros, rather than throwing, when nothing matches or a query fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TodoREST.Models;


namespace TodoREST
{
    public class AppDatabase
    {
        /// <summary>
        /// The one connection that every method below reads and writes through; it is set once in
        /// the constructor and never replaced.
        /// </summary>
        readonly SQLite.SQLiteAsyncConnection database;

        public AppDatabase(string dbPath)
        {
            // storeDateTimeAsTicks makes sqlite-net store DateTime properties as tick counts
            // rather than as text.
            database = new SQLite.SQLiteAsyncConnection(dbPath,storeDateTimeAsTicks:true);
            // Wait() blocks the constructor until the table exists; sqlite-net creates it when
            // missing and adds missing columns otherwise. Without the wait, a query could reach a
            // table that is not yet created, and a failure surfaces here as an AggregateException.
            database.CreateTableAsync<ProjectDB>().Wait();
            database.CreateTableAsync<ListContentDB>().Wait();
            database.CreateTableAsync<UserDB>().Wait();
            database.CreateTableAsync<UserAttendanceDB>().Wait();
            database.CreateTableAsync<PriceListDB>().Wait();
            database.CreateTableAsync<StockDB>().Wait();
            database.CreateTableAsync<FormDB>().Wait();
            database.CreateTableAsync<FollowupDB>().Wait();
            database.CreateTableAsync<FollowupAssignmentDB>().Wait();
        }

        #region List Content
        /// <summary>
        /// Returns the distinct Value strings of one group, limited to one project when ProjectID
        /// is non-empty, or taken across all projects when it is null or empty.
        /// </summary>
        public async Task<List<string>> GetListContentsAsync(string ProjectID, int GroupID)
        {
            string sql;
            object[] args;
            if (!String.IsNullOrEmpty(ProjectID))
            {
                // ProjectID is bound as a parameter while GroupID, an int, is written into the
                // text directly, so args holds exactly one entry here and none in the other
                // branch.
                sql = $"SELECT * FROM [{nameof(ListContentDB)}] " +
                    $"WHERE [{nameof(ListContentDB.ProjectID)}] = ? AND [{nameof(ListContentDB.GroupID)}] = {GroupID}";
                args = new object[] { ProjectID };
            }
            else
            {
                sql = $"SELECT * FROM [{nameof(ListContentDB)}] WHERE [{nameof(ListContentDB.GroupID)}] = {GroupID}";
                args = new object[0];
            }

            var rows = await database.QueryAsync<ListContentDB>(sql, args);
            List<string> values = new List<string>();

            // Duplicates are dropped in first-seen order by a case-sensitive, linear Contains
            // check, so rows with Value "A", "B", "A" yield ["A", "B"].
            foreach (var x in rows)
            {
                if (!values.Contains(x.Value))
                {
                    values.Add(x.Value); 
                }
            }

            return values;
        }
        /// <summary>
        /// An ID of 0 marks a row not yet stored, so it is inserted; any other ID updates the
        /// stored row with that key. The task yields the affected row count, and every other save
        /// method below follows the same rule.
        /// </summary>
        public Task<int> SaveListContentAsync(ListContentDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        /// <summary>
        /// Empties the whole ListContentDB table, not just one project or group.
        /// </summary>
        public Task<int> DeleteAllListContentAsync()
        {
            return database.DeleteAllAsync<ListContentDB>();
        }
        public Task<int> DeleteListContentAsync(ListContentDB item)
        {
            return database.DeleteAsync(item);
        }
        #endregion List Content

        #region UserAttendance
        /// <summary>
        /// Loads one user's attendance rows as UserAttendanceItem objects. A year or month of 0
        /// leaves that part unfiltered, and OnlyNotSync keeps only rows whose IsSync is 1 or more.
        /// </summary>
        public async Task<ObservableCollection<UserAttendanceItem>> GetUserAttendancesAsync(string UserId,
            bool OnlyNotSync = false,
            int year = 0,
            int month = 0)
        {
            string sql = "SELECT * FROM [UserAttendanceDB] WHERE [UserId] = ?";
            if (OnlyNotSync)
            {
                sql = $"{sql} AND [IsSync] >= 1";
            }
            if (year > 0)
            {
                // year and month are ints, so appending them keeps the SQL well-formed; with month
                // 3 the clause becomes AND [TanggalBulan] = 3.
                sql = $"{sql} AND [TanggalYear] = " + year;
            }
            if (month > 0)
            {
                sql = $"{sql} AND [TanggalBulan] = " + month;
            }
            // Rows come back ordered by year, then month, then JamAbsen2 before JamAbsen1.
            sql += " ORDER BY [TanggalYear],[TanggalBulan],[JamAbsen2],[JamAbsen1]";


            // UserId is the only placeholder, so it is the only argument passed.
            List<UserAttendanceDB> attendances = await database.QueryAsync<UserAttendanceDB>(sql, UserId);

            ObservableCollection<UserAttendanceItem> result = new ObservableCollection<UserAttendanceItem>();

            foreach (UserAttendanceDB x in attendances)
            {
                result.Add(UserAttendanceItem.FromDB(x));
            }

            return result;
        }
        public Task<int> SaveUserAttendanceAsync(UserAttendanceDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllUserAttendanceAsync()
        {
            return database.DeleteAllAsync<UserAttendanceDB>();
        }
        public Task<int> DeleteUserAttendanceAsync(UserAttendanceDB item)
        {
            return database.DeleteAsync(item);
        }
        #endregion UserAttendance

        #region Form
        /// <summary>
        /// Finds forms for a list. An optional project, name prefix, phone prefix and minimum
        /// follow-up BobotMinat narrow the rows, and a date window applies unless OnlyNotSync is
        /// set, in which case FollowupDateFrom and FollowupDateTo are ignored. Each result carries
        /// its count of unread follow-ups.
        /// </summary>
        public async Task<ObservableCollection<FormItem>> GetFormsAsync(string OptionalProjectId,
            bool OnlyNotSync,
            DateTime FollowupDateFrom,
            DateTime FollowupDateTo,
            string OptionalCustName,
            string OptionalCustTelp,
            decimal OptionalBobotMin)
        {
            string sql;
            // Arguments are added in the same order as their ? placeholders appear in the text:
            // project, name, phone, then BobotMin.
            List<object> args = new List<object>();

            // OnlyNotSync picks rows with IsSync of 1 or more.
            if (OnlyNotSync)
            {
                if (!string.IsNullOrEmpty(OptionalProjectId))
                {
                    sql = "SELECT * FROM [FormDB] WHERE [IsSync] >= 1 AND [ProjectId] = ?";
                    args.Add(OptionalProjectId);
                }
                else
                {
                    sql = string.Format("SELECT * FROM [FormDB] WHERE [IsSync] >= 1");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(OptionalProjectId))
                {
                    sql = "SELECT * FROM [FormDB] WHERE [ProjectId] = ?";
                    args.Add(OptionalProjectId);
                }
                else
                {
                    sql = string.Format("SELECT * FROM [FormDB]");
                }
            }

            if (!string.IsNullOrEmpty(OptionalCustName))
            {
                // A query that still ends in [FormDB] has no WHERE yet, so the first filter opens
                // one and later filters join with AND; each following block repeats this check.
                if (sql.EndsWith("[FormDB]"))
                {
                    sql += " WHERE ";
                }
                else
                {
                    sql += " AND ";
                }
                sql += " [CustName] LIKE ?";
                // Appending % makes this a prefix match: "ab" matches "abc" but not "cab".
                // SQLite's LIKE ignores case for ASCII letters.
                args.Add(OptionalCustName + "%");
            }
            if (!string.IsNullOrEmpty(OptionalCustTelp))
            {
                if (sql.EndsWith("[FormDB]"))
                {
                    sql += " WHERE ";
                }
                else
                {
                    sql += " AND ";
                }
                sql += " [CustTelp] LIKE ?";
                args.Add(OptionalCustTelp + "%");
            }
            // A form passes when at least one of its follow-ups has BobotMinat at or above the
            // minimum; 0 or less adds no filter.
            if (OptionalBobotMin > 0)
            {
                if (sql.EndsWith("[FormDB]"))
                {
                    sql += " WHERE ";
                }
                else
                {
                    sql += " AND ";
                }
                // The minimum interest level goes in as a parameter, so no culture's decimal
                // separator reaches the SQL.
                sql += " EXISTS (SELECT 1 FROM [FollowupDB] WHERE [FollowupDB].[FormId]=[FormDB].[FormId] AND BobotMinat >= ? )";
                args.Add(OptionalBobotMin);
            }
            // The date window is skipped for unsynced queries. Otherwise a form matches if any of
            // its follow-ups was created in the window or its own Tanggal falls in it, and the
            // parentheses keep the OR from escaping the earlier AND filters.
            if (!OnlyNotSync)
            {
                if (sql.EndsWith("[FormDB]"))
                {
                    sql += " WHERE ( ";
                }
                else
                {
                    sql += " AND ( ";
                }
                // add date filter
                sql += string.Format(" EXISTS (SELECT 1 FROM [FollowupDB] WHERE [FollowupDB].[FormId]=[FormDB].[FormId] AND CreatedDate >= '{0}' AND CreatedDate < '{1}')",
                    FollowupDateFrom.ToString("yyyy-MM-dd"), FollowupDateTo.AddDays(1).ToString("yyyy-MM-dd"));

                sql += " OR ";
                // The upper bound is the day after FollowupDateTo, compared with <, so the whole
                // To day is included: a To on the 10th keeps anything before the 11th. Both bounds
                // are written as yyyy-MM-dd text.
                sql += string.Format(" ( [FormDB].[Tanggal] >= '{0}' AND [FormDB].[Tanggal] < '{1}')",
                    FollowupDateFrom.ToString("yyyy-MM-dd"), FollowupDateTo.AddDays(1).ToString("yyyy-MM-dd"));
                sql += " )";
            }

            sql += " ORDER BY [Tanggal] DESC";

            // Rows arrive newest Tanggal first because of the ORDER BY above.
            List<FormDB> forms = await database.QueryAsync<FormDB>(sql, args.ToArray());


            ObservableCollection<FormItem> result = new ObservableCollection<FormItem>();

            // sql is reused for the count of a form's unread follow-ups (IsRead = 0), and that
            // count runs once for each form found.
            sql = "SELECT count(*) FROM [FollowupDB] WHERE [FormId] = ? AND [IsRead]=0";

            foreach (FormDB x in forms)
            {
                FormItem fi = FormItem.FromDB(x);

                int unreadTask = await database.ExecuteScalarAsync<int>(sql, x.FormId);

                fi.UnreadTaskCount = unreadTask;

                // Forms with unread follow-ups move to the front, and Insert(0) reverses their
                // order: with forms A, B, C newest first and only A and C unread, the list ends as
                // C, A, B.
                if (unreadTask > 0)
                {
                    result.Insert(0, fi);
                }
                else
                {
                    result.Add(fi);
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the first row with this FormId as a FormItem, or null when none exists; the
        /// single-row finders below follow the same first-match-or-null pattern.
        /// </summary>
        public async Task<FormItem> GetFormAsync(string FormId)
        {
            string sql = "SELECT * FROM [FormDB] WHERE [FormId] = ?";

            var result = await database.QueryAsync<FormDB>(sql, FormId);

            if (result != null && result.Count > 0)
            {
                foreach (var x in result)
                {
                    return FormItem.FromDB(x);
                }
            } 

            return null;
        }
        public Task<int> SaveFormAsync(FormDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllFormAsync()
        {
            return database.DeleteAllAsync<FormDB>();
        }
        public Task<int> DeleteFormAsync(FormDB item)
        {
            return database.DeleteAsync(item);
        }
        /// <summary>
        /// Deletes every FormDB row with this FormId, whereas DeleteFormAsync removes by the item's
        /// primary key; the task yields how many rows were removed.
        /// </summary>
        public Task<int> DeleteForm(string FormId)
        {
            return database.Table<FormDB>().DeleteAsync(x => x.FormId == FormId);
        }
        #endregion Form
        
        #region Followup
        /// <summary>
        /// There is no ORDER BY, so follow-ups come back in the order SQLite returns them;
        /// OnlyNotSync keeps rows with IsSync of 1 or more.
        /// </summary>
        public async Task<ObservableCollection<FollowupItem>> GetFollowupsAsync(string FormId, bool OnlyNotSync)
        {
            string sql;

            if (OnlyNotSync)
            {
                sql = "SELECT * FROM [FollowupDB] WHERE [IsSync] >= 1 AND [FormId] = ?";
            }
            else
            {
                sql = "SELECT * FROM [FollowupDB] WHERE [FormId] = ?";
            }
            
            List<FollowupDB> dbs = await database.QueryAsync<FollowupDB>(sql, FormId);

            ObservableCollection<FollowupItem> items = new ObservableCollection<FollowupItem>();

            foreach (FollowupDB x in dbs)
            {
                items.Add(FollowupItem.FromDB(x));
            }

            return items;
        }
        public async Task<FollowupItem> GetFollowupAsync(string FollowupId)
        {
            string sql = "SELECT * FROM [FollowupDB] WHERE [FollowupId] = ?";

            var result = await database.QueryAsync<FollowupDB>(sql, FollowupId);

            if (result != null && result.Count > 0)
            {
                foreach (var x in result)
                {
                    return FollowupItem.FromDB(x);
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the highest Priority among the form's follow-ups, or 0 when it has none.
        /// </summary>
        public async Task<byte> GetLastFollowupPriorityAsync(string FormId)
        {
            string sql = "SELECT count(*) FROM [FollowupDB] WHERE [FormId] = ?";

            // The count is checked first because MAX over no rows yields NULL rather than a
            // number; with follow-ups of priority 1, 4 and 2 the result is 4.
            if(await database.ExecuteScalarAsync<int>(sql, FormId) > 0)
            {
                sql = "SELECT MAX([Priority]) FROM [FollowupDB] WHERE [FormId] = ?";

                return await database.ExecuteScalarAsync<byte>(sql, FormId);

            }

            return 0;
        }
        public Task<int> SaveFollowupAsync(FollowupDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllFollowupAsync()
        {
            return database.DeleteAllAsync<FollowupDB>();
        }
        public Task<int> DeleteFollowupAsync(FollowupDB item)
        {
            return database.DeleteAsync(item);
        }
        #endregion Followup

        #region FollowupAssignment
        /// <summary>
        /// Same filtering as GetFollowupsAsync, applied to the assignments of one follow-up.
        /// </summary>
        public async Task<ObservableCollection<FollowupAssignmentItem>> GetFollowupAssignmentsAsync(string FollowupId, bool OnlyNotSync)
        {
            string sql;

            if (OnlyNotSync)
            {
                sql = "SELECT * FROM [FollowupAssignmentDB] WHERE [IsSync] >= 1 AND [FollowupId] = ?";
            }
            else
            {
                sql = "SELECT * FROM [FollowupAssignmentDB] WHERE [FollowupId] = ?";
            }

            List<FollowupAssignmentDB> dbs = await database.QueryAsync<FollowupAssignmentDB>(sql, FollowupId);

            ObservableCollection<FollowupAssignmentItem> items = new ObservableCollection<FollowupAssignmentItem>();

            foreach (var x in dbs)
            {
                items.Add(FollowupAssignmentItem.FromDB(x));
            }

            return items;
        }
        public async Task<FollowupAssignmentItem> GetFollowupAssignmentAsync(string FollowupAssignmentId)
        {
            string sql = "SELECT * FROM [FollowupAssignmentDB] WHERE [FollowupAssignmentId] = ?";

            var result = await database.QueryAsync<FollowupAssignmentDB>(sql, FollowupAssignmentId);

            if (result != null && result.Count > 0)
            {
                foreach (var x in result)
                {
                    return FollowupAssignmentItem.FromDB(x);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a follow-up's most recent assignment by AssignmentDate. A SpecificStatus of 0
        /// accepts any ActionType, while any other value keeps only that ActionType; null when
        /// nothing matches.
        /// </summary>
        public async Task<FollowupAssignmentItem> GetLastFollowupAssignmentAsync(string FollowupId, byte SpecificStatus)
        {
            string sql;

            if (SpecificStatus == 0)
            {
                sql = "SELECT * FROM [FollowupAssignmentDB] WHERE [FollowupId] = ? ORDER BY AssignmentDate DESC";
            }
            else
            {
                // SpecificStatus is a byte, so formatting it into the text gives a plain number
                // such as 2.
                sql = string.Format("SELECT * FROM [FollowupAssignmentDB] WHERE [FollowupId] = ? AND [ActionType] = {0} ORDER BY AssignmentDate DESC",
                    SpecificStatus);
            }
            

            var result = await database.QueryAsync<FollowupAssignmentDB>(sql, FollowupId);

            if (result != null && result.Count > 0)
            {
                // Only the first row of the descending order is used, which is the latest
                // assignment.
                foreach (var x in result)
                {
                    return FollowupAssignmentItem.FromDB(x);
                }
            }
            return null;
        }
        public Task<int> SaveFollowupAssignmentAsync(FollowupAssignmentDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllFollowupAssignmentAsync()
        {
            return database.DeleteAllAsync<FollowupAssignmentDB>();
        }
        public Task<int> DeleteFollowupAssignmentAsync(FollowupAssignmentDB item)
        {
            return database.DeleteAsync(item);
        }
        #endregion FollowupAssignment
        #region Project
        /// <summary>
        /// Any failure in the query or the conversion returns an empty list, so callers cannot tell
        /// an error from having no projects.
        /// </summary>
        public async Task<List<ProjectItem>> GetProjectsAsync()
        {
            try
            {
                string sql = string.Format("SELECT * FROM [ProjectDB]");

                var data = await database.QueryAsync<ProjectDB>(sql);

                List<ProjectItem> items = new List<ProjectItem>();

                foreach (var x in data)
                {
                    items.Add(ProjectItem.FromDB(x));
                }

                return items;
            }
            catch
            {
                return new List<ProjectItem>();
            }
        }
        public async Task<ProjectItem> GetProjectAsync(string projectID)
        {
            string sql = "SELECT * FROM [ProjectDB] WHERE [ProjectId] = ?";

            var result = await database.QueryAsync<ProjectDB>(sql, projectID);
            
            if (result != null && result.Count > 0)
            {
                foreach (var x in result)
                {
                    return ProjectItem.FromDB(x);
                }
            }

            return null;
        }
        public Task<int> SaveProjectAsync(ProjectDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllProjectAsync()
        {
            return database.DeleteAllAsync<ProjectDB>();
        }
        #endregion Project

        #region User

        /// <summary>
        /// Returns users whose UserGroupName equals usergroup; a failure gives an empty list, as in
        /// GetProjectsAsync.
        /// </summary>
        public async Task<List<UserItem>> GetAdminUserItemsAsync(string usergroup)
        {
            try
            {
                string sql = "SELECT * FROM [UserDB] WHERE [UserGroupName] = ?";

                var data = await database.QueryAsync<UserDB>(sql, usergroup);

                List<UserItem> items = new List<UserItem>();

                foreach (var x in data)
                {
                    items.Add(UserItem.FromDB(x));
                }

                return items;
            }
            catch
            {
                return new List<UserItem>();
            }
        }

        /// <summary>
        /// Null when no user has this id; otherwise the first match.
        /// </summary>
        public async Task<UserItem> GetUserAsync(string UserId)
        {
            string sql = "SELECT * FROM [UserDB] WHERE [UserId] = ?";

            var result = await database.QueryAsync<UserDB>(sql, UserId);
            
            if (result != null && result.Count > 0)
            {
                foreach (var x in result)
                {
                    return UserItem.FromDB(x);
                }
            }

            return null;
        }
        public Task<int> SaveUserAsync(UserDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllUserAsync()
        {
            return database.DeleteAllAsync<UserDB>();
        }

        public int GetUnreadTask(string ProjectID)
        {
            return 0;
        }
        #endregion User

        #region PriceList

        /// <summary>
        /// Lists a project's distinct price-list dates as dd-MMM-yyyy text, in the order the stored
        /// text sorts descending.
        /// </summary>
        public async Task<List<string>> GetPriceListUniqueDatesAsync(string ProjectId)
        {
            List<string> result = new List<string>();
            
            try
            {
                // tanggal is a text column, so ORDER BY sorts it by characters; this follows date
                // order only when values are stored year first.
                string sql = $"SELECT * FROM [{nameof(PriceListDB)}] WHERE [{nameof(PriceListDB.projectid)}] = ? ORDER BY [{nameof(PriceListDB.tanggal)}] desc";

                var prices = await database.QueryAsync<PriceListDB>(sql, ProjectId);

                
                foreach (var x in prices)
                {
                    // Values that DateTime.TryParse cannot read under the current culture are
                    // skipped, and the MMM month abbreviation also follows the current culture.
                    if (DateTime.TryParse(x.tanggal, out DateTime dt))
                    {
                        string dateStr = dt.ToString("dd-MMM-yyyy");
                        // Stored values that parse to the same day, for instance with different
                        // times of day, give one entry.
                        if (!result.Contains(dateStr))
                        {
                            result.Add(dateStr);
                        }
                    }
                }
            }
            catch 
            {

            }
            // After an exception the list holds whatever was gathered before it, possibly nothing.
            return result;
        }

        /// <summary>
        /// Returns the distinct payment methods priced for one project on one date.
        /// </summary>
        public async Task<List<string>> GetPriceListUniqueCaraBayarAsync(string ProjectId, DateTime tanggal)
        {
            List<string> result = new List<string>();
            
            try
            {
                // The date goes into the SQL as yyyy-MM-dd text and must equal the stored tanggal
                // string exactly, so a stored value with a time part would not match; ProjectId is
                // the only parameter.
                string sql = $"SELECT * FROM [{nameof(PriceListDB)}] WHERE [{nameof(PriceListDB.projectid)}] = ? AND [{nameof(PriceListDB.tanggal)}] = '{tanggal.ToString("yyyy-MM-dd")}' order by [{nameof(PriceListDB.cara_bayar)}]";

                var prices = await database.QueryAsync<PriceListDB>(sql, ProjectId);

                
                foreach (var x in prices)
                {
                    // Payment methods are upper-cased before removing duplicates, so "kpr" and
                    // "KPR" show once; a row with no payment method is passed over.
                    string cara = x.cara_bayar?.ToUpper();
                    if (cara != null && !result.Contains(cara))
                    {
                        result.Add(cara);
                    }
                }
            }
            catch 
            {

            }
            return result;
        }
        
        /// <summary>
        /// Looks up one unit type's prices for a project, date and payment method, and returns
        /// harga, biaya_adm, bookingfee, cicilan_bln and jml_kpr in that order from the first
        /// matching row.
        /// </summary>
        public async Task<Tuple<decimal, decimal, decimal, decimal, decimal>> GetPriceAsync(string ProjectId, DateTime Tanggal, string CaraBayar, string KodeUnit)
        {
            try
            {
                string sql = $"SELECT * FROM [{nameof(PriceListDB)}] WHERE [{nameof(PriceListDB.projectid)}] = ?" +
                    $" AND [{nameof(PriceListDB.tanggal)}] = '{Tanggal.ToString("yyyy-MM-dd")}'" +
                    $" AND [{nameof(PriceListDB.cara_bayar)}] = ?" +
                    $" AND [{nameof(PriceListDB.type_unit)}] = ?";
                

                // KodeUnit is compared with type_unit, the column that
                // GetTypeUnitFromStockListAsync returns for a stock code, so its result can be
                // passed here.
                var prices = await database.QueryAsync<PriceListDB>(sql, ProjectId, CaraBayar, KodeUnit);

                
                foreach (var x in prices)
                {
                    return new Tuple<decimal, decimal, decimal, decimal, decimal>(x.harga, x.biaya_adm, x.bookingfee, x.cicilan_bln, x.jml_kpr);
                }
            }
            catch 
            {

            }
            // No match or any exception gives five zeros, the same tuple a row with all-zero
            // values would give.
            return new Tuple<decimal, decimal, decimal, decimal, decimal>(0,0,0,0,0);
        }

        /// <summary>
        /// Price rows for a project and date, narrowed to one payment method when cara_bayar is
        /// non-empty; unlike the price methods above, this one lets exceptions reach the caller.
        /// </summary>
        public async Task<ObservableCollection<PriceListItem>> GetPriceListAsync(string ProjectId,
            DateTime tanggal, string cara_bayar)
        {
            string sql = $"SELECT * FROM [{nameof(PriceListDB)}] WHERE [{nameof(PriceListDB.projectid)}] = ? AND [{nameof(PriceListDB.tanggal)}] = '{tanggal.ToString("yyyy-MM-dd")}'";
            List<object> args = new List<object> { ProjectId };
            if (!string.IsNullOrEmpty(cara_bayar))
            {
                sql += string.Format(" AND[{0}] = ?",nameof(PriceListDB.cara_bayar));
                args.Add(cara_bayar);
            }

            List<PriceListDB> dbs = await database.QueryAsync<PriceListDB>(sql, args.ToArray());

            ObservableCollection<PriceListItem> items = new ObservableCollection<PriceListItem>();

            foreach (var x in dbs)
            {
                items.Add(PriceListItem.FromDB(x));
            }
            return items;
        }
        public Task<int> SavePriceListAsync(PriceListDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        public Task<int> DeleteAllPriceListAsync()
        {
            return database.DeleteAllAsync<PriceListDB>();
        }
        public Task<int> DeletePriceListAsync(PriceListDB item)
        {
            return database.DeleteAsync(item);
        }
        #endregion PriceList

        #region Stock
        
        /// <summary>
        /// A null Status returns every unit of the project with no ORDER BY. A value keeps only
        /// units with that status and sorts them by kode, since projectid is the same on every row.
        /// </summary>
        public async Task<ObservableCollection<StockItem>> GetStockListAsync(string ProjectId, int? Status)
        {
            string sql;
            if (Status.HasValue)
            {
                sql = $"SELECT * FROM [{nameof(StockDB)}] WHERE [{nameof(StockDB.projectid)}] = ? AND [{nameof(StockDB.Status)}] = {Status.Value} ORDER BY [{nameof(StockDB.projectid)}],[{nameof(StockDB.kode)}]";
            }
            else
            {
                sql = $"SELECT * FROM [{nameof(StockDB)}] WHERE [{nameof(StockDB.projectid)}] = ?";
            }

            List<StockDB> dbs = await database.QueryAsync<StockDB>(sql, ProjectId);

            ObservableCollection<StockItem> items = new ObservableCollection<StockItem>();

            foreach (var x in dbs)
            {
                items.Add(StockItem.FromDB(x));
            }
            return items;
        }

        /// <summary>
        /// Returns the type of the unit with this code, or an empty string when the project has no
        /// such unit.
        /// </summary>
        public async Task<string> GetTypeUnitFromStockListAsync(string ProjectId, string Kode)
        {
            string sql;

            sql = $"SELECT * FROM [{nameof(StockDB)}] WHERE [{nameof(StockDB.projectid)}] = ? AND [{nameof(StockDB.kode)}] = ?";

            List<StockDB> dbs = await database.QueryAsync<StockDB>(sql, ProjectId, Kode);

            foreach (var x in dbs)
            {
                return x.type_unit;
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs the same lookup as GetTypeUnitFromStockListAsync but returns the whole StockItem,
        /// or null when there is no match.
        /// </summary>
        public async Task<StockItem> GetStockAsync(string ProjectId, string Kode)
        {
            string sql;
            
            sql = $"SELECT * FROM [{nameof(StockDB)}] WHERE [{nameof(StockDB.projectid)}] = ? AND [{nameof(StockDB.kode)}] = ?";

            List<StockDB> dbs = await database.QueryAsync<StockDB>(sql, ProjectId, Kode);

            foreach (var x in dbs)
            {
                return StockItem.FromDB(x);
            }
            return null;
        }

        /// <summary>
        /// The whole record of the unit, or null when the project has no unit with this code.
        /// </summary>
        public async Task<StockCompleteItem> GetStockCompleteAsync(string ProjectId, string Kode)
        {
            string sql = $"SELECT * FROM [{nameof(StockDB)}] WHERE [{nameof(StockDB.projectid)}] = ? AND [{nameof(StockDB.kode)}] = ?";

            // Rows of StockDB are read straight into StockCompleteItem, whose properties
            // sqlite-net fills from the columns with matching names.
            List<StockCompleteItem> dbs = await database.QueryAsync<StockCompleteItem>(sql, ProjectId, Kode);

            foreach (var x in dbs)
            {
                return x;
            }
            return null;
        }
        
        public Task<int> SaveStockAsync(StockDB item)
        {
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }
        /// <summary>
        /// Clears the stock table for all projects at once.
        /// </summary>
        public Task<int> DeleteAllStockAsync()
        {
            return database.DeleteAllAsync<StockDB>();
        }
        public Task<int> DeleteStockAsync(StockDB item)
        {
            return database.DeleteAsync(item);
        }
        #endregion Stock
    }
}
