// Stand-in for the app's REST server and the case-entry servers (not the real servers).
// In-memory data of the property-sales REST server: seed data plus what the app uploads.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static TodoREST.Server.Rows;

namespace TodoREST.Server;

internal sealed class SalesStore
{
    const int CatStock = 1, CatPrice = 2, CatUsers = 4, CatProjects = 8, CatSettings = 32;
    static readonly int[] Categories = { CatStock, CatPrice, CatUsers, CatProjects, CatSettings };
    static readonly string[] AdminGroups = { "SPV-MKT", "MGR-MKT", "DIRECTOR" };

    readonly object gate = new object();
    readonly List<JsonObject> users, projects, listContents, priceList, stocks;
    readonly JsonObject settings;
    readonly List<JsonObject> forms = new(), followups = new(), assignments = new(), attendances = new();

    // Change stamps per (project, category); users and settings use project "".
    readonly Dictionary<(string, int), long> changes = new();
    readonly Dictionary<string, long> lastSync = new(StringComparer.OrdinalIgnoreCase);
    long clock;

    public SalesStore(JsonObject seed)
    {
        users = Load(seed["users"]);
        projects = Load(seed["projects"]);
        listContents = Load(seed["listContents"]);
        priceList = Load(seed["priceList"]);
        stocks = Load(seed["stocks"]);
        settings = seed["settings"]?.DeepClone() as JsonObject ?? new JsonObject();
        foreach (var row in listContents.Concat(priceList).Concat(stocks))
        {
            row["ID"] = 0;
        }

        foreach (var project in projects)
        {
            string id = Str(project, "ProjectId");
            Touch(id, CatProjects);
            if (stocks.Any(s => Same(Str(s, "projectid"), id)))
            {
                Touch(id, CatStock);
            }
            if (priceList.Any(p => Same(Str(p, "projectid"), id)))
            {
                Touch(id, CatPrice);
            }
        }
        if (users.Count > 0)
        {
            Touch("", CatUsers);
        }
        if (settings.Count > 0)
        {
            Touch("", CatSettings);
        }
    }

    void Touch(string project, int category)
    {
        changes[((project ?? "").ToLowerInvariant(), category)] = ++clock;
    }

    // --- users and sync ---

    public JsonObject Authenticate(string header)
    {
        if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        string pair;
        try
        {
            pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
        }
        catch (FormatException)
        {
            return null;
        }
        int colon = pair.IndexOf(':');
        if (colon < 0)
        {
            return null;
        }
        string name = pair.Substring(0, colon), password = pair.Substring(colon + 1);
        lock (gate)
        {
            return users.FirstOrDefault(u => Same(Str(u, "UserName"), name) && Str(u, "Password") == password);
        }
    }

    static JsonObject UserDb(JsonObject user)
    {
        return new JsonObject
        {
            ["ID"] = 0,
            ["UserId"] = Str(user, "UserId"),
            ["UserName"] = Str(user, "UserName"),
            ["UserGroupName"] = Str(user, "UserGroupName")
        };
    }

    static List<string> ProjectsOf(JsonObject user)
    {
        return (user["Projects"] as JsonArray ?? new JsonArray()).Select(p => p?.GetValue<string>()).ToList();
    }

    bool InProjects(JsonObject user, JsonObject row, string key)
    {
        string project = Str(row, key);
        return ProjectsOf(user).Any(p => Same(p, project));
    }

    public IResult Login(JsonObject user)
    {
        return Json(UserDb(user));
    }

    public IResult Users()
    {
        lock (gate)
        {
            return Json(users.Select(UserDb).ToList());
        }
    }

    public IResult UserProjects(string userId)
    {
        lock (gate)
        {
            var user = Find(users, "UserId", userId);
            if (user == null)
            {
                return Text(404, "User tidak ditemukan");
            }
            var rows = projects.Where(p => InProjects(user, p, "ProjectId"))
                .Select(p => new JsonObject { ["ID"] = 0, ["ProjectId"] = Str(p, "ProjectId"), ["ProjectName"] = Str(p, "ProjectName") })
                .ToList();
            return Json(rows);
        }
    }

