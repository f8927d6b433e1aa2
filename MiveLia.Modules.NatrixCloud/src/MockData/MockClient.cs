/*
 * Serves the cloud client API from in-memory tables of users, jobs, teams and blobs, which are
 * read once from a JSON database file when the object is built; blob contents are files in a
 * BlobData folder next to that database. Almost every public operation first awaits Authenticate,
 * which checks the credential properties against one shared password and the loaded user table,
 * then issues a short-lived token. That token's admin flag decides which records a call may see or
 * change, and non-admins are limited to the teams in their own membership list. Changing any
 * credential property drops the token, so the next call authenticates again. Most reads return
 * clones, while updates change the stored records in place.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.Helpers;
using Brirotra.Io;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using Drarelix.Natrix.Utils;


namespace MiveLia.Modules.NatrixCloud.MockData
{
    internal class MockClient : IClientApi, IDisposable
    {
        /// <summary>
        /// Every account in the user table signs in with this one value; TestConnection and
        /// Authenticate compare against it and against no per-user secret.
        /// </summary>
        const string SHARED_PASSWORD = "password"; // Everyone gets the same password

        /// <summary>
        /// Path of the JSON database, and also the anchor for the BlobData folder that DownloadBlob
        /// and UploadBlob use; a relative path resolves against the process working directory.
        /// </summary>
        string _databaseFile;

        string _displayName;
        string _baseUri;
        string _userName;
        string _password;

        /// <summary>
        /// Users are keyed by Login, the same key UserName is looked up with; jobs, teams and blobs
        /// are keyed by their Id.
        /// </summary>
        Dictionary<string, CloudUser> _users;
        Dictionary<Guid, CloudJob> _jobs;
        Dictionary<Guid, CloudTeam> _teams;
        Dictionary<Guid, CloudBlob> _blobs;

        /// <summary>
        /// Current access token; null means not signed in. The credential setters and a failed
        /// Authenticate reset it to null.
        /// </summary>
        TokenInfo _tokenInfo;
        /// <summary>
        /// Read only through HasValidRefreshToken, which SignInRequired combines with
        /// HasValidToken.
        /// </summary>
        RefreshTokenInfo _refreshTokenInfo;

        /// <summary>
        /// Each credential setter clears the token only when the value really changes, so assigning
        /// the same value again keeps the current session.
        /// </summary>
        public string DisplayName 
        { 
            get => _displayName; 
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    _tokenInfo = null; // must re-authenticate after change
                }
            }
        }
        public string BaseUri 
        { 
            get => _baseUri; 
            set
            {
                if (_baseUri != value)
                {
                    _baseUri = value;
                    _tokenInfo = null; // must re-authenticate after change
                }
            }
        }
        public string UserName 
        { 
            get => _userName; 
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    _tokenInfo = null; // must re-authenticate after change
                }
            }
        }
        public string Password 
        { 
            get => _password; 
            set
            {
                if (_password != value)
                {
                    _password = value;
                    _tokenInfo = null; // must re-authenticate after change
                }
            }
        }
        public TokenInfo TokenInfo { get; }
        public bool Impersonated { get; }
        /// <summary>
        /// False while no token exists; otherwise it is the user's admin flag as copied when the
        /// token was issued, so a later change to that flag takes effect only with a new token.
        /// </summary>
        public bool LoggedInAsAdmin => _tokenInfo?.IsAdmin ?? false;
        public bool HasValidToken => _tokenInfo != null && !_tokenInfo.HasExpired();
        public bool HasValidRefreshToken => _refreshTokenInfo != null && !_refreshTokenInfo.HasExpired();

        /// <summary>
        /// True only when neither the access token nor the refresh token is still usable.
        /// </summary>
        public bool SignInRequired => !HasValidToken && !HasValidRefreshToken;

        ICloudConfig IClientApi.Config => throw new NotImplementedException();

        /// <summary>
        /// The file is read synchronously during construction, so a missing file or invalid JSON
        /// throws from the constructor.
        /// </summary>
        public MockClient(string database = "../../../MiveLia.CloudModule/MockData/Database.json")
        {
            _databaseFile = database;
            LoadFromDisk();
        }

        /// <summary>
        /// Each top-level array is deserialized item by item and indexed; ToDictionary throws if
        /// the file holds two users with the same Login or two records with the same Id, and a
        /// missing section makes SelectToken return null so Select throws.
        /// </summary>
        private void LoadFromDisk()
        {
            string json = File.ReadAllText(_databaseFile);
            JObject cloudData = JObject.Parse(json);

            _users = cloudData.SelectToken("users")
                .Select(x => x.ToObject<CloudUser>())
                .ToDictionary(x => x.Login);

            _jobs = cloudData.SelectToken("jobs")
                .Select(x => x.ToObject<CloudJob>())
                .ToDictionary(x => x.Id);

            _teams = cloudData.SelectToken("teams")
                .Select(x => x.ToObject<CloudTeam>())
                .ToDictionary(x => x.Id);

            _blobs = cloudData.SelectToken("blobs")
                .Select(x => x.ToObject<CloudBlob>())
                .ToDictionary(x => x.Id);
        }

        private void SaveToDisk()
        {
        }

        /// <summary>
        /// Only checks that the name exists and the password matches the shared value; the server
        /// argument plays no part and no token is issued, so this does not sign the client in.
        /// </summary>
        public async Task<bool> TestConnection(string username, string password, string server)
        {
            return _users.ContainsKey(username) && password == SHARED_PASSWORD;
        }

        /// <summary>
        /// Turns any Authenticate failure into false; by then Authenticate has already cleared the
        /// token.
        /// </summary>
        public async Task<bool> TryRefreshToken()
        {
            try
            {
                await Authenticate();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as TryRefreshToken except that failures propagate to the caller.
        /// </summary>
        public async Task RefreshTokens()
        {
            await Authenticate();
        }

        /// <summary>
        /// Checks run in this order: missing credentials, then the shared password, then the token.
        /// The password is checked on every call even while a token is valid. A new token is made
        /// only when none is valid, and it lasts 40 seconds: a token issued at time T is reused
        /// until T+40s, and the first call after that issues a fresh one.
        /// </summary>
        public async Task Authenticate(bool forceRefresh = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
                {
                    throw new AuthenticationException("Credentials are missing. Please specify username and password.");
                }

                if (Password != SHARED_PASSWORD)
                {
                    throw new AuthenticationException("Invalid password");
                }

                if (!HasValidToken)
                {
                    if (_users.TryGetValue(UserName, out CloudUser user))
                    {
                        // The token records BaseUri and UserName, plus the user's system-admin
                        // flag at this moment.
                        _tokenInfo = new TokenInfo($"{BaseUri} :: {UserName}", DateTime.UtcNow.AddSeconds(40), user.IsSystemAdministrator);
                    }
                    else
                    {
                        throw new AuthenticationException("Invalid login. Check database.");
                    }
                }
            }
            catch (Exception)
            {
                // Any failure clears the token before rethrowing, so a rejected attempt also signs
                // out a client that had been signed in.
                _tokenInfo = null;
                throw;
            }
        }

        public bool IsSameAccount(IClientApi other)
        {
            // Compares who is signed in and where, not the password or display name.
            return this.UserName == other.UserName && this.BaseUri == other.BaseUri && this.Impersonated == other.Impersonated;
        }

        /// <summary>
        /// Admins get every job; other users get only jobs whose TeamId is one of their teams.
        /// includeModelStatus is passed through to each clone.
        /// </summary>
        public async Task<CloudJob[]> GetJobList(bool includeModelStatus,  CancellationToken cancellation = default)
        {
            await Authenticate();

            if (this.LoggedInAsAdmin)
            {
                return _jobs.Select(x => x.Value.Clone(includeModelStatus)).ToArray();
            }
            else
            {
                // The membership set is built once, so each job is checked with a single hash
                // lookup.
                HashSet<Guid> inTeams = GetLoginUser().Teams.Select(x => x.TeamId).ToHashSet();

                return _jobs.Values
                    .Where(x => inTeams.Contains(x.TeamId))
                    .Select(x => x.Clone(includeModelStatus))
                    .ToArray();
            }
        }

        public async Task<CloudJob> GetJob(Guid id, CancellationToken cancellation = default)
        {
            await Authenticate();

            // The indexer throws KeyNotFoundException for an unknown id, and no team check is made
            // here.
            return _jobs[id].Clone(true);
        }

        public async Task<CloudJob> CreateNewJob(string name, string description, Guid databaseBlobId, Guid modelRefBlobId, double priority, string[] symbols, string[] models, Guid teamId, string jobVersion = "1.0.0", CancellationToken cancellation = default, string[] tags = null, bool gpuSelected = false, bool generatePreprocessedLabelTracks = false, bool generateVisualizer = false)
        {
            await Authenticate();

            // The new job gets a fresh Id, current timestamps, an expiry 14 days out and Available
            // status. Every model name becomes a Models entry that is also Available, so models
            // must be non-null and a repeated name makes ToDictionary throw; symbols must be
            // non-null too, and missing tags become an empty array.
            CloudJob job = new CloudJob
            {
                Id = Guid.NewGuid(),
                CreatedUtc = DateTime.UtcNow,
                DatabaseBlobId = databaseBlobId,
                Description = description,
                DisplayName = name,
                ExpiresUtc = DateTime.UtcNow.AddDays(14),
                JobLogId = Guid.Empty,
                TeamId = teamId,
                Status = CloudJobStatus.Available,
                TeamName = "DEPRECATED_PROPERTY",
                ModelRefBlobId = modelRefBlobId,
                Priority = priority,
                Symbols = symbols.ToArray(),
                User = UserName,
                UpdatedUtc = DateTime.UtcNow,
                WorkerNode = "worker1",
                WorkerTags = tags ?? Array.Empty<string>(),
                SelectedModel = null,
                StatusMessage = null,
                Models = models.ToDictionary(x => x, x => new CloudModel { Status = CloudJobStatus.Available })
            };

            _jobs.Add(job.Id, job);
            return job;
        }

        public async Task DeleteJob(Guid jobId, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Removing an id that is not present does nothing, so deleting twice is not an error.
            _jobs.Remove(jobId);
        }

        public async Task<CloudJob> UpdateJobNameAndDescription(Guid jobId, string name, string description, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Updates the stored record, then returns a clone with model status so the caller's
            // copy is separate from the table.
            CloudJob job = _jobs[jobId];
            job.Description = description;
            job.DisplayName = name;

            return job.Clone(true);
        }

        public async Task<CloudJob> UpdateJobStatus(Guid jobId, CloudJobStatus status, CancellationToken cancellation = default)
        {
            await Authenticate();

            CloudJob job = _jobs[jobId];
            job.Status = status;
            return job.Clone(true);
        }

        public async Task<CloudJob> UpdateSelectedModel(Guid jobId, SelectedCloudModel selected, CancellationToken cancellation = default)
        {
            await Authenticate();

            CloudJob job = _jobs[jobId];
            // Stores a clone so later changes to the caller's object cannot reach the stored job;
            // passing null clears the selection.
            job.SelectedModel = selected?.Clone();
            return job.Clone(true);
        }

        public async Task<CloudJob> TouchJob(Guid jobId, CancellationToken cancellation = default)
        {
            await Authenticate();

            CloudJob job = _jobs[jobId];
            // Moves the expiry to 14 days from now, the same lifetime a new job gets.
            job.ExpiresUtc = DateTime.UtcNow.AddDays(14);
            return job.Clone(true);
        }

        public async Task<CloudBlob[]> GetBlobList(CancellationToken cancellation = default)
        {
            await Authenticate();
            // Lists every blob; unlike jobs, there is no team filter here.
            return _blobs.Values.Select(x => x.Clone()).ToArray();
        }

        public async Task<CloudBlob> GetBlob(Guid id, CancellationToken cancellation = default)
        {
            await Authenticate();
            return _blobs[id].Clone();
        }

        public async Task DeleteBlob(Guid id, CancellationToken cancellation = default)
        {
            await Authenticate();
            _blobs.Remove(id);
        }

        public async Task<Stream> DownloadBlob(Guid id, ProgressDelegate progress = null, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Blob bytes sit in a file named by the blob Id under BlobData beside the database; if
            // that file is missing, File.OpenRead throws FileNotFoundException.
            string dir = Path.GetDirectoryName(Path.GetFullPath(_databaseFile));

            // The returned stream reports progress and honours cancellation as it is read;
            // disposing it is up to the caller.
            return new ProgressStream(File.OpenRead(Path.Combine(dir, "BlobData", $"{id}.blob")))
            {
                CancellationToken = cancellation,
                Progress = progress
            };
        }

        public async Task<Guid> UploadBlob(string name, Stream source, bool closeStream, Guid teamId, ProgressDelegate progress = null, CancellationToken cancellation = default)
        {
            await Authenticate();
            Guid id = Guid.NewGuid();
            string dir = Path.GetDirectoryName(Path.GetFullPath(_databaseFile));
            string diskPath = Path.Combine(dir, "BlobData", $"{id}.blob");
            // Resolves the signed-in user, whose Login is stored as the blob's owner.
            CloudUser user = _users[UserName];

            // Size is taken from source.Length, so the source must support Length. The record is
            // added with ReceivingData status before any bytes are copied.
            CloudBlob blob = new CloudBlob
            {
                CreatedUtc = DateTime.UtcNow,
                DisplayName = name,
                ExpiresUtc = DateTime.UtcNow.AddDays(14),
                Id = id,
                Size = source.Length,
                Status = BlobStatus.ReceivingData,
                TeamId = teamId,
                User = user.Login
            };

            _blobs.Add(id, blob);

            // FileMode.Create overwrites any existing file, FileShare.None keeps others out until
            // the copy ends, and the using block closes the file even if the copy throws.
            using (FileStream destStream = new FileStream(diskPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                ProgressStream srcStream = new ProgressStream(source, source.Length)
                {
                    CancellationToken = cancellation,
                    Progress = progress
                };

                await srcStream.CopyToAsync(destStream);

                // closeStream decides whether the wrapper is closed here; otherwise the caller
                // keeps handling the source.
                if (closeStream)
                    srcStream.Close();
            }

            return id;
        }

        public Task<Guid> Compile(CompilerTarget compiler, Stream compilationData, bool closeStream, ProgressDelegate progress = null, CancellationToken cancellation = default)
        {
            throw new NotImplementedException();
        }

        public Task<Stream> DownloadCompilationResult(Guid id, CompilerTarget compiler, ProgressDelegate progress = null, CancellationToken cancellation = default)
        {
            throw new NotImplementedException();
        }

        public async Task<CloudUser> GetUser(string userId, CancellationToken cancellation = default)
        {
            await Authenticate();

            // An unknown userId throws KeyNotFoundException before any access check. Admins may
            // read any user, and others only users who share at least one team with them.
            CloudUser user = _users[userId];

            if (this.LoggedInAsAdmin)
            {
                return user.Clone();
            }
            else
            {
                HashSet<Guid> inTeams = GetLoginUser().Teams.Select(x => x.TeamId).ToHashSet();

                if (user.Teams.Any(x => inTeams.Contains(x.TeamId)))
                {
                    return user.Clone();
                }
                else
                {
                    throw new CloudClientException("Not authorized");
                }
            }
        }

        public async Task<CloudUser[]> GetUserList(CancellationToken cancellation = default)
        {
            await Authenticate();

            if (this.LoggedInAsAdmin)
            {
                return _users.Values.Select(x => x.Clone()).ToArray();
            }
            else
            {
                // Non-admins see only users whose memberships overlap their own team set.
                HashSet<Guid> inTeams = GetLoginUser().Teams.Select(x => x.TeamId).ToHashSet();

                return _users.Values
                    .Where(x => x.Teams.Select(y => y.TeamId).ContainsAny(inTeams))
                    .ToArray();
            }
        }

        public async Task DeleteUser(string userName, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Only system admins may delete users; deleting a name that does not exist does
            // nothing.
            if (!this.LoggedInAsAdmin)
            {
                throw new CloudClientException("Not authorized");
            }

            _users.Remove(userName);
        }

        public async Task<CloudUser> AddUser(string userName, string password, bool isSystemAdministrator, bool isVerified, IReadOnlyDictionary<Guid, TeamAccess> teams, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Only system admins may add users. Add throws ArgumentException if the login already
            // exists.
            if (!this.LoggedInAsAdmin)
            {
                throw new CloudClientException("Not authorized"); // Not per se an "authentication issue"
            }

            CloudUser user = new CloudUser
            {
                IsSystemAdministrator = isSystemAdministrator,
                Verified = isVerified,
                CreatedUtc = DateTime.UtcNow,
                Login = userName,
                Teams = teams.Select(x => new CloudTeamMember 
                { 
                    Access = x.Value,
                    Stats = new CloudTeamMemberStats(),
                    TeamId = x.Key
                }).ToArray()
            };

            _users.Add(userName, user);
            return user.Clone();
        }

        public async Task<CloudUser> UpdateUser(string userName, string password, Guid? defaultTeamId, bool? isSystemAdministrator, bool? isVerified, IReadOnlyDictionary<Guid, TeamAccess> teams = null, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Changing the admin or verified flag needs a system admin; the membership list is
            // replaced whenever teams is non-null.
            if (_users.TryGetValue(userName, out CloudUser user))
            {
                if (isSystemAdministrator != null)
                {
                    if (!this.LoggedInAsAdmin)
                    {
                        throw new CloudClientException("Not authorized"); // Not per se an "authentication issue"
                    }

                    user.IsSystemAdministrator = isSystemAdministrator.Value;
                }

                if (isVerified != null)
                {
                    if (!this.LoggedInAsAdmin)
                    {
                        throw new CloudClientException("Not authorized"); // Not per se an "authentication issue"
                    }

                    user.Verified = isVerified.Value;
                }

                if (teams != null)
                {
                    // Replaces the whole membership list. Stats are kept for teams the user
                    // already belonged to. Example: a user in A and B, given {B: Admin, C: User},
                    // keeps B's stats with Admin access, gets fresh stats for C, and loses A.
                    user.Teams = teams.Select(x => new CloudTeamMember 
                    { 
                        Access = x.Value, 
                        Stats = user.Teams?.SingleOrDefault(y => y.TeamId == x.Key)?.Stats ?? new CloudTeamMemberStats(),
                        TeamId= x.Key
                    }).ToArray();
                }

                return user.Clone();
            }
            else
            {
                throw new CloudClientException("No such user");
            }
        }

        public async Task<CloudTeam> CreateTeam(string teamName, bool isCustomPlan, int? maxUsers, int? maxConcurrent, int? credits, string[] invites = null, DateTime? expires = default, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Only system admins may create teams.
            if (!this.LoggedInAsAdmin)
            {
                throw new CloudClientException("Not authorized");
            }

            CloudTeam team = new CloudTeam
            {
                CreatedUtc = DateTime.UtcNow,
                DisplayName = teamName,
                Id = Guid.NewGuid(),
                Invites = invites ?? Array.Empty<string>(),
                Subscription = new CloudSubscription 
                { 
                    CreditUsage = Array.Empty<CreditUsage>(),
                    MonthlyCreditsQuota = credits ?? 60, 
                    MaxConcurrentJobs = maxConcurrent ?? 3,
                    MaxUsers = maxUsers ?? 50,
                    SubscriptionType = isCustomPlan ? "Enterprise" : "Community",
                    UsedCompute = 0,
                    Custom = isCustomPlan
                },
                UpdatedUtc = DateTime.UtcNow
            };

            _teams.Add(team.Id, team);
            return team;
        }

        public async Task DeleteTeam(Guid teamId, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Deleting a team cascades: it is removed from every user's membership list, and its
            // jobs are deleted.
            _teams.Remove(teamId);

            foreach (CloudUser user in _users.Values)
            {
                user.Teams = user.Teams.Where(x => x.TeamId != teamId).ToArray();
            }

            // ToArray takes a snapshot, so removing entries from _jobs inside the loop does not
            // invalidate the enumeration.
            foreach (CloudJob job in _jobs.Values.ToArray())
            {
                if (job.TeamId == teamId)
                {
                    _jobs.Remove(job.Id);
                }
            }
        }

        public async Task<CloudTeam[]> GetTeamList(CancellationToken cancellation = default)
        {
            await Authenticate();

            if (this.LoggedInAsAdmin)
            {
                return _teams.Values.Select(x => x.Clone()).ToArray();
            }
            else
            {
                // Non-admin results follow the membership list, so a membership pointing to a team
                // that is no longer in the table throws KeyNotFoundException.
                return GetLoginUser().Teams.Select(x => _teams[x.TeamId].Clone()).ToArray();
            }
        }

        public async Task<CloudTeam> GetTeam(Guid teamId, bool includeUsageMetrics, CancellationToken cancellation = default)
        {
            await Authenticate();

            if (this.LoggedInAsAdmin)
            {
                return _teams[teamId].Clone();
            }
            else
            {
                // Non-admins may read a team they belong to, at any access level.
                if (GetLoginUser().Teams.Any(x => x.TeamId == teamId))
                {
                    return _teams[teamId].Clone();
                }
                else
                {
                    throw new CloudClientException("Not authorized");
                }
            }
        }

        public async Task<CloudTeam> SetTeamName(Guid teamId, string newName, CancellationToken cancellation = default)
        {
            await Authenticate();

            // Allowed for system admins and for members with Admin access in this team.
            if (!IsAdminInTeam(teamId))
            {
                throw new CloudClientException("Team admin required");
            }

            CloudTeam team = _teams[teamId];
            team.DisplayName = newName;
            return team.Clone();
        }

        public async Task<CloudTeam> AddTeamInvites(Guid teamId, string[] invites, CancellationToken cancellation = default)
        {
            await Authenticate();

            if (!IsAdminInTeam(teamId))
            {
                throw new CloudClientException("Team admin required");
            }

            CloudTeam team = _teams[teamId];

            // Merges the trimmed, non-blank new invites with the pending ones; the HashSet drops
            // exact duplicates. Example: new [" userA ", "", "guestB"] with pending ["guestC"],
            // where only userA is a login, gives {userA, guestB, guestC}; userA then joins and the
            // invites become guestB and guestC.
            HashSet<string> realInvites = invites.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Concat(team.Invites).ToHashSet();

            // Iterates over a snapshot because matched entries are removed from the set inside the
            // loop.
            foreach (string invite in realInvites.ToArray())
            {
                if (_users.TryGetValue(invite, out CloudUser user))
                {
                    realInvites.Remove(invite);

                    // Existing memberships keep their access, and only a missing one is added with
                    // User access, so a current team admin is not demoted.
                    Dictionary<Guid, CloudTeamMember> teams = user.Teams.ToDictionary(x => x.TeamId);

                    if (!teams.ContainsKey(teamId))
                    {
                        teams.Add(teamId, new CloudTeamMember 
                        { 
                            Access = TeamAccess.User,
                            Stats = new CloudTeamMemberStats(),
                            TeamId = teamId
                        });
                    }

                    user.Teams = teams.Values.ToArray();
                }
            }
            
            team.Invites = realInvites.ToArray();

            return team.Clone();
        }

        public async Task<CloudTeam> RemoveTeamInvites(Guid teamId, string username, CancellationToken cancellation = default)
        {
            await Authenticate();

            if (!IsAdminInTeam(teamId))
            {
                throw new CloudClientException("Team admin required");
            }

            // Requires team admin rights, then returns a clone of the stored team.
            CloudTeam team = _teams[teamId];
            return team.Clone();
        }

        public async Task<CloudTeam> SetTeamSubscription(Guid teamId, bool isCustomPlan, int? maxUsers, int? maxConcurrentJobs, int? monthlyCreditsQuota, CancellationToken cancellation = default)
        {
            await Authenticate();

            if (!IsAdminInTeam(teamId))
            {
                throw new CloudClientException("Team admin required");
            }

            CloudTeam team = _teams[teamId];

            // The plan label is always updated, but limits change only for a custom plan. There,
            // max users and max concurrent jobs are required and the credit quota is optional,
            // while a non-custom plan keeps its previous limits.
            team.Subscription.SubscriptionType = isCustomPlan ? "Enterprise" : "Community";

            if (isCustomPlan)
            {
                if (!maxUsers.HasValue)
                {
                    throw new ArgumentException("Max users cannot be null.");
                }

                if (!maxConcurrentJobs.HasValue)
                {
                    throw new ArgumentException("Max concurrent jobs cannot be null.");
                }

                team.Subscription.MaxUsers = maxUsers.Value;
                team.Subscription.MaxConcurrentJobs = maxConcurrentJobs.Value;

                if (monthlyCreditsQuota.HasValue)
                {
                    team.Subscription.MonthlyCreditsQuota = monthlyCreditsQuota.Value;
                }
            }

            return team.Clone();
        }

        public async Task<CloudTeam> AddTeamCredits(Guid teamId, int credits, CancellationToken cancellation = default)
        {
            await Authenticate();

            if (!IsAdminInTeam(teamId))
            {
                throw new CloudClientException("Team admin required");
            }

            // Zero is accepted; only negative amounts are rejected.
            if (credits < 0)
            {
                throw new ArgumentException("Credits must be positive");
            }

            CloudTeam team = _teams[teamId];
            CreditUsage usage = new CreditUsage { TimeUtc = DateTime.UtcNow, Credits = credits, User = UserName };

            // Credits are recorded by appending a usage entry, which builds a new array one
            // element longer, rather than by changing the quota.
            team.Subscription.CreditUsage = team.Subscription.CreditUsage.Concat(new CreditUsage[] { usage }).ToArray();

            return team.Clone();
        }

        public void SignOut()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does not authenticate by itself, so callers run Authenticate first; the indexer throws
        /// if UserName is not in the table.
        /// </summary>
        private CloudUser GetLoginUser()
        {
            if (!HasValidToken)
            {
                throw new AuthenticationException("Not authenticated.");
            }

            return _users[UserName];
        }

        private bool IsAdminInTeam(Guid teamId)
        {
            if (!HasValidToken)
            {
                throw new AuthenticationException("Not authenticated.");
            }

            // A system admin is treated as admin of every team; otherwise the user needs Admin
            // access in this particular team.
            if (LoggedInAsAdmin)
            {
                return true;
            }

            if (GetLoginUser().Teams.Any(x => x.Access == TeamAccess.Admin && x.TeamId == teamId))
            {
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            
        }

        public bool IsConfiguredWith(ICloudConfig config)
        {
            throw new NotImplementedException();
        }
    }
}
