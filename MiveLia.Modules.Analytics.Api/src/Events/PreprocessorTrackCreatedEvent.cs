/*
 * Binds the PreprocessorTrackCreated name constant to its payload, so callers supply only the
 * layer count and names, never the name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class PreprocessorTrackCreatedEvent : AnalyticsEventBase
{
    public PreprocessorTrackCreatedEvent(PreprocessorTrackCreatedEventArgs eventArgs) : base(
        Constants.Events.PreprocessorTrackCreated, eventArgs)
    {
    }
}
