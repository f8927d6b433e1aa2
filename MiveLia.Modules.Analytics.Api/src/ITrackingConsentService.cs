/*
 * Contract with a single call that shows a tracking consent dialog when needed.
 */
namespace MiveLia.Modules.Analytics.Api;

public interface ITrackingConsentService
{
    void ShowTrackingConsentDialogIfNeeded();
}
