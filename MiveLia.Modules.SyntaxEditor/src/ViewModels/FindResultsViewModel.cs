/*
 * Defines the bottom-docked Find Results tool, setting only its title, description, dock side and
 * icon.
 */
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.SyntaxEditor.ViewModels
{
    public class FindResultsViewModel : ToolBase
    {
        public FindResultsViewModel()
        {
            Title = "Find Results";
            Description = "Lists the results of a find/replace operation";
            DefaultDockSide = ToolDockSide.Bottom;
            Icon = Images.FromResource("IconsVS/ListBoxSearch.png", "MiveLia.Wpf");
        }
    }
}
