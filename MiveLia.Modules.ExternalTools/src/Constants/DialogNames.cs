/*
 * Defines two dialog name constants, each a slash-separated path ending in that dialog's
 * class-style name.
 */
namespace MiveLia.Modules.ExternalTools.Constants;

internal static class DialogNames
{
    public const string EnvironmentVariablesDialog = "MiveLia/Modules/ExternalTools/Dialogs/EnvironmentVariablesDialog";
    public const string RunCommandDialog = "MiveLia/Modules/ExternalTools/Dialogs/RunCommandDialog";
}
