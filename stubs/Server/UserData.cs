// Stand-in for the CMS/CDN, auth, user-data (CPD), error-log and podcast servers of the BrivoLin app.
// This file: the members of Data/users.json (login, status) and the in-memory user-data (CPD) store.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrivoLin.StandInServer;

public record Member(string UserName, string Password, string UserId, string Name, string Email, string LoginType,
    int Status, List<string> Permissions, Dictionary<string, string> Links, JsonNode Card)
{
    /// <summary>The token handed out at login; it stays the same across restarts and changes with the password.</summary>
    public string Token => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(UserId + ":" + Password)))[..32].ToLowerInvariant();
}

public class Members(List<Member> list)
{
    public static Members Load(string path) =>
        new(JsonSerializer.Deserialize<List<Member>>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web)));

    public Member Login(string userName, string password) => list.FirstOrDefault(m =>
        string.Equals(m.UserName, userName?.Trim(), StringComparison.OrdinalIgnoreCase) && m.Password == password);

    public Member ById(string userId) => list.FirstOrDefault(m => m.UserId == userId);
}

// Wire shapes of the app's UserInfoRequestModel, UserContentModel and UserContentDataRequestModel.
public class UserInfoRequest
{
    public string AppId { get; set; }
    public string UserId { get; set; }
    public string DeprecatedUserId { get; set; }
    public DateTime TimeStamp { get; set; }
}

public class UserContentRecord
{
    public int Id { get; set; }
    public Guid? ArticleId { get; set; }
    public string UserId { get; set; }
    public Guid? CpdGuid { get; set; }
    public string ContentType { get; set; }
    public string Name { get; set; }
    public DateTime UpdateDate { get; set; }
    public Guid? ContentIdentifier { get; set; }
    public bool Deleted { get; set; }
    public string ContentAsString { get; set; }
    public JsonNode Content { get; set; }
}

public class SaveUserDataRequest
{
    public string Id { get; set; }
    public string AppId { get; set; }
    public string Email { get; set; }
    public int AppVersion { get; set; }
    public string UserId { get; set; }
    public string ClientTimeStamp { get; set; }
    public List<UserContentRecord> UserContent { get; set; }
    public JsonNode UserInfo { get; set; }
}

/// <summary>Each user's records and timestamp (the latest UpdateDate), kept in memory.</summary>
public class UserDataStore
{
    // LocalUserDataState as the app casts it from the bare number: UserNotLoggedIn, NoData, Older, Newer, UpToDate.
    public const int UserNotLoggedIn = 0, NoData = 1, Older = 2, Newer = 3, UpToDate = 4;

    class UserRecords
    {
        public Dictionary<int, UserContentRecord> Items { get; } = new();
        public DateTime? TimeStamp;
        public bool IdsAssigned;
        public JsonNode Info;
    }

    readonly Dictionary<string, UserRecords> _users = new();
    int _lastId = 1000;

    public int Compare(UserInfoRequest r)
    {
        if (string.IsNullOrWhiteSpace(r?.UserId))
            return UserNotLoggedIn;
        lock (_users)
        {
            if (!_users.TryGetValue(r.UserId, out var u) || u.TimeStamp == null)
                return Newer;
            // Ids given to the device's new records reach it only by a download.
            if (u.IdsAssigned || r.TimeStamp < u.TimeStamp)
                return Older;
            return r.TimeStamp > u.TimeStamp ? Newer : UpToDate;
        }
    }

    public object Get(UserInfoRequest r, Member member)
    {
        lock (_users)
        {
            var own = _users.GetValueOrDefault(r?.UserId ?? "");
            var old = string.IsNullOrEmpty(r?.DeprecatedUserId) ? null : _users.GetValueOrDefault(r.DeprecatedUserId);
            if (own != null)
                own.IdsAssigned = false;
            var records = (old?.Items.Values ?? Enumerable.Empty<UserContentRecord>())
                .Concat(own?.Items.Values ?? Enumerable.Empty<UserContentRecord>()).OrderBy(x => x.Id).ToList();
            return new
            {
                TimeStamp = own?.TimeStamp?.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                UserContentData = records,
                UserInformation = own?.Info ?? (member == null ? null : JsonSerializer.SerializeToNode(new
                {
                    member.Name, VALMEMEXMembershipNumber = (string)member.Card?["Urn"], GPhCRegistrationNumber = (string)null,
                    AreaOfPractice = (string)null, DateOfRegistration = (DateTime?)null, Location = (string)null, member.Email,
                    VALMEMEXUserId = 0, CPDYear = (string)null, ActiveCPDYear = (string)null
                }))
            };
        }
    }

    /// <summary>Stores the posted records; records with no server id yet (0 or negative) get one.</summary>
    public Dictionary<int, int> Save(SaveUserDataRequest r)
    {
        var assigned = new Dictionary<int, int>();
        lock (_users)
        {
            if (!_users.TryGetValue(r.UserId, out var u))
                _users[r.UserId] = u = new UserRecords();
            foreach (var rec in r.UserContent ?? new())
            {
                if (rec.ArticleId == Guid.Empty) rec.ArticleId = null;
                if (rec.CpdGuid == Guid.Empty) rec.CpdGuid = null;
                rec.Content ??= rec.ContentType == "MCQ" ? new JsonObject() : new JsonArray();
                if (rec.Id <= 0)
                {
                    // The same new record sent again before the device learnt its id keeps the id it got.
                    var same = rec.CpdGuid == null ? null : u.Items.Values.FirstOrDefault(x => x.CpdGuid == rec.CpdGuid);
                    int id = same?.Id ?? ++_lastId;
                    assigned[rec.Id] = id;
                    rec.Id = id;
                    u.IdsAssigned = true;
                }
                _lastId = Math.Max(_lastId, rec.Id);
                u.Items[rec.Id] = rec;
            }
            if (r.UserInfo != null)
                u.Info = r.UserInfo;
            if (u.Items.Count > 0)
                u.TimeStamp = u.Items.Values.Max(x => x.UpdateDate);
        }
        return assigned;
    }
}
