/*
 * Code-behind for the system administration panel; it only loads the XAML-defined layout.
 */
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views.Panels;

internal partial class SystemAdminPanel : UserControl
{
    public SystemAdminPanel()
    {
        InitializeComponent();
    }
}
