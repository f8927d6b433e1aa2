/*
 * Code-behind for a user control that exposes one bindable command property, so a parent can
 * supply the action for opening a selected label.
 */
namespace MiveLia.RegressionEvaluationControls.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ObservationsGrid.xaml
    /// </summary>
    public partial class ObservationsGrid : UserControl
    {
        /// <summary>
        /// Registered under the name OpenSelectedLabelCommand, which is what bindings use, with no
        /// default value or change callback.
        /// </summary>
        public static readonly DependencyProperty OnOpenSelectedLabelCommandDependencyProperty = DependencyProperty.Register(
            nameof(OpenSelectedLabelCommand), typeof(ICommand), typeof(ObservationsGrid));

        public ICommand OpenSelectedLabelCommand
        {
            get { return (ICommand)GetValue(OnOpenSelectedLabelCommandDependencyProperty); }
            set { SetValue(OnOpenSelectedLabelCommandDependencyProperty, value); }
        }

        public ObservationsGrid()
        {
            this.InitializeComponent();
        }
    }
}
