// Stand-in for the CMS/CDN, auth, user-data (CPD), error-log and podcast servers of the BrivoLin app.
// One ASP.NET Core app on 127.0.0.1 (port from --urls) that answers the app's remote calls from the files in Data/
// (or the folder given with --data): content packs, login and status, CPD sync, error log, podcast playlists.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using BrivoLin.StandInServer;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.Encoder = PackBuilder.Json.Encoder;
});
var app = builder.Build();

string dataDir = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "Data");
var content = ContentData.Load(Path.Combine(dataDir, "content.json"));
var packs = new PackBuilder(content);
var members = Members.Load(Path.Combine(dataDir, "users.json"));
var podcasts = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "podcasts.json")));
var userData = new UserDataStore();
var errors = new List<object>();
var exports = new List<string>();
var readJson = new JsonSerializerOptions(JsonSerializerDefaults.Web);

string Abs(HttpRequest req, string url) => url != null && url.StartsWith('/') ? $"{req.Scheme}://{req.Host}{url}" : url;
async Task<T> Body<T>(HttpRequest req) => await JsonSerializer.DeserializeAsync<T>(req.Body, readJson);

IResult Zip(string call, Pack pack)
{
    Console.WriteLine($"[content] {call}: {pack.Sql.Count} statements, {pack.Images.Count} images");
    return Results.File(pack.ToZip(), "application/zip", "dataPack.zip");
}

// ---- CMS/CDN content packs (base = the Settings row CDNUrl). Form fields: p, contentType, DBVersion.
app.MapPost("/services/ContentEndpoint/GetInitialAppContentPack/{rootId}", (string rootId) =>
    content.IsRoot(rootId) ? Zip("GetInitialAppContentPack", packs.Initial()) : Results.NotFound());

app.MapPost("/services/ContentEndpoint/GetIssuePack/{folderId}", (string folderId) =>
{
    var folder = content.Folder(folderId);
    return folder == null || content.IsRoot(folder.Id) ? Results.NotFound() : Zip("GetIssuePack/" + folder.Id, packs.Issue(folder));
});

app.MapPost("/services/ContentEndpoint/GetAppUpdatesPack", async (HttpRequest req) =>
{
    var form = await req.ReadFormAsync();
    var stamps = string.IsNullOrWhiteSpace(form["p"]) ? new JsonArray() : JsonNode.Parse(form["p"].ToString()) as JsonArray;
    if (stamps == null)
        return Results.BadRequest();
    return Zip("GetAppUpdatesPack", packs.Updates(stamps.Select(s =>
        new KeyValuePair<string, string>((string)s?["Key"], (string)s?["Value"]))));
});

app.MapPost("/services/ContentEndpoint/GetNewAppContentPack/{rootId}", async (string rootId, HttpRequest req) =>
{
    if (!content.IsRoot(rootId))
        return Results.NotFound();
    string p = (await req.ReadFormAsync())["p"];
    // p is the JSON string of the device's latest folder date, e.g. "\"2024-03-01 00:00:00.0000000\"".
    string date = p?.StartsWith('"') == true ? JsonSerializer.Deserialize<string>(p) : p;
    return Zip("GetNewAppContentPack", packs.NewContent(date));
});

app.MapPost("/editor/ExportUserContent/Post", async (HttpRequest req) =>
{
    string body = await new StreamReader(req.Body).ReadToEndAsync();
    lock (exports) exports.Add(body);
    Console.WriteLine($"[export] {body.Length} characters");
    return Results.Text("OK");
});

// ---- Auth server (resources AUTH_URL and AUTH_USER_STATUS_URL).
app.MapPost("/api/Services/Authentication/UserData", async (HttpRequest req) =>
{
    var r = await Body<JsonObject>(req);
    var m = members.Login((string)r?["UserName"], (string)r?["Password"]);
    Console.WriteLine($"[auth] login {(string)r?["UserName"]}: {(m == null ? "refused" : "status " + m.Status)}");
    // The app reads the login type from Email.
    return m == null
        ? Results.Json(new { Status = 0, Name = (string)null, Email = (string)null, UserId = (string)null, UserToken = (string)null, LoginType = (string)null })
        : Results.Json(new { m.Status, m.Name, Email = m.LoginType, m.UserId, UserToken = m.Token, m.LoginType });
});

