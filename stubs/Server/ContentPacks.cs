// Stand-in for the CMS/CDN, auth, user-data (CPD), error-log and podcast servers of the BrivoLin app.
// This file: the CMS content read from Data/content.json and the zipped data packs built from it
// (sync.json = JSON array of single SQL statements for the app's SQLite tables, images/ = flat image files).
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrivoLin.StandInServer;

/// <summary>
/// ContentData is read from JSON with the web serializer defaults (camelCase, case-insensitive
/// property names), and PackBuilder walks it to fill a Pack with INSERT OR REPLACE statements and
/// generated single-colour PNGs. Pack.ToZip then writes sync.json, issuesToUpdate.json when that
/// list is non-empty, and each image under images/. Folder lookup and root checks ignore case, but
/// articles are matched to folders and images to parents by exact string equality. Only Initial
/// puts the CREATE TABLE statements first, so the other packs expect the tables to exist already.
/// </summary>
public record FolderItem(string Id, string Parent, string Name, string Subtitle, string Image, string PublishedDate,
    string Updated, string ContentPublishingType, string Group, string WidgetLayoutId, bool IsMasterFolder);
public record ArticleItem(string Id, string Folder, string Name, string Summary, string PublishedDate, string Updated,
    string Image, string WebLink, string Html, bool Free);
public record ImageItem(string Id, string Parent, string File, string Caption, string Source, string Updated, string Color);
public record WidgetItem(string Id, string Name, string ClassName, JsonNode Style, string DataQuery);
public record LayoutItem(string Id, string Name, List<WidgetItem> Widgets);
public record FormItem(string Id, string FormType, string Name, List<int> Questions);
public record FormQuestionItem(string Id, string InputType, string QuestionText, JsonNode Options);
public record McqQuestionItem(string Id, string QuestionText, bool Answer);
public record McqItem(string Id, string ArticleId, int ScoreNeeded, string DateAvailable, List<McqQuestionItem> Questions);

public class ContentData
{
    public string RootId { get; set; }
    public List<FolderItem> Folders { get; set; } = new();
    public List<ArticleItem> Articles { get; set; } = new();
    public List<ImageItem> Images { get; set; } = new();
    public List<LayoutItem> Layouts { get; set; } = new();
    public Dictionary<string, JsonNode> Settings { get; set; } = new();
    public List<FormItem> Forms { get; set; } = new();
    public List<FormQuestionItem> FormQuestions { get; set; } = new();
    public List<McqItem> McqTests { get; set; } = new();

    public static ContentData Load(string path) =>
        JsonSerializer.Deserialize<ContentData>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));

    public bool IsRoot(string id) => string.Equals(id, RootId, StringComparison.OrdinalIgnoreCase);
    public FolderItem Folder(string id) => Folders.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase));
    public IEnumerable<FolderItem> TopFolders => Folders.Where(f => IsRoot(f.Parent));
    public IEnumerable<ArticleItem> ArticlesOf(FolderItem f) => Articles.Where(a => a.Folder == f.Id);
    public IEnumerable<ImageItem> ImagesOf(string parentId) => Images.Where(i => i.Parent == parentId);
}

/// <summary>One data pack: the SQL statements, the image files and the optional issuesToUpdate.json list.</summary>
public class Pack
{
    public List<string> Sql { get; } = new();
    public Dictionary<string, byte[]> Images { get; } = new();
    public List<string> IssuesToUpdate { get; } = new();

    public byte[] ToZip()
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            Add(zip, "sync.json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Sql, PackBuilder.Json)));
            if (IssuesToUpdate.Count > 0)
                Add(zip, "issuesToUpdate.json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(IssuesToUpdate, PackBuilder.Json)));
            foreach (var (name, bytes) in Images)
                Add(zip, "images/" + name, bytes);
        }
        return ms.ToArray();
    }