    public IResult GetAppSync(string userId)
    {
        lock (gate)
        {
            var user = Find(users, "UserId", userId);
            if (user == null)
            {
                return Text(404, "User tidak ditemukan");
            }
            lastSync.TryGetValue(userId, out long since);
            var result = new JsonObject();
            foreach (string project in ProjectsOf(user))
            {
                int bits = 0;
                foreach (int category in Categories)
                {
                    string scope = category == CatUsers || category == CatSettings ? "" : project.ToLowerInvariant();
                    if (changes.TryGetValue((scope, category), out long stamp) && stamp > since)
                    {
                        bits |= category;
                    }
                }
                result[project] = bits;
            }
            return Json(result);
        }
    }

    public IResult PutAppSync(string userId)
    {
        lock (gate)
        {
            if (Find(users, "UserId", userId) == null)
            {
                return Text(404, "User tidak ditemukan");
            }
            lastSync[userId] = clock;
            return Results.Ok();
        }
    }

    public IResult ChangePassword(JsonObject user, JsonObject body)
    {
        if (body == null)
        {
            return Text(400, "Data tidak valid");
        }
        if (!Same(Str(body, "UserName"), Str(user, "UserName")))
        {
            return Text(403, "Tidak boleh mengganti password user lain");
        }
        string password = Str(body, "Password");
        if (string.IsNullOrEmpty(password))
        {
            return Text(400, "Password baru tidak boleh kosong");
        }
        lock (gate)
        {
            user["Password"] = password;
            Touch("", CatUsers);
        }
        return Json(true);
    }

    // --- master data ---

    public IResult ListContents(JsonObject user)
    {
        lock (gate)
        {
            return Json(listContents.Where(r => Str(r, "ProjectID") == "" || InProjects(user, r, "ProjectID")).ToList());
        }
    }

    public IResult Settings()
    {
        lock (gate)
        {
            return Json(settings);
        }
    }

    public IResult PriceList(JsonObject user)
    {
        lock (gate)
        {
            return Json(priceList.Where(r => InProjects(user, r, "projectid")).ToList());
        }
    }

    public IResult Stocks(JsonObject user)
    {
        lock (gate)
        {
            return Json(stocks.Where(r => InProjects(user, r, "projectid")).ToList());
        }
    }

    public IResult Stock(string projectId, string kode)
    {
        lock (gate)
        {
            var unit = FindUnit(projectId, kode);
            return unit == null ? Text(404, $"Kode stock {kode} tidak dapat ditemukan") : Json(unit);
        }
    }

    JsonObject FindUnit(string projectId, string kode)
    {
        return stocks.FirstOrDefault(s => Same(Str(s, "projectid"), projectId) && Same(Str(s, "kode"), kode));
    }

    // --- uploads ---

    static JsonObject AsStored(JsonObject row)
    {
        row["ID"] = 0;
        row["IsSync"] = 0;
        return row;
    }

    public IResult Store(string kind, JsonObject body)
    {
        (List<JsonObject> rows, string key) = kind switch
        {
            "forms" => (forms, "FormId"),
            "followups" => (followups, "FollowupId"),
            "assignments" => (assignments, "FollowupAssignmentId"),
            _ => (attendances, "UserAttendanceId")
        };
        if (body == null)
        {
            return Text(400, "Data tidak valid");
        }
        if (string.IsNullOrEmpty(Str(body, key)))
        {
            return Text(400, $"{key} tidak boleh kosong");
        }
        lock (gate)
        {
            Upsert(rows, key, AsStored(body));
            // An assignment, cancellation, approval or decline gives its follow-up that status.
            var followup = kind == "assignments" ? Find(followups, "FollowupId", Str(body, "FollowupId")) : null;
            if (followup != null)
            {
                followup["Status"] = (int?)body["ActionType"] ?? 0;
            }
        }
        return Results.Ok();
    }

    public IResult Attendances(JsonObject user)
    {
        lock (gate)
        {
            return Json(attendances.Where(a => Same(Str(a, "UserId"), Str(user, "UserId"))).ToList());
        }
    }

    // --- forms, follow-ups, assignments ---

