/*
 * Provides the module's entry in the preferences panel: a fixed title of "Edge", an icon loaded
 * from a resource, and a key equal to this class's full type name.
 */
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;
using System.Windows.Media;

namespace MiveLia.Modules.NatrixEdge.ViewModels
{
    class ModulePreferencesViewModel : BindableBase, IPreferencesPanel
    {
        public string Title { get; }
        public ImageSource Icon { get; }
        public string Key => this.GetType().FullName;

        public ModulePreferencesViewModel()
        {
            Title = "Edge";
            Icon = MiveLia.Wpf.Utils.Images.FromResource("Icon_Edge");
        }
    }
}
