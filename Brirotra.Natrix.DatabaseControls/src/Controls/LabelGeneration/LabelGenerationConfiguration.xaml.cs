/*
 * Code-behind for the label generation configuration view; the constructor only loads the layout
 * defined in XAML.
 */
using System.Windows.Controls;

namespace Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration;

public partial class LabelGenerationConfiguration
{
    public LabelGenerationConfiguration()
    {
        InitializeComponent();
    }
}
