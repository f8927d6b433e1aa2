/*
 * Code-behind for a panel that exposes a unit library view model through the Library dependency
 * property for binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Panels
{
    /// <summary>
    /// Interaction logic for UnitLibraryPanel.xaml
    /// </summary>
    internal partial class UnitLibraryPanel : UserControl
    {
        public static readonly DependencyProperty LibraryProperty =
            DependencyProperty.Register("Library", typeof(Brirotra.Natrix.LayerUIControls.ViewModels.UnitLibraryViewModel), typeof(UnitLibraryPanel));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue. Bindings set the dependency property
        /// directly and bypass this accessor, so logic added here would not run for them.
        /// </summary>
        public Brirotra.Natrix.LayerUIControls.ViewModels.UnitLibraryViewModel Library
        {
            get { return (Brirotra.Natrix.LayerUIControls.ViewModels.UnitLibraryViewModel)GetValue(LibraryProperty); }
            set { SetValue(LibraryProperty, value); }
        }

        public UnitLibraryPanel()
        {
            InitializeComponent();
        }
    }
}
