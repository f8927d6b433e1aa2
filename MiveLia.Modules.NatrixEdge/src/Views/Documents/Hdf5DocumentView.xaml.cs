using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Documents
{
    /// <summary>
    /// Interaction logic for Hdf5DocumentView.xaml
    /// </summary>
    internal partial class Hdf5DocumentView : UserControl
    {
        /// <summary>
        /// Instantiates an instance of an <see cref="Hdf5DocumentView"/> class.
        /// </summary>
        public Hdf5DocumentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Select the second tab if the first tab is hidden.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void DoNotSelectHiddenTab(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded and requires at least one item, with Items[0] being a TabItem,
            // or it throws. It moves only one step, even if the second tab is also hidden.
            if (sender is TabControl tabControl && ((TabItem)tabControl.Items[0]).Visibility == Visibility.Collapsed)
                ++tabControl.SelectedIndex;
        }
    }
}