    static void Add(ZipArchive zip, string name, byte[] bytes)
    {
        using var s = zip.CreateEntry(name).Open();
        s.Write(bytes);
    }
}

/// <summary>Builds the four kinds of pack the app asks for (initial, issue, updates, new content).</summary>
public class PackBuilder(ContentData data)
{
    // The same table shapes the app's seed database has; repeated so a pack can be applied to a bare database.
    public static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static readonly string[] Schema =
    {
        "CREATE TABLE IF NOT EXISTS Settings (Id TEXT, [Key] TEXT PRIMARY KEY, [Value] TEXT)",
        "CREATE TABLE IF NOT EXISTS Folder (Id TEXT PRIMARY KEY, Name TEXT, Subtitle TEXT, ImageId TEXT, PublishedDate TEXT, IsDownloaded INTEGER DEFAULT 0, IsMasterFolder INTEGER DEFAULT 0, ContentPublishingType TEXT, [Group] TEXT, WidgetLayoutId TEXT, Deleted INTEGER DEFAULT 0, UpdatedTimeStamp TEXT)",
        "CREATE TABLE IF NOT EXISTS ArticleHtml (Id TEXT PRIMARY KEY, Name TEXT, Summary TEXT, PublishedDate TEXT, ImageId TEXT, WebLink TEXT, Html TEXT, IsFreeContent INTEGER DEFAULT 0, IsDownloaded INTEGER DEFAULT 1, UpdatedTimeStamp TEXT)",
        "CREATE TABLE IF NOT EXISTS Structure (Id TEXT, ParentId TEXT, NodeId TEXT, TableName TEXT, [Group] TEXT, SortOrder INTEGER DEFAULT 0, PRIMARY KEY (Id, ParentId))",
        "CREATE TABLE IF NOT EXISTS Image (Id TEXT PRIMARY KEY, ParentId TEXT, Location TEXT, Caption TEXT, Source TEXT, UpdatedTimeStamp TEXT, DeletedTimeStamp TEXT)",
        "CREATE TABLE IF NOT EXISTS WidgetLayout (Id TEXT PRIMARY KEY, Name TEXT)",
        "CREATE TABLE IF NOT EXISTS Widget (Id TEXT PRIMARY KEY, WidgetLayoutId TEXT, Position INTEGER, Name TEXT, ClassName TEXT, StyleProperties TEXT, DataQuery TEXT)",
        "CREATE TABLE IF NOT EXISTS Form (Id TEXT PRIMARY KEY, FormType TEXT, Questions TEXT, Name TEXT)",
        "CREATE TABLE IF NOT EXISTS FormQuestion (Id TEXT PRIMARY KEY, InputType TEXT, QuestionText TEXT, Options TEXT)",
        "CREATE TABLE IF NOT EXISTS MCQTest (Id TEXT, ArticleId TEXT, UserId TEXT, Questions TEXT, DateAvailable TEXT, ScoreNeeded INTEGER, IsPassed INTEGER, CountTaken INTEGER)",
    };

