using MiveLia.Modules.SyntaxEditor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.SyntaxEditor.Views
{
	/// <summary>
	/// Interaction logic for ErrorListToolView.xaml
	/// </summary>
	internal partial class ErrorListToolView : UserControl
	{
		/// <summary>
		/// Row activation is handled by OnErrorListViewDoubleClick, wired in the XAML.
		/// </summary>
		public ErrorListToolView()
		{
			this.InitializeComponent();
		}

	}

}
