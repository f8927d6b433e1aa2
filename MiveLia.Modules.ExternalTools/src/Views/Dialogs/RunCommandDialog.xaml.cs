/*
 * Code-behind for the run command dialog view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ExternalTools.Views.Dialogs
{
    internal partial class RunCommandDialog : UserControl
    {
        public RunCommandDialog()
        {
            this.InitializeComponent();
        }
    }
}
