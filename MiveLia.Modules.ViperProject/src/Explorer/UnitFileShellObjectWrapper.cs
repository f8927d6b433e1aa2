/*
 * Shows a unit file in the shell explorer and mirrors its view model's state into the entry's
 * name, icon, overlay, context menu and open action. The constructor saves the shell's own icon
 * and builds a view model through the supplied factory. It then listens to its own PropertyChanged
 * so it can rebuild that view model whenever FileSystemPath changes. View model change events
 * drive the icon and overlay refreshes and re-raise Name. The base class disposes the current view
 * model when the wrapper is disposed, so each view model's lifetime ends either on a path change
 * or on disposal.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Windows.Controls;
using QuaneniaSoftware.Windows.Themes;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Drarelix.Viper.Model;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Viper.ViewModels.Shell;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.Explorer;

/// <summary>
/// Wraps a unit file shell object and exposes its unit view model.
/// </summary>
public class UnitFileShellObjectWrapper : ViewModelShellObjectWrapper, IHasContextMenu, IFileOpenActionOverride, Viper.ViewModels.Graph.INodeLibraryEntry
{
    #region Initialization and Cleanup

    /// <summary>
    /// The shell's own icon, captured before any override, so it can be restored when the unit is a
    /// duplicate, failed to load, or is neither compound nor function.
    /// </summary>
    private readonly ImageSource _originalIcon;
    /// <summary>
    /// Called once in the constructor and again on every path change; each result is owned by this
    /// wrapper and released in DisposeViewModel.
    /// </summary>
    private readonly Func<FileSystemPath, UnitFileShellViewModel> _createViewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="UnitFileShellObjectWrapper"/> class for the specified shell object.
    /// </summary>
    /// <param name="shellService">The <see cref="IShellService"/> to use.</param>
    /// <param name="wrappedShellObject">The shell object of the file to wrap.</param>
    /// <param name="createViewModel">Creates the view model for a file path.</param>
    public UnitFileShellObjectWrapper(IShellService shellService, IShellObject wrappedShellObject, Func<FileSystemPath, UnitFileShellViewModel> createViewModel)
        : base(shellService, wrappedShellObject)
    {
        _originalIcon = wrappedShellObject.SmallIcon;
        _createViewModel = createViewModel;
        // ViewModel must be assigned before UpdateIcon, UpdateIconOverlay or the Name getter run,
        // because all of them dereference it.
        ViewModel = CreateViewModel();

        // This is the wrapper's own change event, not the view model's; it is how path changes on
        // the wrapped object reach OnPropertyChanged.
        PropertyChanged += OnPropertyChanged;

        UpdateIcon();
        UpdateIconOverlay();
    }

    #endregion

    public UnitFileShellViewModel ViewModel { get; internal set; }

    public override string Name
    {
        // An entry named Main whose view model reports unsaved changes displays as Main*. The
        // setter renames the wrapped object without the marker.
        get => WrappedShellObject.Name + (ViewModel.IsModified ? "*" : "");
        set => WrappedShellObject.Name = value;
    }

    /// <summary>
    /// Three separate switches let one property trigger several reactions: LoadError and
    /// IsDuplicate refresh both the icon and the overlay, which a single switch could not do.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(UnitFileShellViewModel.LoadError):
            case nameof(UnitFileShellViewModel.Unit):
            case nameof(UnitFileShellViewModel.IsDuplicate):
                UpdateIcon();
                break;
        }

        switch (e.PropertyName)
        {
            case nameof(UnitFileShellViewModel.IsModified):
                // Name is computed from IsModified, so bindings must be told that Name changed
                // too, or the asterisk would not appear or disappear.
                RaisePropertyChangedEvent(new PropertyChangedEventArgs(nameof(Name)));
                break;
        }

        switch (e.PropertyName)
        {
            case nameof(UnitFileShellViewModel.LoadError):
            case nameof(UnitFileShellViewModel.IsEntryPoint):
            case nameof(UnitFileShellViewModel.IsUnused):
            case nameof(UnitFileShellViewModel.HasValidationErrors):
            case nameof(UnitFileShellViewModel.IsDuplicate):
                UpdateIconOverlay();
                break;
        }

    }

    /// <summary>
    /// Handles the PropertyChanged event of the IShellObject.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="PropertyChangedEventArgs"/> that contains event data.</param>
    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The view model is tied to the old path, so it is unsubscribed and disposed before a
        // replacement is built for the new path.
        if (e.PropertyName == nameof(FileSystemPath))
        {
            DisposeViewModel();
            ViewModel = CreateViewModel();

            UpdateIcon();
            UpdateIconOverlay();
        }
    }

    private void UpdateIcon()
    {
        // Error states take precedence over the unit kind, so a broken compound unit keeps the
        // plain file icon.
        if (ViewModel.IsDuplicate || ViewModel.LoadError != null)
        {
            SmallIcon = _originalIcon;
            return;
        }

        // Compound maps to the compound image and Function to the native image; a null or any
        // other unit falls back to the original icon.
        switch (ViewModel.Unit)
        {
            case Unit.Compound:
                SmallIcon = Images.FromResource("Images/CompoundNode_64x.png");
                break;

            case Unit.Function:
                SmallIcon = Images.FromResource("Images/NativeNode_64x.png");
                break;

            default:
                SmallIcon = _originalIcon;
                break;
        }
    }

    /// <summary>
    /// Only one overlay is shown, chosen in priority order: load error, duplicate, validation
    /// errors, entry point. For example, an entry point with validation errors shows the error
    /// overlay, not the play overlay.
    /// </summary>
    private void UpdateIconOverlay()
    {
        if (ViewModel.LoadError != null)
        {
            SmallIconOverlay = Images.FromResource("IconsVS/OverlayNo.png", "MiveLia.Wpf");
            return;
        }

        if (ViewModel.IsDuplicate)
        {
            SmallIconOverlay = Images.FromResource("IconsVS/OverlayExcluded.png", "MiveLia.Wpf");
            return;
        }

        if (ViewModel.HasValidationErrors)
        {
            SmallIconOverlay = Images.FromResource("IconsVS/OverlayError.png", "MiveLia.Wpf");
            return;
        }

        if (ViewModel.IsEntryPoint)
        {
            SmallIconOverlay = Images.FromResource("IconsExtra/PlayOverlay_16x.png", "MiveLia.Wpf");
            return;
        }

        SmallIconOverlay = null;
    }
    /// <summary>
    /// Adds items to a menu the caller has already filled; Insert(1) needs at least one existing
    /// item. With an existing menu [A, B] and a load error, the result is [heading, A, separator,
    /// B].
    /// </summary>
    public void OnContextMenu(ContextMenu menu)
    {
        if (ViewModel.LoadError != null)
        {
            menu.Items.Insert(1, new Separator());

            menu.Items.Insert(0, new MenuItem()
            {
                Style = (Style) Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey),
                Header = $"Failed to load unit.\n{ViewModel.LoadError}",
                Background = Brushes.DarkRed
            });

            return;
        }

        // With an existing menu [A, B], this branch yields [heading, assign item, A, separator,
        // B], because each insert at 0 pushes earlier items down.
        if (ViewModel.IsDuplicate)
        {
            menu.Items.Insert(1, new Separator());

            menu.Items.Insert(0, new MenuItem()
            {
                Header =  "Assign New ID to Unit",
                ToolTip = "Fix ID collision by assigning a new ID to this unit",
                Icon = new DynamicImage
                {
                    Width = 16,
                    Height = 16,
                    Source = Images.FromResource("IconsVS/DocumentOK.png", "MiveLia.Wpf")
                },
                Command = ViewModel.AssignNewIdCommand
            });

            menu.Items.Insert(0, new MenuItem()
            {
                Style = (Style) Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey),
                Header = "Unit has a duplicate ID.\nPlease assign a new ID.",
                Background = Brushes.DarkRed
            });

            return;
        }

        // Units that are not compound, including a null unit, get no extra items.
        if (ViewModel.Unit is Unit.Compound)
        {
            if (ViewModel.IsEntryPoint)
            {
                menu.Items.Insert(0, new MenuItem()
                {
                    Header = "StartSession",
                    Icon = new DynamicImage()
                    {
                        Width = 16,
                        Height = 16,
                        Source = Images.FromResource("IconsExtra/Play_16x.png", "MiveLia.Wpf")
                    },
                    Command = ViewModel.StartSessionCommand
                });

                // Index 2 is counted after the start item was inserted at 0, so [A, B] becomes
                // [start, A, separator, B].
                menu.Items.Insert(2, new Separator());
            }

            if (ViewModel.HasValidationErrors)
            {
                menu.Items.Insert(0, new MenuItem()
                {
                    Style = (Style) Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey),
                    Header = "Unit contain errors.\nOpen to inspect.",
                    Background = Brushes.DarkRed
                });
            }

            // Inserted after the validation heading, also at index 0, so when both apply the
            // unused heading sits on top.
            if (ViewModel.IsUnused)
            {
                menu.Items.Insert(0, new MenuItem()
                {
                    Style = (Style) Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey),
                    Header = "Unit is unused (dead).\nIt is parameterized and has no references.",
                    Background = Brushes.DarkGoldenrod
                });
            }
        }
    }

    /// <summary>
    /// Opens the unit through the view model instead of the default file open action.
    /// Always returns true, meaning the default action is overridden.
    /// </summary>
    /// <returns></returns>
    public bool OverrideOnFileOpen()
    {
        // When the command cannot execute, nothing opens, yet true is still returned, so the
        // default file action stays suppressed.
        if (ViewModel.OpenCommand.CanExecute(null))
        {
            ViewModel.OpenCommand.Execute(null);
        }

        return true;
    }

    /// <summary>
    /// Builds a unit template that carries only the unit's Id; the other constructor arguments are
    /// left at their defaults. With no unit, the template is null.
    /// </summary>
    public NodeTemplate Template => ViewModel.Unit is not null
        ? new NodeTemplate.Unit(default, ViewModel.Unit.Id, default)
        : null!;

    /// <summary>
    /// Builds a fresh FileSystemPath from the wrapper's current path. Every subscription added here
    /// is removed in DisposeViewModel, so the two lists must be changed together.
    /// </summary>
    private UnitFileShellViewModel CreateViewModel()
    {
        var viewModel = _createViewModel(new FileSystemPath(FileSystemPath));
        viewModel.PropertyChanged += OnViewModelPropertyChanged;

        viewModel.OpenCommand.CanExecuteChanged += OnCanExecuteChanged;
        viewModel.StartSessionCommand.CanExecuteChanged += OnCanExecuteChanged;
        viewModel.AssignNewIdCommand.CanExecuteChanged += OnCanExecuteChanged;

        return viewModel;
    }

    /// <summary>
    /// Runs on every path change and from the base Dispose(true). ViewModel is not cleared, so it
    /// points at the disposed instance until CreateViewModel replaces it.
    /// </summary>
    public override void DisposeViewModel()
    {
        ViewModel.AssignNewIdCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.StartSessionCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.OpenCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        ViewModel.Dispose();
    }
}

/// <summary>
/// Ties the view model's lifetime to the shell wrapper's: derived classes release their view model
/// in DisposeViewModel, and Dispose calls it.
/// </summary>
public abstract class ViewModelShellObjectWrapper : ShellObjectWrapper, IShellObjectWrapper, IViewModelShellObject
{
    public abstract void DisposeViewModel();

    protected ViewModelShellObjectWrapper(IShellService shellService, IShellObject wrappedShellObject) : base(shellService, wrappedShellObject)
    {
    }

    /// <summary>
    /// The view model is released only on explicit disposal, not when disposing is false.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeViewModel();
        }

        base.Dispose(disposing);
    }

    public override ImageSource ExtraLargeThumbnail { get; set; } = null!;
    public override ImageSource LargeThumbnail { get; set; } = null!;
    public override ImageSource MediumThumbnail { get; set; } = null!;

    protected static void OnCanExecuteChanged(object? sender, EventArgs e)
    { }
}
