/*
 * Code-behind for a panel view whose constructor only loads its XAML layout; it declares no
 * members of its own.
 */
using MiveLia.Modules.NatrixEdge.ViewModels.Panels;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixEdge.Views.Panels
{
    /// <summary>
    /// Interaction logic for EvaluationPanel.xaml
    /// </summary>
    internal partial class EvaluationPanel : UserControl
    {
        public EvaluationPanel()
        {
            InitializeComponent();
        }

    }
}
