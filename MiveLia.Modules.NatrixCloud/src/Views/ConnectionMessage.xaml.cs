/*
 * Code-behind for the ConnectionMessage user control; it only loads the XAML-defined content.
 */
#nullable enable
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using System.Windows.Controls;

namespace MiveLia.Modules.NatrixCloud.Views;

internal partial class ConnectionMessage : UserControl
{
    public ConnectionMessage()
    {
        InitializeComponent();
    }
}
