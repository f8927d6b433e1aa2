using MiveLia.Wpf.Commands;
using Prism.Commands;
using Prism.Ioc;
using System.Windows.Controls;

namespace MiveLia.Modules.DataConversion.Views;

/// <summary>
/// Implements the top-level Tools menu
/// </summary>
internal partial class ToolsMenu : UserControl
{
    /// <summary>
    /// Resolved eagerly by the module at start-up, so this constructor runs once when the module
    /// initializes.
    /// </summary>
    public ToolsMenu()
    {
        InitializeComponent();
    }
}
