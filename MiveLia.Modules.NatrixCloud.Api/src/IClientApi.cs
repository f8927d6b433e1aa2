using Brirotra.Io;


using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MiveLia.Modules.NatrixCloud.Tests.IntegrationTests")]
[assembly: InternalsVisibleTo("MiveLia.Modules.NatrixCloud.Tests.UnitTests")]
namespace MiveLia.Modules.NatrixCloud.Api;

/// <summary>
/// NatrixCloud API version
/// </summary>
public interface IClientApi : IDisposable
{
    /// <summary>
    /// Cloud configuration used to create this client api
    /// </summary>
    ICloudConfig Config { get; }

    /// <summary>
    /// Gets the user DisplayName from <see cref="Config"/>.<see cref="Config.DisplayName"/>
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Gets the server baseuri from <see cref="Config"/>.<see cref="Config.BaseUri"/>
    /// </summary>
    string BaseUri { get; }

    /// <summary>
    /// Gets the account username from <see cref="Config"/>.<see cref="Config.UserName"/>
    /// </summary>
    string UserName { get; }

    /// <summary>
    /// Gets the account password from <see cref="Config"/>.<see cref="Config.Password"/>
    /// </summary>
    string Password { get; }

    /// <summary>
    /// Current token information.
    /// </summary>
    TokenInfo TokenInfo { get; }

    /// <summary>
    /// When set, the client is impersonating another user, see <see cref="LoggedInAsAdmin"/>.
    /// </summary>
    [MemberNotNullWhen(true, nameof(TokenInfo))]
    bool Impersonated { get; }

    /// <summary>
    /// Becomes <see langword="true"/> when impersonating a user, see <see cref="Impersonated"/>.
    /// </summary>
    bool LoggedInAsAdmin { get; }

    /// <summary>
    /// True when the tokeninfo member contains a valid token.
    /// </summary>
    /// <remarks>
    /// False if the token has expired, use <see cref="RefreshTokens"/> to refresh.
    /// </remarks>
    [MemberNotNullWhen(true, nameof(TokenInfo))]
    bool HasValidToken { get; }

    /// <summary>
    /// True when the token info contains a refresh token.
    /// </summary>
    [MemberNotNullWhen(true, nameof(TokenInfo))]
    bool HasValidRefreshToken { get; }

    /// <summary>
    /// Indicates that <see cref="RefreshTokens"/> will require username and password, tokeninfo may contain a refresh token, but it may have expired or been revoked.
    /// </summary>
    bool SignInRequired { get; }

    /// <summary>
    /// Compares the Uri and Username to determine if the current session is the same account as <paramref name="config"/>.
    /// </summary>
    /// <param name="config">An instance of cloudconfig.</param>
    /// <returns><see langword="true"/> if the uri and username for this instance is the same as the cloudconfig instance, otherwise <see langword="false"/>.</returns>
    bool IsConfiguredWith(ICloudConfig config);

    /// <summary>
    /// Initiates a new connection based on given credentials, but does not modify the state and there is no need to dispose it.
    /// This can be used to validate the credentials before creating a new session.
    /// </summary>
    /// <param name="username">Nocode username</param>
    /// <param name="password">Nocode password</param>
    /// <param name="server">Server, not the API server, the nocode server used for authentication. Should usually have a protocol.</param>
    Task<bool> TestConnection(string username, string password, string server);

    /// <summary>
    /// Refreshes the tokeninfo using the refresh token.
    /// </summary>
    /// <exception cref="NotSupportedException">When impersonating a user as administrator.</exception>
    Task RefreshTokens();

