/*
 * Binds the PreprocessorModified name constant to its payload, so callers supply only the
 * modification details, never the name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class PreprocessorModifiedEvent : AnalyticsEventBase
{
    public PreprocessorModifiedEvent(PreprocessorModifiedEventArgs eventArgs) : base(
        Constants.Events.PreprocessorModified, eventArgs)
    {
    }
}
