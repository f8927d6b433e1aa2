using System.Windows;
using System.Windows.Controls;

namespace MiveLia.ConfusionMatrixControls.Views {
  /// <summary>
  /// Interaction logic for ConfusionMatrixView.xaml
  /// </summary>
  public partial class ConfusionMatrixView : UserControl {
    /// <summary>
    /// Code-behind only loads the XAML; all state lives in the bound view model.
    /// </summary>
    public ConfusionMatrixView() {
      InitializeComponent();
    }
  }
}
