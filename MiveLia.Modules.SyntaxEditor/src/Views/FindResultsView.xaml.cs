using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Searching;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.SyntaxEditor.Api;
using MiveLia.Shell.Api.Document;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiveLia.Modules.SyntaxEditor.Views
{
	/// <summary>
	/// Interaction logic for FindResultsView.xaml
	/// </summary>
	internal partial class FindResultsView : UserControl
	{
		public FindResultsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens the document holding a double-clicked result, activates it and selects the match.
		/// </summary>
		private void RowDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (!(sender is DataGridRow row && row.DataContext is ISearchResult result))
				return;

			// This will sometimes have an offset from the find operation, replace operations will have a valid replace snapshot range
			var range = result.ReplaceSnapshotRange.IsDeleted ? result.FindSnapshotRange : result.ReplaceSnapshotRange;

			// Results whose snapshot has no IDocument, such as a detached buffer, are ignored.
			if (!(range.Snapshot.Document is IDocument document))
				return;

			// A closed file document is reopened through the solution explorer; a closed document
			// of any other kind is simply reactivated below.
			if (!document.IsOpen)
			{
				if (document is IFileDocument fileDocument)
				{
					document = SolutionExplorer.Api.Services.SolutionExplorerService.OpenFile(fileDocument.FileName);
					// OpenFile may fail to produce a document, so there is nothing to select.
					if (document == null)
						return;
				}
			}


			// Make the document active so that the view is loaded
			document.IsActive = true;
			// Setting IsOpen after IsActive keeps a reopened tab visible.
			document.IsOpen = true;

			// If we're working with the syntax editor, then we want to select the range for the user
			if (document is ISyntaxDocument syntaxDocument && syntaxDocument != null)
			{
				// Translating against the document's current snapshot maps the range onto the
				// current text offsets.
				TextRange textRange = range.TranslateTo(range.Snapshot.Document.CurrentSnapshot, TextRangeTrackingModes.Default).TextRange;
				syntaxDocument.Select(textRange);
			}
		}
	}
}
