/*
 * Checks that EventReportingService fills in the user and team on each reported event only while
 * optional tracking is allowed. It also checks that the service passes nothing on once reporting
 * is switched off. Hand-written fakes stand in for the cloud service and the telemetry sink. The
 * cloud fake supplies a fixed user name, team name and team id. The telemetry fake records every
 * event it receives, so the test can count and inspect them. The consent flag lives in
 * Settings.Default, shared application settings, so the test changes global state and leaves the
 * flag false.
 */
using System.Windows.Input;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.Analytics.Properties;
using MiveLia.Modules.Analytics.Services;
using MiveLia.Modules.NatrixCloud.Api;

namespace Analytics.Tests;

public class EventReportingTests
{
    /// <summary>
    /// Keeps every tracked event in arrival order, so the indexes in the assertions follow the
    /// order of the ReportEvent calls. A tracked exception throws NotSupportedException, which
    /// would surface as a test failure.
    /// </summary>
    private sealed class Telemetry : ITelemetryService
    {
        public List<AnalyticsEventBase> Events { get; } = [];
        public void TrackEvent(AnalyticsEventBase eventObj) => Events.Add(eventObj);
        public void TrackException(Exception exception, string exceptionEventArgsName) => throw new NotSupportedException();
    }

    /// <summary>
    /// Only Id and Name carry values. They are what the test expects as TeamId, in its string form,
    /// and TeamName. Every other member is empty or zero.
    /// </summary>
    private sealed class Team : ITeamViewModel
    {
        public CloudTeam Model => null;
        public Guid Id { get; } = Guid.Parse("11111111-2222-3333-4444-555555555555");
        public string Name => "Team A";
        public string SubscriptionType => null;
        public int CreditsAvailable => 0;
        public int MonthlyCreditsQuota => 0;
        public int MaxConcurrentJobs => 0;
        public int MaxTeamMembers => 0;
        public DateTime CreatedUtc => default;
        public DateTime LastActivityUtc => default;
        public CloudModelsSummary ModelsSummary => null;
        public long TotalBlobSize => 0;
        public int UserCount => 0;
        public bool Custom => false;
    }

    private sealed class Cloud : ICloudService
    {
        private sealed class Config : ICloudConfig
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public string DisplayName { get; set; }
            public string BaseUri { get; set; }
            /// <summary>
            /// This user name comes from the active config, not from the event arguments. It is the
            /// one a consenting event is expected to carry.
            /// </summary>
            public string UserName { get; set; } = "alice";
            public string Password { get; set; }
            public bool HasCredentials() => true;
            public IClientApi Connect(string impersonate = null) => throw new NotSupportedException();
            public Prism.Dialogs.IDialogResult ShowPropertiesDialog() => throw new NotSupportedException();
            public Prism.Dialogs.IDialogResult ShowLoginDialog() => throw new NotSupportedException();
        }

        public IEnumerable<ICloudConfig> Clouds => [];
        public IEnumerable<ICloudConfig> Connections => [];
        public ICommand LoginCommand => null;
        public ICommand ShowPortalCommand => null;
        public ICommand SignOutCommand => null;
        public ICommand SetActiveTeamCommand => null;
        public IEnumerable<ITeamViewModel> AvailableTeams => [];
        /// <summary>
        /// ActiveTeam and ActiveConfig are the only members with data. The collections are empty
        /// and the commands are null.
        /// </summary>
        public ITeamViewModel ActiveTeam { get; } = new Team();
        public ICloudConfig ActiveConfig { get; } = new Config();
        public IClientApi Login(ICloudConfig config = null) => null;
        public ICloudConfig AddInstance(string name, string user, string server) => null;
        public bool Remove(ICloudConfig item) => false;
        public void LoadConfiguration() { }
        public void OpenJob(IClientApi client, CloudJob job) { }
    }

    [Fact]
    public void Events_carry_the_user_and_team_only_with_consent()
    {
        var telemetry = new Telemetry();
        var reporting = new EventReportingService(new Cloud(), telemetry);

        // With consent on, the first event has no user name of its own. So "alice", "Team A" and
        // the team id must come from the cloud fake.
        Settings.Default.AllowOptionalTracking = true;
        reporting.ReportEvent(new ApplicationStartedEvent(new ApplicationStartedEventArgs()));
        // With consent off, even the "bob" set on the arguments is expected to come out as
        // "unknown" in all three fields.
        Settings.Default.AllowOptionalTracking = false;
        reporting.ReportEvent(new ApplicationStartedEvent(new ApplicationStartedEventArgs { UserName = "bob" }));
        // After reporting is disabled, the third event must not reach telemetry, which is why the
        // expected count is two.
        reporting.ToggleEnabled(false);
        reporting.ReportEvent(new ApplicationStartedEvent(new ApplicationStartedEventArgs()));

        Assert.Equal(2, telemetry.Events.Count);
        Assert.Equal(("alice", "Team A", "11111111-2222-3333-4444-555555555555"),
            (telemetry.Events[0].EventArgs.UserName, telemetry.Events[0].EventArgs.TeamName, telemetry.Events[0].EventArgs.TeamId));
        Assert.Equal(("unknown", "unknown", "unknown"),
            (telemetry.Events[1].EventArgs.UserName, telemetry.Events[1].EventArgs.TeamName, telemetry.Events[1].EventArgs.TeamId));
    }
}
