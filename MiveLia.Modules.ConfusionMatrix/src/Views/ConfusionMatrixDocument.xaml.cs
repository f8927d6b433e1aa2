/*
 * Code-behind for the confusion matrix document view; it only loads the layout defined in markup.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.ConfusionMatrix.Views
{
	/// <summary>
	/// Interaction logic for ConfusionMatrixDocument.xaml
	/// </summary>
	partial class ConfusionMatrixDocument : UserControl
	{
		public ConfusionMatrixDocument()
		{
			this.InitializeComponent();
		}

		~ConfusionMatrixDocument()
		{
		}
    }
}
