// Stand-in for the app's REST server and the case-entry servers (not the real servers).
// One small in-memory server: the sales REST API under /api (Basic auth), the case-entry
// token server (/api/token) and the entries server (/medtag2016/api/...).
using System.Text.Json;
using System.Text.Json.Nodes;
using static TodoREST.Server.Rows;

namespace TodoREST.Server;

public static class StubServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args, string seedPath = null)
    {
        seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(StubServer).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");
        var seed = JsonNode.Parse(File.ReadAllText(seedPath), null,
            new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = (args ?? Array.Empty<string>()).Append("--hostBuilder:reloadConfigOnChange=false").ToArray(),
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        var sales = new SalesStore(seed);
        var entries = new CaseEntryStore(seed["caseEntry"] as JsonObject);

        // Basic auth for the sales API; the token route of the case-entry server is open.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            if (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/token"))
            {
                var user = sales.Authenticate(context.Request.Headers.Authorization.ToString());
                if (user == null)
                {
                    context.Response.StatusCode = 401;
                    context.Response.Headers.WWWAuthenticate = "Basic realm=\"TodoREST stub\"";
                    return;
                }
                context.Items["user"] = user;
            }
            await next();
        });

        MapSales(app, sales);
        MapCaseEntry(app, entries);
        return app;
    }

    static JsonObject User(HttpContext context) => (JsonObject)context.Items["user"];

    static void MapSales(WebApplication app, SalesStore sales)
    {
        // Async handlers take HttpRequest, not HttpContext: an async (HttpContext) lambda would be
        // taken as a RequestDelegate and its result dropped.
        var api = app.MapGroup("/api");

        api.MapGet("/userlogin", (HttpContext c) => sales.Login(User(c)));
        api.MapGet("/users", () => sales.Users());
        api.MapGet("/users/{userId}/projects", (string userId) => sales.UserProjects(userId));
        api.MapGet("/users/{userId}/appsync", (string userId) => sales.GetAppSync(userId));
        api.MapPut("/users/{userId}/appsync", (string userId) => sales.PutAppSync(userId));
        api.MapPut("/users/password", async (HttpRequest r) => sales.ChangePassword(User(r.HttpContext), await ReadObject(r)));

        api.MapGet("/listcontents", (HttpContext c) => sales.ListContents(User(c)));
        api.MapGet("/listcontents/settings", () => sales.Settings());
        api.MapGet("/pricelist", (HttpContext c) => sales.PriceList(User(c)));
        api.MapGet("/stocks", (HttpContext c) => sales.Stocks(User(c)));
        api.MapGet("/stocks/{projectId}/{kode}", (string projectId, string kode) => sales.Stock(projectId, kode));

        api.MapGet("/userattendances", (HttpContext c) => sales.Attendances(User(c)));
        api.MapGet("/userattendances/servertime", () => Json(Now()));
        api.MapPost("/userattendances", async (HttpRequest r) => sales.Store("userattendances", await ReadObject(r)));

        api.MapGet("/forms", (HttpContext c) => sales.Forms(User(c)));
        api.MapPost("/forms", async (HttpRequest r) => sales.Store("forms", await ReadObject(r)));

        api.MapGet("/followups", (HttpContext c) => sales.Followups(User(c)));
        api.MapGet("/followups/{followupId}", (string followupId) => sales.Followup(followupId));
        api.MapPost("/followups", async (HttpRequest r) => sales.Store("followups", await ReadObject(r)));
        api.MapPost("/followups/{followupId}/reserve",
            async (string followupId, HttpRequest r) => sales.Reserve(followupId, await ReadObject(r)));
        api.MapPost("/followups/{followupId}/unreserve",
            async (string followupId, HttpRequest r) => sales.Unreserve(followupId, await ReadObject(r)));

        api.MapGet("/assignments", (HttpContext c) => sales.Assignments(User(c)));
        api.MapPost("/assignments", async (HttpRequest r) => sales.Store("assignments", await ReadObject(r)));
    }

    static void MapCaseEntry(WebApplication app, CaseEntryStore store)
    {
        app.MapPost("/api/token", async (HttpRequest r) => store.IssueToken(await ReadObject(r)));

        var project = app.MapGroup("/medtag2016/api/projects/{projectId:int}");
        project.MapGet("/app_choices/{kind}", (int projectId, string kind, HttpContext c) => store.Choices(c.Request, projectId, kind));
        project.MapGet("/cases/{caseId:int}/mobile_entries",
            (int projectId, int caseId, HttpContext c) => store.List(c.Request, projectId, caseId));
        project.MapPost("/cases/{caseId:int}/mobile_entries",
            async (int projectId, int caseId, HttpRequest r) => store.Add(r, projectId, caseId, await ReadObject(r)));
        project.MapPut("/cases/{caseId:int}/mobile_entries/{id:int}",
            async (int projectId, int caseId, int id, HttpRequest r) => store.Replace(r, projectId, caseId, id, await ReadObject(r)));
        project.MapDelete("/cases/{caseId:int}/mobile_entries/{id:int}",
            (int projectId, int caseId, int id, HttpContext c) => store.Remove(c.Request, projectId, caseId, id));
    }
}
