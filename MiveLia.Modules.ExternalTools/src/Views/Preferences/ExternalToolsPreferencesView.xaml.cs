/*
 * Code-behind for the external tools preferences view; it only loads markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ExternalTools.Views.Preferences
{
	public partial class ExternalToolsPreferencesView : UserControl
	{
        public ExternalToolsPreferencesView()
		{
			this.InitializeComponent();
		}
	}
}
