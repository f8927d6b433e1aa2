/*
 * Payload with no fields beyond the inherited team and user defaults.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class ApplicationStartedEventArgs : AnalyticsEventArgsBase
{
}
