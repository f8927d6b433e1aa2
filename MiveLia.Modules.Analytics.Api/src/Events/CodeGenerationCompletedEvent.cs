/*
 * Binds the CodeGenerationCompleted name constant to a code generation payload, so callers supply
 * only the arguments, never the name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class CodeGenerationCompletedEvent : AnalyticsEventBase
{
    public CodeGenerationCompletedEvent(CodeGenerationCompletedEventArgs eventArgs) : base(
        Constants.Events.CodeGenerationCompleted, eventArgs)
    {
    }
}
