using System.Windows.Controls;

namespace MiveLia.ConfusionMatrixControls.Views {
  /// <summary>
  /// Interaction logic for StatsTable.xaml
  /// </summary>
  public partial class StatsTable : UserControl {
    /// <summary>
    /// Code-behind only loads the XAML; statistics come from the bound view model.
    /// </summary>
    public StatsTable() {
      InitializeComponent();
    }
  }
}
