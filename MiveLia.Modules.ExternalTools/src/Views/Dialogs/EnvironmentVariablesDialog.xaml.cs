/*
 * Code-behind for the environment variables dialog view, which only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ExternalTools.Views.Dialogs
{
    internal partial class EnvironmentVariablesDialog : UserControl
    {
        public EnvironmentVariablesDialog()
        {
            this.InitializeComponent();
        }
    }
}
