using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Commands;

namespace MiveLia.Modules.Analytics.Services;

/// <summary>
/// Asks for consent once: the first time it is called the consent dialog opens, later calls do
/// nothing.
/// </summary>
internal class TrackingConsentService : ITrackingConsentService
{
    public void ShowTrackingConsentDialogIfNeeded()
    {
        if (Properties.Settings.Default.TrackingConsentAsked)
            return;

        new OpenPrivacySettingsCommand().Execute(null);
        Properties.Settings.Default.TrackingConsentAsked = true;
    }
}
