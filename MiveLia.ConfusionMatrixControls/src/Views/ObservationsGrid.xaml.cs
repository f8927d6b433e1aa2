/*
 * Hosts the observations list and exposes a bindable command property so the surrounding view can
 * supply the action for opening a selected entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiveLia.ConfusionMatrixControls.Views {

  /// <summary>
  /// Interaction logic for ObservationsGrid.xaml
  /// </summary>
  public partial class ObservationsGrid : UserControl {
    public ICommand OpenSelectedLabelCommand {
      get { return (ICommand)GetValue(OnOpenSelectedLabelCommandDependencyProperty); }
      set { SetValue(OnOpenSelectedLabelCommandDependencyProperty, value); }
    }

    /// <summary>
    /// The property is registered as "OpenSelectedLabelCommand", and XAML bindings must use that
    /// name rather than this field's name.
    /// </summary>
    public static readonly DependencyProperty OnOpenSelectedLabelCommandDependencyProperty =
        DependencyProperty.Register("OpenSelectedLabelCommand", typeof(ICommand),
         typeof(ObservationsGrid));

    public ObservationsGrid() {
      InitializeComponent();
    }
  }
}