app.MapPost("/api/Services/Authentication/PermissionList", async (HttpRequest req) =>
{
    var r = await Body<JsonObject>(req);
    var m = members.ById((string)r?["UserId"]);
    string token = (string)r?["UserToken"];
    // No token, a wrong one or a lapsed subscription is "Invalid".
    if (m == null || m.Status != 1 || token != m.Token)
        return Results.Json(new { Permissions = new[] { "Invalid" }, Features = Array.Empty<string>() });
    var links = m.Links.ToDictionary(l => l.Key, l => Abs(req, l.Value));
    return Results.Json(new
    {
        m.Permissions,
        // Features[0]: the partner links JSON; Features[1]: the member's card JSON, which the app stores with the user.
        Features = new[] { JsonSerializer.Serialize(links, PackBuilder.Json), m.Card.ToJsonString() }
    });
});

// The partner links of the status reply: the app only fetches them for their cookies, then shows them.
app.MapGet("/sso/{platform}", (string platform, HttpContext ctx) =>
{
    ctx.Response.Cookies.Append("sso_" + platform, Guid.NewGuid().ToString("N"));
    return Results.Content($"<html><body><h1>{WebUtility.HtmlEncode(platform)}</h1><p>{WebUtility.HtmlEncode(ctx.Request.QueryString.ToString())}</p></body></html>", "text/html");
});

// ---- User-data (CPD) sync server.
app.MapPost("/api/services/CpdService/CompareUserDataVersion", async (HttpRequest req) =>
    Results.Text(userData.Compare(await Body<UserInfoRequest>(req)).ToString()));

app.MapPost("/api/services/CpdService/GetUserData", async (HttpRequest req) =>
{
    var r = await Body<UserInfoRequest>(req);
    return string.IsNullOrWhiteSpace(r?.UserId) ? Results.BadRequest() : Results.Json(userData.Get(r, members.ById(r.UserId)));
});

app.MapPost("/api/services/CpdService/SaveUserData", async (HttpRequest req) =>
{
    var r = await Body<SaveUserDataRequest>(req);
    if (string.IsNullOrWhiteSpace(r?.UserId))
        return Results.BadRequest();
    var assigned = userData.Save(r);
    Console.WriteLine($"[cpd] {r.UserId}: {r.UserContent?.Count ?? 0} records saved, {assigned.Count} new ids");
    return Results.Json(assigned.Select(a => new { ClientId = a.Key, Id = a.Value }));
});

// ---- Error log (resource ErrorLoggingServiceUrl). GET lists what was posted.
app.MapPost("/appservice/log.aspx", async (HttpRequest req) =>
{
    var f = await req.ReadFormAsync();
    var entry = new { Time = DateTime.UtcNow, ExceptionMessage = f["ExceptionMessage"].ToString(), StackTrace = f["StackTrace"].ToString(), AppId = f["AppId"].ToString() };
    lock (errors) errors.Add(entry);
    Console.WriteLine($"[error-log] {entry.AppId}: {entry.ExceptionMessage} | {entry.StackTrace}");
    return Results.Text("OK");
});
app.MapGet("/appservice/log.aspx", () => { lock (errors) return Results.Json(errors.ToList()); });

// ---- Podcast API (the playlist and track-list calls of the media player pages).
JsonArray Playlists() => podcasts["playlists"].AsArray();
JsonNode Playlist(string id) => Playlists().FirstOrDefault(p => p["id"].ToString() == id);

app.MapGet("/users/{accountId}/playlists", (string accountId, HttpRequest req) =>
    accountId != (string)podcasts["accountId"] ? Results.NotFound() : Results.Json(Playlists().Select(p => new
    {
        id = (long)p["id"], title = (string)p["title"], track_count = p["tracks"].AsArray().Count,
        artwork_url = Abs(req, (string)p["artwork_url"])
    })));

app.MapGet("/playlists/{playlistId}/tracks", (string playlistId, int? limit, int? offset, HttpRequest req) =>
{
    var p = Playlist(playlistId);
    if (p == null)
        return Results.NotFound();
    var tracks = p["tracks"].AsArray();
    int from = Math.Max(offset ?? 0, 0), count = limit ?? tracks.Count;
    var page = tracks.Skip(from).Take(count).Select(t => new { id = (long)t["id"], title = (string)t["title"], artwork_url = Abs(req, (string)t["artwork_url"]) });
    string next = from + count < tracks.Count
        ? Abs(req, $"/playlists/{playlistId}/tracks?limit={count}&offset={from + count}&linked_partitioning=1") : null;
    return Results.Json(new { collection = page, next_href = next });
});

// Artwork of playlists and tracks: a blank placeholder image for any name.
app.MapGet("/art/{name}", (string name) => Results.File(Png.Solid(50, 50, "6B4E9B"), "image/png"));

Console.WriteLine($"BrivoLin stand-in server: root folder {content.RootId}, {content.Folders.Count} folders, " +
                  $"{content.Articles.Count} articles, data from {dataDir}");
app.Run();
