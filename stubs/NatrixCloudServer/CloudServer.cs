// Stand-in for the NatrixCloud server: users, teams, jobs and blobs kept in memory and served as JSON
// over HTTP (HttpListener). Sign-in accepts the stand-in's own users; nothing is trained or compiled.
using System.Net;
using System.Text;

using MiveLia.Modules.NatrixCloud.Api;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NatrixCloudServer;

/// <summary>
/// Local HTTP server answering every call of the cloud client. Seeded with one team and the users
/// admin/admin (system administrator) and user/user.
/// </summary>
public class CloudServer : IDisposable
{
    class User
    {
        public string Name, Password;
        public bool Admin, Verified;
        public Guid? DefaultTeam;
        public Dictionary<Guid, TeamAccess> Teams = new();
        public DateTime Created = DateTime.UtcNow, Updated = DateTime.UtcNow;
        public DateTime? LastLogin;
    }

    class HttpError(HttpStatusCode status, string message) : Exception(message)
    {
        public HttpStatusCode Status { get; } = status;
    }

    readonly HttpListener _listener = new();
    readonly object _lock = new();
    readonly Dictionary<string, User> _users = new();
    readonly Dictionary<Guid, CloudTeam> _teams = new();
    readonly Dictionary<Guid, CloudJob> _jobs = new();
    readonly Dictionary<Guid, CloudBlob> _blobs = new();
    readonly Dictionary<Guid, byte[]> _data = new();
    readonly Dictionary<string, (string User, DateTime Expires)> _tokens = new();
    readonly Dictionary<string, (string User, DateTime Expires)> _refreshTokens = new();

    /// <param name="prefix">HttpListener prefix, e.g. http://localhost:5080/</param>
    public CloudServer(string prefix)
    {
        _listener.Prefixes.Add(prefix);
        var team = NewTeam("Local team", false, 5, 2, 1000, "admin");
        AddUser("admin", "admin", true, new() { [team.Id] = TeamAccess.Admin });
        AddUser("user", "user", false, new() { [team.Id] = TeamAccess.User });
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(Loop);
    }

    public void Dispose() => _listener.Close();