    /// <summary>
    /// Tries to provide a valid tokeninfo instance.
    /// </summary>
    /// <remarks>
    /// If the token is close to expiry, but still valid the token will be refreshed. If the refresh fails it will be ignored as the current token is still valid.
    /// <br/>
    /// If the token has expired or is close to expiry, the refresh token will be used to try to generate a new token.
    /// If the refresh token has expired a re-login will be performed.
    /// </remarks>
    /// <exception cref="TaskCanceledException">Task was cancelled (<see cref="OperationCanceledException.CancellationToken"/> will match the given cancellationtoken.</exception>
    /// <exception cref="OperationCanceledException">Task was cancelled (<see cref="OperationCanceledException.CancellationToken"/> will match the given cancellationtoken.</exception>
    /// <exception cref="InvalidOperationException">The client was not able to re-authenticate.</exception>
    /// <exception cref="NotSupportedException">Cannot re-authenticate while impersonating a user as administrator.</exception>

    Task Authenticate(bool forceRefresh = false);

    /// <summary>
    /// Determines if two client api instances are referring to the same account.
    /// </summary>
    /// <param name="other">Another client api instance.</param>
    /// <returns><see langword="true"/> if both instances refer to the same account, otherwise <see langword="false"/>.</returns>
    bool IsSameAccount(IClientApi other);

    /// <summary>
    /// If impersonating a user: Stop impersonating
    /// <br/>
    /// If not impersonating: Sign out from server and remove current tokens
    /// </summary>
    void SignOut();

    /// <summary>
    /// Model status is left out unless includeModelStatus is set, which keeps the default listing
    /// lighter.
    /// </summary>
    Task<CloudJob[]> GetJobList(bool includeModelStatus = false, CancellationToken cancellation = default);
    /// <summary>
    /// Returns null rather than throwing when the job cannot be obtained, so callers must handle a
    /// missing job.
    /// </summary>
    Task<CloudJob?> GetJob(Guid id, CancellationToken cancellation = default);
    /// <summary>
    /// The job refers to data already uploaded by id, so databaseBlobId and modelRefBlobId should
    /// come from UploadBlob first; null is returned if creation yields no job.
    /// </summary>
    Task<CloudJob?> CreateNewJob(string name, string description, Guid databaseBlobId, Guid modelRefBlobId, double priority, string[] symbols, string[]? models, Guid teamId, string jobVersion, CancellationToken cancellation = default, string[]? tags = null, bool gpuSelected = false, bool generatePreprocessedLabelTracks = false, bool generateVisualizer = false);
    Task DeleteJob(Guid jobId, CancellationToken cancellation = default);
    Task<CloudJob> UpdateJobNameAndDescription(Guid jobId, string name, string description, CancellationToken cancellation = default);
    /// <summary>
    /// Sets the job's status to a value from CloudJobStatus, and the job's updated state is
    /// returned.
    /// </summary>
    Task<CloudJob> UpdateJobStatus(Guid jobId, CloudJobStatus status, CancellationToken cancellation = default);
    Task<CloudJob> UpdateSelectedModel(Guid jobId, SelectedCloudModel selected, CancellationToken cancellation = default);
    /// <summary>
    /// Returns the job as stored after the touch, so callers can replace their cached copy.
    /// </summary>
    Task<CloudJob> TouchJob(Guid jobId, CancellationToken cancellation = default);

    Task<CloudBlob[]> GetBlobList(CancellationToken cancellation = default);
    Task<CloudBlob> GetBlob(Guid id, CancellationToken cancellation = default);
    Task DeleteBlob(Guid id, CancellationToken cancellation = default);
    /// <summary>
    /// Result may be null, so check it before reading; the caller owns and disposes any returned
    /// stream.
    /// </summary>
    Task<Stream?> DownloadBlob(Guid id, ProgressDelegate? progress = null, CancellationToken cancellation = default);
    /// <summary>
    /// closeStream decides whether the source stream is closed afterwards; the returned id is what
    /// CreateNewJob expects as a blob id.
    /// </summary>
    Task<Guid> UploadBlob(string name, Stream source, bool closeStream, Guid teamId, ProgressDelegate? progress = null, CancellationToken cancellation = default);
    /// <summary>
    /// Returns an id to pass to DownloadCompilationResult together with the same compiler target.
    /// </summary>
    Task<Guid> Compile(CompilerTarget compiler, Stream compilationData, bool closeStream, ProgressDelegate? progress = null, CancellationToken cancellation = default);
    /// <summary>
    /// Null when no result stream is available, so a completed download is not guaranteed.
    /// </summary>
    Task<Stream?> DownloadCompilationResult(Guid id, CompilerTarget compiler, ProgressDelegate? progress = null, CancellationToken cancellation = default);

