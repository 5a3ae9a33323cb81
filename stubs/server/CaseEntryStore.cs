// Stand-in for the app's REST server and the case-entry servers (not the real servers).
// In-memory data of the case-entry token server and entries server.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static TodoREST.Server.Rows;

namespace TodoREST.Server;

internal sealed class CaseEntryStore
{
    readonly object gate = new object();
    readonly List<JsonObject> cases;
    readonly JsonObject choices;
    readonly List<JsonObject> entries;
    readonly Dictionary<string, (int CaseId, DateTimeOffset Expires)> tokens = new();
    int lastEntryId;

    public CaseEntryStore(JsonObject seed)
    {
        cases = Load(seed?["cases"]);
        choices = seed?["choices"]?.DeepClone() as JsonObject ?? new JsonObject();
        foreach (var tree in choices)
        {
            Normalize(tree.Value as JsonArray);
        }
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        entries = Load(seed?["entries"]);
        foreach (var entry in entries)
        {
            foreach (string key in new[] { "begin", "end" })
            {
                string value = Str(entry, key);
                if (value != null && value.Contains("{today}"))
                {
                    entry[key] = value.Replace("{today}", today);
                }
            }
            lastEntryId = Math.Max(lastEntryId, Int(entry, "id"));
        }
    }

    // Every node gets allowText (null if absent) and a children array (empty for leaves).
    static void Normalize(JsonArray nodes)
    {
        foreach (var node in (nodes ?? new JsonArray()).OfType<JsonObject>())
        {
            if (!node.ContainsKey("allowText"))
            {
                node["allowText"] = null;
            }
            if (node["children"] is not JsonArray children)
            {
                children = new JsonArray();
                node["children"] = children;
            }
            Normalize(children);
        }
    }

    // Base64url without padding, as the parts of a JWT are written.
    static string Base64(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public IResult IssueToken(JsonObject body)
    {
        int caseId = Int(body, "caseId");
        string password = Str(body, "appLogin");
        lock (gate)
        {
            var found = cases.FirstOrDefault(c => Int(c, "id") == caseId && Str(c, "password") == password);
            if (found == null)
            {
                return Text(401, "Invalid case or password");
            }
            var now = DateTimeOffset.UtcNow;
            var expires = now.AddDays(1);
            var project = found["project"] as JsonObject;
            var payload = new JsonObject
            {
                ["case"] = new JsonObject
                {
                    ["id"] = caseId,
                    ["name"] = Str(found, "name"),
                    ["project"] = new JsonObject { ["id"] = Int(project, "id"), ["name"] = Str(project, "name") }
                },
                ["iat"] = now.ToUnixTimeSeconds(),
                ["exp"] = expires.ToUnixTimeSeconds(),
                ["iss"] = "stub"
            };
            string token = Base64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64(ToJson(payload)) + "."
                + Base64(Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
            tokens[token] = (caseId, expires);
            return Results.Text(token, "text/plain", Encoding.UTF8);
        }
    }

    // Checks the bearer token; caseId null means any case of the project (choice lists).
    IResult Check(HttpRequest request, int projectId, int? caseId)
    {
        string header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return Results.StatusCode(401);
        }
        string token = header.Substring(7).Trim();
        if (!tokens.TryGetValue(token, out var issued) || issued.Expires < DateTimeOffset.UtcNow)
        {
            return Results.StatusCode(401);
        }
        if (caseId != null && caseId != issued.CaseId)
        {
            return Text(403, "Token is not valid for this case");
        }
        var found = cases.First(c => Int(c, "id") == issued.CaseId);
        if (Int(found["project"], "id") != projectId)
        {
            return Text(404, "Project not found");
        }
        return null;
    }

    public IResult Choices(HttpRequest request, int projectId, string kind)
    {
        lock (gate)
        {
            var error = Check(request, projectId, null);
            if (error != null)
            {
                return error;
            }
            var tree = choices[kind] as JsonArray;
            return tree == null ? Text(404, $"Unknown choice list {kind}") : Json(tree);
        }
    }

    public IResult List(HttpRequest request, int projectId, int caseId)
    {
        lock (gate)
        {
            return Check(request, projectId, caseId)
                ?? Json(entries.Where(e => Int(e["case"], "id") == caseId).ToList());
        }
    }

    public IResult Add(HttpRequest request, int projectId, int caseId, JsonObject body)
    {
        lock (gate)
        {
            var error = Check(request, projectId, caseId);
            if (error != null)
            {
                return error;
            }
            if (body == null)
            {
                return Text(400, "Invalid entry");
            }
            body["id"] = ++lastEntryId;
            SetCase(body, caseId);
            entries.Add(body);
            return Json(body);
        }
    }

    public IResult Replace(HttpRequest request, int projectId, int caseId, int id, JsonObject body)
    {
        lock (gate)
        {
            var error = Check(request, projectId, caseId);
            if (error != null)
            {
                return error;
            }
            int index = entries.FindIndex(e => Int(e, "id") == id && Int(e["case"], "id") == caseId);
            if (index < 0)
            {
                return Text(404, $"Entry {id} not found");
            }
            if (body == null)
            {
                return Text(400, "Invalid entry");
            }
            body["id"] = id;
            SetCase(body, caseId);
            entries[index] = body;
            return Json(body);
        }
    }

    public IResult Remove(HttpRequest request, int projectId, int caseId, int id)
    {
        lock (gate)
        {
            var error = Check(request, projectId, caseId);
            if (error != null)
            {
                return error;
            }
            int removed = entries.RemoveAll(e => Int(e, "id") == id && Int(e["case"], "id") == caseId);
            return removed == 0 ? Text(404, $"Entry {id} not found") : Results.Ok();
        }
    }

    static void SetCase(JsonObject entry, int caseId)
    {
        if (Int(entry["case"], "id") != caseId)
        {
            entry["case"] = new JsonObject { ["id"] = caseId };
        }
    }
}
