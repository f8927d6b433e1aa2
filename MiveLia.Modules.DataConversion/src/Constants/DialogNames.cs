/*
 * Holds the name under which the command shows the conversion dialog.
 */
namespace MiveLia.Modules.DataConversion.Constants;

class DialogNames
{
    public const string ConvertDataDialog = "MiveLia/ShellWindow/Dialogs/ConvertDataDialog";
}
