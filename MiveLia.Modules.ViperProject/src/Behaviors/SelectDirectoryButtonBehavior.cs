/*
 * Turns a Button click into a folder-picker dialog and runs a bound reactive command with the
 * chosen folder as a FileSystemPath. IsEnabled mirrors CanExecute(null) on attach and on each
 * CanExecuteChanged. The change callback moves that subscription between commands, and detaching
 * clears Command so the subscription is dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using MiveLia.Shell.Api.Services;
using Microsoft.Xaml.Behaviors;

namespace MiveLia.Modules.ViperProject.Behaviors;

public class SelectDirectoryButtonBehavior : Behavior<Button>
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", propertyType: typeof(IReactiveCommand<FileSystemPath>), ownerType: typeof(SelectDirectoryButtonBehavior), typeMetadata: new FrameworkPropertyMetadata(defaultValue: null, propertyChangedCallback: OnCommandChanged));

    /// <summary>
    /// An optional starting folder; when it is unset, the dialog receives null as its starting
    /// path.
    /// </summary>
    public static readonly DependencyProperty InitialDirectoryProperty =
        DependencyProperty.Register("InitialDirectory", typeof(FileSystemPath?), typeof(SelectDirectoryButtonBehavior), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(SelectDirectoryButtonBehavior), new FrameworkPropertyMetadata(null));

    public IReactiveCommand<FileSystemPath> Command
    {
        get => (IReactiveCommand<FileSystemPath>)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public FileSystemPath? InitialDirectory
    {
        get => (FileSystemPath?)GetValue(InitialDirectoryProperty);
        set => SetValue(InitialDirectoryProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    protected override void OnAttached()
    {
        var command = Command;
        if (command is not null)
        {
            AssociatedObject.IsEnabled = command.CanExecute(null);
        }

        AssociatedObject.Click += OnButtonClicked;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Click -= OnButtonClicked;
        // Clearing Command runs OnCommandChanged, which removes the CanExecuteChanged handler from
        // the old command.
        Command = null;
    }

    private void OnButtonClicked(object sender, RoutedEventArgs e)
    {
        var command = Command;
        if (command is not null && command.CanExecute(null))
        {
            // InitialDirectory?.Path yields null when no starting folder is set. Title is passed
            // as it is and may be null.
            var folderName = global::MiveLia.Shell.Api.Services.Services.SystemDialogService.ShowOpenDirectoryBrowserDialog(InitialDirectory?.Path, Title);
            // A null folder name means no folder came back, so the command is not run.
            if (folderName is not null)
            {
                command.Execute(new FileSystemPath(folderName));
            }
        }
    }

    private void OnCommandCanExecuteChanged(object sender, EventArgs e)
    {
        var button = AssociatedObject;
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
        if (d is SelectDirectoryButtonBehavior behavior)
        {
            // Each as cast yields null for a side that is unset. The first assignment therefore
            // only subscribes, and clearing the command only unsubscribes.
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
