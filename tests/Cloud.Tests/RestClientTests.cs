using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;

using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.Services;

using NatrixCloudServer;

using Prism.Dialogs;

namespace Cloud.Tests;

public class RestClientTests : IDisposable
{
    private sealed class Config : ICloudConfig
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string DisplayName { get; set; } = "Local";
        public string BaseUri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool HasCredentials() => true;
        public IClientApi Connect(string impersonate = null) => new RestClient(this);
        public IDialogResult ShowPropertiesDialog() => throw new NotSupportedException();
        public IDialogResult ShowLoginDialog() => throw new NotSupportedException();
    }

    private readonly string _uri;
    private readonly CloudServer _server;

    public RestClientTests()
    {
        // Port 0 lets the OS pick a free port. The probe is stopped so the server can bind that
        // port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _uri = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        // Each test instance runs its own in-process server, so jobs and blobs from other tests
        // are never seen.
        _server = new CloudServer(_uri);
        _server.Start();
    }

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Clients are made through the config, as the application makes them.
    /// </summary>
    private IClientApi Connect(string user, string password) => new Config { BaseUri = _uri, UserName = user, Password = password }.Connect();

    [Fact]
    public async Task Login_then_job_and_blob_round_trip()
    {
        using var client = Connect("user", "user");
        await client.Authenticate();
        Assert.True(client.HasValidToken);
        Assert.False(client.LoggedInAsAdmin);

        var team = (await client.GetTeamList()).Single();
        var data = Encoding.UTF8.GetBytes("labelled data");
        var blobId = await client.UploadBlob("data.zip", new MemoryStream(data), true, team.Id);
        var job = await client.CreateNewJob("job", "first", blobId, Guid.Empty, 1, ["a", "b"], ["model1"], team.Id, "1.0.0");

        // Exactly one job, because the server belongs to this test alone.
        var listed = Assert.Single(await client.GetJobList(true));
        Assert.Equal(job.Id, listed.Id);
        Assert.Equal(CloudJobStatus.Pending, listed.Models["model1"].Status);
        Assert.Equal(blobId, (await client.GetJob(job.Id)).DatabaseBlobId);
        using var download = new MemoryStream();
        (await client.DownloadBlob(blobId)).CopyTo(download);
        Assert.Equal(data, download.ToArray());

        await client.DeleteJob(job.Id);
        // A deleted job reads back as null, not as an exception.
        Assert.Null(await client.GetJob(job.Id));
    }

    [Fact]
    public async Task Wrong_password_and_user_rights_fail_with_status()
    {
        using var wrong = Connect("user", "nope");
        // A rejected login throws with the HTTP status and leaves no valid token.
        var e = await Assert.ThrowsAsync<CloudClientException>(() => wrong.Authenticate());
        Assert.Equal(HttpStatusCode.Unauthorized, e.HttpStatusCode);
        Assert.False(wrong.HasValidToken);

        using var user = Connect("user", "user");
        // A non-administrator creating a team is refused with 403, not 401.
        e = await Assert.ThrowsAsync<CloudClientException>(() => user.CreateTeam("t", false, 1, 1, 1));
        Assert.Equal(HttpStatusCode.Forbidden, e.HttpStatusCode);
    }

    [Fact]
    public async Task Team_created_with_null_limits_has_no_limits()
    {
        using var admin = Connect("admin", "admin");
        // Null limits mean unlimited, reported as int.MaxValue.
        var trial = await admin.CreateTeam("trial@example.com", false, null, null, null);
        Assert.Equal(int.MaxValue, trial.Subscription.MaxUsers);
        Assert.Equal(int.MaxValue, trial.Subscription.MaxConcurrentJobs);

        var limited = await admin.CreateTeam("limited", true, 3, 2, 10);
        // The limit arguments map in order to MaxUsers, MaxConcurrentJobs and MonthlyCreditsQuota.
        Assert.Equal((3, 2, 10), (limited.Subscription.MaxUsers, limited.Subscription.MaxConcurrentJobs, limited.Subscription.MonthlyCreditsQuota));
    }

    [Fact]
    public async Task Administrator_impersonates_a_user()
    {
        using var admin = Connect("admin", "admin");
        var users = await admin.GetUserList();
        Assert.Contains(users, x => x.IsSystemAdministrator && x.Login == "admin");

        // Impersonating through the admin client, the client sees only that user. It cannot
        // refresh tokens and throws NotSupportedException instead.
        using var impersonated = new RestClient(admin, "user");
        Assert.Equal("user", (await impersonated.GetUserList()).Single().Login);
        Assert.True(impersonated.Impersonated);
        await Assert.ThrowsAsync<NotSupportedException>(() => impersonated.RefreshTokens());
    }
}