    static bool HasCc(JsonObject assignment, string userId)
    {
        var node = assignment["CCUsers"];
        JsonArray list = node as JsonArray;
        if (list == null)
        {
            string text = Str(assignment, "CCUsers");
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                list = JsonNode.Parse(text) as JsonArray;
            }
            catch (JsonException)
            {
                return false;
            }
        }
        return list != null && list.Any(cc => Same(Str(cc, "CCUserId"), userId));
    }

    List<JsonObject> VisibleForms(JsonObject user)
    {
        string userId = Str(user, "UserId");
        string group = Str(user, "UserGroupName");
        if (Same(group, "MKT"))
        {
            return forms.Where(f => Same(Str(f, "MarketingUserId"), userId)).ToList();
        }
        if (AdminGroups.Any(g => Same(g, group)))
        {
            var followupIds = assignments
                .Where(a => Same(Str(a, "ToUserId"), userId) || HasCc(a, userId))
                .Select(a => Str(a, "FollowupId"))
                .ToList();
            var formIds = followups
                .Where(f => followupIds.Any(id => Same(id, Str(f, "FollowupId"))))
                .Select(f => Str(f, "FormId"))
                .ToList();
            return forms.Where(f => formIds.Any(id => Same(id, Str(f, "FormId")))).ToList();
        }
        return new List<JsonObject>();
    }

    List<JsonObject> VisibleFollowups(JsonObject user)
    {
        var formIds = VisibleForms(user).Select(f => Str(f, "FormId")).ToList();
        return followups.Where(f => formIds.Any(id => Same(id, Str(f, "FormId")))).ToList();
    }

    public IResult Forms(JsonObject user)
    {
        lock (gate)
        {
            return Json(VisibleForms(user));
        }
    }

    public IResult Followups(JsonObject user)
    {
        lock (gate)
        {
            return Json(VisibleFollowups(user));
        }
    }

    public IResult Followup(string followupId)
    {
        lock (gate)
        {
            var row = Find(followups, "FollowupId", followupId);
            return row == null ? Text(404, $"Followup {followupId} tidak dapat ditemukan") : Json(row);
        }
    }

    public IResult Assignments(JsonObject user)
    {
        lock (gate)
        {
            var followupIds = VisibleFollowups(user).Select(f => Str(f, "FollowupId")).ToList();
            return Json(assignments.Where(a => followupIds.Any(id => Same(id, Str(a, "FollowupId")))).ToList());
        }
    }

    // --- unit reservation ---

    JsonObject UnitOf(JsonObject followup, string kode)
    {
        var form = Find(forms, "FormId", Str(followup, "FormId"));
        return form == null ? null : FindUnit(Str(form, "ProjectId"), kode);
    }

    public IResult Reserve(string followupId, JsonObject body)
    {
        if (body == null)
        {
            return Text(400, "Data tidak valid");
        }
        lock (gate)
        {
            var followup = Find(followups, "FollowupId", followupId);
            if (followup == null)
            {
                followup = AsStored((JsonObject)body.DeepClone());
                followup["FollowupId"] = followupId;
                followups.Add(followup);
            }
            string kode = Str(body, "KodeUnit");
            if (string.IsNullOrEmpty(kode))
            {
                kode = Str(followup, "KodeUnit");
            }
            var unit = UnitOf(followup, kode);
            if (unit == null)
            {
                return Text(404, $"Kode stock {kode} tidak dapat ditemukan");
            }
            int status = Int(unit, "Status");
            if (status == 1)
            {
                return Text(409, $"Unit {kode} sudah di-reserve");
            }
            if (status != 0)
            {
                return Text(409, $"Unit {kode} sudah tidak tersedia");
            }
            string now = Now();
            unit["Status"] = 1;
            unit["tgl_reserve"] = now;
            unit["LastUpdate"] = now;
            Touch(Str(unit, "projectid"), CatStock);

            followup["KodeUnit"] = kode;
            followup["Status"] = 6;
            followup["ReserveDate"] = body["ReserveDate"]?.DeepClone();
            followup["ReserveAmount"] = body["ReserveAmount"]?.DeepClone() ?? 0;
            return Json(followup);
        }
    }

    public IResult Unreserve(string followupId, JsonObject body)
    {
        lock (gate)
        {
            var followup = Find(followups, "FollowupId", followupId);
            if (followup == null)
            {
                return Text(404, $"Followup {followupId} tidak dapat ditemukan");
            }
            string kode = Str(followup, "KodeUnit");
            if (string.IsNullOrEmpty(kode))
            {
                kode = Str(body, "KodeUnit");
            }
            var unit = UnitOf(followup, kode);
            if (unit != null && Int(unit, "Status") == 1)
            {
                unit["Status"] = 0;
                unit["tgl_reserve"] = null;
                unit["LastUpdate"] = Now();
                Touch(Str(unit, "projectid"), CatStock);
            }
            followup["Status"] = 3;
            followup["ReserveAmount"] = 0;
            return Json(followup);
        }
    }
}
