/*
 * Code-behind for the file associations preference view; it opens the Windows settings page for
 * default file associations through Explorer.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Views.Preferences;

/// <summary>
/// Interaction logic for FileAssociationsPreferencesView.xaml
/// </summary>
public partial class FileAssociationsPreferencesView : UserControl
{
    public FileAssociationsPreferencesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A failure to start Explorer is caught and ignored, so the preferences view stays open.
    /// </summary>
    private void OpenWindowsSettingsPage(object sender, RoutedEventArgs e)
    {
        try
        {
            // see https://learn.microsoft.com/en-us/windows/win32/shell/controlpanel
            Process.Start("explorer.exe", "shell:::{17cd9488-1228-4b2f-88ce-4298e93e0966}\\pageFileAssoc");
        }
        catch (Exception)
        {
        }
    }
}
