/*
 * Code-behind for a panel that exposes a SyntiantViewModel through the Syntiant dependency
 * property, so XAML can bind it.
 */
using MiveLia.Modules.NatrixEdge.ViewModels.Panels;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Panels
{
    /// <summary>
    /// Interaction logic for SyntiantPanel.xaml
    /// </summary>
    internal partial class SyntiantPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata: the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty SyntiantProperty =
            DependencyProperty.Register("Syntiant", typeof(SyntiantViewModel), typeof(SyntiantPanel));

        public SyntiantViewModel Syntiant
        {
            get => (SyntiantViewModel)GetValue(SyntiantProperty);
            set => SetValue(SyntiantProperty, value);
        }

        public SyntiantPanel()
        {
            InitializeComponent();
        }
    }
}