    /// <summary>GetInitialAppContentPack: schema, settings, forms, widget layouts, the root folder and its top-level folders.</summary>
    public Pack Initial()
    {
        var p = new Pack();
        p.Sql.AddRange(Schema);
        foreach (var (key, value) in data.Settings)
        {
            p.Sql.Add($"DELETE FROM Settings WHERE [Key] = {Q(key)}");
            p.Sql.Add(Insert("Settings", "[Key], [Value]", Q(key), Q(value is JsonValue v && v.TryGetValue(out string s) ? s : value.ToJsonString(Json))));
        }
        foreach (var q in data.FormQuestions)
            p.Sql.Add(Insert("FormQuestion", "Id, InputType, QuestionText, Options", Q(q.Id), Q(q.InputType), Q(q.QuestionText), Q(q.Options?.ToJsonString(Json))));
        foreach (var f in data.Forms)
            p.Sql.Add(Insert("Form", "Id, FormType, Questions, Name", Q(f.Id), Q(f.FormType),
                Q(JsonSerializer.Serialize(f.Questions.Select(id => new { Id = id }), Json)), Q(f.Name)));
        foreach (var l in data.Layouts)
        {
            p.Sql.Add(Insert("WidgetLayout", "Id, Name", Q(l.Id), Q(l.Name)));
            for (int i = 0; i < l.Widgets.Count; i++)
            {
                var w = l.Widgets[i];
                p.Sql.Add(Insert("Widget", "Id, WidgetLayoutId, Position, Name, ClassName, StyleProperties, DataQuery",
                    Q(w.Id), Q(l.Id), N(i), Q(w.Name), Q(w.ClassName), Q(w.Style?.ToJsonString(Json)), Q(w.DataQuery)));
            }
        }
        AddFolder(p, data.Folder(data.RootId), 0);
        int order = 0;
        foreach (var f in data.TopFolders)
            AddFolder(p, f, order++);
        return p;
    }

    /// <summary>GetIssuePack: the folder's articles, their images and tests, and the folder marked downloaded.</summary>
    public Pack Issue(FolderItem folder)
    {
        var p = new Pack();
        AddArticles(p, folder);
        p.Sql.Add($"UPDATE Folder SET IsDownloaded = 1 WHERE Id = {Q(folder.Id)}");
        return p;
    }

    /// <summary>GetAppUpdatesPack: every posted (folder id, timestamp) whose folder, articles or images changed later
    /// comes back whole and is listed in issuesToUpdate.json, so the app replaces the issue's structure.</summary>
    public Pack Updates(IEnumerable<KeyValuePair<string, string>> folderStamps)
    {
        var p = new Pack();
        foreach (var (id, stamp) in folderStamps)
        {
            var f = data.Folder(id);
            if (f == null || data.IsRoot(f.Id))
                continue;
            var since = Date(stamp);
            var articles = data.ArticlesOf(f).ToList();
            bool changed = Date(f.Updated) > since || articles.Any(a => Date(a.Updated) > since)
                || data.ImagesOf(f.Id).Concat(articles.SelectMany(a => data.ImagesOf(a.Id))).Any(i => Date(i.Updated) > since);
            if (!changed)
                continue;
            AddFolder(p, f, data.TopFolders.ToList().IndexOf(f));
            AddArticles(p, f);
            p.IssuesToUpdate.Add(f.Id);
        }
        return p;
    }

    /// <summary>GetNewAppContentPack: the top-level folders published after the posted date.</summary>
    public Pack NewContent(string latestDate)
    {
        var p = new Pack();
        var since = Date(latestDate);
        var top = data.TopFolders.ToList();
        foreach (var f in top.Where(f => Date(f.PublishedDate) > since))
            AddFolder(p, f, top.IndexOf(f));
        return p;
    }

    void AddFolder(Pack p, FolderItem f, int order)
    {
        bool root = data.IsRoot(f.Id);
        // A folder row sent again keeps the download state the device already has.
        string downloaded = root ? "1" : $"COALESCE((SELECT IsDownloaded FROM Folder WHERE Id = {Q(f.Id)}), 0)";
        p.Sql.Add(Insert("Folder", "Id, Name, Subtitle, ImageId, PublishedDate, IsDownloaded, IsMasterFolder, ContentPublishingType, [Group], WidgetLayoutId, Deleted, UpdatedTimeStamp",
            Q(f.Id), Q(f.Name), Q(f.Subtitle), Q(f.Image), Q(f.PublishedDate), downloaded, N(f.IsMasterFolder ? 1 : 0),
            Q(f.ContentPublishingType), Q(f.Group), Q(f.WidgetLayoutId), "0", Q(f.Updated)));
        if (!root)
            AddStructure(p, f.Id, f.Parent, "Folder", f.Group, order);
        AddImages(p, f.Id);
    }