    /// <summary>
    /// Looks users up by a string id, unlike jobs, blobs and teams, which use Guid.
    /// </summary>
    Task<CloudUser> GetUser(string userId, CancellationToken cancellation = default);
    Task<CloudUser[]> GetUserList(CancellationToken cancellation = default);
    /// <summary>
    /// Users are deleted by name, not by the id used in GetUser.
    /// </summary>
    Task DeleteUser(string userName, CancellationToken cancellation = default);
    /// <summary>
    /// Null is returned when the user is not created; teams maps each team id to the access level
    /// granted there.
    /// </summary>
    Task<CloudUser?> AddUser(string userName, string password, bool isSystemAdministrator, bool isVerified, IReadOnlyDictionary<Guid, TeamAccess> teams, CancellationToken cancellation = default);

    /// <summary>
    /// Updates a user
    /// </summary>
    /// <param name="userName">Username who's account should be updated, must match the name of the logged in user if not a system administrator.</param>
    /// <param name="password">New password, optional.</param>
    /// <param name="defaultTeamId">New default team, optional and ignored unless user is a system administrator.</param>
    /// <param name="isSystemAdministrator">New administrator state, optional, ignored if equal to current state or the user is not a system administrator.</param>
    /// <param name="isVerified">New isVerified property, optional, ignored if equal to current state or the user is not a system administrator.</param>
    /// <param name="teams">Team list, optional, ignored if equal to current user team list or the user is not a system administrator.</param>
    Task<CloudUser> UpdateUser(string userName, string? password = null, Guid? defaultTeamId = null, bool? isSystemAdministrator = null, bool? isVerified = null, IReadOnlyDictionary<Guid, TeamAccess>? teams = null, CancellationToken cancellation = default);

    /// <summary>
    /// Null limits leave the value unset; invites holds user names and expires is optional.
    /// </summary>
    Task<CloudTeam?> CreateTeam(string teamName, bool isCustomPlan, int? maxUsers, int? maxConcurrent, int? credits, string[]? invites = null, DateTime? expires = null, CancellationToken cancellation = default);
    Task DeleteTeam(Guid teamId, CancellationToken cancellation = default);
    Task<CloudTeam[]> GetTeamList(CancellationToken cancellation = default);

    /// <summary>
    /// Gets information about a given team.
    /// </summary>
    /// <remarks>
    /// The usage metrics are expensive to calculate, so callers should consider if they are necessary or not.
    /// </remarks>
    Task<CloudTeam> GetTeam(Guid teamId, bool includeUsageMetrics, CancellationToken cancellation = default);
    /// <summary>
    /// Each team update returns the team as stored afterwards, so callers should use that copy.
    /// </summary>
    Task<CloudTeam> SetTeamName(Guid teamId, string newName, CancellationToken cancellation = default);

    Task<CloudTeam> AddTeamInvites(Guid teamId, string[] add, CancellationToken cancellation = default);
    /// <summary>
    /// Removes a single user name, while AddTeamInvites takes several.
    /// </summary>
    Task<CloudTeam> RemoveTeamInvites(Guid teamId, string username, CancellationToken cancellation = default);

    /// <summary>
    /// Null limits leave those settings unset, whatever isCustomPlan is.
    /// </summary>
    Task<CloudTeam> SetTeamSubscription(Guid teamId, bool isCustomPlan, int? maxUsers = null, int? maxConcurrentJobs = null, int? monthlyCreditsQuota = null, CancellationToken cancellation = default);
    /// <summary>
    /// Credits are added to the team's balance rather than replacing it.
    /// </summary>
    Task<CloudTeam> AddTeamCredits(Guid teamId, int credits, CancellationToken cancellation = default);

}
