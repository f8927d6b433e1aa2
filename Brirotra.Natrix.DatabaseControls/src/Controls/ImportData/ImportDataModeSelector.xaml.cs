/*
 * Code-behind for a user control whose markup binds two dependency properties:
 * ImportModeSelectedCommand, an ICommand that stays null until a caller sets it, and MergeEnabled,
 * false by default. The constructor only loads the XAML, and the class itself never runs the
 * command or reads the flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brirotra.Natrix.DatabaseControls.Controls.ImportData;

public partial class ImportDataModeSelector : UserControl
{
    public static readonly DependencyProperty ImportModeSelectedCommandProperty = DependencyProperty.Register(
        nameof(ImportModeSelectedCommand),
        typeof(ICommand),
        typeof(ImportDataModeSelector),
        new PropertyMetadata(null));

    public ICommand ImportModeSelectedCommand
    {
        get => (ICommand)GetValue(ImportModeSelectedCommandProperty);
        set => SetValue(ImportModeSelectedCommandProperty, value);
    }

    public static readonly DependencyProperty MergeEnabledProperty = DependencyProperty.Register(
        nameof(MergeEnabled),
        typeof(bool),
        typeof(ImportDataModeSelector),
        new PropertyMetadata(false));

    public bool MergeEnabled
    {
        get => (bool)GetValue(MergeEnabledProperty);
        set => SetValue(MergeEnabledProperty, value);
    }

    public ImportDataModeSelector()
    {
        InitializeComponent();
    }
}
