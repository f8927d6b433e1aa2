/*
 * Carries nothing beyond the base payload's team and user fields, which default to "unknown".
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class SessionOpenedEventArgs : AnalyticsEventArgsBase
{
}
