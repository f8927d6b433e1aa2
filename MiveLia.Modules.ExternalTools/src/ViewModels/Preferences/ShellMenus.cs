/*
 * Holds string paths that match the MenuContext values used in the default external tools settings
 * XML.
 */
namespace MiveLia.Modules.ExternalTools.ViewModels.Preferences;

public static class ShellMenus
{
    public const string DirectoryMenu = "/Explorer/DirectoryMenu";
    public const string FileMenu = "/Explorer/FileMenu";
}
