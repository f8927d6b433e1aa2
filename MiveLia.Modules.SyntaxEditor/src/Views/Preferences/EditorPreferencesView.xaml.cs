/*
 * Code-behind for the editor preferences view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.SyntaxEditor.Views.Preferences
{
    /// <summary>
    /// Interaction logic for EditorPreferencesView.xaml
    /// </summary>
    public partial class EditorPreferencesView : UserControl
    {
        public EditorPreferencesView()
        {
            InitializeComponent();
        }
    }
}
