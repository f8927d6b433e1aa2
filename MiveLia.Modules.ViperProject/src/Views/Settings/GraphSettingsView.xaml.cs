/*
 * Code-behind for a settings user control whose appearance is defined entirely by its XAML markup.
 */
using MiveLia.Modules.ViperProject.Properties;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ViperProject.Views.Settings
{
    public partial class GraphSettingsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML-defined content.
        /// </summary>
        public GraphSettingsView()
        {
            // Named elements from the markup exist only after this call.
            InitializeComponent();
        }
    }
}
