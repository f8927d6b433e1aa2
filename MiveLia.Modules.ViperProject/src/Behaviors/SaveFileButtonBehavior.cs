/*
 * Turns a Button click into a save-file dialog and passes the chosen path, wrapped in
 * FileSystemPath, to a bound reactive command. Filter, InitialDirectory and DefaultFileName go to
 * the shell's system dialog service. The button's IsEnabled follows CanExecute(null): it is set
 * once on attach and again on each CanExecuteChanged. OnCommandChanged moves that subscription
 * from the old command to the new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using MiveLia.Shell.Api.Services;
using Microsoft.Xaml.Behaviors;

namespace MiveLia.Modules.ViperProject.Behaviors;

public class SaveFileButtonBehavior : Behavior<Button>
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(IReactiveCommand<FileSystemPath>), typeof(SaveFileButtonBehavior), new FrameworkPropertyMetadata(null, OnCommandChanged));

    public static readonly DependencyProperty FilterProperty =
        DependencyProperty.Register("Filter", typeof(string), typeof(SaveFileButtonBehavior), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty InitialDirectoryProperty =
        DependencyProperty.Register("InitialDirectory", typeof(string), typeof(SaveFileButtonBehavior), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty DefaultFileNameProperty =
        DependencyProperty.Register("DefaultFileName", typeof(string), typeof(SaveFileButtonBehavior), new FrameworkPropertyMetadata(null));

    public IReactiveCommand<FileSystemPath> Command
    {
        get => (IReactiveCommand<FileSystemPath>)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public string Filter
    {
        get => (string)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }

    public string InitialDirectory
    {
        get => (string)GetValue(InitialDirectoryProperty);
        set => SetValue(InitialDirectoryProperty, value);
    }

    public string DefaultFileName
    {
        get => (string)GetValue(DefaultFileNameProperty);
        set => SetValue(DefaultFileNameProperty, value);
    }

    protected override void OnAttached()
    {
        var command = Command;
        if (command is not null)
        {
            // This is the initial sync, because CanExecuteChanged only reports later changes. With
            // no command, the button keeps its current IsEnabled.
            AssociatedObject.IsEnabled = command.CanExecute(null);
        }

        AssociatedObject.Click += OnButtonClicked;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Click -= OnButtonClicked;
        // Setting Command to null runs OnCommandChanged, which unsubscribes from the old command's
        // CanExecuteChanged.
        Command = null;
    }

    private void OnButtonClicked(object sender, RoutedEventArgs e)
    {
        var command = Command;
        // CanExecute is asked with null because no path exists until the dialog closes. The
        // enabled state uses the same null argument.
        if (command is not null && command.CanExecute(null))
        {
            var dialogService = global::MiveLia.Shell.Api.Services.Services.SystemDialogService;
            // When no Filter is set, the dialog offers every file under a single entry.
            var filter = Filter ?? "All files (*.*)|*.*";
            var dir = InitialDirectory;
            var fileName = dialogService.ShowSaveFileBrowserDialog(filter, dir, DefaultFileName);
            // If the dialog returns no name, the command is not executed.
            if (fileName is not null)
            {
                command.Execute(new FileSystemPath(fileName));
            }
        }
    }

    private void OnCommandCanExecuteChanged(object sender, EventArgs e)
    {
        var button = AssociatedObject;
        // AssociatedObject is null while the behavior is not attached. The command can still raise
        // CanExecuteChanged then, because OnCommandChanged subscribes whenever Command is set,
        // even before attaching.
        if (button is not null)
        {
            var command = Command;
            if (command is not null)
            {
                button.IsEnabled = command.CanExecute(null);
            }
        }
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SaveFileButtonBehavior behavior)
        {
            var oldCommand = e.OldValue as IReactiveCommand<FileSystemPath>;
            if (oldCommand is not null)
            {
                oldCommand.CanExecuteChanged -= behavior.OnCommandCanExecuteChanged;
            }

            var newCommand = e.NewValue as IReactiveCommand<FileSystemPath>;
            if (newCommand is not null)
            {
                newCommand.CanExecuteChanged += behavior.OnCommandCanExecuteChanged;
            }
        }
    }
}
