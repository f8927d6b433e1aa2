/*
 * Talks to the cloud service over HTTP with JSON bodies, keeping an access token and a refresh
 * token per client. Public calls go through Call, Upload or Download, which all go through
 * Request; Request runs Authenticate first, which reuses a valid access token, else gets one
 * through the administrator's session when impersonating, else tries the refresh token, else signs
 * in with user name and password. SignIn and ReadTokens store the tokens that later requests send
 * as a bearer header. Failed statuses become CloudClientException; GetJob and Download turn Not
 * Found into null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Brirotra.Io;

using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.Helpers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiveLia.Modules.NatrixCloud.Services;

/// <summary>
/// HTTP client of the cloud service. Every call authenticates first (token, then refresh token, then
/// user name and password) and sends a bearer token; failures throw <see cref="CloudClientException"/>
/// with the HTTP status.
/// </summary>
internal class RestClient : IClientApi
{
    /// <summary>
    /// Built once per client with the server as base address; every relative path below resolves
    /// against it.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Set only by the impersonation constructor; when present, tokens come from the
    /// administrator's session instead of a sign-in.
    /// </summary>
    private readonly IClientApi? _administrator;
    private readonly string _userName;
    /// <summary>
    /// Null before sign-in, after a failed sign-in or refresh, and after SignOut.
    /// </summary>
    private TokenInfo? _tokenInfo;
    /// <summary>
    /// Loaded from and saved through RefreshTokenExtensions; dropped when the server rejects it or
    /// on SignOut.
    /// </summary>
    private RefreshTokenInfo? _refreshTokenInfo;

    /// <summary>
    /// Client of a stored configuration; a refresh token saved by an earlier session is picked up.
    /// </summary>
    public RestClient(ICloudConfig config) : this(config.DisplayName, config.BaseUri, config.UserName)
    {
        Config = config;
        // Picks up the token saved for this user and server, so Authenticate can skip the password
        // while it is still valid.
        _refreshTokenInfo = RefreshTokenExtensions.ReadRefreshToken(UserName, BaseUri);
    }

    /// <summary>
    /// Client without configuration, used to test credentials.
    /// </summary>
    public RestClient(string displayName, string server, string userName)
    {
        DisplayName = displayName;
        BaseUri = server;
        _userName = userName;
        // Trimming and then adding one slash makes a server such as ".../api" become ".../api/",
        // so "auth/login" resolves below api; without the trailing slash the last segment would be
        // replaced.
        _http = new HttpClient { BaseAddress = new Uri(server.TrimEnd('/') + "/") };
    }

    /// <summary>
    /// Client acting as <paramref name="user"/> through an administrator's session.
    /// </summary>
    public RestClient(IClientApi administrator, string user) : this(administrator.DisplayName, administrator.BaseUri, user)
    {
        _administrator = administrator;
        // Password comes from the administrator's configuration, while UserName stays the
        // impersonated user passed in.
        Config = administrator.Config;
    }

    public ICloudConfig Config { get; }
    public string DisplayName { get; }
    public string BaseUri { get; }
    /// <summary>
    /// The constructor's user name wins over the configuration's; empty when neither is set.
    /// </summary>
    public string UserName => _userName ?? Config?.UserName ?? "";
    public string Password => Config?.Password ?? "";
    public TokenInfo TokenInfo => _tokenInfo;
    public bool Impersonated => _administrator != null;
    /// <summary>
    /// An impersonating client reports the administrator's rights; otherwise the group of the last
    /// token decides, false without one.
    /// </summary>
    public bool LoggedInAsAdmin => Impersonated ? _administrator.LoggedInAsAdmin : _tokenInfo?.IsAdmin ?? false;
    public bool HasValidToken => _tokenInfo != null && !_tokenInfo.HasExpired();
    public bool HasValidRefreshToken => _refreshTokenInfo != null && !_refreshTokenInfo.HasExpired();
    /// <summary>
    /// True only when neither token is usable, so a direct client would have to sign in with user
    /// name and password.
    /// </summary>
    public bool SignInRequired => !HasValidToken && !HasValidRefreshToken;

    /// <summary>
    /// Both server and user name are compared ignoring case; the password is not compared.
    /// </summary>
    public bool IsConfiguredWith(ICloudConfig config)
        => string.Equals(BaseUri, config.BaseUri, StringComparison.OrdinalIgnoreCase) && string.Equals(UserName, config.UserName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A direct and an impersonated client of the same user and server count as different accounts.
    /// </summary>
    public bool IsSameAccount(IClientApi other)
        => string.Equals(BaseUri, other.BaseUri, StringComparison.OrdinalIgnoreCase) && string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase) && Impersonated == other.Impersonated;

    /// <summary>
    /// Uses its own HttpClient and only the status of the login answer; this client's tokens are
    /// neither read nor changed.
    /// </summary>
    public async Task<bool> TestConnection(string username, string password, string server)
    {
        using var http = new HttpClient { BaseAddress = new Uri(server.TrimEnd('/') + "/") };
        using var response = await http.PostAsync("auth/login", Json(new JObject { ["username"] = username, ["password"] = password }));
        return response.IsSuccessStatusCode;
    }

    public async Task RefreshTokens()
    {
        // Impersonated clients are re-authenticated through the administrator instead.
        if (Impersonated) throw new NotSupportedException("Cannot refresh tokens while impersonating a user.");
        // A missing refresh token is sent as JSON null; a failing answer throws
        // CloudClientException from Send.
        await SignIn("auth/refresh", new JObject { ["refresh_token"] = _refreshTokenInfo?.Token });
    }

    public async Task Authenticate(bool forceRefresh = false)
    {
        // forceRefresh skips this shortcut, so a token can be replaced before it expires.
        if (HasValidToken && !forceRefresh) return;

        if (Impersonated)
        {
            // The administrator needs a valid token first, as its bearer token authorises the
            // impersonation request.
            await _administrator.Authenticate();
            var request = new HttpRequestMessage(HttpMethod.Post, "auth/impersonate") { Content = Json(new JObject { ["username"] = UserName }) };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _administrator.TokenInfo.Token);
            // The returned tokens become this client's, so later requests act as the impersonated
            // user.
            ReadTokens(await Send(request, CancellationToken.None));
            return;
        }

        // Tried before the password, so a saved refresh token can sign in without stored
        // credentials.
        if (HasValidRefreshToken)
        {
            try
            {
                await RefreshTokens();
                return;
            }
            catch (CloudClientException)
            {
                // Revoked or expired on the server: sign in with the password below.
                _refreshTokenInfo = null;
            }
        }

        // Reached when neither token worked; missing credentials throw before any request is sent.
        if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
        {
            throw new InvalidOperationException("Sign in required. Please specify user name and password.");
        }

        await SignIn("auth/login", new JObject { ["username"] = UserName, ["password"] = Password });
    }

    public void SignOut()
    {
        // Only a direct client with a refresh token asks the server to revoke it and deletes the
        // saved copy; an impersonating client just forgets its tokens.
        if (!Impersonated && _refreshTokenInfo != null)
        {
            try
            {
                // Sent synchronously with its status ignored; only HttpRequestException is caught,
                // so any other exception leaves before the saved token is deleted.
                using var response = _http.Send(new HttpRequestMessage(HttpMethod.Post, "auth/logout") { Content = Json(new JObject { ["refresh_token"] = _refreshTokenInfo.Token }) });
            }
            catch (HttpRequestException)
            {
                // Server unreachable: the tokens are dropped here all the same.
            }
            RefreshTokenExtensions.DeleteRefreshToken(UserName, BaseUri);
        }

        // With both tokens gone, the next Authenticate has to sign in with the password again.
        _tokenInfo = null;
        _refreshTokenInfo = null;
    }

    /// <summary>
    /// Disposes only this client's HttpClient; an administrator client is left alone.
    /// </summary>
    public void Dispose() => _http.Dispose();

    public Task<CloudJob[]> GetJobList(bool includeModelStatus = false, CancellationToken cancellation = default)
        => Call<CloudJob[]>(HttpMethod.Get, $"jobs?model_status={(includeModelStatus ? "true" : "false")}", null, cancellation);

    /// <summary>
    /// Not Found becomes null; any other failed status still throws.
    /// </summary>
    public async Task<CloudJob?> GetJob(Guid id, CancellationToken cancellation = default)
    {
        try
        {
            return await Call<CloudJob>(HttpMethod.Get, $"jobs/{id}", null, cancellation);
        }
        catch (CloudClientException e) when (e.HttpStatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    /// <summary>
    /// Null symbols become an empty array, while null models and tags are written as JSON null.
    /// </summary>
    public Task<CloudJob?> CreateNewJob(string name, string description, Guid databaseBlobId, Guid modelRefBlobId, double priority, string[] symbols, string[]? models, Guid teamId, string jobVersion, CancellationToken cancellation = default, string[]? tags = null, bool gpuSelected = false, bool generatePreprocessedLabelTracks = false, bool generateVisualizer = false)
        => Call<CloudJob?>(HttpMethod.Post, "jobs", new JObject
        {
            ["display_name"] = name,
            ["description"] = description,
            ["database"] = databaseBlobId,
            ["model_ref"] = modelRefBlobId,
            ["priority"] = priority,
            ["symbols"] = new JArray(symbols ?? []),
            ["models"] = models == null ? null : new JArray(models),
            ["team_id"] = teamId,
            ["version"] = jobVersion,
            ["tags"] = tags == null ? null : new JArray(tags),
            ["gpu"] = gpuSelected,
            ["generate_preprocessed_label_tracks"] = generatePreprocessedLabelTracks,
            ["generate_visualizer"] = generateVisualizer,
        }, cancellation);

    /// <summary>
    /// Call&lt;object&gt; is used only for its authentication and status checks; any answer body is
    /// discarded.
    /// </summary>
    public Task DeleteJob(Guid jobId, CancellationToken cancellation = default)
        => Call<object>(HttpMethod.Delete, $"jobs/{jobId}", null, cancellation);

    public Task<CloudJob> UpdateJobNameAndDescription(Guid jobId, string name, string description, CancellationToken cancellation = default)
        => Call<CloudJob>(HttpMethod.Patch, $"jobs/{jobId}", new JObject { ["display_name"] = name, ["description"] = description }, cancellation);

    /// <summary>
    /// The status is sent as the enum member's name, not its number.
    /// </summary>
    public Task<CloudJob> UpdateJobStatus(Guid jobId, CloudJobStatus status, CancellationToken cancellation = default)
        => Call<CloudJob>(HttpMethod.Put, $"jobs/{jobId}/status", new JObject { ["status"] = status.ToString() }, cancellation);

    /// <summary>
    /// The whole SelectedCloudModel is serialised with Newtonsoft's default settings, so its
    /// property names and attributes decide the JSON keys.
    /// </summary>
    public Task<CloudJob> UpdateSelectedModel(Guid jobId, SelectedCloudModel selected, CancellationToken cancellation = default)
        => Call<CloudJob>(HttpMethod.Put, $"jobs/{jobId}/selected_model", JObject.FromObject(selected), cancellation);

    public Task<CloudJob> TouchJob(Guid jobId, CancellationToken cancellation = default)
        => Call<CloudJob>(HttpMethod.Post, $"jobs/{jobId}/touch", null, cancellation);

    public Task<CloudBlob[]> GetBlobList(CancellationToken cancellation = default)
        => Call<CloudBlob[]>(HttpMethod.Get, "blobs", null, cancellation);

    public Task<CloudBlob> GetBlob(Guid id, CancellationToken cancellation = default)
        => Call<CloudBlob>(HttpMethod.Get, $"blobs/{id}", null, cancellation);

    public Task DeleteBlob(Guid id, CancellationToken cancellation = default)
        => Call<object>(HttpMethod.Delete, $"blobs/{id}", null, cancellation);

    public Task<Stream?> DownloadBlob(Guid id, ProgressDelegate? progress = null, CancellationToken cancellation = default)
        => Download($"blobs/{id}/data", progress, cancellation);

    public async Task<Guid> UploadBlob(string name, Stream source, bool closeStream, Guid teamId, ProgressDelegate? progress = null, CancellationToken cancellation = default)
    {
        // The name is escaped as query data, so "a b&c" becomes "a%20b%26c" and cannot split the
        // query; the answer must carry blob_id.
        var result = await Upload($"blobs?name={Uri.EscapeDataString(name)}&team_id={teamId}", source, closeStream, progress, cancellation);
        return result["blob_id"].ToObject<Guid>();
    }

    public async Task<Guid> Compile(CompilerTarget compiler, Stream compilationData, bool closeStream, ProgressDelegate? progress = null, CancellationToken cancellation = default)
    {
        // The compiler's enum name becomes a path segment; the returned id is the one
        // DownloadCompilationResult fetches.
        var result = await Upload($"compile/{compiler}", compilationData, closeStream, progress, cancellation);
        return result["id"].ToObject<Guid>();
    }

    public Task<Stream?> DownloadCompilationResult(Guid id, CompilerTarget compiler, ProgressDelegate? progress = null, CancellationToken cancellation = default)
        => Download($"compile/{compiler}/{id}", progress, cancellation);

    /// <summary>
    /// User ids are escaped as path data, so a slash in them stays inside the segment as %2F.
    /// </summary>
    public Task<CloudUser> GetUser(string userId, CancellationToken cancellation = default)
        => Call<CloudUser>(HttpMethod.Get, $"users/{Uri.EscapeDataString(userId)}", null, cancellation);

    public Task<CloudUser[]> GetUserList(CancellationToken cancellation = default)
        => Call<CloudUser[]>(HttpMethod.Get, "users", null, cancellation);

    public Task DeleteUser(string userName, CancellationToken cancellation = default)
        => Call<object>(HttpMethod.Delete, $"users/{Uri.EscapeDataString(userName)}", null, cancellation);

    /// <summary>
    /// The admin flag maps to the group "admin" or "user"; teams becomes an object keyed by team
    /// id.
    /// </summary>
    public Task<CloudUser?> AddUser(string userName, string password, bool isSystemAdministrator, bool isVerified, IReadOnlyDictionary<Guid, TeamAccess> teams, CancellationToken cancellation = default)
        => Call<CloudUser?>(HttpMethod.Post, "users", new JObject
        {
            ["username"] = userName,
            ["password"] = password,
            ["group"] = isSystemAdministrator ? "admin" : "user",
            ["verified"] = isVerified,
            ["teams"] = JObject.FromObject(teams),
        }, cancellation);

    /// <summary>
    /// Every key is written; parameters left null go out as JSON null.
    /// </summary>
    public Task<CloudUser> UpdateUser(string userName, string? password = null, Guid? defaultTeamId = null, bool? isSystemAdministrator = null, bool? isVerified = null, IReadOnlyDictionary<Guid, TeamAccess>? teams = null, CancellationToken cancellation = default)
        => Call<CloudUser>(HttpMethod.Patch, $"users/{Uri.EscapeDataString(userName)}", new JObject
        {
            ["password"] = password,
            ["default_team_id"] = defaultTeamId,
            ["group"] = isSystemAdministrator == null ? null : isSystemAdministrator.Value ? "admin" : "user",
            ["verified"] = isVerified,
            ["teams"] = teams == null ? null : JObject.FromObject(teams),
        }, cancellation);

    /// <summary>
    /// Limits, credits, invites and expiry that are not given are written as JSON null.
    /// </summary>
    public Task<CloudTeam?> CreateTeam(string teamName, bool isCustomPlan, int? maxUsers, int? maxConcurrent, int? credits, string[]? invites = null, DateTime? expires = null, CancellationToken cancellation = default)
        => Call<CloudTeam?>(HttpMethod.Post, "teams", new JObject
        {
            ["name"] = teamName,
            ["custom"] = isCustomPlan,
            ["max_users"] = maxUsers,
            ["max_concurrent"] = maxConcurrent,
            ["credits"] = credits,
            ["invites"] = invites == null ? null : new JArray(invites),
            ["expires"] = expires,
        }, cancellation);

    public Task DeleteTeam(Guid teamId, CancellationToken cancellation = default)
        => Call<object>(HttpMethod.Delete, $"teams/{teamId}", null, cancellation);

    public Task<CloudTeam[]> GetTeamList(CancellationToken cancellation = default)
        => Call<CloudTeam[]>(HttpMethod.Get, "teams", null, cancellation);

    public Task<CloudTeam> GetTeam(Guid teamId, bool includeUsageMetrics, CancellationToken cancellation = default)
        => Call<CloudTeam>(HttpMethod.Get, $"teams/{teamId}?usage={(includeUsageMetrics ? "true" : "false")}", null, cancellation);

    public Task<CloudTeam> SetTeamName(Guid teamId, string newName, CancellationToken cancellation = default)
        => Call<CloudTeam>(HttpMethod.Patch, $"teams/{teamId}", new JObject { ["name"] = newName }, cancellation);

    public Task<CloudTeam> AddTeamInvites(Guid teamId, string[] add, CancellationToken cancellation = default)
        => Call<CloudTeam>(HttpMethod.Post, $"teams/{teamId}/invites", new JObject { ["add"] = new JArray(add) }, cancellation);

    public Task<CloudTeam> RemoveTeamInvites(Guid teamId, string username, CancellationToken cancellation = default)
        => Call<CloudTeam>(HttpMethod.Delete, $"teams/{teamId}/invites/{Uri.EscapeDataString(username)}", null, cancellation);

    /// <summary>
    /// The monthly quota is sent under the key max_compute.
    /// </summary>
    public Task<CloudTeam> SetTeamSubscription(Guid teamId, bool isCustomPlan, int? maxUsers = null, int? maxConcurrentJobs = null, int? monthlyCreditsQuota = null, CancellationToken cancellation = default)
        => Call<CloudTeam>(HttpMethod.Put, $"teams/{teamId}/subscription", new JObject
        {
            ["custom"] = isCustomPlan,
            ["max_users"] = maxUsers,
            ["max_concurrent"] = maxConcurrentJobs,
            ["max_compute"] = monthlyCreditsQuota,
        }, cancellation);

    public Task<CloudTeam> AddTeamCredits(Guid teamId, int credits, CancellationToken cancellation = default)
        => Call<CloudTeam>(HttpMethod.Post, $"teams/{teamId}/credits", new JObject { ["credits"] = credits }, cancellation);

    /// <summary>
    /// Compact UTF-8 JSON with the application/json content type, used for every request body.
    /// </summary>
    private static StringContent Json(JObject body) => new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");

    /// <summary>
    /// Signs in (or refreshes) and keeps the tokens; the refresh token is saved for the next
    /// session where the platform can protect it.
    /// </summary>
    private async Task SignIn(string path, JObject body)
    {
        try
        {
            ReadTokens(await Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = Json(body) }, CancellationToken.None));
        }
        catch (Exception)
        {
            // A failed sign-in or refresh drops the access token, so HasValidToken turns false,
            // and the error still reaches the caller.
            _tokenInfo = null;
            throw;
        }

        if (OperatingSystem.IsWindows())
        {
            // This is the refresh token ReadTokens just set, or the earlier one when the answer
            // carried none.
            _refreshTokenInfo.SaveRefreshToken();
        }
    }

    private void ReadTokens(JObject tokens)
    {
        // The answer must carry access_token and expires; the expiry is stored in UTC and the
        // group "admin" sets the admin flag.
        _tokenInfo = new TokenInfo((string)tokens["access_token"], tokens["expires"].ToObject<DateTime>().ToUniversalTime(), (string)tokens["group"] == "admin");
        // An answer without a refresh token keeps the previous one in use.
        if (tokens["refresh_token"] != null)
        {
            _refreshTokenInfo = new RefreshTokenInfo((string)tokens["refresh_token"], tokens["refresh_expires"].ToObject<DateTime>().ToUniversalTime(), BaseUri, UserName);
        }
    }

    /// <summary>
    /// Sends without a bearer header, which the auth endpoints use; the impersonation request sets
    /// its own.
    /// </summary>
    private async Task<JObject> Send(HttpRequestMessage request, CancellationToken cancellation)
    {
        using (request)
        using (var response = await _http.SendAsync(request, cancellation))
        {
            var text = await response.Content.ReadAsStringAsync(cancellation);
            if (!response.IsSuccessStatusCode)
            {
                // The server's body text is the message when present, otherwise the status reason
                // phrase.
                throw new CloudClientException(string.IsNullOrEmpty(text) ? response.ReasonPhrase : text, response.StatusCode);
            }
            // A successful answer must be a JSON object; an empty body throws from JObject.Parse.
            return JObject.Parse(text);
        }
    }

    /// <summary>
    /// Authenticates, sends the request with the bearer token and throws for a failed status.
    /// </summary>
    private async Task<HttpResponseMessage> Request(HttpMethod method, string path, HttpContent? content, CancellationToken cancellation)
    {
        // Runs before every authorised call, so an expired token is renewed without the caller
        // asking.
        await Authenticate();
        using var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenInfo.Token);
        // On success the response is not disposed here; the caller owns it and disposes it after
        // reading.
        var response = await _http.SendAsync(request, cancellation);
        if (!response.IsSuccessStatusCode)
        {
            var text = await response.Content.ReadAsStringAsync(cancellation);
            // The body is read before disposing, so the exception can carry the server's text.
            response.Dispose();
            throw new CloudClientException(string.IsNullOrEmpty(text) ? response.ReasonPhrase : text, response.StatusCode);
        }
        return response;
    }

    private async Task<T> Call<T>(HttpMethod method, string path, JObject? body, CancellationToken cancellation)
    {
        // A null body sends no content, as for the GET and DELETE calls.
        using var response = await Request(method, path, body == null ? null : Json(body), cancellation);
        var text = await response.Content.ReadAsStringAsync(cancellation);
        // An empty answer yields default(T), which is null for the reference types used here.
        return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text);
    }

    private async Task<JObject> Upload(string path, Stream source, bool closeStream, ProgressDelegate? progress, CancellationToken cancellation)
    {
        try
        {
            progress?.Invoke("Uploading", 0);
            // Read into memory: a StreamContent would close the source with the request.
            using var data = new MemoryStream();
            // Copies from the stream's current position to its end.
            await source.CopyToAsync(data, cancellation);
            using var content = new ByteArrayContent(data.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using var response = await Request(HttpMethod.Post, path, content, cancellation);
            // Progress only goes from 0 to 1; nothing is reported during the transfer.
            progress?.Invoke("Uploaded", 1);
            return JObject.Parse(await response.Content.ReadAsStringAsync(cancellation));
        }
        finally
        {
            // The caller's stream is closed only when closeStream asks for it, also when the
            // upload fails.
            if (closeStream) source.Close();
        }
    }

    /// <summary>
    /// Reads the whole response into memory; null when the server has no such data.
    /// </summary>
    private async Task<Stream?> Download(string path, ProgressDelegate? progress, CancellationToken cancellation)
    {
        try
        {
            progress?.Invoke("Downloading", 0);
            using var response = await Request(HttpMethod.Get, path, null, cancellation);
            // The whole body is buffered, so the returned stream stays readable after the response
            // is disposed.
            var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellation));
            progress?.Invoke("Downloaded", 1);
            return stream;
        }
        catch (CloudClientException e) when (e.HttpStatusCode == HttpStatusCode.NotFound)
        {
            // Not Found gives null without the "Downloaded" progress; cancellation and other
            // failures still throw.
            return null;
        }
    }
}
