namespace MiveLia.Modules.Analytics.Constants;
/// <summary>
/// Names used to register and open dialogs; they must match the registration.
/// </summary>
internal static class DialogNames
{
    // This is the internal dialog name (Via navigation service)
    public const string UserConsentDialog = "MiveLia/Modules/Analytics/Dialogs/UserConsentDialog";
}