    void AddArticles(Pack p, FolderItem f)
    {
        int order = 0;
        foreach (var a in data.ArticlesOf(f))
        {
            p.Sql.Add(Insert("ArticleHtml", "Id, Name, Summary, PublishedDate, ImageId, WebLink, Html, IsFreeContent, IsDownloaded, UpdatedTimeStamp",
                Q(a.Id), Q(a.Name), Q(a.Summary), Q(a.PublishedDate), Q(a.Image), Q(a.WebLink), Q(a.Html), N(a.Free ? 1 : 0), "1", Q(a.Updated)));
            AddStructure(p, a.Id, f.Id, "ArticleHtml", null, order++);
            AddImages(p, a.Id);
            foreach (var t in data.McqTests.Where(t => t.ArticleId == a.Id))
            {
                p.Sql.Add($"DELETE FROM MCQTest WHERE Id = {Q(t.Id)}");
                var questions = JsonSerializer.Serialize(t.Questions.Select(q => new { q.Id, MCQId = t.Id, q.QuestionText, q.Answer }), Json);
                p.Sql.Add(Insert("MCQTest", "Id, ArticleId, UserId, Questions, DateAvailable, ScoreNeeded, IsPassed, CountTaken",
                    Q(t.Id), Q(t.ArticleId), "NULL", Q(questions), Q(t.DateAvailable), N(t.ScoreNeeded), "0", "0"));
            }
        }
    }

    static void AddStructure(Pack p, string id, string parentId, string table, string group, int order) =>
        p.Sql.Add(Insert("Structure", "Id, ParentId, NodeId, TableName, [Group], SortOrder", Q(id), Q(parentId), Q(id), Q(table), Q(group), N(order)));

    void AddImages(Pack p, string parentId)
    {
        foreach (var i in data.ImagesOf(parentId))
        {
            p.Sql.Add(Insert("Image", "Id, ParentId, Location, Caption, Source, UpdatedTimeStamp, DeletedTimeStamp",
                Q(i.Id), Q(i.Parent), Q(i.File), Q(i.Caption), Q(i.Source), Q(i.Updated), "NULL"));
            p.Images[i.File] = Png.Solid(16, 9, i.Color);
        }
    }

    static string Insert(string table, string columns, params string[] values) =>
        $"INSERT OR REPLACE INTO {table} ({columns}) VALUES ({string.Join(", ", values)})";

    /// <summary>A SQL text literal with single quotes doubled, or NULL.</summary>
    static string Q(string value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
    static string N(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>Dates are "yyyy-MM-dd HH:mm:ss.fffffff" text; anything unreadable counts as older than all content.</summary>
    public static DateTime Date(string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
}

/// <summary>Blank placeholder images: a valid single-colour PNG made in code.</summary>
public static class Png
{
    static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++)
            c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    public static byte[] Solid(int width, int height, string hexColor)
    {
        uint rgb = uint.TryParse(hexColor ?? "", NumberStyles.HexNumber, null, out var v) ? v : 0xCCCCCC;
        var raw = new byte[height * (1 + width * 3)];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int o = y * (1 + width * 3) + 1 + x * 3;
                raw[o] = (byte)(rgb >> 16); raw[o + 1] = (byte)(rgb >> 8); raw[o + 2] = (byte)rgb;
            }
        using var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            z.Write(raw);
        using var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        var ihdr = new byte[13];
        BE(ihdr, 0, (uint)width); BE(ihdr, 4, (uint)height);
        ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] body)
    {
        var head = new byte[8];
        BE(head, 0, (uint)body.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        uint crc = 0xFFFFFFFF;
        foreach (var b in head.Skip(4).Concat(body))
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        var tail = new byte[4];
        BE(tail, 0, crc ^ 0xFFFFFFFF);
        s.Write(head); s.Write(body); s.Write(tail);
    }

    static void BE(byte[] b, int o, uint v)
    {
        b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
    }
}
