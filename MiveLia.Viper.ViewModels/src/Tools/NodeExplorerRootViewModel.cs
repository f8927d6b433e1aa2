/*
 * Reactive view model with no state, bindings or commands of its own.
 */
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Tools
{
    public class NodeExplorerRootViewModel : ReactiveViewModel
    {
        public NodeExplorerRootViewModel()
        {
        }
    }
}
