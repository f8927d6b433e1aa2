/*
 * Constant name strings for the message box and EULA dialogs.
 */
namespace MiveLia.Wpf.Constants;

public static class DialogNames
{
    public const string MessageBoxDialog = "MiveLia/Wpf/Dialogs/MessageBoxDialog";

    public const string EulaDialog = "MiveLia/Wpf/Dialogs/EulaDialog";
}
