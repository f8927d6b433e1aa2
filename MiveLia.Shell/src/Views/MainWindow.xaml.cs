using System.Windows;
using MiveLia.Shell.ViewModels;

namespace MiveLia.Shell.Views;

/// <summary>
/// The studio's main window.
/// </summary>
internal partial class MainWindow : Window
{
    public MainWindow(MainWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Modules are loaded after the window is created; the status bar then shows the task list.
        Loaded += (_, _) => viewModel.OnModulesLoaded();
    }
}
