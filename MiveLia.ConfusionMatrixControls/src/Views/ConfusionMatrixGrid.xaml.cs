using System.Windows.Controls;

namespace MiveLia.ConfusionMatrixControls.Views {
  /// <summary>
  /// Interaction logic for ConfusionMatrixGrid.xaml
  /// </summary>
  public partial class ConfusionMatrixGrid : UserControl {
    /// <summary>
    /// Code-behind only loads the XAML; the grid content comes from the bound view model.
    /// </summary>
    public ConfusionMatrixGrid() {
      InitializeComponent();
    }
  }
}
