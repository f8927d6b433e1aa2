/*
 * Attaches to a WPF button so that a click opens a system open-file dialog and passes the chosen
 * path, wrapped in a FileSystemPath, to the bound command. The button's IsEnabled follows the
 * command's CanExecute(null), which is read on attach and again whenever the command raises
 * CanExecuteChanged. OnCommandChanged moves that subscription whenever Command is replaced. Filter
 * and InitialDirectory only feed the dialog. Detaching removes the click handler and clears
 * Command, which unsubscribes from the old command.
 */
using MiveLia.Shell.Api.Services;
using Brirotra;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Modules.ViperProject.Behaviors;

public class SelectFileButtonBehavior : Behavior<Button>
{
    /// <summary>
    /// Because OnCommandChanged is registered here, every assignment moves the CanExecuteChanged
    /// handler from the old command to the new one. This includes the null assignment made in
    /// OnDetaching.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(GalnoZo.Embryo.ReactiveUI.IReactiveCommand<FileSystemPath>), typeof(SelectFileButtonBehavior), new FrameworkPropertyMetadata(null, OnCommandChanged));

    public GalnoZo.Embryo.ReactiveUI.IReactiveCommand<FileSystemPath>? Command
    {
        get => (GalnoZo.Embryo.ReactiveUI.IReactiveCommand<FileSystemPath>?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly DependencyProperty FilterProperty =
        DependencyProperty.Register("Filter", typeof(string), typeof(SelectFileButtonBehavior), new FrameworkPropertyMetadata(null));

    public string? Filter
    {
        get => (string?)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }

    public static readonly DependencyProperty InitialDirectoryProperty =
        DependencyProperty.Register("InitialDirectory", typeof(FileSystemPath?), typeof(SelectFileButtonBehavior), new FrameworkPropertyMetadata(null));

    public FileSystemPath? InitialDirectory
    {
        get => (FileSystemPath?)GetValue(InitialDirectoryProperty);
        set => SetValue(InitialDirectoryProperty, value);
    }

    /// <summary>
    /// If no command is bound yet, IsEnabled is left untouched here.
    /// </summary>
    protected override void OnAttached()
    {
        var command = Command;
        if (command is not null)
            AssociatedObject.IsEnabled = command.CanExecute(null);

        AssociatedObject.Click += OnButtonClicked;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Click -= OnButtonClicked;

        // Setting null runs OnCommandChanged, which unhooks this behavior from the previous
        // command's CanExecuteChanged.
        Command = null;
    }

    private void OnButtonClicked(object sender, RoutedEventArgs e)
    {
        var command = Command;
        // CanExecute is checked again at click time, so a command that became unavailable does not
        // open the dialog.
        if (command is not null && command.CanExecute(null))
        {
            string? path = Services.SystemDialogService.ShowOpenFileBrowserDialog(
                Filter ?? "All files (*.*)|*.*", InitialDirectory?.Path);

            // A null path is treated as a cancelled dialog, and the command is not executed.
            if (path is null)
            {
                return;
            }

            command.Execute(new FileSystemPath(path));
        }
    }

    private void OnCommandCanExecuteChanged(object? sender, EventArgs e)
    {
        var obj = AssociatedObject;
        // The command may raise this while the behavior is not attached to a button, so there is
        // nothing to update then.
        if (obj is not null)
        {
            var command = Command;
            if (command is not null)
                obj.IsEnabled = command.CanExecute(null);
        }
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SelectFileButtonBehavior behavior)
        {
            if (e.OldValue is GalnoZo.Embryo.ReactiveUI.IReactiveCommand<FileSystemPath> oldCommand)
                oldCommand.CanExecuteChanged -= behavior.OnCommandCanExecuteChanged;

            if (e.NewValue is GalnoZo.Embryo.ReactiveUI.IReactiveCommand<FileSystemPath> newCommand)
                newCommand.CanExecuteChanged += behavior.OnCommandCanExecuteChanged;
        }
    }
}
