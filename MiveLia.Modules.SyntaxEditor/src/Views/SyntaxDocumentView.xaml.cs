/*
 * Chooses the view's control template from its view model, then links the inner editor control
 * with that view model once the control loads.
 */
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using MiveLia.Modules.SyntaxEditor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.SyntaxEditor.Views
{
	/// <summary>
	/// Interaction logic for SyntaxDocumentView.xaml
	/// </summary>
	internal partial class SyntaxDocumentView : UserControl
	{
		private SyntaxDocumentViewModel ViewModel => (SyntaxDocumentViewModel)DataContext;

		public SyntaxDocumentView()
		{
			this.InitializeComponent();
		}

		~SyntaxDocumentView()
		{
		}
		public override void OnApplyTemplate()
		{
			// DataContext must already be a SyntaxDocumentViewModel when the template is applied,
			// or the cast or the DesignerTemplate access throws.
			if (ViewModel.DesignerTemplate == null)
			{
				this.Template = (ControlTemplate)this.FindResource("EditorTemplate");
			}
			else
			{
				this.Template = (ControlTemplate)this.FindResource("DesignerEnabledTemplate");
			}

			base.OnApplyTemplate();
		}

		private void OnEditorLoaded(object sender, RoutedEventArgs e)
		{
			// The view model doubles as the editor's document, and it keeps the editor's active
			// view in EditorView.
			var viewModel = (SyntaxDocumentViewModel)this.DataContext;
			var editor = (QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor)sender;
			editor.Document = viewModel;
			viewModel.EditorView = editor.ActiveView;
		}
	}
}
