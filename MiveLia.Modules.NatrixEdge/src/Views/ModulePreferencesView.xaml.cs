using Prism.Ioc;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views
{
    /// <summary>
    /// Interaction logic for ModulePreferencesView.xaml
    /// </summary>
    public partial class ModulePreferencesView : UserControl
    {
        /// <summary>
        /// Instantiates an instance of a <see cref="ModulePreferencesView"/> class.
        /// </summary>
        public ModulePreferencesView()
        {
            // Loads the markup from ModulePreferencesView.xaml; the view has no code-behind logic.
            InitializeComponent();
        }
    }
}
