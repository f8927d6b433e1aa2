using System.Windows;
using System.Windows.Controls;
using Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs;
using Brirotra.Natrix.LayerUIControls.ViewModels.Unit;

namespace Brirotra.Natrix.LayerUIControls.Views
{
    /// <summary>
    /// Interaction logic for UnitBrowserDialog.xaml
    /// </summary>
    public partial class UnitBrowserDialog : UserControl
    {
        public UnitBrowserDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A tree view's selected item cannot be bound, so it is handed to the view model here.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is UnitBrowserDialogViewModel vm)
            {
                vm.SelectedTreeItem = e.NewValue as ILayerTreeNode;
            }
        }
    }
}
