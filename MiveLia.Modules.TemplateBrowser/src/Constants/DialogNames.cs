/*
 * Holds constant path-style strings naming the template browser's new-file and new-project
 * dialogs.
 */
namespace MiveLia.Modules.TemplateBrowser.Constants
{
    internal static class DialogNames
    {
        public const string NewFileDialog = "MiveLia/Modules/TemplateBrowser/Dialogs/NewFileDialog";
        public const string NewProjectDialog = "MiveLia/Modules/TemplateBrowser/Dialogs/NewProjectDialog";
    }
}
