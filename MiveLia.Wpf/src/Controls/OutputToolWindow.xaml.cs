using System.Windows.Controls;

namespace MiveLia.Wpf.Controls;

/// <summary>
/// A tool window that can display helpfeul information about the current status of the tool.
/// </summary>
public partial class OutputToolWindow : UserControl
{
    #region Public constructors

    public OutputToolWindow()
    {
        // Loads the XAML layout, so it must run before any named element is used.
        InitializeComponent();
    }

    #endregion
}
