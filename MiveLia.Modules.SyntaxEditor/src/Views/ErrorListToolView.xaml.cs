using MiveLia.Modules.SyntaxEditor.Api;
using MiveLia.Modules.SyntaxEditor.ViewModels;
using QuaneniaSoftware.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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
			((ListView)this.Content).ItemsSource = Api.Services.SyntaxEditorService.Errors;
		}

		/// <summary>
		/// Brings the row's document to the front and selects the range of the error in it.
		/// </summary>
		private void OnErrorListViewDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (!(sender is ListView listView) || !(listView.SelectedItem is ErrorRow row) || (row.Document == null))
				return;

			row.Document.IsActive = true;
			row.Document.IsOpen = true;
			if ((row.Document is ISyntaxDocument syntaxDocument) && (syntaxDocument.EditorView?.CurrentSnapshot is ITextSnapshot snapshot))
			{
				syntaxDocument.Select(new TextRange(snapshot.PositionToOffset(row.PositionRange.StartPosition), snapshot.PositionToOffset(row.PositionRange.EndPosition)));
			}
		}

	}

}