    async Task Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; } // closed
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            using var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            object result;
            lock (_lock) result = Route(context.Request, body.ToArray());

            var bytes = result switch
            {
                null => null,
                byte[] b => b,
                JToken t => Encoding.UTF8.GetBytes(t.ToString(Formatting.None)),
                _ => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)),
            };
            response.StatusCode = bytes == null ? 204 : 200;
            response.ContentType = result is byte[] ? "application/octet-stream" : "application/json";
            if (bytes != null) response.OutputStream.Write(bytes);
        }
        catch (Exception e)
        {
            response.StatusCode = (int)(e is HttpError h ? h.Status : HttpStatusCode.InternalServerError);
            response.OutputStream.Write(Encoding.UTF8.GetBytes(e.Message));
        }
        response.Close();
    }

    object Route(HttpListenerRequest request, byte[] body)
    {
        var s = request.Url!.AbsolutePath.Trim('/').Split('/');
        JObject json = body.Length > 0 && request.ContentType?.StartsWith("application/json") == true ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
        string query(string key) => request.QueryString[key];

        if (s[0] == "auth") return Auth(s[1], json, request);

        var me = Caller(request);
        switch (s[0], s.Length, request.HttpMethod)
        {
            // jobs
            case ("jobs", 1, "GET"):
                return _jobs.Values.Where(x => Sees(me, x.TeamId)).Select(x => x.Clone(query("model_status") == "true")).ToArray();
            case ("jobs", 1, "POST"):
                return CreateJob(me, json);
            case ("jobs", 2, "GET"):
                return Job(me, s[1]);
            case ("jobs", 2, "DELETE"):
                _jobs.Remove(Job(me, s[1]).Id);
                return null;
            case ("jobs", 2, "PATCH"):
            {
                var job = Job(me, s[1]);
                job.DisplayName = (string)json["display_name"];
                job.Description = (string)json["description"];
                return Touch(job);
            }
            case ("jobs", 3, "PUT") when s[2] == "status":
            {
                var job = Job(me, s[1]);
                job.Status = json["status"].ToObject<CloudJobStatus>();
                return Touch(job);
            }
            case ("jobs", 3, "PUT") when s[2] == "selected_model":
            {
                var job = Job(me, s[1]);
                job.SelectedModel = json.ToObject<SelectedCloudModel>();
                return Touch(job);
            }
            case ("jobs", 3, "POST") when s[2] == "touch":
                return Touch(Job(me, s[1]));

            // blobs
            case ("blobs", 1, "GET"):
                return _blobs.Values.Where(x => SeesBlob(me, x)).ToArray();
            case ("blobs", 1, "POST"):
            {
                Guid? team = query("team_id") is string t && Guid.TryParse(t, out var id) && id != Guid.Empty ? id : null;
                var blob = new CloudBlob { Id = Guid.NewGuid(), DisplayName = query("name"), CreatedUtc = DateTime.UtcNow, ExpiresUtc = DateTime.UtcNow.AddDays(14), Status = BlobStatus.Uploaded, Size = body.Length, TeamId = team, User = me.Name };
                _blobs[blob.Id] = blob;
                _data[blob.Id] = body;
                return new JObject { ["blob_id"] = blob.Id };
            }
            case ("blobs", 2, "GET"):
                return Blob(me, s[1]);
            case ("blobs", 2, "DELETE"):
                _blobs.Remove(Blob(me, s[1]).Id);
                return null;
            case ("blobs", 3, "GET") when s[2] == "data":
                return _data[Blob(me, s[1]).Id];

            // compilation: the stand-in compiles nothing, the result is the data sent
            case ("compile", 2, "POST"):
            {
                var id = Guid.NewGuid();
                _data[id] = body;
                return new JObject { ["id"] = id };
            }
            case ("compile", 3, "GET"):
                return _data.TryGetValue(Guid.Parse(s[2]), out var result) ? result : throw new HttpError(HttpStatusCode.NotFound, "No such compilation");

            // users
            case ("users", 1, "GET"):
                return new JArray(_users.Values.Where(x => me.Admin || x == me).Select(UserJson));
            case ("users", 1, "POST"):
            {
                Admin(me);
                var name = (string)json["username"];
                if (_users.ContainsKey(name)) throw new HttpError(HttpStatusCode.Conflict, $"User {name} exists");
                return UserJson(AddUser(name, (string)json["password"], (string)json["group"] == "admin", json["teams"].ToObject<Dictionary<Guid, TeamAccess>>(), (bool)json["verified"]));
            }
            case ("users", 2, "GET"):
                return UserJson(UserOf(me, s[1]));
            case ("users", 2, "DELETE"):
                Admin(me);
                _users.Remove(UserOf(me, s[1]).Name);
                return null;
            case ("users", 2, "PATCH"):
            {
                var user = UserOf(me, s[1]);
                if (json["password"] is { Type: JTokenType.String } p) user.Password = (string)p;
                if (me.Admin)
                {
                    if (json["default_team_id"] is { Type: JTokenType.String } d) user.DefaultTeam = d.ToObject<Guid>();
                    if (json["group"] is { Type: JTokenType.String } g) user.Admin = (string)g == "admin";
                    if (json["verified"] is { Type: JTokenType.Boolean } v) user.Verified = (bool)v;
                    if (json["teams"] is JObject teams) user.Teams = teams.ToObject<Dictionary<Guid, TeamAccess>>();
                }
                user.Updated = DateTime.UtcNow;
                return UserJson(user);
            }

            // teams
            case ("teams", 1, "GET"):
                return _teams.Values.Where(x => Sees(me, x.Id)).Select(x => TeamWithUsage(x, true)).ToArray();
            case ("teams", 1, "POST"):
            {
                Admin(me);
                // A null limit means no limit; null credits grant none.
                var team = NewTeam((string)json["name"], (bool)json["custom"], (int?)json["max_users"] ?? int.MaxValue, (int?)json["max_concurrent"] ?? int.MaxValue, (int?)json["credits"] ?? 0, me.Name);
                team.Invites = json["invites"]?.ToObject<string[]>() ?? [];
                return team;
            }
            case ("teams", 2, "GET"):
                return TeamWithUsage(Team(me, s[1]), query("usage") == "true");
            case ("teams", 2, "DELETE"):
                Admin(me);
                _teams.Remove(Team(me, s[1]).Id);
                return null;
            case ("teams", 2, "PATCH"):
            {
                var team = Team(me, s[1]);
                team.DisplayName = (string)json["name"];
                team.UpdatedUtc = DateTime.UtcNow;
                return team;
            }
            case ("teams", 3, "POST") when s[2] == "invites":
            {
                var team = Team(me, s[1]);
                team.Invites = team.Invites.Union(json["add"].ToObject<string[]>()).ToArray();
                return team;
            }
            case ("teams", 4, "DELETE") when s[2] == "invites":
            {
                var team = Team(me, s[1]);
                team.Invites = team.Invites.Where(x => x != Uri.UnescapeDataString(s[3])).ToArray();
                return team;
            }
            case ("teams", 3, "PUT") when s[2] == "subscription":
            {
                Admin(me);
                var sub = Team(me, s[1]).Subscription;
                sub.Custom = (bool)json["custom"];
                sub.MaxUsers = (int?)json["max_users"] ?? sub.MaxUsers;
                sub.MaxConcurrentJobs = (int?)json["max_concurrent"] ?? sub.MaxConcurrentJobs;
                sub.MonthlyCreditsQuota = (int?)json["max_compute"] ?? sub.MonthlyCreditsQuota;
                return Team(me, s[1]);
            }
            case ("teams", 3, "POST") when s[2] == "credits":
            {
                Admin(me);
                var team = Team(me, s[1]);
                team.Subscription.CreditUsage = [.. team.Subscription.CreditUsage, new CreditUsage { TimeUtc = DateTime.UtcNow, User = me.Name, Credits = (int)json["credits"] }];
                return team;
            }
        }
        throw new HttpError(HttpStatusCode.NotFound, $"No route {request.HttpMethod} {request.Url.AbsolutePath}");
    }

    /// <summary>
    /// login (user name and password), refresh (refresh token), impersonate (administrator's
    /// token, user name) and logout (refresh token).
    /// </summary>
    object Auth(string action, JObject json, HttpListenerRequest request)
    {
        string name;
        switch (action)
        {
            case "login":
                name = (string)json["username"];
                if (!_users.TryGetValue(name ?? "", out var user) || user.Password != (string)json["password"])
                    throw new HttpError(HttpStatusCode.Unauthorized, "Invalid user name or password");
                user.LastLogin = DateTime.UtcNow;
                break;
            case "refresh":
                if (!_refreshTokens.Remove((string)json["refresh_token"] ?? "", out var refresh) || refresh.Expires < DateTime.UtcNow)
                    throw new HttpError(HttpStatusCode.Unauthorized, "Sign in required");
                name = refresh.User;
                break;
            case "impersonate":
                Admin(Caller(request));
                name = UserOf(Caller(request), (string)json["username"]).Name;
                break;
            case "logout":
                _refreshTokens.Remove((string)json["refresh_token"] ?? "");
                return null;
            default:
                throw new HttpError(HttpStatusCode.NotFound, action);
        }

        var token = Guid.NewGuid().ToString("N");
        var expires = DateTime.UtcNow.AddHours(1);
        _tokens[token] = (name, expires);
        var result = new JObject { ["access_token"] = token, ["expires"] = expires, ["group"] = _users[name].Admin ? "admin" : "user" };
        if (action != "impersonate")
        {
            var refreshToken = Guid.NewGuid().ToString("N");
            _refreshTokens[refreshToken] = (name, DateTime.UtcNow.AddDays(30));
            result["refresh_token"] = refreshToken;
            result["refresh_expires"] = _refreshTokens[refreshToken].Expires;
        }
        return result;
    }

    User Caller(HttpListenerRequest request)
    {
        var header = request.Headers["Authorization"] ?? "";
        if (header.StartsWith("Bearer ") && _tokens.TryGetValue(header[7..], out var t) && t.Expires > DateTime.UtcNow && _users.TryGetValue(t.User, out var user))
            return user;
        throw new HttpError(HttpStatusCode.Unauthorized, "Invalid or expired token");
    }

    static void Admin(User me)
    {
        if (!me.Admin) throw new HttpError(HttpStatusCode.Forbidden, "Administrators only");
    }

    static bool Sees(User me, Guid teamId) => me.Admin || me.Teams.ContainsKey(teamId);

    static bool SeesBlob(User me, CloudBlob blob) => blob.TeamId is Guid team ? Sees(me, team) : me.Admin || blob.User == me.Name;

    static T Find<T>(Dictionary<Guid, T> items, string id, Func<T, bool> visible)
        => Guid.TryParse(id, out var key) && items.TryGetValue(key, out var item) && visible(item) ? item : throw new HttpError(HttpStatusCode.NotFound, $"{typeof(T).Name} {id} not found");

    CloudJob Job(User me, string id) => Find(_jobs, id, x => Sees(me, x.TeamId));

    CloudBlob Blob(User me, string id) => Find(_blobs, id, x => SeesBlob(me, x));

    CloudTeam Team(User me, string id) => Find(_teams, id, x => Sees(me, x.Id));

    User UserOf(User me, string name)
        => _users.TryGetValue(Uri.UnescapeDataString(name ?? ""), out var user) && (me.Admin || user == me) ? user : throw new HttpError(HttpStatusCode.NotFound, $"User {name} not found");

    static CloudJob Touch(CloudJob job)
    {
        job.UpdatedUtc = DateTime.UtcNow;
        return job;
    }

    CloudJob CreateJob(User me, JObject json)
    {
        var teamId = json["team_id"].ToObject<Guid>();
        if (!Sees(me, teamId)) throw new HttpError(HttpStatusCode.Forbidden, "Not a member of the team");
        var job = new CloudJob
        {
            Id = Guid.NewGuid(),
            DisplayName = (string)json["display_name"],
            Description = (string)json["description"],
            CreatedUtc = DateTime.UtcNow,
            UpdatedUtc = DateTime.UtcNow,
            ExpiresUtc = DateTime.UtcNow.AddDays(14),
            DatabaseBlobId = json["database"].ToObject<Guid>(),
            ModelRefBlobId = json["model_ref"].ToObject<Guid>(),
            Priority = (double)json["priority"],
            Status = CloudJobStatus.Pending,
            Symbols = json["symbols"]?.ToObject<string[]>() ?? [],
            TeamId = teamId,
            TeamName = _teams.TryGetValue(teamId, out var team) ? team.DisplayName : null,
            User = me.Name,
            WorkerTags = json["tags"]?.ToObject<string[]>() ?? [],
            Models = (json["models"]?.ToObject<string[]>() ?? []).ToDictionary(x => x, x => new CloudModel { Status = CloudJobStatus.Pending }),
        };
        _jobs[job.Id] = job;
        return job;
    }

    CloudTeam NewTeam(string name, bool custom, int maxUsers, int maxConcurrent, int credits, string by)
    {
        var team = new CloudTeam
        {
            Id = Guid.NewGuid(),
            DisplayName = name,
            CreatedUtc = DateTime.UtcNow,
            UpdatedUtc = DateTime.UtcNow,
            Invites = [],
            Subscription = new CloudSubscription
            {
                SubscriptionType = custom ? "custom" : "standard",
                Custom = custom,
                MaxUsers = maxUsers,
                MaxConcurrentJobs = maxConcurrent,
                MonthlyCreditsQuota = credits,
                CreditUsage = [new CreditUsage { TimeUtc = DateTime.UtcNow, User = by, Credits = credits }],
                Models = new CloudModelsSummary(),
            },
        };
        _teams[team.Id] = team;
        return team;
    }

    CloudTeam TeamWithUsage(CloudTeam team, bool usage)
    {
        var copy = team.Clone();
        if (usage)
        {
            var models = _jobs.Values.Where(x => x.TeamId == team.Id && x.Models != null).SelectMany(x => x.Models.Values).ToList();
            copy.Subscription.MemberCount = _users.Values.Count(x => x.Teams.ContainsKey(team.Id));
            copy.Subscription.TotalStorage = (long)_blobs.Values.Where(x => x.TeamId == team.Id).Sum(x => x.Size);
            copy.Subscription.Models = new CloudModelsSummary
            {
                Total = models.Count,
                Completed = models.Count(x => x.Status == CloudJobStatus.Completed),
                Failed = models.Count(x => x.Status == CloudJobStatus.Failed),
                Aborted = models.Count(x => x.Status == CloudJobStatus.Aborted),
                Running = models.Count(x => x.Status == CloudJobStatus.Started),
                Pending = models.Count(x => x.Status == CloudJobStatus.Pending),
            };
        }
        return copy;
    }

    User AddUser(string name, string password, bool admin, Dictionary<Guid, TeamAccess> teams, bool verified = true)
    {
        var user = new User { Name = name, Password = password, Admin = admin, Verified = verified, Teams = teams, DefaultTeam = teams.Keys.FirstOrDefault() };
        _users[name] = user;
        return user;
    }

    /// <summary>
    /// Written by hand: CloudUser's "group" converter only reads.
    /// </summary>
    JObject UserJson(User user) => new()
    {
        ["username"] = user.Name,
        ["verified"] = user.Verified,
        ["group"] = user.Admin ? "admin" : "user",
        ["teams"] = JArray.FromObject(user.Teams.Where(x => _teams.ContainsKey(x.Key)).Select(x => new CloudTeamMember
        {
            TeamId = x.Key,
            TeamName = _teams[x.Key].DisplayName,
            Access = x.Value,
            Stats = new CloudTeamMemberStats
            {
                CurrentJobs = _jobs.Values.Count(j => j.TeamId == x.Key && j.User == user.Name),
                StorageUsed = (long)_blobs.Values.Where(b => b.TeamId == x.Key && b.User == user.Name).Sum(b => b.Size),
            },
        })),
        ["created"] = user.Created,
        ["updated"] = user.Updated,
        ["last_login"] = user.LastLogin,
        ["default_team_id"] = user.DefaultTeam,
    };
}
