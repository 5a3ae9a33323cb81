// Stand-in for the app's REST server and the case-entry servers (not the real servers).
// Small helpers for reading key fields of JSON rows and writing replies.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TodoREST.Server;

internal static class Rows
{
    static readonly JsonSerializerOptions Out = new JsonSerializerOptions
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static string Str(JsonNode node, string key)
    {
        var value = (node as JsonObject)?[key];
        if (value == null)
        {
            return null;
        }
        if (value is JsonValue v && v.TryGetValue<string>(out var s))
        {
            return s;
        }
        return value.ToJsonString();
    }

    public static int Int(JsonNode node, string key)
    {
        var value = (node as JsonObject)?[key] as JsonValue;
        if (value == null)
        {
            return 0;
        }
        if (value.TryGetValue<int>(out var i))
        {
            return i;
        }
        if (value.TryGetValue<double>(out var d))
        {
            return (int)d;
        }
        if (value.TryGetValue<string>(out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
        {
            return i;
        }
        return 0;
    }

    public static bool Same(string a, string b)
    {
        return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public static JsonObject Find(List<JsonObject> rows, string key, string value)
    {
        return rows.FirstOrDefault(r => Same(Str(r, key), value));
    }

    // Replaces the row with the same key, or adds it at the end.
    public static void Upsert(List<JsonObject> rows, string key, JsonObject row)
    {
        int index = rows.FindIndex(r => Same(Str(r, key), Str(row, key)));
        if (index >= 0)
        {
            rows[index] = row;
        }
        else
        {
            rows.Add(row);
        }
    }

    public static List<JsonObject> Load(JsonNode array)
    {
        return (array as JsonArray ?? new JsonArray())
            .OfType<JsonObject>()
            .Select(n => (JsonObject)n.DeepClone())
            .ToList();
    }

    public static string Now()
    {
        return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public static async Task<JsonObject> ReadObject(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        string text = await reader.ReadToEndAsync();
        try
        {
            return JsonNode.Parse(text) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static IResult Json(object value)
    {
        string text = value == null ? "null" : JsonSerializer.Serialize(value, value.GetType(), Out);
        return Results.Text(text, "application/json", Encoding.UTF8);
    }

    public static string ToJson(JsonNode node)
    {
        return node.ToJsonString(Out);
    }

    public static IResult Text(int status, string message)
    {
        return Results.Text(message, "text/plain", Encoding.UTF8, status);
    }
}
