/*
 * Code-behind for the unit layer properties view; it only loads the XAML, and the behavior sits in
 * its registered view model.
 */
using System.Windows.Controls;

namespace Brirotra.Natrix.LayerUIControls.Views
{
    /// <summary>
    /// Interaction logic for UnitLayerPropertiesDialog.xaml
    /// </summary>
    public partial class UnitLayerPropertiesDialog : UserControl
    {
        public UnitLayerPropertiesDialog()
        {
            InitializeComponent();
        }
    }
}
