using System.Windows.Controls;

namespace MiveLia.Modules.SyntaxEditor.Views
{
	/// <summary>
	/// Interaction logic for FindAndReplaceView.xaml
	/// </summary>
	internal partial class FindAndReplaceView : UserControl
	{
		/// <summary>
		/// Only builds the XAML-declared controls.
		/// </summary>
		public FindAndReplaceView()
		{
			InitializeComponent();
		}

	}
}
