/*
 * General preference panel for the solution explorer, with a title, an icon and the key
 * "SolutionExplorer:General".
 */
using System.Reflection;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Mvvm;

namespace MiveLia.Modules.SolutionExplorer.ViewModels.Preferences
{
    [Obfuscation(Exclude = true)]
    class SolutionExplorerPreferencesViewModel : BindableBase, IPreferencesPanel
    {
        public string Title => "Solution Explorer";
        public System.Windows.Media.ImageSource Icon { get; }
        public string Key => "SolutionExplorer:General";

        /// <summary>
        /// Both injected services are accepted but not stored; only the icon is set.
        /// </summary>
        public SolutionExplorerPreferencesViewModel(ISystemDialogService dialogService, ISolutionExplorerService explorerService)
        {
            Icon = Images.FromResource("Images/Directory_64x.png");
        }
    }
}
