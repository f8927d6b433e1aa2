/*
 * Common payload base: team and user fields start as "unknown" in the constructor and stay
 * settable so callers can overwrite them.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public abstract class AnalyticsEventArgsBase
{
    public string TeamId { get; set; }
    public string TeamName { get; set; }
    public string UserName { get; set; }

    protected AnalyticsEventArgsBase()
    {
        TeamId = "unknown";
        TeamName = "unknown";
        UserName = "unknown";
    }
}
